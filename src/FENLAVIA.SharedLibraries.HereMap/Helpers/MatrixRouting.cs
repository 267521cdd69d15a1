/*
 * Requests a routing cost matrix for a set of origins and destinations, and its status, from URLs
 * held in configuration. Each method serializes the MatrixRequest to JSON, posts or gets it
 * through CommonHelper, and deserializes the body into MatrixResponse. The methods differ in
 * authentication: a caller's bearer token, a token refreshed through the shared OAuthToken, or the
 * configured API key. They also differ in whether they append async=false or async=true.
 */
using FENLAVIA.SharedLibraries.HereMap.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace FENLAVIA.SharedLibraries.HereMap.Helpers
{
    public class MatrixRouting
    {
        /// <summary>
        /// Created with the instance, so the OAuth settings are copied from configuration once,
        /// when this MatrixRouting is built.
        /// </summary>
        private OAuthToken Oauth = new OAuthToken();

        /// <summary>
        /// Find cost matrix for multiple waypoints(Destination or Source)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<MatrixResponse> GetRoutingMatrix(string token, MatrixRequest request)
        {
            // The caller's token is used as given; nothing in this overload refreshes it.
            string url = CommonHelper.MatrixRoutingUrl;
            if (string.IsNullOrEmpty(url))
            {
                throw new Exception("Routing Matrix Url is not provided.");
            }
            // The query string is appended with "?", so the configured URL is expected to carry no
            // query of its own.
            url = string.Format("{0}{1}", url, "?async=false");
            string serializedData = JsonConvert.SerializeObject(request);
            var responseData = await CommonHelper.PostAsync(token, url, serializedData);
            return JsonConvert.DeserializeObject<MatrixResponse>(responseData);
        }

        /// <summary>
        /// Find cost matrix for multiple waypoints(Destination or Source)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<MatrixResponse> GetRoutingMatrixWithToken(MatrixRequest request)
        {
            string Url = CommonHelper.MatrixRoutingUrl;
            if (string.IsNullOrEmpty(Url))
            {
                throw new Exception("Routing Matrix Url is not provided.");
            }

            // This call must run before the token is read on the next lines. It writes a fresh
            // token and expiry into configuration when the stored one is missing or expired. Its
            // return value is ignored because the token is read back through
            // CommonHelper.BearerToken.
            await Oauth.GetToken();
            Url = string.Format("{0}{1}", Url, "?async=true");
            string serializedData = JsonConvert.SerializeObject(request);
            var responseData = await CommonHelper.PostAsync(CommonHelper.BearerToken, Url, serializedData);
            return JsonConvert.DeserializeObject<MatrixResponse>(responseData);
        }

        /// <summary>
        /// Find cost matrix for multiple waypoints(Destination or Source)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<MatrixResponse> GetRoutingMatrix(MatrixRequest request)
        {

            string apiKey = CommonHelper.ApiKey;
            if (string.IsNullOrEmpty(apiKey))
            {
                throw new Exception("Api Key is not provided.");
            }
            string url = CommonHelper.MatrixRoutingUrl;
            if (string.IsNullOrEmpty(url))
            {
                throw new Exception("Routing Matrix Url is not provided.");
            }
            // The key goes in the query string, which also satisfies the "apikey" check in
            // CommonHelper.PostAsync.
            url = string.Format("{0}?async=false&apiKey={1}", url, apiKey);
            string serializedData = JsonConvert.SerializeObject(request);
            var responseData = await CommonHelper.PostAsync(url, serializedData);
            return JsonConvert.DeserializeObject<MatrixResponse>(responseData);
        }

        /// <summary>
        /// Find cost matrix for multiple waypoints(Destination or Source)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<MatrixResponse> GetRoutingMatrixAsync(MatrixRequest request)
        {

            string apiKey = CommonHelper.ApiKey;
            if (string.IsNullOrEmpty(apiKey))
            {
                throw new Exception("Api Key is not provided.");
            }
            string url = CommonHelper.MatrixRoutingUrl;
            if (string.IsNullOrEmpty(url))
            {
                throw new Exception("Routing Matrix Url is not provided.");
            }
            // Identical to the synchronous API-key call except for async=true.
            url = string.Format("{0}?async=true&apiKey={1}", url, apiKey);
            string serializedData = JsonConvert.SerializeObject(request);
            var responseData = await CommonHelper.PostAsync(url, serializedData);
            return JsonConvert.DeserializeObject<MatrixResponse>(responseData);
        }
        /// <summary>
        /// Get status for cost matrix for multiple waypoints(Destination or Source)
        /// </summary>
        /// <param name="matrixId"></param>
        /// <returns></returns>
        public async Task<MatrixResponse> GetRoutingMatrixStatus(string matrixId)
        {
            string apiKey = CommonHelper.ApiKey;

            if (string.IsNullOrEmpty(apiKey))
            {
                throw new Exception("Api Key is not provided.");
            }
            string url = CommonHelper.MatrixRoutingStatusUrl;
            if (string.IsNullOrEmpty(url))
            {
                throw new Exception("Routing Matrix Url is not provided.");
            }
            // The status URL is a template holding the literal text {matrixId}. A template ending
            // in "/{matrixId}/status" with id "abc" becomes ".../abc/status", and then "?apiKey="
            // and the key are appended.
            url = url.Replace("{matrixId}", matrixId);
            url = string.Format("{0}?apiKey={1}", url, apiKey);
            var responseData = await CommonHelper.GetAsync(url);
            return JsonConvert.DeserializeObject<MatrixResponse>(responseData);
        }

        /// <summary>
        /// Takes a complete URL and sends no API key, only the refreshed bearer token; new Uri
        /// throws if the string is null or not an absolute URI.
        /// </summary>
        public async Task<MatrixResponse> GetRoutingMatrixStatusWithToken(string Url)
        {
            await Oauth.GetToken();
            var responseData = await CommonHelper.GetAsync(CommonHelper.BearerToken, new Uri(Url));
            return JsonConvert.DeserializeObject<MatrixResponse>(responseData);
        }
    }
}
