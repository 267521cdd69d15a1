/*
 * Wraps the HTTP calls to the map services and reads their settings from the application's
 * appSettings. Every setting property reads ConfigurationManager on each access, so a token or
 * expiry written by UpdateConfigurationSettings and refreshed is seen on the next read. The
 * request methods differ by authentication: a bearer token header, an API key that must already be
 * in the URL, or Basic credentials with extra headers. Each one creates and disposes its own
 * HttpClient and forces TLS 1.2 for the whole process. Each returns the response body on a success
 * status and String.Empty on any other status.
 */
using FENLAVIA.SharedLibraries.HereMap.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace FENLAVIA.SharedLibraries.HereMap.Helpers
{
    public class CommonHelper
    {

        public static string ApiKey { get { return ConfigurationManager.AppSettings["HereMap.ApiKey"]; } }
        public static string ClientId { get { return ConfigurationManager.AppSettings["HereMap.ClientId"]; } }
        public static string SeceretKey { get { return ConfigurationManager.AppSettings["HereMap.SeceretKey"]; } }
        public static string SeceretValue { get { return ConfigurationManager.AppSettings["HereMap.SeceretValue"]; } }
        public static string OAuthUrl { get { return ConfigurationManager.AppSettings["HereMap.OAuthUrl"]; } }
        /// <summary>
        /// Reads the key that OAuthToken.GetToken writes after fetching a token, so this value
        /// changes at run time.
        /// </summary>
        public static string BearerToken { get { return ConfigurationManager.AppSettings["HereMap.Token"]; } }
        /// <summary>
        /// When the stored token expires, in UTC; DateTime.MinValue when no expiry is stored.
        /// </summary>
        public static DateTime BearerTokenExpiry
        {
            get
            {
                DateTime expiry;
                // Parses the round-trip "o" string that GetToken writes, and AdjustToUniversal
                // keeps the result in UTC. A missing or malformed value gives MinValue, which is
                // earlier than any UtcNow, so GetToken requests a new token.
                return DateTime.TryParse(ConfigurationManager.AppSettings["HereMap.TokenExpiry"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out expiry) ? expiry : DateTime.MinValue;
            }
        }
        public static string MatrixRoutingUrl { get { return ConfigurationManager.AppSettings["HereMap.MatrixRoutingUrl"]; } }
        public static string GeocodingDiscoverUrl { get { return ConfigurationManager.AppSettings["HereMap.Geocoding.DiscoverUrl"]; } }
        public static string MatrixRoutingStatusUrl { get { return ConfigurationManager.AppSettings["HereMap.MatrixRoutingStatusUrl"]; } }



        /// <summary>
        /// Sends the JSON body with a Bearer header built from the given token; a null or empty
        /// token or URL throws before any request is made.
        /// </summary>
        public static async Task<string> PostAsync(string token, string url, string serializedJson)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new Exception("Berear token must be given for fetching the routing matrix.");
            }
            if (string.IsNullOrEmpty(url))
            {
                throw new Exception("Url must be given for fetching the routing matrix.");
            }
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                httpClient.DefaultRequestHeaders.Add("Connection", "Keep-Alive");
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                var content = new StringContent(serializedJson, Encoding.UTF8, "application/json");
                // Assigning ServicePointManager.SecurityProtocol changes the protocol for every
                // later connection in the process, not just this client.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var response = await httpClient.PostAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    return jsonResponse;
                }
            }
            // A non-success status falls through to here, so callers get String.Empty rather than
            // an exception and never see the status code.
            return String.Empty;
        }
        /// <summary>
        /// Sends the JSON body without an Authorization header and relies on the API key carried in
        /// the URL.
        /// </summary>
        public static async Task<string> PostAsync(string url, string serializedJson)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new Exception("Url must be given for fetching the routing matrix.");
            }
            // The check is a case-insensitive substring match, so "?apiKey=" followed by a key
            // passes, as would any URL merely containing that text; the key itself is not
            // validated.
            if (!url.ToLower().Contains("apikey"))
            {
                throw new Exception("Url must contain Api Key for fetching the routing matrix.");
            }
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                var content = new StringContent(serializedJson, Encoding.UTF8, "application/json");
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var response = httpClient.PostAsync(url, content).Result;
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    return jsonResponse;
                }
            }
            return String.Empty;
        }
        /// <summary>
        /// Issues a GET with the same bearer, keep-alive and JSON accept headers as the bearer
        /// PostAsync.
        /// </summary>
        public static async Task<string> GetAsync(string token, Uri url)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new Exception("Berear token must be given for fetching the routing matrix.");
            }
            using (var httpClient = new HttpClient())
            {
                try
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    httpClient.DefaultRequestHeaders.Add("Connection", "Keep-Alive");
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    var response = await httpClient.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonResponse = await response.Content.ReadAsStringAsync();
                        return jsonResponse;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including an HttpRequestException, is rethrown as a plain
                    // Exception with only the original message, so callers cannot catch by type or
                    // reach the inner exception.
                    throw new Exception(ex.Message);
                }
            }
            return String.Empty;
        }
        /// <summary>
        /// API-key GET used by GeoLocation and the matrix status lookup; it applies the same
        /// empty-URL and key-substring checks as the API-key PostAsync.
        /// </summary>
        public static async Task<string> GetAsync(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new Exception("Url must be given for fetching the routing matrix.");
            }
            if (!url.ToLower().Contains("apikey"))
            {
                throw new Exception("Url must contain Api Key for fetching the routing matrix.");
            }
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var response = httpClient.GetAsync(url).Result;
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    return jsonResponse;
                }
            }
            return String.Empty;
        }


        /// <summary>
        /// Sends the JSON body with Basic authentication: "user:password" is UTF-8 encoded and then
        /// Base64 encoded, so user "a" with password "b" gives the header "Basic YTpi".
        /// </summary>
        public static async Task<string> PostAsync(string userName, string password, string url, List<KeyValuePair<string, string>> headers, string serializedJson)
        {
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                throw new Exception("Basic Auth - User name or password required.");
            }

            if (string.IsNullOrEmpty(url))
            {
                throw new Exception("Url must be given for fetching the routing matrix.");
            }
            using (var httpClient = new HttpClient())
            {
                var authToken = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", userName, password)));
                httpClient.DefaultRequestHeaders.Add("Authorization", "Basic " + authToken);
                httpClient.DefaultRequestHeaders.Add("Connection", "Keep-Alive");
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                if (headers != null && headers.Count > 0)
                {
                    // Extra headers go onto DefaultRequestHeaders after the fixed ones, and
                    // content headers such as Content-Type are rejected by this collection and
                    // throw. A null or empty list skips the loop.
                    foreach (var header in headers)
                    {
                        httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                    }
                }
                var content = new StringContent(serializedJson, Encoding.UTF8, "application/json");
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var response = await httpClient.PostAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    return jsonResponse;
                }
            }
            return String.Empty;
        }
    }
}
