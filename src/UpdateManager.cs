using System;
using Unity.Services.RemoteConfig;
using UnityEngine;

/// <summary>
/// Manages application update checks using Unity Remote Config.
/// Checks remote version info on first app load and triggers update popups if needed.
/// </summary>
public class UpdateManager : MonoBehaviour
{
    /// <summary>
    /// Single instance: any later copy destroys its own GameObject in Awake.
    /// </summary>
    public static UpdateManager Instance { get; private set; }

    [Header("Debug")]
    [Tooltip("Enable to log version comparison details")]
    [SerializeField] private bool debugLogging = false;

    // Cached platform-specific update info
    private PlatformUpdateInfo cachedUpdateInfo;
    private bool hasCheckedForUpdates;

    // Event fired when update check completes (with whether update was found)
    public event Action<bool> OnUpdateCheckComplete;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    /// <summary>
    /// The handler runs for every fetch, including ones started by other components.
    /// </summary>
    private void Start()
    {
        // Subscribe to remote config updates
        RemoteConfigService.Instance.FetchCompleted += OnRemoteConfigFetched;

        // Check if analytics consent flow is already complete
        if (AnalyticsManager.Instance != null)
        {
            // Nothing more is needed here. The popup is driven by fetch results, and the consent
            // handler below only logs and unsubscribes.
            if (AnalyticsManager.Instance.IsConsentFlowComplete)
            {
                LogDebug("Analytics consent flow already complete");
                return;
            }
            else
            {
                // Subscribe to consent flow completion event
                AnalyticsManager.Instance.OnConsentFlowComplete += OnAnalyticsConsentComplete;
                LogDebug("Waiting for analytics consent flow to complete");
            }
        }
        else
        {
            LogDebug("AnalyticsManager not found, proceeding without waiting");
        }
    }

    /// <summary>
    /// Called when analytics consent flow completes
    /// </summary>
    private void OnAnalyticsConsentComplete()
    {
        LogDebug("Analytics consent flow completed, update check can proceed");
        
        // Unsubscribe since we no longer need to listen
        if (AnalyticsManager.Instance != null)
        {
            AnalyticsManager.Instance.OnConsentFlowComplete -= OnAnalyticsConsentComplete;
        }
    }

