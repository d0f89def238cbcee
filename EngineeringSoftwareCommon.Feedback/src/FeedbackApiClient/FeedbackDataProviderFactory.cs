/*
 * Lets the generic API data-provider factory build FeedbackApiClient instances for a given server
 * URL and HttpClient; the base class receives the URL and the token provider.
 */
using EngineeringSoftwareCommon.ApiClient;
using EngineeringSoftwareCommon.GroupIdentityClient;
using System.Net.Http;

namespace EngineeringSoftwareCommon.Feedback.FeedbackApiClient
{
    public class FeedbackDataProviderFactory : ApiDataProviderFactory<FeedbackApiClient>
    {
        public FeedbackDataProviderFactory(string serverUrl, IAccessTokenProvider identityProvider) : base(serverUrl, identityProvider)
        {
        }

        public override FeedbackApiClient CreateClient(string serverUrl, HttpClient httpClient)
        {
            return new FeedbackApiClient(serverUrl, httpClient);
        }
    }
}
