/*
 * Records the selected display model by keeping only that model's GameObject active, reads the
 * selection back from the first active entry, and reports each change to analytics.
 */
using UnityEngine;
using ArtificeToolkit.Runtime.SerializedDictionary;

public class HLDSelector : MonoBehaviour
{
    public enum HLD
    {
        hld16inch,
        hld27inch,
        hld86inch,
    }

    public SerializedDictionary<HLD, GameObject> hlds;

    public HLD GetCurrentHLD()
    {
        foreach (var kvp in hlds)
        {
            if (kvp.Value.activeSelf)
            {
                return kvp.Key;
            }
        }
        return HLD.hld16inch; // Default to 16inch if none active
    }

    public void SwitchHLD(int selectedHLDIndex)
    {
        HLD previousHLD = GetCurrentHLD();
        // The int is cast straight to the enum, so index 0, 1, 2 follows the declaration order.
        // The previous model is read before any object is toggled.
        HLD newHLD = (HLD)selectedHLDIndex;
        
        foreach (var kvp in hlds)
        {
            kvp.Value.SetActive(kvp.Key == newHLD);
        }

        // Track analytics event if HLD model changed
        if (previousHLD != newHLD)
        {
            AnalyticsManager.Instance?.TrackHLDModelChanged(
                previousHLD.ToString(), 
                newHLD.ToString()
            );
        }
    }
}
