using System.Windows;

namespace ValteNor
{
	/// <summary>
	/// Interaction logic for MessageAccessView.xaml
	/// </summary>
	public partial class MessageAccessView : Window
	{
		#region Constructors (1)

		/// <summary>
		/// Code-behind only; behaviour lives in the view model.
		/// </summary>
		public MessageAccessView()
		{
			InitializeComponent();
		}

		#endregion Constructors
	}
}
