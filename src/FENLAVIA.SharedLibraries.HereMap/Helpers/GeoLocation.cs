/*
 * Turns a latitude and longitude into a GeoAddress by calling the configured discover URL with the
 * API key, then copying the first result's address fields.
 */
using FENLAVIA.SharedLibraries.HereMap.Models;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace FENLAVIA.SharedLibraries.HereMap.Helpers
{
    public class GeoLocation
    {
        #region Public APIs
        /// <summary>
        /// Get location details for gived latitude and longitude
        /// </summary>
        /// <param name="lat">latitude</param>
        /// <param name="lng">longitude</param>
        /// <returns></returns>
        public async Task<GeoAddress> GetLocation(float lat, float lng)
        {
            string url = CommonHelper.GeocodingDiscoverUrl;
            string apiKey = CommonHelper.ApiKey;
            if (string.IsNullOrEmpty(apiKey))
            {
                throw new Exception("Api Key is not provided.");
            }
            if (string.IsNullOrEmpty(url))
            {
                throw new Exception("Geocoding Discover Url is not provided.");
            }
            // InvariantCulture keeps a dot as the decimal separator, so 52.5 and 13.4 become
            // "52.5,13.4" even where the current culture writes decimal commas.
            string geoCode = string.Format(CultureInfo.InvariantCulture, "{0},{1}", lat, lng);
            // The same coordinate string is sent as both the at position and the q search text;
            // the values are inserted without URL escaping.
            url = string.Format("{0}?apiKey={1}&at={2}&q={3}&lang=eng-US", url, apiKey, geoCode, geoCode);
            var responseData = await CommonHelper.GetAsync(url);
            if (!string.IsNullOrEmpty(responseData))
            {
                var response = JsonConvert.DeserializeObject<GeoLocationResponse>(responseData);
                // Only the first item is used; a null response or a null or empty items array
                // falls through to the end.
                if (response != null && response.items != null && response.items.Length > 0)
                    return new GeoAddress()
                    {
                        CountryCode = response.items[0].address.countryCode,
                        CountryName = response.items[0].address.countryName,
                        City = response.items[0].address.city,
                        State = response.items[0].address.state,
                        LocationAddress = response.items[0].address.label,
                    };
            }
            // An empty body or no items yields a GeoAddress with every field null, not a null
            // reference.
            return new GeoAddress();
        }
        #endregion
    }
}
