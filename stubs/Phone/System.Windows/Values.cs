// Stand-in for the phone SDK's small System.Windows value types and enums (Visibility, Thickness, Size, Duration...).
using System;
using System.Globalization;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum TextWrapping
    {
        Wrap = 1,
        NoWrap = 2
    }

    public enum TextAlignment
    {
        Center,
        Left,
        Right,
        Justify
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    public enum FlowDirection
    {
        LeftToRight,
        RightToLeft
    }

    public struct Thickness
    {
        public Thickness(double uniformLength)
            : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
            : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
        }
    }

    public struct CornerRadius
    {
        /// <summary>
        /// Only this uniform constructor exists; the library also has a constructor taking four
        /// separate radii.
        /// </summary>
        public CornerRadius(double uniformRadius)
            : this()
        {
            TopLeft = TopRight = BottomRight = BottomLeft = uniformRadius;
        }

        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }

    public struct Size
    {
        /// <summary>
        /// Negative width or height is stored as given, where the library's Size constructor throws
        /// ArgumentException; Size.Empty is also absent here.
        /// </summary>
        public Size(double width, double height)
            : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y)
            : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Rect
    {
        /// <summary>
        /// Negative width or height is stored as given, where the library's Rect constructor throws
        /// ArgumentException.
        /// </summary>
        public Rect(double x, double y, double width, double height)
            : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Duration
    {
        readonly TimeSpan timeSpan;
        readonly bool hasTimeSpan;

        public Duration(TimeSpan timeSpan)
        {
            this.timeSpan = timeSpan;
            hasTimeSpan = true;
        }

        public static Duration Automatic
        {
            get { return new Duration(); }
        }

        public bool HasTimeSpan
        {
            get { return hasTimeSpan; }
        }

        /// <summary>
        /// For Automatic this returns TimeSpan.Zero, where the library throws
        /// InvalidOperationException whenever HasTimeSpan is false; Duration.Forever is also absent
        /// here.
        /// </summary>
        public TimeSpan TimeSpan
        {
            get { return timeSpan; }
        }

        public static implicit operator Duration(TimeSpan timeSpan)
        {
            return new Duration(timeSpan);
        }

        public override string ToString()
        {
            return hasTimeSpan ? timeSpan.ToString() : "Automatic";
        }
    }

    public struct FontWeight
    {
        internal int Weight;

        public override string ToString()
        {
            return Weight.ToString(CultureInfo.InvariantCulture);
        }
    }

    public static class FontWeights
    {
        public static FontWeight Normal
        {
            get { return new FontWeight { Weight = 400 }; }
        }

        public static FontWeight Bold
        {
            get { return new FontWeight { Weight = 700 }; }
        }
    }

    public struct FontStyle
    {
        internal int Style;
    }

    public struct FontStretch
    {
        internal int Stretch;
    }

    public struct GridLength
    {
        public GridLength(double pixels)
            : this(pixels, GridUnitType.Pixel)
        {
        }

        public GridLength(double value, GridUnitType type)
            : this()
        {
            Value = value;
            GridUnitType = type;
        }

        public static GridLength Auto
        {
            get { return new GridLength(1, GridUnitType.Auto); }
        }

        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
    }

    public enum GridUnitType
    {
        Auto,
        Pixel,
        Star
    }
}
