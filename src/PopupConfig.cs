using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Contains configuration data for popup dialogs displayed throughout the application.
/// Supports both static (using factory methods) and dynamic (using direct assignment) configuration.
/// </summary>
public struct PopupConfig
{
    /// <summary>
    /// The type of popup to determine color and styling
    /// </summary>
    public PopupType Type;
    
    /// <summary>
    /// The main heading/title text of the popup
    /// </summary>
    public string Title;
    
    /// <summary>
    /// The primary message text displayed in the popup
    /// </summary>
    public string Message;
    
    /// <summary>
    /// Additional dynamic content (e.g., file paths, error details)
    /// </summary>
    public string DynamicContent;
    
    /// <summary>
    /// The text shown on the primary action button (e.g., "Export", "Try Again", "Open Folder")
    /// </summary>
    public string PrimaryButtonText;
    
    /// <summary>
    /// The text shown on the secondary action button (e.g., "Cancel", "Dismiss", "Logs")
    /// </summary>
    public string SecondaryButtonText;
    
    /// <summary>
    /// Whether to display the secondary button at all
    /// </summary>
    public bool ShowSecondaryButton;
    
    /// <summary>
    /// Whether the popup should automatically hide after primary button is clicked.
    /// Default is true for most popups, set to false for continuous interactions.
    /// </summary>
    public bool HideOnPrimaryAction;
    
    /// <summary>
    /// Action to execute when the primary button is clicked
    /// </summary>
    public Action OnPrimaryAction;
    
    /// <summary>
    /// Action to execute when the secondary button is clicked (or on dismiss)
    /// </summary>
    public Action OnDismiss;

    /// <summary>
    /// Creates a popup configuration for new version availability.
    /// </summary>
    public static PopupConfig NewVersionAvailable(string downloadUrl, string releaseNotes = null, bool isForced = false)
    {
        return new PopupConfig
        {
            Type = PopupType.NewVersionAvailable,
            Title = isForced ? "Update required" : "Update available",
            Message = isForced
                ? "A required update is available. Please download the latest version to continue using the app. Changes in latest version:"
                : "A newer version of the app is available. Changes in latest version:",
            DynamicContent = releaseNotes ?? string.Empty,
            PrimaryButtonText = "Download",
            SecondaryButtonText = "Dismiss",
            ShowSecondaryButton = !isForced,
            HideOnPrimaryAction = !isForced,
            OnPrimaryAction = () =>
            {
                Application.OpenURL(downloadUrl);
            },
            OnDismiss = null
        };
    }

    /// <summary>
    /// Creates a popup configuration for export required notification.
    /// </summary>
    public static PopupConfig ExportRequired(Action onExport)
    {
        return new PopupConfig
        {
            Type = PopupType.ExportRequired,
            Title = "Demo Media Player requires export",
            Message = "Export this video for smooth playback on the included Demo Media Player. Using third-party signage? Skip this step.\n\n Incompatible settings:",
            DynamicContent = string.Empty,
            PrimaryButtonText = "Export",
            SecondaryButtonText = "Dismiss",
            ShowSecondaryButton = true,
            HideOnPrimaryAction = true,
            OnPrimaryAction = onExport,
            OnDismiss = null
        };
    }

    /// <summary>
    /// Creates a popup configuration for successful export.
    /// </summary>
    public static PopupConfig ExportSuccess(string outputPath, Action onOpenFolderContaining, Action onClose)
    {
        return new PopupConfig
        {
            Type = PopupType.ExportSuccess,
            Title = "Export successful",
            Message = "Your video was exported successfully to:",
            DynamicContent = outputPath,
            PrimaryButtonText = "Open location",
            SecondaryButtonText = "Dismiss",
            ShowSecondaryButton = true,
            HideOnPrimaryAction = true,
            OnPrimaryAction = () =>
            {
                // Both actions must be non-null, or Invoke throws when the button is pressed.
                onOpenFolderContaining.Invoke();
                // The popup is already hidden by PopupManager before this runs, since
                // HideOnPrimaryAction is true; onClose resets the progress UI.
                onClose.Invoke();
            },
            OnDismiss = () => onClose.Invoke()
        };
    }

    /// <summary>
    /// Creates a popup configuration for export failure.
    /// </summary>
    public static PopupConfig ExportFailed(string errorMessage, Action onOpenLogs, Action onClose)
    {
        return new PopupConfig
        {
            Type = PopupType.ExportFailed,
            Title = "Export failed",
            Message = "An error occurred during export:",
            DynamicContent = errorMessage,
            PrimaryButtonText = "Open logs",
            SecondaryButtonText = "Dismiss",
            ShowSecondaryButton = true,
            HideOnPrimaryAction = true,
            OnPrimaryAction = () =>
            {
                // Both actions must be non-null, or Invoke throws when the button is pressed.
                onOpenLogs.Invoke();
                onClose.Invoke();
            },
            OnDismiss = () => onClose.Invoke()
        };
    }

