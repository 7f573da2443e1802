/*
 * Picks a cell template for a grid column description: button columns get ButtonTemplate and all
 * other DataGridColumnInfo items get TextTemplate. Both templates are supplied from outside as
 * properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mockingboard_FW_Selector
{
    /// <summary>
    /// Represents the logic of selecting a datatemplate for data grid column
    /// </summary>
    public class ColumnTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TextTemplate { get; set; }
        public DataTemplate ButtonTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var columnInfo = item as DataGridColumnInfo;
            if (columnInfo != null)
            {
                if (columnInfo.IsButtonColumn)
                {
                    return ButtonTemplate;
                }
                return TextTemplate;
            }

            // Anything that is not a DataGridColumnInfo goes to the base selector, which returns
            // null and leaves WPF's default presentation.
            return base.SelectTemplate(item, container);
        }
    }
}
