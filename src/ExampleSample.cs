/*
 * Brings up Unity Services and, if no session exists, signs in anonymously, but only when
 * Utilities reports an internet connection. Start then attaches a Remote Config fetch-completion
 * handler and requests configs with empty attribute structs, and the handler only logs the fetched
 * config.
 */
using Unity.Services.Analytics;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.RemoteConfig;
using UnityEngine;
using System;
using System.Threading.Tasks;

public partial class ExampleSample : MonoBehaviour
{
    // Remote Config targets no user or app attributes, so both structs stay empty.
    public struct userAttributes { }
    public struct appAttributes { }

    async Task InitializeRemoteConfigAsync()
    {
        await UnityServices.InitializeAsync();
        if (!AuthenticationService.Instance.IsSignedIn)
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
    }

    async Task Start()
    {
        if (Utilities.CheckForInternetConnection())
        {
            await InitializeRemoteConfigAsync();
        }

        // Subscribe to fetch completion
        RemoteConfigService.Instance.FetchCompleted += ApplyRemoteSettings;

        // Runs even when the connection check failed and services were never initialized.
        RemoteConfigService.Instance.FetchConfigs(new userAttributes(), new appAttributes());
    }

    void ApplyRemoteSettings(ConfigResponse configResponse)
    {
        Debug.Log($"RemoteConfigService.Instance.appConfig fetched: {RemoteConfigService.Instance.appConfig.config}");

    }

}
