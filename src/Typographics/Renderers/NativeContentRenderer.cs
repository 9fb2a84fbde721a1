/*
 * Keeps a WPF DrawingContext given at construction; no member of this class draws with it.
 */
using System.Windows;
using System.Windows.Media;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Renderers
{
    class NativeContentRenderer
    {
        private readonly DrawingContext drawingContext;

        public NativeContentRenderer(DrawingContext drawingContext)
        {
            this.drawingContext=drawingContext;
        }
    }
}
