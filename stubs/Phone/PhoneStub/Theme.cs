// Stand-in for the phone's theme resources (PhoneForegroundBrush, PhoneFontSizeNormal, PhoneTextNormalStyle...): plain values by the key's kind.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace PhoneStub
{
    internal static class Theme
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        static readonly Dictionary<string, double> sizes = new Dictionary<string, double>
        {
            { "PhoneFontSizeSmall", 18.667 }, { "PhoneFontSizeNormal", 20 }, { "PhoneFontSizeMedium", 22.667 },
            { "PhoneFontSizeMediumLarge", 25.333 }, { "PhoneFontSizeLarge", 32 }, { "PhoneFontSizeExtraLarge", 42.667 },
            { "PhoneFontSizeExtraExtraLarge", 72 }, { "PhoneFontSizeHuge", 186.667 }
        };

        /// <summary>The theme value for <paramref name="key"/>, or null when it is no theme key.</summary>
        public static object Get(string key)
        {
            lock (values)
            {
                object value;
                if (!values.TryGetValue(key, out value))
                {
                    value = Make(key);
                    if (value != null)
                    {
                        values[key] = value;
                    }
                }
                return value;
            }
        }

        static object Make(string key)
        {
            if (!key.StartsWith("Phone"))
            {
                return null;
            }
            if (key.EndsWith("Style"))
            {
                // Every theme style is an empty Style in this stub, while the phone's text styles
                // set font family, size, foreground and margin.
                return new Style();
            }
            if (key.EndsWith("Brush"))
            {
                return new SolidColorBrush(ColorOf(key));
            }
            if (key.EndsWith("Color"))
            {
                return ColorOf(key);
            }
            if (key.StartsWith("PhoneFontFamily"))
            {
                return new FontFamily("Segoe WP " + key.Substring("PhoneFontFamily".Length));
            }
            if (key.StartsWith("PhoneFontSize"))
            {
                double size;
                return sizes.TryGetValue(key, out size) ? size : 20.0;
            }
            if (key.EndsWith("Margin") || key.EndsWith("Thickness") || key.EndsWith("Overhang"))
            {
                // Every margin, thickness and overhang is a uniform 12 in this stub; the phone's
                // own values for these keys are not all uniform.
                return new Thickness(12);
            }
            return null;
        }

        static Color ColorOf(string key)
        {
            if (key.Contains("Accent"))
            {
                return Color.FromArgb(255, 27, 161, 226);
            }
            if (key.Contains("Background") || key.Contains("Chrome") || key.Contains("Contrast") && key.Contains("Foreground"))
            {
                return Colors.Black;
            }
            if (key.Contains("Subtle") || key.Contains("Disabled") || key.Contains("Inactive"))
            {
                return Colors.Gray;
            }
            if (key.Contains("Transparent") || key.Contains("Semitransparent"))
            {
                return Colors.Transparent;
            }
            return Colors.White;
        }
    }
}
