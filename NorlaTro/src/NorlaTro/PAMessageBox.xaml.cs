using System.Windows;

namespace NorlaTro
{
	/// <summary>
	/// A message with an OK button.
	/// </summary>
	public partial class PAMessageBox : Window
	{
		public PAMessageBox()
		{
			InitializeComponent();
		}

		public void SetMessage(string message)
		{
			messageTextBlock.Text = message;
		}

		public static void Show(Window owner, string message)
		{
			var box = new PAMessageBox();
			box.Owner = owner;
			box.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			box.SetMessage(message);
			box.ShowDialog();
		}
	}
}
