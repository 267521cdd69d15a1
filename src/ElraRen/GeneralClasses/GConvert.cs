/*
 * Lenient conversion helpers: each wraps a System.Convert call and, instead of throwing, returns a
 * fallback of 0, false, "-" or a date in 1900. The year 1900 acts as an empty-date marker:
 * ToDateTime returns it for null or bad input, and the two display methods print "-" for any date
 * in that year. All methods are static and share no state.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace ElraRen.GeneralClasses
{
    public class GConvert
    {
        /// <summary>
        /// Null becomes 0 through Convert, and text such as "1.5" or "abc" or an out-of-range value
        /// also yields 0, so a real 0 cannot be told from a failure; a double 2.5 rounds to 2.
        /// </summary>
        public static int ToInt32(object objValue)
        {
            try
            {
                return Convert.ToInt32(objValue);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Any moment in year 1900 prints "-"; other dates print day, abbreviated month name,
        /// four-digit year and 24-hour time, with the month name taken from the current culture.
        /// </summary>
        public static string ToDisplayDateTime(object objValue)
        {

            try
            {
                if (objValue == null)
                    return "-";
                else
                    if (Convert.ToDateTime(objValue).Year.Equals(1900))
                    return "-";
                else
                    return Convert.ToDateTime(objValue).ToString("dd-MMM-yyyy HH:mm");
            }
            catch (Exception)
            {
                return "-";
            }

        }

        /// <summary>
        /// Same fallback rule as ToInt32, with the wider Int64 range.
        /// </summary>
        public static Int64 ToInt64(object objValue)
        {
            try
            {
                return Convert.ToInt64(objValue);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static double ToDouble(object objValue)
        {
            try
            {
                return Convert.ToDouble(objValue);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static decimal ToDecimal(object objValue)
        {

            decimal Value;

            try
            {
                Value = Convert.ToDecimal(objValue);
            }
            catch (Exception)
            {
                Value = 0;
            }

            return Value;

        }

        /// <summary>
        /// Convert.ToBoolean accepts only "True" or "False" text, in any case, or numbers; strings
        /// such as "1" or "yes" throw, so the method returns false.
        /// </summary>
        public static bool ToBoolean(object objValue)
        {
            try
            {
                return Convert.ToBoolean(objValue);
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Null or unparsable input gives the year-1900 value that the display methods render as
        /// "-".
        /// </summary>
        public static DateTime ToDateTime(object objValue)
        {
            try
            {
                if (objValue == null)
                    return Convert.ToDateTime("1/1/1900");
                else
                    return Convert.ToDateTime(objValue);
            }
            catch (Exception)
            {
                return Convert.ToDateTime("1/1/1900");
            }
        }

        /// <summary>
        /// Same logic as ToDisplayDateTime; a change to one is not carried over to the other.
        /// </summary>
        public static string DisplayDateTime(object objValue)
        {

            try
            {
                if (objValue == null)
                    return "-";
                else
                    if (Convert.ToDateTime(objValue).Year.Equals(1900))
                    return "-";
                else
                    return Convert.ToDateTime(objValue).ToString("dd-MMM-yyyy HH:mm");
            }
            catch (Exception)
            {
                return "-";
            }

        }


        /// <summary>
        /// Math.Round uses banker's rounding, so 2.5 with zero digits gives "2"; the text uses the
        /// current culture's decimal separator.
        /// </summary>
        public static string RoundDouble(object objValue, int digits)
        {



            try
            {

                // Null or unconvertible input gives "0". Otherwise, for example, 3.14159 with two
                // digits gives "3.14".
                if (objValue == null)

                    return "0";

                else

                    return Convert.ToString(Math.Round(ToDouble(objValue), digits));

            }
            catch (Exception)
            {
                return "0";
            }

        }

    }
}
