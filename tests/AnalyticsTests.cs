/*
 * Checks how the consent popup's answer governs analytics. Accept completes the flow and lets
 * clicks and re-encodes record events, Decline completes it with nothing recorded, and a stored
 * choice carries into a rebuilt scene without the popup. NewEvents counts only events recorded
 * since the test began.
 */
using Xunit;

public class AnalyticsTests : SceneTest
{
    [Fact]
    public void AcceptCompletesTheFlowAndEventsAreRecorded()
    {
        bool completed = false;
        scene.analyticsManager.OnConsentFlowComplete += () => completed = true;

        AnswerConsent("Accept");
        scene.buttons["help-url"].onClick.Invoke();
        // The test expects ".mov" from this ".MOV" path, so the recorded extension is lowercased.
        scene.analyticsManager.TrackReencodeStarted("/home/user/secret/clip.MOV", "hld16");

        Assert.True(completed && scene.analyticsManager.IsConsentFlowComplete);
        Assert.Contains(NewEvents("buttonClicked"), e => (string)e["buttonName"] == "help-url");
        Assert.Equal(".mov", Assert.Single(NewEvents("reencodeStarted"))["fileExtension"]);
    }

    [Fact]
    public void DeclineCompletesTheFlowAndNothingIsRecorded()
    {
        AnswerConsent("Decline");
        scene.buttons["help-url"].onClick.Invoke();
        scene.hldSelector.SwitchHLD(1);

        Assert.True(scene.analyticsManager.IsConsentFlowComplete);
        Assert.Empty(NewEvents("buttonClicked"));
        Assert.Empty(NewEvents("hldModelChanged"));
    }

    [Fact]
    public void AStoredChoiceSkipsThePopup()
    {
        AnswerConsent("Accept");
        // Unload clears the scene but keeps the stored consent, so one frame completes the next
        // scene's flow.
        UnityEngine.Player.Unload();

        Scene next = Scene.Build("clip.mp4");
        UnityEngine.Player.RunFrame();

        Assert.True(next.analyticsManager.IsConsentFlowComplete);
        Assert.False(next.IsPopupOpen);
        next.hldSelector.SwitchHLD(1);
        Assert.Single(NewEvents("hldModelChanged"));
    }
}
