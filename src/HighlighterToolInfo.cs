/*
 * Pairs a highlighter mode with a color; setting the color also sets hlBrush to a frozen brush
 * from a cache shared by all instances, so equal colors reuse one brush.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace ZensaVel
{
    public class HighlighterToolInfo
    {

        public enum HilighterModes { RectHighlighter, TextHighlighter}

        private Color _color;
        public HilighterModes hlMode;
        public Brush hlBrush;
        /// <summary>
        /// Keyed by color; an entry is added for each new color and is never removed.
        /// </summary>
        private static Dictionary<Color, Brush> usedBrushes = new Dictionary<Color, Brush>();

        // Constructor
        public HighlighterToolInfo()
        {
        }


        public Color HLColor
        {
            get { return _color; }
            set { _color = value;
            hlBrush = getFreezedBrushFromColor(_color);
            }
        }

        public static Brush getFreezedBrushFromColor(Color clr)
        {
            if (usedBrushes.ContainsKey(clr)) {
                return usedBrushes[clr];
            } else
            {
                Brush brush;
                BrushConverter bc = new BrushConverter();
                // Color.ToString yields the #AARRGGBB form, for example opaque red as #FFFF0000,
                // which the converter parses back into a brush.
                brush = (Brush)bc.ConvertFromString(clr.ToString());
                if (brush.CanFreeze)
                {
                    brush.Freeze();
                }
                usedBrushes[clr] = brush;
                return brush;
            }
        }

    }
}
