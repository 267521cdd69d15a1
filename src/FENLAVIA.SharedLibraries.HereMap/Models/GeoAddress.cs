/*
 * Address fields that GeoLocation.GetLocation fills from the first discover result; each stays
 * null when nothing is found.
 */
namespace FENLAVIA.SharedLibraries.HereMap.Models
{
    public class GeoAddress
    {
        public string LocationAddress { get; set; }
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public string City { get; set; }
        public string State { get; set; }
    }
}
