/*
 * Shape of the discover response that GeoLocation deserializes: an items array whose entries each
 * hold an address. Only label, countryCode, countryName, state and city are copied onward, while
 * county and district are deserialized but not read.
 */
namespace FENLAVIA.SharedLibraries.HereMap.Models
{
    public class GeoLocationResponse
    {
        public GeoLocationItemResponse[] items { get; set; }
    }

    public class GeoLocationItemResponse
    {
        public GeoLocationAddressResponse address { get; set; }
    }

    public class GeoLocationAddressResponse
    {
        public string label { get; set; }
        public string countryCode { get; set; }
        public string countryName { get; set; }
        /// <summary>
        /// State is what GeoLocation maps into GeoAddress.State.
        /// </summary>
        public string state { get; set; }
        public string county { get; set; }
        public string city { get; set; }
        public string district { get; set; }
    }
}
