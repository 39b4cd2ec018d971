using System;
using System.IO;
using System.Linq;
using Unity.Services.Analytics;
using UnityEngine;
using Xunit;

// The scene, the services and Application are static, as in Unity, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets the example host's scene, built afresh with its own PlayerPrefs and log folder.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly string tempFolder = Directory.CreateTempSubdirectory("scene-test").FullName;
    protected readonly Scene scene;
    private readonly int eventsBefore = AnalyticsService.Instance.RecordedEvents.Length;

    protected SceneTest()
    {
        Application.persistentDataPath = tempFolder;
        Application.version = "1.0.5";
        Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", null);
        scene = Scene.Build(Path.Combine(tempFolder, "clip.mp4"));
    }

    public void Dispose()
    {
        Player.Unload();
        Directory.Delete(tempFolder, true);
    }

    /// <summary>
    /// Runs the first frames and answers the consent popup with Accept or Decline.
    /// </summary>
    protected void AnswerConsent(string label)
    {
        scene.RunFramesUntilIdle();
        Assert.Equal("Help improve this app", scene.popupManager.titleText.text);
        Assert.True(scene.PressPopupButton(label));
        scene.RunFramesUntilIdle();
    }

    protected CustomEvent[] NewEvents(string name)
    {
        return AnalyticsService.Instance.RecordedEvents.Skip(eventsBefore).Where(e => e.Name == name).ToArray();
    }

    protected string WriteConfig(string json)
    {
        string path = Path.Combine(tempFolder, "remote-config.json");
        File.WriteAllText(path, json);
        Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", path);
        return path;
    }
}
