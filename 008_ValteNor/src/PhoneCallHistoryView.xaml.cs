using System.Windows.Controls;

namespace ValteNor
{
	/// <summary>
	/// Interaction logic for PhoneCallHistoryView.xaml
	/// </summary>
	public partial class PhoneCallHistoryView : UserControl
	{
		#region Constructors (1)

		/// <summary>
		/// Code-behind only; the list content is bound from elsewhere.
		/// </summary>
		public PhoneCallHistoryView()
		{
			InitializeComponent();
		}

		#endregion Constructors
	}
}
