using System.Collections.Generic;
using ArtificeToolkit.Runtime.SerializedDictionary;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The app's one scene, built in code as the Unity scene file would lay it out: the components of
/// src/ with their fields set and each button's onClick wired to its handler.
/// </summary>
public class Scene
{
    /// <summary>
    /// The encoder's stand-in, copied into StreamingAssets by the build.
    /// </summary>
    public const string HldEncoderFileName = "hld-encoder";

    public PopupManager popupManager;
    public AnalyticsManager analyticsManager;
    public UpdateManager updateManager;
    public ExampleSample exampleSample;
    public ExportHandler exportHandler;
    public HLDSelector hldSelector;
    public VideoLoader videoLoader;
    public QuiltPhotosetLoader quiltPhotosetLoader;
    public MeshRenderer alcoveMeshRenderer;
    public GUIHandler guiHandler;
    public TMP_InputField exportPathInput;

    /// <summary>
    /// The scene's own buttons by name; the popup's two buttons are PopupManager's.
    /// </summary>
    public Dictionary<string, Button> buttons = new Dictionary<string, Button>();

    public static Scene Build(string videoPath)
    {
        var scene = new Scene();

        var popupPanel = new GameObject("PopupPanel");
        // Saved hidden in the scene; PopupManager shows it.
        popupPanel.SetActive(false);
        scene.popupManager = new GameObject("PopupManager").AddComponent<PopupManager>();
        scene.popupManager.popupPanel = popupPanel;
        scene.popupManager.popupModalTopRect = new GameObject("PopupModalTop").AddComponent<RectTransform>();
        scene.popupManager.titleText = CreateText("PopupTitle");
        scene.popupManager.messageText = CreateText("PopupMessage");
        scene.popupManager.dynamicContentText = CreateText("PopupDynamicContent");
        scene.popupManager.primaryButton = new GameObject("PopupPrimaryButton").AddComponent<Button>();
        scene.popupManager.primaryButtonText = CreateText("PopupPrimaryButtonLabel");
        scene.popupManager.secondaryButton = new GameObject("PopupSecondaryButton").AddComponent<Button>();
        scene.popupManager.secondaryButtonText = CreateText("PopupSecondaryButtonLabel");

        scene.analyticsManager = new GameObject("AnalyticsManager").AddComponent<AnalyticsManager>();
        scene.updateManager = new GameObject("UpdateManager").AddComponent<UpdateManager>();
        scene.exampleSample = new GameObject("RemoteConfig").AddComponent<ExampleSample>();

        scene.hldSelector = new GameObject("HLDSelector").AddComponent<HLDSelector>();
        scene.hldSelector.hlds = new SerializedDictionary<HLDSelector.HLD, GameObject>();
        foreach (HLDSelector.HLD model in System.Enum.GetValues(typeof(HLDSelector.HLD)))
        {
            var display = new GameObject(model.ToString());
            display.SetActive(scene.hldSelector.hlds.Count == 0);
            scene.hldSelector.hlds.Add(model, display);
        }

        scene.videoLoader = new GameObject("VideoLoader").AddComponent<VideoLoader>();
        scene.videoLoader.videoPath = videoPath;

        var exportProgressGroup = new GameObject("ExportProgressGroup");
        exportProgressGroup.SetActive(false);
        scene.exportPathInput = new GameObject("ExportPathInput").AddComponent<TMP_InputField>();
        ExportHandler exportHandler = new GameObject("ExportHandler").AddComponent<ExportHandler>();
        exportHandler.exportPathInput = scene.exportPathInput;
        exportHandler.hldEncoderFilePath = HldEncoderFileName;
        exportHandler.hldModelNames = new SerializedDictionary<HLDSelector.HLD, string>
        {
            { HLDSelector.HLD.hld16inch, "hld16" },
            { HLDSelector.HLD.hld27inch, "hld27" },
            { HLDSelector.HLD.hld86inch, "hld86" },
        };
        exportHandler.hldSelector = scene.hldSelector;
        exportHandler.videoLoader = scene.videoLoader;
        exportHandler.exportProgressGroup = exportProgressGroup;
        exportHandler.exportProgressSlider = new GameObject("ExportProgressSlider").AddComponent<Slider>();
        exportHandler.exportProgressPercentText = CreateText("ExportProgressPercent");
        exportHandler.exportButton = scene.CreateButton("ExportButton", exportHandler.OnExportButtonClicked);
        scene.exportHandler = exportHandler;

        scene.CreateButton("PickExportFolderButton", exportHandler.OnPickExportPathButtonClicked);
        scene.CreateButton("CheckForUpdatesButton", scene.updateManager.CheckForUpdates);
        foreach (string linkKey in new[] { "help-url", "store-url" })
        {
            Button linkButton = scene.CreateButton(linkKey, null);
            ExternalLinks externalLinks = linkButton.gameObject.AddComponent<ExternalLinks>();
            linkButton.onClick.AddListener(() => externalLinks.OpenLink(linkKey));
        }

        var alcove = new GameObject("Alcove");
        scene.alcoveMeshRenderer = alcove.AddComponent<MeshRenderer>();
        scene.quiltPhotosetLoader = alcove.AddComponent<QuiltPhotosetLoader>();
        scene.quiltPhotosetLoader.alcoveMeshRenderer = new[] { scene.alcoveMeshRenderer };

        scene.guiHandler = new GameObject("GUIHandler").AddComponent<GUIHandler>();
        scene.guiHandler.guiElements = new List<GameObject> { alcove };

        return scene;
    }

