using System.Windows;

namespace NorlaTro
{
	/// <summary>
	/// A question with Yes and No buttons.
	/// </summary>
	public partial class PAConfirmMessageBox : Window
	{
		public PAConfirmMessageBox()
		{
			InitializeComponent();
		}

		private void YesButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		public static bool Show(Window owner, string message)
		{
			var box = new PAConfirmMessageBox();
			box.Owner = owner;
			box.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			box.messageTextBlock.Text = message;
			return box.ShowDialog() == true;
		}
	}
}
