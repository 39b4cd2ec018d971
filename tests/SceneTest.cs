using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using StbImageWriteSharp;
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

    /// <summary>
    /// Writes the scene's video: a one-second 160x120 clip at 10 fps with 44100 Hz audio.
    /// </summary>
    protected string CreateVideo()
    {
        string video = scene.videoLoader.videoPath;
        using Process ffmpeg = Process.Start("ffmpeg", new[] { "-v", "error", "-f", "lavfi", "-i", "testsrc=size=160x120:rate=10:duration=1",
            "-f", "lavfi", "-i", "sine=sample_rate=44100:duration=1", "-pix_fmt", "yuv420p", "-shortest", video });
        ffmpeg.WaitForExit();
        Assert.Equal(0, ffmpeg.ExitCode);
        return video;
    }

    /// <summary>
    /// Writes a PNG whose pixel at (x, y), counted from the top-left, has the color pick gives.
    /// </summary>
    protected string WritePng(string name, int width, int height, System.Func<int, int, byte[]> pick)
    {
        byte[] data = new byte[width * height * 4];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                pick(x, y).CopyTo(data, (y * width + x) * 4);
            }
        }
        string path = Path.Combine(tempFolder, name);
        using (FileStream stream = File.Create(path))
        {
            new ImageWriter().WritePng(data, width, height, ColorComponents.RedGreenBlueAlpha, stream);
        }
        return path;
    }
}
