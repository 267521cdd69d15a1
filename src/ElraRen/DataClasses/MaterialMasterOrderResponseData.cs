/*
 * Result of an order call: transaction ID, status, and error code and description, all as strings.
 */
using System.Web;
using System.Xml.Serialization;

namespace ElraRen.DataClasses
{
    public class MaterialMasterOrderResponseData
    {
        public string TransactionID { get; set; }
        public string Status { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
    }
}
