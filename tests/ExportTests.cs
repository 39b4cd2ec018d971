/*
 * Drives the export button against a real clip made with ffmpeg. A good export writes the encoded
 * file into the typed folder, shows 100% and a success popup, and records start and completion
 * events. A bad model name or a missing encoder produces a failure popup. An empty folder first
 * prompts and then exports to the temp folder. ValidateInputVideo is compared for the source clip
 * and the exported file.
 */
using System.IO;
using Xunit;

public class ExportTests : SceneTest
{
    private readonly string video;
    private readonly string exportFolder;

    public ExportTests()
    {
        video = CreateVideo();
        // Each test gets its own export folder inside the temp folder, which Dispose deletes with
        // the rest.
        exportFolder = Directory.CreateDirectory(Path.Combine(tempFolder, "export")).FullName;
    }

    /// <summary>
    /// The output name is the input's base name plus _encoded, so clip.mp4 gives clip_encoded.mp4.
    /// </summary>
    private string Encoded(string folder) => Path.Combine(folder, "clip_encoded.mp4");

    [Fact]
    public void ExportWritesTheFileAndReportsSuccess()
    {
        AnswerConsent("Accept");
        scene.PressPopupButton("Dismiss");
        scene.exportPathInput.text = exportFolder;

        scene.buttons["ExportButton"].onClick.Invoke();
        // The encoder finishes on another thread, and its results come back through frames, so
        // frames run until idle before anything is checked.
        scene.RunFramesUntilIdle();

        Assert.True(File.Exists(Encoded(exportFolder)));
        Assert.Equal("100%", scene.exportHandler.exportProgressPercentText.text);
        Assert.Equal("Export successful", scene.popupManager.titleText.text);
        Assert.Equal(Encoded(exportFolder), scene.popupManager.dynamicContentText.text);
        Assert.Equal(".mp4", Assert.Single(NewEvents("reencodeStarted"))["fileExtension"]);
        Assert.Equal("hld16", Assert.Single(NewEvents("reencodeCompleted"))["hldModel"]);
        // The encoder's exit is reported on another thread; the button comes back on the main one.
        Assert.DoesNotContain("main thread", File.ReadAllText(UnityEngine.Application.consoleLogPath));
    }

    [Fact]
    public void AnUnknownModelOrAMissingEncoderFails()
    {
        AnswerConsent("Decline");
        scene.exportPathInput.text = exportFolder;
        // With this name the encoder exits with code 2. That exit code becomes the failure popup's
        // detail, and the progress group is hidden.
        scene.exportHandler.hldModelNames[HLDSelector.HLD.hld16inch] = "hld99";

        scene.exportHandler.OnExportButtonClicked();
        scene.RunFramesUntilIdle();

        Assert.Equal(("Export failed", "Process exited with code 2"),
            (scene.popupManager.titleText.text, scene.popupManager.dynamicContentText.text));
        Assert.False(scene.exportHandler.exportProgressGroup.activeSelf);

        // A missing encoder is reported at once, with no frame run.
        scene.exportHandler.hldEncoderFilePath = "missing-encoder";
        scene.exportHandler.OnExportButtonClicked();
        Assert.Equal("HLD Encoder not found", scene.popupManager.titleText.text);
    }

    [Fact]
    public void AnEmptyExportFolderDefaultsToTheVideosFolder()
    {
        AnswerConsent("Decline");
        scene.hldSelector.SwitchHLD(1);

        scene.exportHandler.OnExportButtonClicked();
        // An empty path opens this prompt first. Pressing its Export button fills the input with
        // the temp folder and exports there.
        Assert.Equal("No export folder selected", scene.popupManager.titleText.text);
        scene.PressPopupButton("Export");
        scene.RunFramesUntilIdle();

        Assert.Equal(tempFolder, scene.exportPathInput.text);
        Assert.Equal("Export successful", scene.popupManager.titleText.text);
        Assert.True(File.Exists(Encoded(tempFolder)));
    }

    [Fact]
    public void ValidateChecksTheVideoAgainstTheModel()
    {
        AnswerConsent("Decline");
        scene.exportPathInput.text = exportFolder;
        scene.exportHandler.OnExportButtonClicked();
        scene.RunFramesUntilIdle();

        // The 160x120, 44100 Hz source fails hld16's resolution and sample-rate checks but passes
        // on codec, while the encoder's output passes. A file that does not exist yields null.
        ExportHandler.ValidationReport original = scene.exportHandler.ValidateInputVideo(video, "hld16");
        ExportHandler.ValidationReport exported = scene.exportHandler.ValidateInputVideo(Encoded(exportFolder), "hld16");

        Assert.Equal((0, 1), (original.compliant, original.non_compliant));
        ExportHandler.ValidationChecks checks = original.files[0].checks;
        Assert.Equal(("1080x1920", "160x120", false), (checks.resolution.expected, checks.resolution.actual, checks.resolution.passed));
        Assert.False(checks.audio_samplerate.passed);
        Assert.True(checks.codec.passed);
        Assert.True(exported.files[0].compliant);
        Assert.Null(scene.exportHandler.ValidateInputVideo(Path.Combine(tempFolder, "missing.mp4"), "hld16"));
    }
}
