using System.Net;

namespace Installer.Client.Core.Extensions;

public static class StringExtension
{
    public static bool IsValidUri(this string uri)
    {
        if (Uri.TryCreate(uri, UriKind.Absolute, out var uriResult))
        {
            using var client = new HttpClient();
            try
            {
                using var response = client.GetAsync(uriResult).Result;
                var statusCode = response.StatusCode;
                return statusCode == HttpStatusCode.OK || statusCode == HttpStatusCode.Accepted;
            }
            catch
            {
                return false;
            }
        }

        return false;
    }
}
