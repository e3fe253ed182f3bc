/*
 * Turns a bound CurrentChannel into one display line of the form type/area/year, using a
 * placeholder label for each part that is null or empty. Converting back is not supported.
 */
using System;
using System.Windows.Data;
using TalmeTra.Model;
namespace TalmeTra.Utility
{
    public class CategoryTextConverter : IValueConverter
    {
        #region IValueConverter 成员


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            CurrentChannel model = (CurrentChannel)value;
            string strType = model.Type;
            if (string.IsNullOrEmpty(strType))
            {
                strType = "类型";
            }
            string strArea = model.Area;
            if (string.IsNullOrEmpty(strArea))
            {
                strArea = "产地";
            }
            string strYear = model.Year;
            if (string.IsNullOrEmpty(strYear))
            {
                strYear = "年份";
            }
            // Example: Type "Action", an empty Area and Year "2012" give "Action/产地/2012".
            string result = strType + "/" + strArea + "/" + strYear;

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
