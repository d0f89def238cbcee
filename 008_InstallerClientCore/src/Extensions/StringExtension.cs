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
                var statusCode = client.GetAsync(uriResult).Result.StatusCode;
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
