namespace Attenuator.View {
	using System.Windows;

	/// <summary>
	/// Dialog for choosing the tester; bound to InterfaceSelectionViewModel.
	/// </summary>
	public partial class InterfaceSelectionWindow : Window {
		public InterfaceSelectionWindow() {
			InitializeComponent();
		}
	}
}
