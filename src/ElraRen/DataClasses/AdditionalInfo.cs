/*
 * Name/value pair of two strings, with no behaviour beyond auto-properties.
 */
using System.Web;
using System.Xml.Serialization;

namespace ElraRen.DataClasses
{
    public class AdditionalInfo
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
