// Stand-in for the inspection host's rendering items: each draws itself over the frame with
// System.Drawing.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Cytatec.Imaging.Rendering
{
    public interface IRenderingItem
    {
        void Render(Graphics graphics);
    }
}

namespace Cytatec.Common.Windows.Forms.Rendering
{
    using Cytatec.Imaging.Rendering;

    public class PathOutlineMarker : IRenderingItem
    {
        public PathOutlineMarker(GraphicsPath path, Color color)
        {
            Path = path;
            Color = color;
        }

        public GraphicsPath Path { get; private set; }
        public Color Color { get; private set; }

        public void Render(Graphics graphics)
        {
            using (var pen = new Pen(Color))
                graphics.DrawPath(pen, Path);
        }
    }

    public class CrossMarker : IRenderingItem
    {
        private readonly int size, lineWidth;
        private readonly PointF centre;

        public CrossMarker(int size, PointF centre, int lineWidth, Color color)
        {
            this.size = size;
            this.centre = centre;
            this.lineWidth = lineWidth;
            Color = color;
        }

        public Color Color { get; private set; }

        public void Render(Graphics graphics)
        {
            float half = size / 2f;
            using (var pen = new Pen(Color, lineWidth))
            {
                graphics.DrawLine(pen, centre.X - half, centre.Y, centre.X + half, centre.Y);
                graphics.DrawLine(pen, centre.X, centre.Y - half, centre.X, centre.Y + half);
            }
        }
    }

    public class HatchFilledRenderingItem : IRenderingItem
    {
        private readonly GraphicsPath path;
        private readonly HatchStyle style;

        public HatchFilledRenderingItem(GraphicsPath path, HatchStyle style, Color color)
        {
            this.path = path;
            this.style = style;
            Color = color;
        }

        public Color Color { get; private set; }

        public void Render(Graphics graphics)
        {
            using (var brush = new HatchBrush(style, Color, Color.Transparent))
                graphics.FillPath(brush, path);
        }
    }
}
