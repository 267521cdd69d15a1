/*
 * Flat record of shipment-confirmation fields, all strings and with no behaviour, pairing order
 * identifiers and references with a status.
 */
using System.Web;
using System.Xml.Serialization;

namespace ElraRen.DataClasses
{
    public class ShipmentConfirmationResponseData
    {
        public string OrderUno { get; set; }
        public string RequestedSystem { get; set; }
        public string OrderNumber { get; set; }
        public string DemandSequenceID { get; set; }
        public string ClientReferenceID { get; set; }
        public string LPRefNumber { get; set; }
        public string LPID { get; set; }
        /// <summary>
        /// A string here, unlike the Boolean Status of ShipmentConfirmationUpdateResponseData.
        /// </summary>
        public string Status { get; set; }
        public string OrderInitiator { get; set; }
        public string CollectionId { get; set; }
    }
}
