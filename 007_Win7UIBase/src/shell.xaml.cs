/*
 * A shell window whose icon follows the device's class. CommData maps the class to an image name,
 * and a non-empty name loads the matching .ico from the infrastructure assembly. An empty name
 * keeps the window's default icon.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Win7UI.Infrastructure;
using System.Windows.Media.Imaging;

namespace Win7UIBase
{
    /// <summary>
    /// Interaction logic for shell.xaml
    /// </summary>
    public partial class Shell : Window
    {
        public Shell()
        {
            InitializeComponent();

            string imageName = CommData.GetImageName(ApplicationInfo.Instance.DeviceInfo.DeviceClass);

            if (!imageName.Equals(string.Empty))
            {
                string iconString = "pack://application:,,,/Win7UI.Infrastructure;component/Resources/Icons/" + imageName + ".ico";
                Uri uriIcon = new Uri(iconString, UriKind.RelativeOrAbsolute);
                // If the converted image isn't a BitmapSource, the as-cast sets Icon to null.
                this.Icon = (new ImageSourceConverter().ConvertFrom(uriIcon) as BitmapSource); 
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
