/*
 * Per-entry detail of an ItemMaster: three string properties and no logic.
 */
using System.Web;
using System.Xml.Serialization;

namespace ElraRen.DataClasses
{
    public class ItemMasterDetails
    {
        public string SerialNumber { get; set; }
        public string ToStoreID { get; set; }
        public string ItemDetails { get; set; }
    }
}
