namespace FENLAVIA.SharedLibraries.HereMap.Models
{
    /// <summary>
    /// Field names match the token endpoint's JSON; GetToken stores expires_in as the token's
    /// expiry.
    /// </summary>
    public class TokenResponse
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
    }
}
