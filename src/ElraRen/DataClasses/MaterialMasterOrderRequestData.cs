/*
 * Container for ItemMaster entries; the list field starts empty, not null.
 */
using System.Collections.Generic;
using System.Web;
using System.Xml.Serialization;

namespace ElraRen.DataClasses
{
    public class MaterialMasterOrderRequestData
    {
        public List<ItemMaster> ItemMasters = new List<ItemMaster>();
    }
}
