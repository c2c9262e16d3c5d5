/*
 * Stores where an overlay goes, as X and Y, and its opacity. The default puts it at 0, 0 with
 * opacity 0.25.
 */
namespace GarbeRex.NET
{
    public class OverlayOption
    {
        public OverlayOption()
            : this(0, 0, 0.25f)
        {
        }

        public OverlayOption(int x, int y, float opacity)
        {
            this.X = x;
            this.Y = y;
            this.Opacity = opacity;
        }

        public int X
        {
            get;
            set;
        }

        public int Y
        {
            get;
            set;
        }

        public float Opacity
        {
            get;
            set;
        }
    }
}
