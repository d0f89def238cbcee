/*
 * Holds the client-credentials settings that GroupIdentityWithSecretProvider's file-based
 * constructor reads from JSON.
 */
namespace EngineeringSoftwareCommon.GroupIdentityClient
{
    public class RequestToken
    {
        public RequestToken() { }

        public string Scope { get; set; }
        public string Address { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }
}
