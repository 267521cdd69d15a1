/*
 * SOAP header subclass that carries just a TransactionID string value.
 */
using System.Web.Services.Protocols;

namespace ElraRen.DataClasses
{
    public class MaterialMasterOrderResponseHeader: SoapHeader
    {
        public string TransactionID { get; set; }
    }
}
