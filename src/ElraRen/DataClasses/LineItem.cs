/*
 * One order line held entirely as strings, including numeric-looking fields and a launch
 * date-time; nothing here parses or validates them.
 */
using System.Web;
using System.Xml.Serialization;

namespace ElraRen.DataClasses
{
    public class LineItem
    {
        public string LineNumber { get; set; }
        public string SIC { get; set; }
        /// <summary>
        /// Quantity and cost stay strings, so any arithmetic needs a conversion outside this class.
        /// </summary>
        public string QuantityOrdered { get; set; }
        public string UnitCost { get; set; }
        public string SourceStoreCode { get; set; }
        public string DestinationStoreCode { get; set; }
        public string Description { get; set; }
        public string TONumber { get; set; }
        public string OrderCode { get; set; }
        public string WincashTOReference { get; set; }
        public string BasketItemID { get; set; }
        public string MSISDN { get; set; }
        public string PreOrderLaunchDatetime { get; set; }

    }
}
