using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DRAVEVIO.Robotics.RobotStudio.UI
{
    /// <summary>
    /// Frames a row that the dragged objects can be dropped on.
    /// </summary>
    internal class DropTargetRectAdorner : Adorner
    {
        public DropTargetRectAdorner(FrameworkElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var pen = new Pen(SystemColors.HighlightBrush, 1.0);
            drawingContext.DrawRectangle(null, pen, new Rect(AdornedElement.RenderSize));
        }
    }

    /// <summary>
    /// Draws a line under a row, where the dragged objects would be inserted after it.
    /// </summary>
    internal class DropTargetInsertAdorner : Adorner
    {
        public DropTargetInsertAdorner(FrameworkElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var pen = new Pen(SystemColors.HighlightBrush, 2.0);
            double y = AdornedElement.RenderSize.Height;
            drawingContext.DrawLine(pen, new Point(0.0, y), new Point(AdornedElement.RenderSize.Width, y));
        }
    }
}
