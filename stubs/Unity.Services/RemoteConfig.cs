// Stand-in for Unity Remote Config. The remote config server is replaced by a local JSON file,
// named by the environment variable REMOTE_CONFIG_FILE, else remote-config.json beside the
// program. A fetch reads it and reports on the next frame, as a network fetch would: Success with
// the file's values, or Failed, keeping the values it had, when the file is missing or unreadable.
using System;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Unity.Services.RemoteConfig
{
    public enum ConfigRequestStatus
    {
        None,
        Failed,
        Success,
        Pending,
    }

    public struct ConfigResponse
    {
        public ConfigRequestStatus status;
    }

    public class RuntimeConfig
    {
        public JsonObject config { get; }

        public RuntimeConfig(JsonObject config)
        {
            this.config = config;
        }

        public string GetString(string key, string defaultValue = "")
        {
            return config[key] is JsonValue value && value.TryGetValue(out string text) ? text : defaultValue;
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            return config[key] is JsonValue value && value.TryGetValue(out bool flag) ? flag : defaultValue;
        }

        /// <summary>
        /// The value as JSON text.
        /// </summary>
        public string GetJson(string key, string defaultValue = "{}")
        {
            return config[key]?.ToJsonString() ?? defaultValue;
        }
    }

    public class RemoteConfigService
    {
        public static RemoteConfigService Instance { get; } = new RemoteConfigService();

        public RuntimeConfig appConfig { get; private set; } = new RuntimeConfig(new JsonObject());

        public event Action<ConfigResponse> FetchCompleted;

        public static string ConfigFilePath =>
            Environment.GetEnvironmentVariable("REMOTE_CONFIG_FILE") ?? Path.Combine(AppContext.BaseDirectory, "remote-config.json");

        public void FetchConfigs<TUserAttributes, TAppAttributes>(TUserAttributes userAttributes, TAppAttributes appAttributes)
            where TUserAttributes : struct
            where TAppAttributes : struct
        {
            Player.Post(() =>
            {
                var response = new ConfigResponse { status = ConfigRequestStatus.Success };
                try
                {
                    appConfig = new RuntimeConfig((JsonObject)JsonNode.Parse(File.ReadAllText(ConfigFilePath)));
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"[RemoteConfig] Fetch failed: {e.Message}");
                    response.status = ConfigRequestStatus.Failed;
                }
                FetchCompleted?.Invoke(response);
            });
        }
    }
}
