using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Mockingboard_FW_Selector
{
    public partial class FWDownloader : Page
    {
        /// <summary>
        /// DataGrid.Columns cannot be bound, so the columns are made here from the view model's
        /// Columns: the ColumnTemplateSelector gives the button column its ButtonTemplate (no
        /// TextTemplate is set), the others are text columns bound by BindingPath, the category's
        /// text coloured by its row's ColorColumn0.
        /// </summary>
        public FWDownloader()
        {
            InitializeComponent();
            var selector = (ColumnTemplateSelector)Resources["ColumnTemplateSelector"];
            foreach (DataGridColumnInfo column in ((FWDownloaderViewModel)DataContext).Columns)
            {
                DataTemplate template = selector.SelectTemplate(column, FWGrid);
                if (template != null)
                {
                    FWGrid.Columns.Add(new DataGridTemplateColumn { Header = column.Header, CellTemplate = template });
                }
                else
                {
                    var textColumn = new DataGridTextColumn { Header = column.Header, Binding = new Binding(column.BindingPath) };
                    if (column.BindingPath == "Column0")
                    {
                        textColumn.ElementStyle = (Style)Resources["CategoryText"];
                    }
                    FWGrid.Columns.Add(textColumn);
                }
            }

            // The first Refresh runs once, when the DialogHost has loaded and registered its
            // identifier, so that a failed refresh shows its reason in the Refresh button's dialog.
            RoutedEventHandler firstRefresh = null;
            firstRefresh = (sender, e) =>
            {
                ProgrammingDialogHost.Loaded -= firstRefresh;
                ((FWDownloaderViewModel)DataContext).RefreshCommand.Execute(RefreshButton.CommandParameter);
            };
            ProgrammingDialogHost.Loaded += firstRefresh;
        }
    }
}
