// Stand-in for the FontAwesome.WPF package (not served here): ImageAwesome, the image the views
// use as their loading mark. Written from its callers, which set only the inherited Image members;
// it draws a circle with a notch (a spinner's glyph).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FontAwesome.WPF
{
    public class ImageAwesome : Image
    {
        public ImageAwesome()
        {
            var notchedCircle = Geometry.Parse("M 12,2 A 10,10 0 1 1 2,12");
            Source = new DrawingImage(new GeometryDrawing(null, new Pen(Brushes.Gray, 3), notchedCircle));
            Width = Height = 24;
        }
    }
}
