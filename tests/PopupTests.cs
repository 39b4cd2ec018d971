/*
 * Checks that PopupManager.Show fills the texts and buttons from a PopupConfig and runs its
 * actions. Also checks that ShowThreadSafe, called from a worker thread, opens the popup only on
 * the next frame.
 */
using Xunit;

public class PopupTests : SceneTest
{
    [Fact]
    public void ShowFillsTheTextsAndButtonsAndRunsTheirActions()
    {
        AnswerConsent("Decline");
        // Records whether the popup was open when the primary action ran. With HideOnPrimaryAction
        // it is already closed; without it, it stays open.
        bool? openWhenActing = null;
        bool dismissed = false;
        var config = new PopupConfig
        {
            Title = "Title",
            Message = "Message",
            DynamicContent = "Details",
            PrimaryButtonText = "Go",
            SecondaryButtonText = "Close",
            ShowSecondaryButton = true,
            HideOnPrimaryAction = true,
            OnPrimaryAction = () => openWhenActing = scene.IsPopupOpen,
            OnDismiss = () => dismissed = true,
        };

        scene.popupManager.Show(config);
        Assert.True(scene.IsPopupOpen);
        Assert.Equal(("Title", "Message", "Details"), (scene.popupManager.titleText.text,
            scene.popupManager.messageText.text, scene.popupManager.dynamicContentText.text));
        Assert.Equal(new[] { "Go", "Close" }, scene.PopupButtonLabels());

        Assert.True(scene.PressPopupButton("Go"));
        Assert.False(openWhenActing);
        Assert.False(scene.IsPopupOpen);

        config.HideOnPrimaryAction = false;
        scene.popupManager.Show(config);
        scene.PressPopupButton("Go");
        Assert.True(openWhenActing);

        Assert.True(scene.PressPopupButton("Close"));
        Assert.True(dismissed);
        Assert.False(scene.IsPopupOpen);

        // A config without dynamic content hides that text's GameObject and leaves one OK button.
        scene.popupManager.Show(PopupConfig.EncoderNotFound());
        Assert.False(scene.popupManager.dynamicContentText.gameObject.activeSelf);
        Assert.Equal(new[] { "OK" }, scene.PopupButtonLabels());
    }

    [Fact]
    public async System.Threading.Tasks.Task ShowThreadSafeShowsOnTheNextFrame()
    {
        AnswerConsent("Decline");
        scene.PressPopupButton("Dismiss");

        await System.Threading.Tasks.Task.Run(() => scene.popupManager.ShowThreadSafe(PopupConfig.Info("Done", "From a worker")));
        // The call from the worker is only queued. RunFrame runs posted actions first, so one
        // frame opens the popup.
        Assert.False(scene.IsPopupOpen);

        UnityEngine.Player.RunFrame();
        Assert.True(scene.IsPopupOpen);
        Assert.Equal("Done", scene.popupManager.titleText.text);
    }
}
