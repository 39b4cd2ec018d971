using UnityEngine;

public static class Utilities
{
    /// <summary>
    /// True when the device reports a network it can reach, by carrier or local area network.
    /// </summary>
    public static bool CheckForInternetConnection()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }
}
