using System.Windows;

namespace Mockingboard_FW_Selector
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
