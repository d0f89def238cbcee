namespace Installer.Client.Core.ProgressReporting;

public class InstallReportingAction
{
    #region Fields

    private InstallReport _previousReport;
    private int _progressEndValue;
    private int _progressStartValue;

    #endregion

    #region C'tor

    public InstallReportingAction(Action<InstallReport> action)
    {
        Action = action;
        SetPercentages(0, 100);
    }

    public InstallReportingAction(Action<InstallReport> action, int progressStartValue, int progressEndValue)
    {
        Action = action;
        SetPercentages(progressStartValue, progressEndValue);
    }

    #endregion

    #region Properties

    public Action<InstallReport> Action { get; set; }

    public int ProgressStartValue => _progressStartValue;
    public int ProgressEndValue => _progressEndValue;

    #endregion

    public void SetPercentages(int progressStartValue, int progressEndValue)
    {
        if (progressStartValue < 0)
        {
            throw new ArgumentException("Start percentage value needs to be greater then 0");
        }

        if (progressEndValue > 100)
        {
            throw new ArgumentException("End percentage value has to be smaller than 100");
        }

        if (progressStartValue > progressEndValue)
        {
            throw new ArgumentException("End percentage value has to be greater than start percentage value.");
        }


        _progressStartValue = progressStartValue;
        _progressEndValue = progressEndValue;
    }

    public void Report(int fileCount, int fileAmount, string info)
    {
        var report = new InstallReport(CalculateProgress(fileCount, fileAmount), info);
        if (!report.Equals(_previousReport))
        {
            Action(report);
            _previousReport = report;
        }
    }

    private int CalculateProgress(int count, int totalAmount)
    {
        if (totalAmount <= 0)
        {
            return _progressEndValue;
        }

        return _progressStartValue + int.Parse(Math.Truncate((decimal)count / totalAmount * (_progressEndValue - (decimal)_progressStartValue)).ToString());
    }
}
