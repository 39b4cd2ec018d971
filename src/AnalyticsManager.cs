using System;
using System.Collections.Generic;
using System.IO;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Asks once for consent to collect anonymous usage data, remembers the answer in PlayerPrefs and
/// records the app's events through Unity Analytics only after the user has accepted.
/// Other components wait for IsConsentFlowComplete or OnConsentFlowComplete before showing their
/// own popups, so the consent popup is never replaced.
/// </summary>
public class AnalyticsManager : MonoBehaviour
{
    public static AnalyticsManager Instance { get; private set; }

    /// <summary>
    /// PlayerPrefs key holding the stored choice: 1 accepted, 0 declined, absent not asked yet.
    /// </summary>
    private const string ConsentPrefsKey = "analytics_consent";

    /// <summary>
    /// True once the user has accepted or declined, now or in an earlier session.
    /// </summary>
    public bool IsConsentFlowComplete { get; private set; }

    public event Action OnConsentFlowComplete;

    private bool hasConsent;

    // The listener added to each button, kept so that it can be removed again.
    private readonly Dictionary<Button, UnityAction> trackedButtons = new Dictionary<Button, UnityAction>();

    void Awake()
    {
        // A duplicate manager destroys itself so Instance always points to the first one.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    /// <summary>
    /// A stored choice is applied without asking again; otherwise the consent popup is shown.
    /// </summary>
    void Start()
    {
        RefreshUIElements();

        if (PlayerPrefs.HasKey(ConsentPrefsKey))
        {
            CompleteConsentFlow(PlayerPrefs.GetInt(ConsentPrefsKey) == 1);
            return;
        }

        PopupManager.Instance.Show(PopupConfig.AnalyticsConsent(
            () => StoreConsent(true),
            () => StoreConsent(false)
        ));
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void StoreConsent(bool accepted)
    {
        PlayerPrefs.SetInt(ConsentPrefsKey, accepted ? 1 : 0);
        PlayerPrefs.Save();
        CompleteConsentFlow(accepted);
    }

    private void CompleteConsentFlow(bool accepted)
    {
        hasConsent = accepted;
        if (accepted)
        {
            AnalyticsService.Instance.StartDataCollection();
        }
        Debug.Log($"[AnalyticsManager] Consent {(accepted ? "given" : "declined")}");

        IsConsentFlowComplete = true;
        OnConsentFlowComplete?.Invoke();
    }

    /// <summary>
    /// Only the file's extension is recorded, never its path: the consent text promises that no
    /// personal information is collected.
    /// </summary>
    public void TrackReencodeStarted(string inputPath, string model)
    {
        RecordEvent(new CustomEvent("reencodeStarted")
        {
            { "fileExtension", GetFileExtension(inputPath) },
            { "hldModel", model },
        });
    }

    public void TrackReencodeCompleted(string inputPath, float seconds, string model)
    {
        RecordEvent(new CustomEvent("reencodeCompleted")
        {
            { "fileExtension", GetFileExtension(inputPath) },
            { "durationSeconds", seconds },
            { "hldModel", model },
        });
    }

    /// <summary>
    /// Keeps the last line of the encoder's error output, with the input's path taken out of it.
    /// </summary>
    public void TrackReencodeFailed(string inputPath, string errorOutput, int exitCode)
    {
        string[] errorLines = (errorOutput ?? string.Empty).Trim().Split('\n');
        string lastError = errorLines[errorLines.Length - 1].Trim();
        if (!string.IsNullOrEmpty(inputPath))
        {
            lastError = lastError.Replace(inputPath, "<input>");
        }

        RecordEvent(new CustomEvent("reencodeFailed")
        {
            { "fileExtension", GetFileExtension(inputPath) },
            { "errorMessage", lastError },
            { "exitCode", exitCode },
        });
    }

    public void TrackHLDModelChanged(string from, string to)
    {
        RecordEvent(new CustomEvent("hldModelChanged")
        {
            { "fromModel", from },
            { "toModel", to },
        });
    }

    /// <summary>
    /// Adds a click listener to every button in the scene that is not tracked yet. Called again
    /// after buttons are created or their listeners cleared.
    /// </summary>
    public void RefreshUIElements()
    {
        foreach (Button button in FindObjectsOfType<Button>())
        {
            if (trackedButtons.ContainsKey(button))
            {
                continue;
            }

            UnityAction listener = () => RecordEvent(new CustomEvent("buttonClicked")
            {
                { "buttonName", button.name },
            });
            button.onClick.AddListener(listener);
            trackedButtons.Add(button, listener);
        }
    }

    /// <summary>
    /// Removes the click listener and forgets the button, so the next refresh tracks it anew.
    /// </summary>
    public void UntrackButton(Button button)
    {
        if (trackedButtons.TryGetValue(button, out UnityAction listener))
        {
            button.onClick.RemoveListener(listener);
            trackedButtons.Remove(button);
        }
    }

    private void RecordEvent(CustomEvent customEvent)
    {
        if (!hasConsent)
        {
            return;
        }
        AnalyticsService.Instance.RecordEvent(customEvent);
    }

    private static string GetFileExtension(string path)
    {
        return Path.GetExtension(path ?? string.Empty).ToLowerInvariant();
    }
}
