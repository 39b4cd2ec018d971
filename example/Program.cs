/*
 * Runs the scene from a console. It builds the scene from an optional video path, runs its first
 * frames and then reads commands until end of input or "quit". Each command acts as a user would:
 * it presses a button, fills a field, switches the display model or validates the video. After
 * each recognised command the scene runs until idle, and its state is printed: export progress,
 * any open popup, the drawn IMGUI buttons and the loaded alcove views.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A console host for the scene in place of the Unity player: it builds the scene, runs its frames
/// and reads one command a line from standard input, pressing the buttons a user would press.
/// </summary>
public static class Program
{
    private const string Commands = "Commands: click NAME | type ExportPathInput|AlcovePath TEXT | select N | validate | quit";

    public static void Main(string[] args)
    {
        Application.version = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        // With no argument the video path is an empty string.
        Scene scene = Scene.Build(args.Length > 0 ? args[0] : "");
        Console.WriteLine($"Program {Application.version}. {Commands}");
        Console.WriteLine("Scene buttons: " + string.Join(", ", scene.buttons.Keys));
        // Runs frames once so that what the first frames show is printed before the first command
        // is read.
        RunAndShow(scene);

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            // Splits into the command and the rest, so "type ExportPathInput my out dir" gives
            // "type" and "ExportPathInput my out dir"; an empty line gives no words and falls to
            // the default case.
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string argument = words.Length > 1 ? words[1] : "";
            switch (words.FirstOrDefault())
            {
                case "click":
                    Click(scene, argument);
                    break;
                case "type":
                    Type(scene, argument);
                    break;
                case "select":
                    scene.hldSelector.SwitchHLD(int.Parse(argument));
                    Console.WriteLine("Display model: " + scene.hldSelector.GetCurrentHLD());
                    break;
                case "validate":
                    Validate(scene);
                    break;
                default:
                    Console.WriteLine(Commands);
                    // Continue skips RunAndShow, so no frames run for an unrecognised line.
                    continue;
            }
            RunAndShow(scene);
        }
        Player.Quit();
    }

    /// <summary>
    /// A popup button by its label, a scene button by its name, else an IMGUI button by its
    /// label, pressed in the next OnGUI.
    /// </summary>
    private static void Click(Scene scene, string name)
    {
        // Popup labels are tried first, so while a popup is open its label wins over a scene
        // button of the same name.
        if (scene.PressPopupButton(name))
        {
            return;
        }
        // Hidden or non-interactable buttons are passed over; during an export ExportButton is one
        // of them.
        if (scene.buttons.TryGetValue(name, out Button button) && button.gameObject.activeSelf && button.interactable)
        {
            button.onClick.Invoke();
            return;
        }
        // DrawnButtons holds the labels from the last frame's OnGUI. The queued press is taken
        // only if that button is drawn again in the next OnGUI; otherwise EndFrame drops it.
        if (GUILayout.DrawnButtons.Contains(name))
        {
            GUILayout.QueuePress(name);
            return;
        }
        Console.WriteLine($"No button called \"{name}\" can be pressed.");
    }

    private static void Type(Scene scene, string argument)
    {
        // "AlcovePath C:\my dir" splits into "AlcovePath" and "C:\my dir"; with no text after the
        // name, the field is set to an empty string.
        string[] parts = argument.Split(' ', 2);
        string text = parts.Length > 1 ? parts[1] : "";
        if (parts[0] == "AlcovePath")
        {
            // The next TextField drawn in OnGUI takes this text; if none is drawn in that frame,
            // it is dropped.
            GUILayout.QueueText(text);
        }
        else if (parts[0] == scene.exportPathInput.name)
        {
            scene.exportPathInput.text = text;
        }
        else
        {
            Console.WriteLine($"No input field called \"{parts[0]}\".");
        }
    }

    private static void Validate(Scene scene)
    {
        ExportHandler.ValidationReport report = scene.exportHandler.ValidateInputVideo(
            scene.videoLoader.videoPath, scene.exportHandler.GetHldModel());
        if (report == null || !report.HasFiles)
        {
            Console.WriteLine("No validation report.");
            return;
        }
        // Only the first file's checks are printed.
        ExportHandler.ValidationChecks checks = report.files[0].checks;
        Console.WriteLine($"Validation for {report.preset}: {(report.files[0].compliant ? "compliant" : "not compliant")}");
        foreach (var (checkName, check) in new[] { ("resolution", checks.resolution), ("codec", checks.codec),
            ("video_tag", checks.video_tag), ("audio_samplerate", checks.audio_samplerate) })
        {
            Console.WriteLine($"  {checkName}: expected {check.expected}, actual {check.actual}, {(check.passed ? "passed" : "FAILED")}");
        }
    }

    private static void RunAndShow(Scene scene)
    {
        // Keeps the last printed percent, so a line is written only when the text changes between
        // frames.
        string shownPercent = scene.exportHandler.exportProgressPercentText.text;
        scene.RunFramesUntilIdle(() =>
        {
            string percent = scene.exportHandler.exportProgressPercentText.text;
            if (percent != shownPercent)
            {
                shownPercent = percent;
                Console.WriteLine("Export progress: " + percent);
            }
        });

        // The popup is read only after the frames stop, so it shows the scene's idle state.
        if (scene.IsPopupOpen)
        {
            PopupManager popup = scene.popupManager;
            Console.WriteLine($"[Popup] {popup.titleText.text}");
            Console.WriteLine($"  {popup.messageText.text}");
            if (popup.dynamicContentText.gameObject.activeSelf)
            {
                Console.WriteLine($"  {popup.dynamicContentText.text}");
            }
            Console.WriteLine("  Buttons: " + string.Join(" | ", scene.PopupButtonLabels()));
        }
        if (GUILayout.DrawnButtons.Count > 0)
        {
            Console.WriteLine("Alcove loader buttons: " + string.Join(" | ", GUILayout.DrawnButtons));
        }
        if (scene.quiltPhotosetLoader.photoset != null)
        {
            Console.WriteLine($"Alcove: {scene.quiltPhotosetLoader.photoset.depth} views loaded");
        }
    }
}
