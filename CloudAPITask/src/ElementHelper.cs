/*
 * Static helpers that read a named child of an XElement and convert its text to a string, int,
 * long or date, returning a default instead of throwing when the child is absent.
 */
using System;
using System.Xml.Linq;

namespace CloudAPI_Task
{
    public class ElementHelper
    {
        public static Int64 getChildNodeInt64Value(XElement element, XName name)
        {
            string value = getChildNodeValue(element, name);
            if (!String.IsNullOrEmpty(value))
            {
                // Empty or absent text gives 0, but non-numeric text such as "12a" still throws
                // FormatException, and values beyond the Int64 range throw OverflowException.
                return Convert.ToInt64(value);
            }
            return 0;
        }

        public static int getChildNodeIntValue(XElement element, XName name)
        {
            string value = getChildNodeValue(element, name);
            if (!String.IsNullOrEmpty(value))
            {
                return Int32.Parse(value);
            }
            return 0;
        }

        public static DateTime getChildNodeDateValue(XElement element, XName name)
        {
            string value = getChildNodeValue(element, name);
            // Absent or unparsable text returns the current time at the moment of the call.
            DateTime date = DateTime.Now;
            DateTime parsed;
            if (!String.IsNullOrEmpty(value) && DateTime.TryParse(value, out parsed))
            {
                date = parsed;
            }
            return date;
        }

        public static string getChildNodeValue(XElement element, XName name)
        {
            string value = String.Empty;
            // A null element, a null name or a missing child all give String.Empty rather than
            // null.
            if (null == element || null == name)
            {
                return value;
            }

            XElement child = element.Element(name);
            if (null != child)
            {
                value = child.Value;
            }
            return value;
        }
    }
}
