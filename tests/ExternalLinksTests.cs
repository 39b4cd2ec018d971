/*
 * Checks that OpenLink logs the URL configured for a button's key, and that an unknown key logs
 * the bare base URL followed by a line end.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ExternalLinksTests : SceneTest
{
    [Fact]
    public void OpenLinkOpensTheConfiguredUrlOrTheFallback()
    {
        AnswerConsent("Decline");

        scene.buttons["help-url"].onClick.Invoke();
        scene.buttons["help-url"].gameObject.AddComponent<ExternalLinks>().OpenLink("no-such-key");

        string log = File.ReadAllText(Application.consoleLogPath);
        Assert.Contains("Opening URL: https://vendor.example/help", log);
        Assert.Contains("Opening URL: https://vendor.example/" + System.Environment.NewLine, log);
    }
}
