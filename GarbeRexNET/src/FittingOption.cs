/*
 * Holds the settings for fitting an image into a target box: its width and height, the fit mode,
 * horizontal and vertical alignment, a background color and whether to antialias. The class only
 * stores these values and checks none of them.
 */
using System.Drawing;

namespace GarbeRex.NET
{
    public class FittingOption
    {
        /// <summary>
        /// The defaults are a 0 by 0 box, Uniform fit, centered on both axes, a black background
        /// and antialiasing on.
        /// </summary>
        public FittingOption()
            : this(0, 0, ImageFitOption.Uniform, ImageHorizontalAlignment.Center, ImageVerticalAlignment.Middle, Color.Black, true)
        {
        }

        public FittingOption(int width, int height, ImageFitOption fit, ImageHorizontalAlignment halign, ImageVerticalAlignment valign, Color backgroundColor, bool antialiasing)
        {
            this.Width = width;
            this.Height = height;
            this.Fit = fit;
            this.HorizontalAlign = halign;
            this.VerticalAlign = valign;
            this.BackgroundColor = backgroundColor;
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

        public ImageFitOption Fit
        {
            get;
            set;
        }

        public ImageHorizontalAlignment HorizontalAlign
        {
            get;
            set;
        }

        public ImageVerticalAlignment VerticalAlign
        {
            get;
            set;
        }

        public Color BackgroundColor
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
