/*
 * Describes one item as plain string properties plus a list of ItemMasterDetails entries; it holds
 * data only, with no parsing or validation.
 */
using System.Collections.Generic;
using System.Web;
using System.Xml.Serialization;

namespace ElraRen.DataClasses
{
    public class ItemMaster
    {
        public string SKU { get; set; }
        public string Description { get; set; }
        public string HSCode { get; set; }
        public string UPC { get; set; }
        /// <summary>
        /// SerialCount and SerialLength are kept as strings, and nothing here parses them.
        /// </summary>
        public string SerialCount { get; set; }
        public string SerialLength { get; set; }
        public string Group { get; set; }
        public string SubGroup { get; set; }
        /// <summary>
        /// Has no initializer, so it is null until a caller assigns it.
        /// </summary>
        public List<ItemMasterDetails> ItemMasterDataDetails { get; set; }
    }
}
