using System.Windows;

namespace ValteNor
{
    /// <summary>The program's main window, hidden as soon as it is loaded.</summary>
    public partial class SystemManagerWnd : Window
    {
        public SystemManagerWnd()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Hide();
        }
    }
}