    private static TMP_Text CreateText(string name)
    {
        return new GameObject(name).AddComponent<TMP_Text>();
    }

    private Button CreateButton(string name, UnityEngine.Events.UnityAction onClick)
    {
        Button button = new GameObject(name).AddComponent<Button>();
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        buttons.Add(name, button);
        return button;
    }

    /// <summary>
    /// True while the popup panel is shown.
    /// </summary>
    public bool IsPopupOpen => popupManager.popupPanel.activeSelf;

    /// <summary>
    /// The labels of the popup's shown buttons, primary first.
    /// </summary>
    public List<string> PopupButtonLabels()
    {
        var labels = new List<string> { popupManager.primaryButtonText.text };
        if (popupManager.secondaryButton.gameObject.activeSelf)
        {
            labels.Add(popupManager.secondaryButtonText.text);
        }
        return labels;
    }

    /// <summary>
    /// Presses the open popup's button that shows this label; false when none does.
    /// </summary>
    public bool PressPopupButton(string label)
    {
        if (!IsPopupOpen)
        {
            return false;
        }
        if (popupManager.primaryButtonText.text == label)
        {
            popupManager.primaryButton.onClick.Invoke();
            return true;
        }
        if (popupManager.secondaryButton.gameObject.activeSelf && popupManager.secondaryButtonText.text == label)
        {
            popupManager.secondaryButton.onClick.Invoke();
            return true;
        }
        return false;
    }

    /// <summary>
    /// True while an export runs: ExportHandler holds its button back until the encoder exits.
    /// </summary>
    public bool IsExporting => !exportHandler.exportButton.interactable;

    /// <summary>
    /// Runs frames until no export runs, then two more, in which a finished remote config fetch
    /// and a popup queued by the encoder's exit are shown. Calls onFrame after each frame.
    /// </summary>
    public void RunFramesUntilIdle(System.Action onFrame = null)
    {
        int idleFrames = 0;
        while (idleFrames < 2)
        {
            Player.RunFrame();
            onFrame?.Invoke();
            if (IsExporting)
            {
                idleFrames = 0;
                System.Threading.Thread.Sleep(15);
            }
            else
            {
                idleFrames++;
            }
        }
    }
}
