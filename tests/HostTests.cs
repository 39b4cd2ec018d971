/*
 * Runs Program.Main on scripted console input, one command per line. The script consents,
 * dismisses the update popup, selects a model, types a folder, exports, opens a link, types a
 * quilt path and presses an unknown button. The test then checks the printed output and the log.
 */
using System;
using System.IO;
using Xunit;

public class HostTests : SceneTest
{
    [Fact]
    public void AUserExportsOpensALinkAndLoadsAQuilt()
    {
        string video = CreateVideo();
        string quilt = WritePng("scene_qs3x2a0.75.png", 30, 20, (x, y) => new byte[] { 9, 9, 9, 255 });
        string exportFolder = Directory.CreateDirectory(Path.Combine(tempFolder, "export")).FullName;
        // Unload removes the scene the base class built, so Program.Main builds its own.
        UnityEngine.Player.Unload();
        var output = new StringWriter();
        TextReader input = Console.In;
        TextWriter console = Console.Out;
        Console.SetIn(new StringReader(string.Join("\n", "click Accept", "click Dismiss", "select 1",
            $"type ExportPathInput {exportFolder}", "click ExportButton", "click help-url", "click Pick Quilt Image", quilt, "click Nowhere")));
        Console.SetOut(output);
        try
        {
            Program.Main(new[] { video });
        }
        finally
        {
            // Restored in finally so a failing run leaves later tests the real console.
            Console.SetIn(input);
            Console.SetOut(console);
        }

        string shown = output.ToString();
        Assert.Contains("[Popup] Help improve this app", shown);
        Assert.Contains("[Popup] Update available", shown);
        Assert.Contains("Export progress: 100%", shown);
        Assert.Contains("[Popup] Export successful", shown);
        Assert.True(File.Exists(Path.Combine(exportFolder, "clip_encoded.mp4")));
        Assert.Contains("Opening URL: https://vendor.example/help", File.ReadAllText(UnityEngine.Application.consoleLogPath));
        Assert.Contains("Alcove: 6 views loaded", shown);
        Assert.Contains("No button called \"Nowhere\" can be pressed.", shown);
    }
}
