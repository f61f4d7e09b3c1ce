using System.Windows;

namespace ValteNor
{
    /// <summary>The phone window; PhoneFeatureViewModel shows it with itself as the data.</summary>
    public partial class PhoneFeatureView : Window
    {
        public PhoneFeatureView()
        {
            InitializeComponent();
        }
    }
}
