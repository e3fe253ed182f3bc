/*
 * Turns a digit string into a short count made of Chinese units, for play counts. Convert(object)
 * returns an empty string for null or empty input. Otherwise it passes the string to
 * ConvertIntegral, which splits the number by unit from 亿 down to 个 and keeps only the first two
 * non-zero groups.
 */
using System;
using System.Windows.Data;

namespace TalmeTra.Utility
{
    public class PlayNumConverter : IValueConverter
    {
        /// <summary>
        /// The divisors in this array and the unit names in chnText pair up by index, so both
        /// arrays must keep the same order and length.
        /// </summary>
        private readonly long[] chnNum = new long[] { 100000000, 10000, 1000, 100, 10, 1 };
        private readonly string[] chnText = new string[] { "亿", "万", "千", "百", "十", "个" };

        public string Convert( string strDigit )
        {
            System.Text.StringBuilder strChnDigit = new System.Text.StringBuilder();

            strChnDigit.Append( ConvertIntegral( strDigit ) );

            return strChnDigit.ToString();
        }

        protected string ConvertIntegral( string strIntegral )
        {
            System.Text.StringBuilder strChnDigit = new System.Text.StringBuilder();

            // The string must parse as a whole number; Int64.Parse throws on anything else.
            long value = Int64.Parse(strIntegral);

            long rate = 0;

            // The loop runs through the "个" group, so values below 10 give e.g. "5个".
            int len = chnNum.Length;
            int konglen = 0;
            for ( int i = 0; i < len; ++i )
            {
                // Example with 123456: the 亿 group gives 0. The 万 group gives 12, leaving 3456.
                // The 千 group gives 3, and then the loop stops, so the result is "12万3千". With
                // 100500 the groups give "10万" and then "5百", because zero groups are skipped.
                rate = value / chnNum[ i ];
                value -= rate * chnNum[ i ];
                if ( rate != 0 )
                {
                    // The 亿 and 万 groups can hold more than one digit. For example, 1234567890
                    // gives "12亿3456万".
                    strChnDigit.Append( rate.ToString() );
                    strChnDigit.Append( chnText[ i ] );
                    konglen++;
                }

                // Stopping after two non-zero groups drops the lower digits without rounding. An
                // input of "0" never appends anything, so it gives an empty string.
                if ( konglen >= 2 )
                    break;
            }

            return strChnDigit.ToString();
        }

        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            string digit = (string)value;

            if ( string.IsNullOrEmpty( digit ) )
                return string.Empty;

            string testChinese = Convert( digit );
            return testChinese;
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }
}
