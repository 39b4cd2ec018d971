/// <summary>
/// The kind of popup, which determines its color and styling.
/// </summary>
public enum PopupType
{
    NewVersionAvailable,
    ExportRequired,
    ExportSuccess,
    ExportFailed,
    AnalyticsConsent,
    ValidationInProgress,
    ValidationPassed,
    ValidationFailed,
}
