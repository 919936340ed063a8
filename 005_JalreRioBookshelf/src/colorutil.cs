/*
 * Converts colors between RGB and HSL, with every channel a double from 0 to 1 and hue a fraction
 * of a full turn. ChangeLightness runs RGB to HSL, replaces the lightness and converts back to a
 * WPF Color; IsLighter and IsDarker only read the lightness and compare it with a threshold.
 */
using System;
using System.Linq;
using System.Windows.Media;

namespace JalreRio.Bookshelf
{
    class ColorUtil
    {
        public static void ConvertRGBtoHSL(double r, double g, double b, ref double h, ref double s, ref double l)
        {
            double max = Math.Max(r, g);
            max = Math.Max(max, b);

            double min = Math.Min(r, g);
            min = Math.Min(min, b);
            
            // Lightness is the mean of the largest and smallest channel; black (l of 0) gets no
            // hue or saturation. Pure red (1, 0, 0) gives l = 0.5.
            if ((l = (min + max) / 2.0) <= 0.0)
            {
                s = 0.0;
                h = 0.0;
                return;
            }

            double c = max - min;
            if ((s = c) > 0)
            {
                // Chroma is scaled by max+min or 2-max-min depending on which half of the
                // lightness range l is in; for pure red c = 1 and l = 0.5, so s = 1 / 1 = 1.
                s /= (l <= 0.5) ? (max + min) : (2.0 - max - min);
            }
            else
            {
                s = 0.0;
                h = 0.0;
                return;
            }

            if (r == max)
            {
                h = (g - b) / c;
            }
            else if (g == max)
            {
                h = 2.0 + (b - r) / c;
            }
            else
            {
                h = 4.0 + (r - g) / c;
            }
            // The sextant offset (0 when red is highest, 2 for green, 4 for blue) plus the channel
            // difference gives hue in sixths; dividing by 6 maps it to 0..1, and a negative result
            // from the red case wraps by adding 1.
            h /= 6.0;
            if (h < 0)
            {
                h += 1.0;
            }
        }

        public static void ConvertHSLtoRGB(double h, double s, double l, ref double r, ref double g, ref double b)
        {
            // m is the largest output channel and p the smallest; i picks the hue sextant and f
            // the position inside it. Red at s = 1 and l = 0.25 gives m = 0.5, p = 0, i = 0, f =
            // 0, so RGB is (0.5, 0, 0).
            double m = (l <= 0.5) ? (l * (1.0 + s)) : (l + s - l * s);
            if (m <= 0.0)
            {
                r = g = b = 0.0;
                return;
            }

            double p = (l + l - m), v = (m - p) / m;
            h *= 6.0;
            int i = (int)h;
            double f = h - i, t = m * v * f, q = p + t, n = m - t;
            
            switch (i)
            {
                case 0: r = m; g = q; b = p; break;
                case 1: r = n; g = m; b = p; break;
                case 2: r = p; g = m; b = q; break;
                case 3: r = p; g = n; b = m; break;
                case 4: r = q; g = p; b = m; break;
                default: r = m; g = p; b = n; break;
            }
        }
        
        public static Color ChangeLightness(Color inColor, double inValue)
        {
            double r = inColor.R / 255.0;
            double g = inColor.G / 255.0;
            double b = inColor.B / 255.0;

            double h, s, l = h = s = 0.0;
            ColorUtil.ConvertRGBtoHSL(r, g, b, ref h, ref s, ref l);

            l = inValue;
            ColorUtil.ConvertHSLtoRGB(h, s, l, ref r, ref g, ref b);

            // The byte casts truncate, so a channel of 0.5 becomes 127 rather than 128.
            return Color.FromRgb((byte)(r * 255.0), (byte)(g * 255.0), (byte)(b * 255.0));
        }
        
        public static bool IsLighter(Color inColor, double lightness)
        {
            double r = inColor.R / 255.0;
            double g = inColor.G / 255.0;
            double b = inColor.B / 255.0;

            double h, s, l = h = s = 0.0;
            ColorUtil.ConvertRGBtoHSL(r, g, b, ref h, ref s, ref l);
        
            // Both comparisons are strict, so a color exactly at the threshold counts as neither
            // lighter nor darker.
            return l > lightness;
        }

        public static bool IsDarker(Color inColor, double lightness)
        {
            double r = inColor.R / 255.0;
            double g = inColor.G / 255.0;
            double b = inColor.B / 255.0;

            double h, s, l = h = s = 0.0;
            ColorUtil.ConvertRGBtoHSL(r, g, b, ref h, ref s, ref l);

            return l < lightness;
        }
    }
}