    private void OnDestroy()
    {
        if (RemoteConfigService.Instance != null)
        {
            RemoteConfigService.Instance.FetchCompleted -= OnRemoteConfigFetched;
        }

        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Manually trigger an update check. Can be called from UI.
    /// </summary>
    public void CheckForUpdates()
    {
        // Reuses the last good info when there is one. Otherwise the flag is cleared so the next
        // fetch result is processed again.
        if (cachedUpdateInfo != null)
        {
            ProcessUpdateCheck(cachedUpdateInfo);
        }
        else
        {
            hasCheckedForUpdates = false;
            RemoteConfigService.Instance.FetchConfigs(new ExampleSample.userAttributes(), new ExampleSample.appAttributes());
        }
    }

    private void OnRemoteConfigFetched(ConfigResponse response)
    {
        if (response.status != ConfigRequestStatus.Success)
        {
            LogDebug($"Remote config fetch failed with status: {response.status}");
            OnUpdateCheckComplete?.Invoke(false);
            return;
        }

        // Parse the JSON structure from remote config
        string appUpdateJson = RemoteConfigService.Instance.appConfig.GetJson("app_update", "{}");

        if (string.IsNullOrEmpty(appUpdateJson))
        {
            LogDebug($"No app_update key found in remote config");
            OnUpdateCheckComplete?.Invoke(false);
            return;
        }

        LogDebug($"Received app_update JSON: {appUpdateJson}");

        try
        {
            // Parse the full app_update JSON
            var appUpdateConfig = JsonUtility.FromJson<AppUpdateConfig>(appUpdateJson);

            // Get the platform-specific info
            var platformInfo = GetCurrentPlatformInfo(appUpdateConfig);
            if (platformInfo == null)
            {
                LogDebug("No update info found for current platform");
                OnUpdateCheckComplete?.Invoke(false);
                return;
            }

            cachedUpdateInfo = platformInfo;

            // Only the first successful fetch can show a popup. Later fetches only refresh the
            // cache.
            if (!hasCheckedForUpdates)
            {
                hasCheckedForUpdates = true;
                
                // Check if analytics consent flow is complete before showing update popup
                if (AnalyticsManager.Instance != null && !AnalyticsManager.Instance.IsConsentFlowComplete)
                {
                    LogDebug("Deferring update check until analytics consent flow completes");
                    // Subscribe to consent completion to delay the update check
                    AnalyticsManager.Instance.OnConsentFlowComplete += () => ProcessUpdateCheck(platformInfo);
                }
                else
                {
                    ProcessUpdateCheck(platformInfo);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"UpdateManager: Failed to parse app_update JSON: {e.Message}");
            OnUpdateCheckComplete?.Invoke(false);
        }
    }

    /// <summary>
    /// Gets the platform-specific update info based on current operating system.
    /// </summary>
    private PlatformUpdateInfo GetCurrentPlatformInfo(AppUpdateConfig config)
    {
        if (config == null) return null;

        // The platform is always Windows: only the windows entry is ever read.
        LogDebug("Detected platform: Windows");
        return config.windows;
    }

    private void ProcessUpdateCheck(PlatformUpdateInfo info)
    {
        if (info == null || string.IsNullOrEmpty(info.latest_version))
        {
            LogDebug("Invalid platform update info");
            OnUpdateCheckComplete?.Invoke(false);
            return;
        }

        // The forced check runs first, so a version below the minimum never gets the optional
        // popup.
        string currentVersion = Application.version;
        
        LogDebug($"Current version: {currentVersion}");
        LogDebug($"Latest version: {info.latest_version}");
        LogDebug($"Minimum version: {info.minimum_version}");

        // Check if current version is below minimum (forced update)
        if (!string.IsNullOrEmpty(info.minimum_version) && 
            CompareVersions(currentVersion, info.minimum_version) < 0)
        {
            LogDebug("Current version is below minimum - forcing update");
            ShowForcedUpdatePopup(info);
            OnUpdateCheckComplete?.Invoke(true);
            return;
        }

        // Check if there's a newer version available (optional update)
        if (CompareVersions(currentVersion, info.latest_version) < 0)
        {
            LogDebug("Newer version available - showing optional update popup");
            ShowOptionalUpdatePopup(info);
            OnUpdateCheckComplete?.Invoke(true);
            return;
        }

        LogDebug("App is up to date");
        OnUpdateCheckComplete?.Invoke(false);
    }

    private void ShowOptionalUpdatePopup(PlatformUpdateInfo info)
    {
        if (PopupManager.Instance == null)
        {
            Debug.LogError("UpdateManager: PopupManager.Instance is null!");
            return;
        }

        var config = PopupConfig.NewVersionAvailable(
            downloadUrl: info.download_url,
            releaseNotes: info.release_notes,
            isForced: false
        );

        PopupManager.Instance.Show(config);
    }

    private void ShowForcedUpdatePopup(PlatformUpdateInfo info)
    {
        if (PopupManager.Instance == null)
        {
            Debug.LogError("UpdateManager: PopupManager.Instance is null!");
            return;
        }

        var config = PopupConfig.NewVersionAvailable(
            downloadUrl: info.download_url,
            releaseNotes: info.release_notes,
            isForced: true
        );

        PopupManager.Instance.Show(config);
    }

    /// <summary>
    /// Compares two version strings (e.g., "1.0.0" vs "1.2.3")
    /// Returns: -1 if version1 < version2, 0 if equal, 1 if version1 > version2
    /// </summary>
    public static int CompareVersions(string version1, string version2)
    {
        if (string.IsNullOrEmpty(version1) && string.IsNullOrEmpty(version2)) return 0;
        if (string.IsNullOrEmpty(version1)) return -1;
        if (string.IsNullOrEmpty(version2)) return 1;

        // Remove any 'v' prefix
        version1 = version1.TrimStart('v', 'V');
        version2 = version2.TrimStart('v', 'V');

        string[] parts1 = version1.Split('.');
        string[] parts2 = version2.Split('.');

        int maxLength = Math.Max(parts1.Length, parts2.Length);

        for (int i = 0; i < maxLength; i++)
        {
            int v1 = i < parts1.Length ? ParseVersionPart(parts1[i]) : 0;
            int v2 = i < parts2.Length ? ParseVersionPart(parts2[i]) : 0;

            if (v1 < v2) return -1;
            if (v1 > v2) return 1;
        }

        return 0;
    }

    /// <summary>
    /// Takes only the leading digits: "3-beta" gives 3. A part with no leading digit, such as
    /// "beta", or one too large for int gives 0.
    /// </summary>
    private static int ParseVersionPart(string part)
    {
        if (string.IsNullOrEmpty(part)) return 0;
        // Strip any non-numeric suffix (like "-beta")
        string numericPart = "";
        foreach (char c in part)
        {
            if (char.IsDigit(c)) numericPart += c;
            else break;
        }
        return int.TryParse(numericPart, out int result) ? result : 0;
    }

    private void LogDebug(string message)
    {
        if (debugLogging)
        {
            Debug.Log($"[UpdateManager] {message}");
        }
    }

    // JSON data structures for remote config
    [Serializable]
    public class AppUpdateConfig
    {
        public PlatformUpdateInfo windows;
        public PlatformUpdateInfo mac;
    }

    [Serializable]
    public class PlatformUpdateInfo
    {
        public string latest_version;
        public string minimum_version;
        public string download_url;
        public string release_notes;
    }
}
