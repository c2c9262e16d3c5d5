/*
 * Stores the settings for resizing an image: target width and height, the unit they are in,
 * whether to keep the aspect ratio and whether to antialias.
 */
namespace GarbeRex.NET
{
    public class ResizingOption
    {
        /// <summary>
        /// The defaults are 0 by 0 pixels, aspect ratio not preserved and antialiasing on.
        /// </summary>
        public ResizingOption()
            : this(0, 0, ImageResizeUnit.Pixel, false, true)
        {
        }

        public ResizingOption(int width, int height, ImageResizeUnit unit, bool preserveAspectRatio, bool antialiasing)
        {
            this.Width = width;
            this.Height = height;
            this.Unit = unit;
            this.PreserveAspectRatio = preserveAspectRatio;
            this.UseAntialiasing = antialiasing;
        }

        public int Width
        {
            get;
            set;
        }

        public int Height
        {
            get;
            set;
        }

        public ImageResizeUnit Unit
        {
            get;
            set;
        }

        public bool PreserveAspectRatio
        {
            get;
            set;
        }

        public bool UseAntialiasing
        {
            get;
            set;
        }
    }
}
