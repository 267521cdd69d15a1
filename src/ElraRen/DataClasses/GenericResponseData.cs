/*
 * Request shapes for shipment status and acknowledgement queries, plus a SOAP response header for
 * status. Every value is a string, including StatusEntryDate and IsUpdateAllowed, so date and flag
 * formats are neither parsed nor checked here.
 */
using System.Web.Services.Protocols;

namespace ElraRen.DataClasses
{
    public class ShipmentStatusRequestData
    {
        public string OrderNumber { set; get; }
        public string ClientReferenceID { set; get; }
        public string LPRefNumber { set; get; }
        public string LPID { set; get; }
    }
    public class ShipmentAcknowledgementStatusRequestData
    {
        public string OrderNumber { set; get; }
    }
    public class ShipmentStatusResponseHeader : SoapHeader
    {
        public string TransactionID { set; get; }
        public string OrderNumber { set; get; }
        public string LPRefNumber { set; get; }
        public string Status{set;get;}
        public string StatusEntryDate { set; get; }
        public string IsUpdateAllowed { set; get; }
    }
}
