using UnityEngine;

/// <summary>
/// Holds the path of the video the user loaded, which ExportHandler exports.
/// </summary>
public class VideoLoader : MonoBehaviour
{
    public string videoPath;
}
