/*
 * Checks the update popup that follows consent, which depends on the app version against the
 * default config's latest and minimum versions. Also checks that nothing shows when the app is
 * current or the config file cannot be read, and covers UpdateManager.CompareVersions.
 */
using System;
using UnityEngine;
using Xunit;

public class UpdateTests : SceneTest
{
    /// <summary>
    /// The shipped config names latest 1.1.0 and minimum 1.0.0.
    /// </summary>
    [Theory]
    [InlineData("1.0.5", "Update available", new[] { "Download", "Dismiss" })]
    [InlineData("0.9", "Update required", new[] { "Download" })]
    public void FetchAtStartShowsTheUpdatePopupAfterConsent(string version, string title, string[] buttons)
    {
        Application.version = version;

        AnswerConsent("Accept");

        Assert.True(scene.IsPopupOpen);
        Assert.Equal(title, scene.popupManager.titleText.text);
        Assert.Equal(buttons, scene.PopupButtonLabels());
    }

    [Fact]
    public void UpToDateOrFailedFetchShowsNothing()
    {
        // A config path that does not exist makes the startup fetch fail, so no popup opens.
        Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", System.IO.Path.Combine(tempFolder, "missing.json"));
        AnswerConsent("Accept");
        Assert.False(scene.IsPopupOpen);

        Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", null);
        Application.version = "1.1.0";
        scene.buttons["CheckForUpdatesButton"].onClick.Invoke();
        scene.RunFramesUntilIdle();
        Assert.False(scene.IsPopupOpen);
    }

    [Fact]
    public void CompareVersionsRules()
    {
        // A leading v and missing trailing parts are ignored, and a pre-release suffix is dropped.
        // Parts compare as numbers, so 1.10 is above 1.9. An empty version ranks lowest.
        Assert.Equal(0, UpdateManager.CompareVersions("v1.2", "1.2.0"));
        Assert.Equal(-1, UpdateManager.CompareVersions("1.2.3-beta", "1.2.4"));
        Assert.Equal(0, UpdateManager.CompareVersions("1.2.3-beta", "1.2.3"));
        Assert.Equal(1, UpdateManager.CompareVersions("1.10", "1.9"));
        Assert.Equal(-1, UpdateManager.CompareVersions("", "1.0"));
    }
}
