/*
 * User control exposing a Label dependency property whose value is copied into the Content of the
 * checkBox element declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Typographics.Controls
{
    /// <summary>
    /// CheckableLinePicker.xaml 的交互逻辑
    /// </summary>
    public partial class CheckableLinePicker : UserControl
    {
        public CheckableLinePicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to null; the change callback pushes each new value into checkBox.Content, so
        /// setting Label in code or through a binding changes the shown text.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(CheckableLinePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnLabelChanged));
        
        private static readonly double[] RecommandThicknesses = new double[] { 1, 2, 3, 4, 5, 6, 7, 8 };

        private static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CheckableLinePicker;
            // The cast gives null for any object that is not this control type, and then the
            // update is skipped.
            if (control != null)
                control.checkBox.Content = e.NewValue;
            
        }

        public virtual string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
    }
}
