/*
 * Shows text as a vertical stack of TextBlocks inside TextStackPanel. Setting Text calls
 * ParseText, which puts text shorter than GetMaxTextSize into one block. Longer text is read line
 * by line, and ParseLine packs each line into blocks of at most GetMaxLineCount measured rows. The
 * length of a row comes from MeasureString, which adds characters until the measured width passes
 * the control's Width. Both limits come from how a single space measures in the control's font
 * against a fixed height of 512 pixels.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using TalmeTra.Utility;

namespace TalmeTra.Views.CustomControl
{
    /// <summary>
    /// Description the ScrollableTextBlock.
    /// </summary>
    public partial class ScrollableTextBlock : UserControl
    {
        /// <summary>
        /// The constructor sets this from the XAML panel, and the parse methods return early while
        /// it is null.
        /// </summary>
        StackPanel _stackPanel;

        public ScrollableTextBlock()
        {
            this.InitializeComponent();
            _stackPanel = TextStackPanel;
        }

        /// <summary>
        /// Sizes the whole text in a fresh block wrapped at the control's Width and returns its
        /// ActualHeight, logging the text and the height first.
        /// </summary>
        public double GetMaxHeight()
        {
            TextBlock block = GetTextBlock1();
            block.Text = this.Text;
            PhoneLogger.LogInfo("Text={0}", this.Text);
            PhoneLogger.LogInfo("size.Height={0}", block.ActualHeight);
            return block.ActualHeight;
        }

        #region Text Property
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ScrollableTextBlock), 
            new PropertyMetadata("ScrollableTextBlock", OnTextPropertyChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Null or empty new values are ignored, so the blocks built earlier stay on screen.
        /// </summary>
        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollableTextBlock textBlock= d as ScrollableTextBlock;
            string value = e.NewValue as string;
            if (!string.IsNullOrEmpty(value))
            {
                textBlock.ParseText(value);
            }
        }
        #endregion

        /// <summary>
        /// Splits by character count only. With a maxCount of 10, a 25-character string becomes
        /// blocks of 10, 10 and 5 characters, and anything shorter than maxCount gives one block.
        /// </summary>
        private void ParseTextHide(string value)
        {
            if (_stackPanel == null)
            {
                return;
            }

            _stackPanel.Children.Clear();

            int maxCount = GetMaxTextSize();
            if (value.Length < maxCount)
            {
                TextBlock block = GetTextBlock();
                block.Text = value;
                _stackPanel.Children.Add(block);
                return;
            }
            int count = value.Length / maxCount;

            int index = 0;
            for (int i = 0; i < count; i++)
            {
                TextBlock block = GetTextBlock();
                block.Text = value.Substring(index, maxCount);
                _stackPanel.Children.Add(block);
                index += maxCount;
            }
            if (value.Length % maxCount > 0)
            {
                TextBlock block = GetTextBlock();
                block.Text = value.Substring(maxCount * count, value.Length - maxCount * count);
                _stackPanel.Children.Add(block);
            }
        }

        private void ParseText(string value)
        {
            // ReadLine splits on \n, \r or \r\n, and the loop ends when Peek reports no more
            // characters.
            System.IO.StringReader sr = new System.IO.StringReader(value);

            if (_stackPanel == null)
            {
                return;
            }
            _stackPanel.Children.Clear();

            int maxCount = GetMaxTextSize();
            // For example, a Width of 480 with a space measuring 8 by 32 gives 60 columns and 16
            // rows, so text under 480 characters stays in one block.
            if (value.Length < maxCount)
            {
                TextBlock block = GetTextBlock();
                block.Text = value;
                _stackPanel.Children.Add(block);
                return;
            }

            string strLine = "";
            while (sr.Peek() > 0)
            {
                strLine = sr.ReadLine();

                ParseLine(strLine);
            }
        }

        /// <summary>
        /// Fills one block with up to GetMaxLineCount rows, then recurses on what is left. A line
        /// that needs 40 rows, with a limit of 16, becomes blocks of 16, 16 and 8 rows. An empty
        /// line yields one empty block.
        /// </summary>
        private void ParseLine(string line)
        {
            int index = 0;
            int maxCount = GetMaxLineCount();
            string strTemp = line;
            StringBuilder sbline = new StringBuilder();//实际显示的字符串

            while (index < maxCount)
            {
                int count = MeasureString(strTemp, (int)Width);
                // Zero comes back only for an empty remainder.
                if (count <= 0)
                {
                    break;
                }
                string value = strTemp.Substring(0, count);//截取一行文本的长度
                sbline.Append(value);
                strTemp = strTemp.Substring(count, strTemp.Length - count);//剩余的字符串
                index += 1;
            }
            TextBlock block = GetTextBlock();
            block.Text = sbline.ToString();
            _stackPanel.Children.Add(block);

            if (strTemp.Length > 0)
            {
                ParseLine(strTemp);
            }
        }

        /// <summary>
        /// Returns how many leading characters fit in desWidth pixels, adding one character at a
        /// time and remeasuring. Example: 12 px characters and width 100 give 8 (96 px), since 9
        /// would be 108. A first character wider than desWidth still takes a row of its own.
        /// </summary>
        private int MeasureString(string text, int desWidth)
        {
            int width = 0;
            int count = 0;
            StringBuilder sb = new StringBuilder();
            Size size = MeasureString(text);
            // Text that fits whole is returned at full length, without the per-character loop.
            if (size.Width > desWidth)
            {
                for (int i = 0; i < text.Length; i++)
                {
                    sb.Append(text[i]);
                    width = (int)MeasureString(sb.ToString()).Width;
                    if (width > desWidth)
                    {
                        sb.Remove(sb.Length - 1, 1);
                        break;
                    }
                }
                count = System.Math.Max(sb.Length, System.Math.Min(1, text.Length));
            }
            else
            {
                count = text.Length;
            }
            return count;
        }

        /// <summary>
        /// A single measuring block, created on first use and then reused, so the per-character
        /// loop does not build a new TextBlock at each step.
        /// </summary>
        TextBlock _measureBlock;
        private Size MeasureString(string text)
        {
            if (_measureBlock == null)
            {
                _measureBlock = GetTextBlock();
            }
            _measureBlock.Text = text;
            return new Size(_measureBlock.ActualWidth, _measureBlock.ActualHeight);
        }

        /// <summary>
        /// Half the number of space-sized cells in an area of Width by 512 pixels: 60 columns by 16
        /// rows gives 480.
        /// </summary>
        private int GetMaxTextSize()
        {
            Size wordSize = MeasureText(" ");
            int maxWidthCount = (int)(Width / wordSize.Width);
            int rows = (int)(512 / wordSize.Height);
            return (maxWidthCount * rows) / 2;
        }


        /// <summary>
        /// The number of rows of a space's height that fit in 512 pixels; 32-pixel rows give 16.
        /// </summary>
        private int GetMaxLineCount()
        {
            Size wordSize = MeasureText(" ");
            int maxWidthCount = (int)(Width / wordSize.Width);
            int rows = (int)(512 / wordSize.Height);
            return rows;
        }

        /// <summary>
        /// Copies the control's font, weight and Foreground, with wrapping on and no margin. It is
        /// used both for the shown blocks and for the shared measuring block.
        /// </summary>
        private TextBlock GetTextBlock()
        {
            TextBlock block = new TextBlock()
            {
                TextWrapping = TextWrapping.Wrap,
                FontSize = this.FontSize,
                FontFamily = this.FontFamily,
                FontWeight = this.FontWeight,
                Foreground = this.Foreground,
                Margin = new Thickness(0,0,0,0),
            };
            return block;
        }
        /// <summary>
        /// Same as GetTextBlock, but fixed to the control's Width so that the wrapped height
        /// matches the real column width.
        /// </summary>
        private TextBlock GetTextBlock1()
        {
            TextBlock block = new TextBlock()
            {
                TextWrapping = TextWrapping.Wrap,
                FontSize = this.FontSize,
                FontFamily = this.FontFamily,
                FontWeight = this.FontWeight,
                Foreground = this.Foreground,
                Margin = new Thickness(0, 0, 0, 0),
                Width = this.Width
            };
            return block;
        }

        /// <summary>
        /// Builds a new block on each call, unlike MeasureString(string), which reuses
        /// _measureBlock.
        /// </summary>
        private Size MeasureText(string value)
        {
            TextBlock block = GetTextBlockOnly();
            block.Text = value;
            return new Size(block.ActualWidth, block.ActualHeight);
        }

        /// <summary>
        /// No Foreground is set. MeasureText is its only caller, and it reads only sizes.
        /// </summary>
        private TextBlock GetTextBlockOnly()
        {
            TextBlock block = new TextBlock()
            {
                TextWrapping = TextWrapping.Wrap,
                FontSize = this.FontSize,
                FontFamily = this.FontFamily,
                FontWeight = this.FontWeight
            };
            return block;
        }
    }
}
