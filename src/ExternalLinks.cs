using UnityEngine;
using Unity.Services.RemoteConfig;

/// <summary>
/// Attach this script to UI buttons to open external links from Remote Config.
/// </summary>
public class ExternalLinks : MonoBehaviour
{
    /// <summary>
    /// Opens a URL from Remote Config by key name.
    /// </summary>
    /// <param name="remoteConfigName">The Remote Config key name</param>
    public void OpenLink(string remoteConfigName)
    {
        // The fallback URL is used when the key is absent or config has not been fetched.
        string url = RemoteConfigService.Instance.appConfig.GetString(remoteConfigName, "https://vendor.example/");
        Application.OpenURL(url);
    }
}
