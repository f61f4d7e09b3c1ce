using System.Windows.Controls;
using ValteNor.Toolkit;
using Microsoft.Win32;
using System.Windows.Threading;
using ValteNor.Infrastructure;
using System.Windows.Media.Animation;
using CommApiInterop;
using System.Windows;

namespace ValteNor
{
    /// <summary>
    /// PhoneContactsView.xaml 的交互逻辑
    /// </summary>
    public partial class PhoneContactsView : UserControl
    {
        /// <summary>
        /// Placeholder contacts view; its XAML holds only an empty grid.
        /// </summary>
        public PhoneContactsView()
        {
            InitializeComponent();
        }
    }
}
