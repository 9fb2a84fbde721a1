/*
 * Full-window drag selection: a left press records the start point and captures the mouse, moving
 * draws a selection border and shows the current rectangle in a label, and release stores the
 * region, releases capture and closes the window. Callers read IsCaputred and SelectedRegion once
 * it closes, with coordinates relative to this window in device-independent units.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using LorneTro.Utils;
using LorneTro.Models;

namespace LorneTro.Views
{
    /// <summary>
    /// ScreenCaptureWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenCaptureWindow : Window
    {
        CancellationTokenSource translationCancelSource;
        Point? selectionStartPos, graphicalStartPos;
        Rect? selectedRegion;
        bool isCaputred;

        public ScreenCaptureWindow()
        {
            InitializeComponent();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // A press starts a drag only while no cancellation source is held; isCaputred is
            // cleared so a window closed without a completed drag reports false.
            if (translationCancelSource == null)
            {
                isCaputred = false;
                var currentPos = e.GetPosition(this);
                selectionStartPos = currentPos;
                graphicalStartPos = currentPos;
                Mouse.Capture(this);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            var currentPos = e.GetPosition(this);

            if (Equals(Mouse.Captured, this) && graphicalStartPos.HasValue)
            {
                selectionBorder.Visibility = Visibility.Visible;

                // The border's top-left corner takes the smaller value on each axis, so any drag
                // direction works; e.g. start (50,80) and pointer (20,100) give left 20, top 80,
                // width 30, height 20.
                var x = Math.Min(graphicalStartPos.Value.X, currentPos.X);
                var y = Math.Min(graphicalStartPos.Value.Y, currentPos.Y);

                Canvas.SetLeft(selectionBorder, x);
                Canvas.SetTop(selectionBorder, y);
                selectionBorder.Width = Math.Abs(currentPos.X - graphicalStartPos.Value.X);
                selectionBorder.Height = Math.Abs(currentPos.Y - graphicalStartPos.Value.Y);

                var selectionEndPos = e.GetPosition(this);
                currentLabel.Content = new Rect(selectionStartPos.Value, selectionEndPos).ToString();
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (Equals(Mouse.Captured, this) && selectionStartPos.HasValue)
            {
                selectionBorder.Visibility = Visibility.Collapsed;

                var selectionEndPos = e.GetPosition(this);
                // Building a Rect from two points normalizes the corners, so the region has
                // non-negative size whatever the drag direction.
                selectedRegion = new Rect(selectionStartPos.Value, selectionEndPos);
                selectionStartPos = null;
                graphicalStartPos = null;
                Mouse.Capture(null);

                isCaputred = true;
                // Closing right after release ends the session, while the result stays readable
                // through the properties below.
                this.Close();
            }
        }

        public bool IsCaputred { get { return this.isCaputred; } }
        public Rect? SelectedRegion { get { return selectedRegion; } }
    }
}
