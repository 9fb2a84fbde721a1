/*
 * User control wrapping an Xceed Toolkit ColorPicker and exposing a nullable SelectedColor
 * dependency property. The constructor makes this control the picker's DataContext and binds the
 * picker's SelectedColor to that property, and a button click sets it back to null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LorneTro.Typographics.Controls
{
    /// <summary>
    /// ColorPickerButton.xaml 的交互逻辑
    /// </summary>
    public partial class ColorPickerButton : UserControl
    {
        public ColorPickerButton()
        {
            InitializeComponent();
            // The path-only binding on the next line resolves "SelectedColor" against this
            // DataContext, which is this control.
            this.colorPicker.DataContext = this;
            this.colorPicker.SetBinding(Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, "SelectedColor");
        }

        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorPickerButton),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnSelectedColorChanged));    

        static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pickerButton = d as ColorPickerButton;
            pickerButton.SelectedColor = (Color?)e.NewValue;
        }

        private void HandleButtonClick(object sender, RoutedEventArgs e)
        {
            // Null stands for no color chosen, and the binding carries it to the picker.
            this.SelectedColor = null;
        }

        public virtual Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

    }
}
