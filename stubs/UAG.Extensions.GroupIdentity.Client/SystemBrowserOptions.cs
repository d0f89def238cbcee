// Stand-in for the vendor package UAG.Extensions.GroupIdentity.Client (not served here): the browser options the login uses.
namespace UAG.Extensions.GroupIdentity.Client
{
    public class SystemBrowserOptions
    {
        public int? Port { get; set; }
        public string SuccessRedirectUri { get; set; }
        public string FailureRedirectUri { get; set; }
    }
}
