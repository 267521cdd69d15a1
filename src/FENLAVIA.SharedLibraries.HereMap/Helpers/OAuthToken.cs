/*
 * Obtains an access token by posting a client_credentials grant signed with OAuth 1.0 HMAC-SHA256,
 * then persists the token and its expiry to the application's configuration. The constructor
 * copies the key, secret and URL from configuration. GetToken first checks the stored token and
 * expiry, and signs a new request only when the token is missing or expired.
 */
using FENLAVIA.SharedLibraries.HereMap.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace FENLAVIA.SharedLibraries.HereMap.Helpers
{
    public class OAuthToken
    {
        private TokenResponse Token;
        public string AccessKey { get; set; }
        public string Secret { get; set; }
        public string ClientId { get; set; }
        public string BearerToken { get; set; }
        public string OAuthUrl { get; set; }
        private Random random = new Random();

        public OAuthToken()
        {
            AccessKey = CommonHelper.SeceretKey;
            Secret = CommonHelper.SeceretValue;
            ClientId = CommonHelper.ClientId;
            BearerToken = CommonHelper.BearerToken;
            OAuthUrl = CommonHelper.OAuthUrl;
        }


        /// <summary>
        /// Get Token for Access Key and Secret Key
        /// </summary>
        /// <returns></returns>
        public async Task<TokenResponse> GetToken()
        {
            if (string.IsNullOrEmpty(AccessKey))
            {
                throw new Exception("Access Key is required.");
            }
            if (string.IsNullOrEmpty(Secret))
            {
                throw new Exception("Secret Key is required.");
            }
            if (string.IsNullOrEmpty(OAuthUrl))
            {
                throw new Exception("OAuthUrl is required.");
            }
            // While the token stored in configuration has not expired this returns null and
            // requests no new one.
            if (!string.IsNullOrEmpty(CommonHelper.BearerToken) && CommonHelper.BearerTokenExpiry > DateTime.UtcNow)
            {
                return null;
            }
            var nonce = GenerateNonce();
            var timeStamp = GenerateTimeStamp();
            // The parameters are written already in alphabetical order by name, which the
            // signature base string requires; keep that order if a parameter is added.
            string baseString = "grant_type=client_credentials&oauth_consumer_key=" + AccessKey + "&oauth_nonce=" + nonce + "&oauth_signature_method=HMAC-SHA256&oauth_timestamp=" + timeStamp + "&oauth_version=1.0";
            List<string> keyValues = new List<string>();
            foreach (var key in baseString.Split('&').ToList())
            {
                // Each name=value pair is escaped as a whole, so "=" becomes %3D; for example,
                // "oauth_version=1.0" becomes "oauth_version%3D1.0". Only the text between the
                // first and second "=" is kept as the value.
                keyValues.Add(Uri.EscapeDataString(key.Split('=')[0] + "=" + key.Split('=')[1].Trim()));
            }
            // Joining with the escaped "&" (%26) gives the encoded parameter string that forms the
            // third part of the base string.
            string parameters = string.Join(Uri.EscapeDataString("&"), keyValues.ToArray());
            string signature_base_string = string.Format("POST&{0}&{1}", Uri.EscapeDataString(OAuthUrl), parameters);
            // The signing key is the escaped secret followed by "&" with nothing after it, because
            // this flow has no token secret.
            string oauth_signature = CreateToken(signature_base_string, Uri.EscapeDataString(Secret) + "&");
            // The Base64 signature is escaped again inside the header because it may contain "+",
            // "/" and "=".
            string authorizationHeader = "OAuth oauth_consumer_key=\"" + AccessKey + "\"" +
                ",oauth_signature_method=\"HMAC-SHA256\"" +
                ",oauth_timestamp=\"" + timeStamp + "\"" +
                ",oauth_nonce=\"" + nonce + "\",oauth_version=\"1.0\"" +
                ",oauth_signature=\"" + Uri.EscapeDataString(oauth_signature) + "\"";

            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", authorizationHeader);
                var response = await httpClient.PostAsync(OAuthUrl, new StringContent(string.Format("grant_type={0}",
                  Uri.EscapeDataString("client_credentials")), Encoding.UTF8, "application/x-www-form-urlencoded"));
                var responseString = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    // The body is read before the status check, but the thrown message carries
                    // only the numeric status.
                    throw new Exception("Token request failed with status " + (int)response.StatusCode + ".");
                }
                Token = JsonConvert.DeserializeObject<TokenResponse>(responseString);
                UpdateConfigurationSettings.AddUpdateAppSettings("HereMap.Token", Token.access_token);
                // Writing the expiry as a round-trip UTC string lets BearerTokenExpiry parse it
                // back; an expires_in of 3600 stores the current UTC time plus one hour.
                UpdateConfigurationSettings.AddUpdateAppSettings("HereMap.TokenExpiry", DateTime.UtcNow.AddSeconds(Token.expires_in).ToString("o", CultureInfo.InvariantCulture));
            }
            return Token;
        }

        private string GenerateNonce()
        {
            // The upper bound of Random.Next is exclusive, so nonces run from 123400 to 9999998;
            // one Random per instance supplies them.
            return random.Next(123400, 9999999).ToString();
        }

        private string GenerateTimeStamp()
        {
            // Gives seconds since the Unix epoch, with Convert.ToInt64 rounding the fractional
            // part to the nearest whole second.
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }

        private string CreateToken(string message, string secret)
        {
            secret = secret ?? "";
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] keyByte = encoding.GetBytes(secret);
            byte[] messageBytes = encoding.GetBytes(message);
            using (var hmacsha256 = new HMACSHA256(keyByte))
            {
                byte[] hashmessage = hmacsha256.ComputeHash(messageBytes);
                return Convert.ToBase64String(hashmessage);
            }
        }
    }
}
