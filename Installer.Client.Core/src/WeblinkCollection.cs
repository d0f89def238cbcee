namespace Installer.Client.Core;

public class WeblinkCollection
{
    public WeblinkCollection(string faqHyperlink, string newsHyperlink, string downloadAppLink)
    {
        FaqHyperlink = faqHyperlink;
        NewsHyperlink = newsHyperlink;
        DownloadAppLink = downloadAppLink;
    }

    public string FaqHyperlink { get; set; }

    public string NewsHyperlink { get; set; }

    public string DownloadAppLink { get; set; }
}
