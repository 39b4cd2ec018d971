using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Manages popup notifications throughout the application.
/// This is a singleton manager that handles showing, hiding, and configuring popup panels.
/// 
/// Usage: 
/// Instead of manually creating popup objects, use the config parameter with the static configuration methods:
/// 
/// Example usage:
///   PopupManager.Instance.Show(PopupConfig.ExportRequired(onExport: () => { /* your export logic */ }));
///   PopupManager.Instance.Show(PopupConfig.ExportSuccess(outputPath, OpenOutputFile, () => { /* close */ }));
///   PopupManager.Instance.Show(PopupConfig.ExportFailed(errorMessage, OpenLogs, () => { /* close */ }));
///   
/// Or create custom popups:
///   var customPopup = new PopupConfig
///   {
///       Type = PopupType.ExportRequired,
///       Title = "Custom Title",
///       Message = "Custom message",
///       DynamicContent = "Additional details",
///       PrimaryButtonText = "Action",
///       SecondaryButtonText = "Close",
///       ShowSecondaryButton = true,
///       OnPrimaryAction = () => { /* action */ },
///       OnDismiss = () => { /* cleanup */ }
///   };
///   PopupManager.Instance.Show(customPopup);
/// </summary>
public class PopupManager : MonoBehaviour
{
    public static PopupManager Instance { get; private set; }

    [Header("UI References")]
    [Tooltip("The root GameObject of the popup panel")]
    public GameObject popupPanel;
    
    [Tooltip("The RectTransform of PopupModalTop for layout rebuilding")]
    public RectTransform popupModalTopRect;
    
    [Tooltip("Text component for the popup title")]
    public TMP_Text titleText;
    
    [Tooltip("Text component for the main message")]
    public TMP_Text messageText;
    
    [Tooltip("Text component for dynamic content (file paths, errors, etc.)")]
    public TMP_Text dynamicContentText;
    
    [Tooltip("The primary action button (right side)")]
    public Button primaryButton;
    
    [Tooltip("The secondary/dismiss button (left side)")]
    public Button secondaryButton;
    
    [Tooltip("Text component for the primary button label")]
    public TMP_Text primaryButtonText;
    
    [Tooltip("Text component for the secondary button label")]
    public TMP_Text secondaryButtonText;

    // Thread-safe queue for popup requests
    private readonly object lockObject = new object();
    /// <summary>
    /// Holds only one request: a second ShowThreadSafe before the next Update replaces the first.
    /// </summary>
    private PopupConfig? pendingPopup = null;

    void Awake()
    {
        // A duplicate manager destroys itself so Instance always points to the first one.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // Hide by default
        if (popupPanel != null)
        {
            popupPanel.SetActive(false);
        }
    }

    void Update()
    {
        // Process pending popup on main thread
        lock (lockObject)
        {
            if (pendingPopup.HasValue)
            {
                Show(pendingPopup.Value);
                pendingPopup = null;
            }
        }
    }

    /// <summary>
    /// Thread-safe method to show a popup from background threads.
    /// The popup will be queued and shown on the next Update call on the main thread.
    /// </summary>
    public void ShowThreadSafe(PopupConfig config)
    {
        lock (lockObject)
        {
            pendingPopup = config;
        }
    }

    /// <summary>
    /// Shows the popup dialog with the specified configuration.
    /// Uses the provided button text and callbacks to set up the popup dynamically.
    /// Must be called from the main thread (use ShowThreadSafe from background threads).
    /// </summary>
    public void Show(PopupConfig config)
    {
        if (popupPanel == null)
        {
            Debug.LogError("PopupManager: popupPanel is not assigned!");
            return;
        }

        // Update UI with config
        if (titleText != null)
        {
            titleText.text = config.Title;
        }
        
        if (messageText != null)
        {
            messageText.text = config.Message;
        }
        
        if (dynamicContentText != null)
        {
            bool hasDynamicContent = !string.IsNullOrEmpty(config.DynamicContent);
            dynamicContentText.gameObject.SetActive(hasDynamicContent);
            if (hasDynamicContent)
            {
                dynamicContentText.text = config.DynamicContent;
            }
        }

        // Setup Primary Button
        if (primaryButton != null)
        {
            // Remove previous analytics tracking
            AnalyticsManager.Instance?.UntrackButton(primaryButton);
            
            // Popups reuse the same buttons, so old listeners are cleared first; otherwise one
            // click would also run the previous popup's actions.
            primaryButton.onClick.RemoveAllListeners();
            
            if (primaryButtonText != null)
            {
                primaryButtonText.text = config.PrimaryButtonText;
            }
            
            // The lambda captures its own copy of the struct, so later changes to the caller's
            // copy don't affect it.
            primaryButton.onClick.AddListener(() =>
            {
                if (config.HideOnPrimaryAction)
                {
                    // Hide runs before the action so an action that opens a new popup isn't closed
                    // straight away.
                    Hide();
                }
                config.OnPrimaryAction?.Invoke();
            });
        }

        // Setup Secondary Button
        if (secondaryButton != null)
        {
            // When hidden, the secondary button keeps its old listeners; they are cleared on the
            // next Hide.
            secondaryButton.gameObject.SetActive(config.ShowSecondaryButton);
            
            if (config.ShowSecondaryButton)
            {
                // Remove previous analytics tracking
                AnalyticsManager.Instance?.UntrackButton(secondaryButton);
                
                secondaryButton.onClick.RemoveAllListeners();
                
                if (secondaryButtonText != null)
                {
                    secondaryButtonText.text = config.SecondaryButtonText;
                }
                
                secondaryButton.onClick.AddListener(() =>
                {
                    // Hide runs before OnDismiss, as for the primary button, so a dismiss action
                    // that opens a new popup isn't closed straight away.
                    Hide();
                    config.OnDismiss?.Invoke();
                });
            }
        }

        popupPanel.SetActive(true);

        // Force layout rebuild then track new buttons
        if (popupModalTopRect != null)
        {
            // The rebuild must come after the panel is activated so new text sizes are measured
            // before analytics reads the buttons.
            LayoutRebuilder.ForceRebuildLayoutImmediate(popupModalTopRect);
        }
        
        // Refresh UI tracking for newly created buttons
        AnalyticsManager.Instance?.RefreshUIElements();
    }

    /// <summary>
    /// Hides the popup dialog.
    /// </summary>
    public void Hide()
    {
        if (popupPanel != null)
        {
            popupPanel.SetActive(false);
        }

        // Clear button listeners to avoid memory leaks
        if (primaryButton != null)
        {
            primaryButton.onClick.RemoveAllListeners();
        }

        if (secondaryButton != null)
        {
            secondaryButton.onClick.RemoveAllListeners();
        }
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
