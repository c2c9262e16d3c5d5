/*
 * Stores a threshold and an opacity for a pattern. The defaults are a threshold of 1.0 and an
 * opacity of 0.25.
 */
namespace GarbeRex.NET
{
    public class PatternOption
    {
        public PatternOption()
            : this(1.0f, 0.25f)
        {
        }

        public PatternOption(float threshold, float opacity)
        {
            this.Threshold = threshold;
            this.Opacity = opacity;
        }

        public float Threshold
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
