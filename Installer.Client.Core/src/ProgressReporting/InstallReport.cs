namespace Installer.Client.Core.ProgressReporting;

public class InstallReport : IEquatable<InstallReport>
{
    public InstallReport(int percentage)
    {
        Percentage = percentage;
    }

    public InstallReport(int percentage, string info)
    {
        Percentage = percentage;
        Info = info ?? throw new ArgumentNullException(nameof(info));
    }

    public string Info { get; set; }
    public int Percentage { get; set; }

    public override bool Equals(object? obj)
    {
        return Equals(obj as InstallReport);
    }

    public bool Equals(InstallReport? other)
    {
        return other != null &&
               Info == other.Info &&
               Percentage == other.Percentage;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Info, Percentage);
    }
}
