/*
 * Code-behind whose constructor only builds the XAML-declared content through InitializeComponent;
 * the panel holds no logic of its own in code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using LorneTro.Controllers;
using LorneTro.Models;
using System.Windows.Controls.Primitives;


namespace LorneTro.Controls
{
	/// <summary>
	/// Interaction logic for MemberTabPanel.xaml
	/// </summary>
	public partial class MemberTabPanel : UserControl
	{
		public MemberTabPanel()
		{
			InitializeComponent();
		}
	}
}
