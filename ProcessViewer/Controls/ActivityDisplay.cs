/*
 * Draws a horizontal strip of 60 equal boxes across the element's width. The rightmost boxes take
 * their brushes from the assigned item's samples, and the rest are light grey placeholders.
 * SetProcessItem and Refresh only invalidate the visual, so the drawing itself happens in
 * OnRender.
 */
using System.Windows;
using System.Windows.Media;
using LorvoTia.Core;

namespace ProcessViewer.Controls
{
    class ActivityDisplay : FrameworkElement
    {
        const int BoxCount = 60;

        ProcessItem _processItem;

        public void SetProcessItem(ProcessItem item)
        {
            _processItem = item;
            InvalidateVisual();
        }

        /// <summary>
        /// Invalidates the visual, causing a redraw.
        /// </summary>
        public void Refresh()
        {
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            double w = ActualWidth;
            double h = ActualHeight;
            if (w <= 0 || h <= 0) return;

            double boxW = w / BoxCount;
            int sampleCount = _processItem?.SampleCount ?? 0;
            // Boxes without a sample yet are drawn as placeholders on the left.
            int offset = BoxCount - sampleCount;

            Brush placeholder = Brushs.GreyLight;

            for (int i = 0; i < BoxCount; i++)
            {
                Brush brush;
                if (_processItem == null || i < offset)
                {
                    brush = placeholder;
                }
                else
                {
                    // Box i maps to sample i - offset. For example, with 10 samples the offset is
                    // 50, so box 50 shows sample 0 and box 59 shows sample 9.
                    brush = _processItem.GetActivityBoxBrush(i - offset);
                }

                double x = i * boxW;
                // Each box is shifted half a pixel right and made one pixel narrower, which leaves
                // a gap between neighbours. For example, a width of 120 gives boxW 2, so box 3
                // spans x 6.5 to 7.5.
                dc.DrawRectangle(brush, null, new Rect(x + 0.5, 0, boxW - 1, h));
            }
        }
    }
}