    /// <summary>
    /// Creates a popup configuration for requesting analytics consent.
    /// </summary>
    public static PopupConfig AnalyticsConsent(Action onAccept, Action onDecline)
    {
        return new PopupConfig
        {
            Type = PopupType.AnalyticsConsent,
            Title = "Help improve this app",
            Message = "We collect anonymous usage data to improve the app experience. No personal information is collected.",
            DynamicContent = string.Empty,
            PrimaryButtonText = "Accept",
            SecondaryButtonText = "Decline",
            ShowSecondaryButton = true,
            HideOnPrimaryAction = true,
            OnPrimaryAction = onAccept,
            OnDismiss = onDecline
        };
    }
    
    private static void OpenFolderContaining(string filePath)
    {
        string folderPath = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(folderPath))
        {
            Application.OpenURL("file://" + folderPath);
        }
    }
    
    private static void OpenLogFolder()
    {
        string logFolder = Path.GetDirectoryName(Application.consoleLogPath);
        if (!string.IsNullOrEmpty(logFolder))
        {
            Application.OpenURL("file://" + logFolder);
        }
    }

    /// <summary>
    /// Creates a popup configuration for validation in progress.
    /// </summary>
    public static PopupConfig ValidationInProgress()
    {
        return new PopupConfig
        {
            Type = PopupType.ValidationInProgress,
            Title = "Checking Demo Media Player compatibility",
            Message = "Please wait while we analyze your video file...",
            DynamicContent = string.Empty,
            PrimaryButtonText = "Please wait...",
            SecondaryButtonText = string.Empty,
            ShowSecondaryButton = false,
            HideOnPrimaryAction = false,
            OnPrimaryAction = null,
            OnDismiss = null
        };
    }

    /// <summary>
    /// Creates a popup configuration for validation passed.
    /// </summary>
    public static PopupConfig ValidationPassed()
    {
        return new PopupConfig
        {
            Type = PopupType.ValidationPassed,
            Title = "Compatible with Demo Media Player",
            Message = "This video is ready for playback without conversion.",
            DynamicContent = string.Empty,
            PrimaryButtonText = "OK",
            SecondaryButtonText = string.Empty,
            ShowSecondaryButton = false,
            HideOnPrimaryAction = true,
            OnPrimaryAction = null,
            OnDismiss = null
        };
    }

    /// <summary>
    /// Creates a popup configuration for validation failed.
    /// </summary>
    public static PopupConfig ValidationFailed(string failureReason)
    {
        return new PopupConfig
        {
            Type = PopupType.ValidationFailed,
            Title = "Demo Media Player requires export",
            Message = "Export this video for smooth playback on the included Demo Media Player. Using third-party signage? Skip this step.\n\n Incompatible settings:",
            DynamicContent = failureReason,
            PrimaryButtonText = "OK",
            SecondaryButtonText = string.Empty,
            ShowSecondaryButton = false,
            HideOnPrimaryAction = true,
            OnPrimaryAction = null,
            OnDismiss = null
        };
    }
    
    /// <summary>
    /// Creates a simple informational popup with just an OK button.
    /// </summary>
    public static PopupConfig Info(string title, string message)
    {
        return new PopupConfig
        {
            Type = PopupType.ExportRequired,
            Title = title,
            Message = message,
            DynamicContent = string.Empty,
            PrimaryButtonText = "OK",
            SecondaryButtonText = string.Empty,
            ShowSecondaryButton = false,
            HideOnPrimaryAction = true,
            OnPrimaryAction = null,
            OnDismiss = null
        };
    }

    /// <summary>
    /// Creates a popup configuration for when the HLD Encoder executable is not found.
    /// </summary>
    public static PopupConfig EncoderNotFound()
    {
        return new PopupConfig
        {
            Type = PopupType.ExportFailed,
            Title = "HLD Encoder not found",
            Message = "The HLD Encoder executable could not be found. Please visit the website for installation help.",
            DynamicContent = string.Empty,
            PrimaryButtonText = "OK",
            SecondaryButtonText = string.Empty,
            ShowSecondaryButton = false,
            HideOnPrimaryAction = true,
            OnPrimaryAction = null,
            OnDismiss = null
        };
    }

    /// <summary>
    /// Cancel does nothing beyond hiding the popup, because OnDismiss is null.
    /// </summary>
    public static PopupConfig ExportPathDefaulted(string title, string message, Action onExport)
    {
        return new PopupConfig
        {
            Type = PopupType.ExportRequired,
            Title = title,
            Message = message,
            DynamicContent = string.Empty,
            PrimaryButtonText = "Export",
            SecondaryButtonText = "Cancel",
            ShowSecondaryButton = true,
            HideOnPrimaryAction = true,
            OnPrimaryAction = onExport,
            OnDismiss = null
        };
    }
}
