/*
 * SOAP header for incoming requests; the retry limit and requested date are plain strings that are
 * left unparsed here.
 */
using System.Web.Services.Protocols;

namespace ElraRen.DataClasses
{
    public class RequestHeader:SoapHeader
    {
        public string RequestedSystem { get; set; }
        public string RetryLimit { get; set; }
        public string RequestedDate { get; set; }
        public string TransactionID { get; set; }
    }
}
