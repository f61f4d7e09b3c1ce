using System.Windows;

namespace ValteNor
{
    /// <summary>The incoming-call window of PhoneAnswerViewModel.</summary>
    public partial class PhoneAnswerView : Window
    {
        public PhoneAnswerView()
        {
            InitializeComponent();
        }
    }
}
