/*
 * Describes one bag line with a string-typed line number, order reference, SIC and quantity; its
 * AdditionalInfos and SerialNumbers lists start empty rather than null unless reassigned.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Services.Protocols;

namespace ElraRen.DataClasses
{
    public class BagLineItem
    {
        public string LineNumber { get; set; }

        public string OrderReferenceNumber { get; set; }

        public string SIC { get; set; }

        public string QuantityOrdered { get; set; }

        public List<AdditionalInfo> AdditionalInfos = new List<AdditionalInfo>();

        public List<string> SerialNumbers = new List<string>();
    }
}
