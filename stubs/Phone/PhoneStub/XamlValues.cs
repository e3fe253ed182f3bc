// Stand-in plumbing of the phone SDK's XAML type conversion: text to property values, and member access by name.
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace PhoneStub
{
    internal static class XamlValues
    {
        static PropertyInfo Property(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0)
                {
                    return p;
                }
            }
            return null;
        }

        internal static bool HasMember(object target, string name)
        {
            return Property(target.GetType(), name) != null || DependencyProperty.Find(target.GetType(), name) != null;
        }

        public static Type MemberType(object target, string name)
        {
            PropertyInfo p = Property(target.GetType(), name);
            if (p != null)
            {
                return p.PropertyType;
            }
            DependencyProperty dp = DependencyProperty.Find(target.GetType(), name);
            return dp != null ? dp.PropertyType : null;
        }

        public static object GetMember(object target, string name)
        {
            PropertyInfo p = Property(target.GetType(), name);
            if (p != null)
            {
                return p.GetValue(target, null);
            }
            DependencyProperty dp = DependencyProperty.Find(target.GetType(), name);
            return dp != null ? ((DependencyObject)target).GetValue(dp) : null;
        }

        /// <summary>Sets the property <paramref name="name"/> of <paramref name="target"/>, converting the value to its type.</summary>
        public static void SetMember(object target, string name, object value)
        {
            PropertyInfo p = Property(target.GetType(), name);
            if (p != null && p.CanWrite)
            {
                p.SetValue(target, Convert(value, p.PropertyType), null);
                return;
            }
            DependencyProperty dp = DependencyProperty.Find(target.GetType(), name);
            if (dp != null && target is DependencyObject)
            {
                ((DependencyObject)target).SetValue(dp, Convert(value, dp.PropertyType));
                return;
            }
            throw new InvalidOperationException(target.GetType().Name + " has no settable property " + name);
        }

        public static object Convert(object value, Type type)
        {
            if (type == null || type == typeof(object))
            {
                return value;
            }
            Type inner = Nullable.GetUnderlyingType(type);
            if (value == null)
            {
                return type.IsValueType && inner == null ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (inner != null)
            {
                return Convert(value, inner);
            }
            if (type == typeof(string))
            {
                return System.Convert.ToString(value, CultureInfo.CurrentCulture);
            }
            string s = value as string;
            if (s == null)
            {
                if (value is Uri && typeof(ImageSource).IsAssignableFrom(type))
                {
                    return new BitmapImage((Uri)value);
                }
                if (value is Color && typeof(Brush).IsAssignableFrom(type))
                {
                    return new SolidColorBrush((Color)value);
                }
                if (type.IsEnum)
                {
                    return Enum.ToObject(type, value);
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                {
                    return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                }
                s = System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return FromText(s.Trim(), type);
        }

        static object FromText(string s, Type type)
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            if (type.IsEnum)
            {
                return Enum.Parse(type, s, true);
            }
            if (type == typeof(double))
            {
                return s == "Auto" || s == "NaN" ? double.NaN : double.Parse(s, c);
            }
            if (type == typeof(bool) || type == typeof(int) || type == typeof(long) || type == typeof(float) || type == typeof(byte) || type == typeof(short))
            {
                return System.Convert.ChangeType(s, type, c);
            }
            if (type == typeof(Uri))
            {
                return new Uri(s, UriKind.RelativeOrAbsolute);
            }
            if (type == typeof(Thickness))
            {
                double[] n = Numbers(s);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(CornerRadius))
            {
                // Only the first number is read and used for all four corners, whereas XAML also
                // accepts four numbers, one for each corner.
                return new CornerRadius(Numbers(s)[0]);
            }
            if (type == typeof(GridLength))
            {
                if (s == "Auto")
                {
                    return GridLength.Auto;
                }
                if (s.EndsWith("*"))
                {
                    return new GridLength(s.Length == 1 ? 1 : double.Parse(s.TrimEnd('*'), c), GridUnitType.Star);
                }
                return new GridLength(double.Parse(s, c));
            }
            if (type == typeof(Point))
            {
                double[] n = Numbers(s);
                return new Point(n[0], n[1]);
            }
            if (type == typeof(Size))
            {
                double[] n = Numbers(s);
                return new Size(n[0], n[1]);
            }
            if (type == typeof(Color))
            {
                return ParseColor(s);
            }
            if (typeof(Brush).IsAssignableFrom(type))
            {
                return new SolidColorBrush(ParseColor(s));
            }
            if (typeof(ImageSource).IsAssignableFrom(type))
            {
                return s.Length == 0 ? null : new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            }
            if (type == typeof(FontFamily))
            {
                return new FontFamily(s);
            }
            if (type == typeof(FontWeight))
            {
                // Only Bold or Normal can come out: these four heavy names give Bold and any other
                // name, Light and Medium included, gives Normal, unlike XAML, which maps each
                // named weight to its own FontWeights value.
                return s == "Bold" || s == "SemiBold" || s == "ExtraBold" || s == "Black" ? FontWeights.Bold : FontWeights.Normal;
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(s, c);
            }
            if (type == typeof(Duration))
            {
                // "Forever" gives Duration.Automatic in this stub, whereas XAML turns "Forever"
                // into Duration.Forever.
                return s == "Automatic" || s == "Forever" ? Duration.Automatic : new Duration(TimeSpan.Parse(s, c));
            }
            if (type == typeof(KeyTime))
            {
                return new KeyTime(TimeSpan.Parse(s, c));
            }
            if (type == typeof(RepeatBehavior))
            {
                // The text is ignored and a default RepeatBehavior is always returned, whereas
                // XAML reads "Forever", an iteration count such as "3x", or a time span.
                return new RepeatBehavior();
            }
            if (type == typeof(PropertyPath))
            {
                return new PropertyPath(s);
            }
            if (type == typeof(InputScope))
            {
                InputScope scope = new InputScope();
                InputScopeName name = new InputScopeName();
                InputScopeNameValue v;
                name.NameValue = Enum.TryParse(s, true, out v) ? v : InputScopeNameValue.Default;
                scope.Names.Add(name);
                return scope;
            }
            throw new FormatException("Cannot convert \"" + s + "\" to " + type.Name);
        }

        static double[] Numbers(string s)
        {
            string[] parts = s.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            double[] n = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                n[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);
            }
            return n;
        }

        internal static Color ParseColor(string s)
        {
            if (s.StartsWith("#"))
            {
                string hex = s.Substring(1);
                if (hex.Length == 3 || hex.Length == 4)
                {
                    string wide = "";
                    foreach (char ch in hex)
                    {
                        wide += new string(ch, 2);
                    }
                    hex = wide;
                }
                uint v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (hex.Length == 6)
                {
                    v |= 0xFF000000;
                }
                return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            PropertyInfo named = typeof(Colors).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named != null)
            {
                return (Color)named.GetValue(null, null);
            }
            throw new FormatException("Unknown colour " + s);
        }
    }
}
