/*
 * Represents a color as hue in degrees, saturation and lightness, and converts between that form
 * and Android's RGB Color. FromColor passes the channel bytes to FromRgb, which normalizes them to
 * 0–1 and derives the three HSL parts. AsColor reverses this by calling QqhToRgb once per channel,
 * with the hue shifted by +120, 0 and −120 degrees.
 */
using Android.Graphics;
using Java.Lang.Reflect;
using System;
using Color = Android.Graphics.Color;

namespace LorroTro.App.Droid
{
    public struct HslColor
    {
        public double Hue { get; set; }
        public double Lightness { get; set; }
        public double Saturation { get; set; }

        public Android.Graphics.Color AsColor()
        {
            var r = 0.0;
            var g = 0.0;
            var b = 0.0;

            var temp1 = 0.0;

            // temp1 is the upper bound of the channel range and temp2 the lower; e.g. L=0.25,
            // S=0.5 gives temp1 0.375 and temp2 0.5 − 0.375 = 0.125.
            if (Lightness <= 0.5)
            {
                temp1 = Lightness * (1.0 + Saturation);
            }
            else
            {
                temp1 = Lightness + Saturation - Lightness * Saturation;
            }

            var temp2 = 2 * Lightness - temp1;

            // Zero saturation means gray, so all channels equal lightness and hue is ignored.
            if (Saturation == 0)
            {
                r = Lightness;
                g = Lightness;
                b = Lightness;
            }
            else
            {
                r = QqhToRgb(temp2, temp1, Hue + 120);
                g = QqhToRgb(temp2, temp1, Hue);
                b = QqhToRgb(temp2, temp1, Hue - 120);
            }

            // Channels in 0–1 are scaled to 0–255 and the cast truncates, so 0.5 becomes 127.
            return new Android.Graphics.Color((byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }

        /// <summary>
        /// Maps a hue to one channel value: it rises linearly from q1 to q2 over 0–60, stays at q2
        /// up to 180, falls back to q1 by 240, and is q1 beyond that; hue is wrapped by a single
        /// 360 step only.
        /// </summary>
        double QqhToRgb(double q1, double q2, double hue)
        {
            if (hue > 360)
            {
                hue -= 360;
            }
            else if (hue < 0)
            {
                hue += 360;
            }

            if (hue < 60)
            {
                return q1 + (q2 - q1) * hue / 60;
            }

            if (hue < 180)
            {
                return q2;
            }

            if (hue < 240)
            {
                return q1 + (q2 - q1) * (240 - hue) / 60;
            }

            return q1;
        }

        public static HslColor FromColor(Android.Graphics.Color color)
        {
            return FromRgb(color.R, color.G, color.B);
        }

        public static HslColor FromRgb(byte r, byte g, byte b)
        {
            var rnorm = r / 255d;
            var gnorm = g / 255d;
            var bnorm = b / 255d;

            var max = Math.Max(rnorm, Math.Max(gnorm, bnorm));
            var min = Math.Min(rnorm, Math.Min(gnorm, bnorm));

            var chroma = max - min;

            var c = new HslColor();

            c.Lightness = (max + min) / 2d;

            // Near-zero chroma means max and min match, so the color is gray; this also keeps the
            // divisions below from dividing by zero.
            if (Math.Abs(chroma) < 0.00001)
            {
                c.Saturation = 0;
                c.Hue = 0;
            }
            else
            {
                if (c.Lightness <= 0.5)
                {
                    c.Saturation = chroma / (max + min);
                }
                else
                {
                    c.Saturation = chroma / (2 - max - min);
                }

                // These give each channel's distance from max in chroma units, and the channel
                // that is max picks the sector; e.g. pure red (1,0,0) gives gc=bc=1 and hue 0,
                // pure green gives 2+1−1=2, so 120.
                var rc = (max - rnorm) / chroma;
                var gc = (max - gnorm) / chroma;
                var bc = (max - bnorm) / chroma;

                if (rnorm == max)
                {
                    c.Hue = bc - gc;
                }
                else if (gnorm == max)
                {
                    c.Hue = 2 + rc - bc;
                }
                else
                {
                    c.Hue = 4 + gc - rc;
                }

                c.Hue *= 60;

                // Red-dominant colors leaning toward blue come out negative, e.g. (1,0,0.5) gives
                // −30, stored as 330.
                if (c.Hue < 0)
                {
                    c.Hue += 360;
                }
            }

            return c;
        }
    }
}
