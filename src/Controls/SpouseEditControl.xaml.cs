using LorneTro.Models;
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Controls
{
	/// <summary>
	/// Interaction logic for SpouseEditControl.xaml
	/// </summary>
	public partial class SpouseEditControl : UserControl
	{
		/// <summary>
		/// Spouse editing panel; genderComboBox is declared in the XAML.
		/// </summary>
		public SpouseEditControl()
		{
			InitializeComponent();
		}
	}
}
