/*
 * Loads either a folder of images or a single quilt image into a Texture2DArray whose layers are
 * all rescaled to 1024 by 2048, and binds it to the alcove renderers' materials. LoadAlcove reads
 * filePath, which the optional IMGUI panel or the file pickers set, and replaces the previously
 * held array. Update keeps each material's _ViewCount equal to the array's layer count every
 * frame. NaturalComparer orders folder images by the numbers in their names, and ResizeTexture
 * does the GPU rescale used for every layer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SFB;
using Unity.Services.RemoteConfig;
using UnityEngine;
using UnityEngine.Rendering;


public class QuiltPhotosetLoader : MonoBehaviour, IGUIHandlable
{
    /// <summary>
    /// Currently loaded array; each successful LoadAlcove destroys and replaces it, and its depth
    /// drives _ViewCount.
    /// </summary>
    public Texture2DArray photoset;
    /// <summary>
    /// Either a folder path with no extension or a quilt image path; surrounding quotes are
    /// stripped before use.
    /// </summary>
    public string filePath;

    public MeshRenderer[] alcoveMeshRenderer;
    public bool autoLoad;


    void Start()
    {
        if (autoLoad)
        {
            LoadAlcove();
        }
    }


    public string PickPhotosetPath()
    {
        string[] folder = StandaloneFileBrowser.OpenFolderPanel("Select Photoset Folder", "", false);
        Debug.Log("Selected photoset path: " + folder);
        // Returns the first chosen folder, or null when the dialog is cancelled and the array is
        // empty.
        if (folder.Length > 0) return folder[0];
        return null;
    }

    public string PickQuiltPath()
    {
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Select Quilt Image", "", new[]
        {
            new ExtensionFilter("Images", "png", "jpg", "jpeg")
        }, false);
        Debug.Log("Selected quilt path: " + paths);
        if (paths.Length > 0) return paths[0];
        return null;
    }


    public void LoadAlcove()
    {
        if (string.IsNullOrEmpty(filePath))
        {
            Debug.Log("No path selected");
            return;
        }

        //convert string to correct path
        string filePathSanitized = filePath.Replace("\"", "");
        // Only the last file name is kept and joined to the streaming assets folder, so
        // StreamingAssets/a/b.png becomes that folder plus b.png.
        if (filePathSanitized.StartsWith("StreamingAssets"))
        {
            filePathSanitized = System.IO.Path.Combine(Application.streamingAssetsPath, System.IO.Path.GetFileName(filePathSanitized));
        }

        //get rows and columns from filename
        int columns = 0;
        int rows = 0;
        // Every layer from either source is rescaled to this fixed size, whatever the input
        // dimensions.
        int imageWidth = 1024;
        int imageHeight = 2048;

        // A path with no extension is treated as a folder of images, anything else as a quilt
        // file.
        if (string.IsNullOrEmpty(System.IO.Path.GetExtension(filePathSanitized)))
        {
            if (!System.IO.Directory.Exists(filePathSanitized))
            {
                Debug.Log("Directory doesn't exist: " + filePathSanitized);
                return;
            }
            
            string[] imageFiles = System.IO.Directory.GetFiles(filePathSanitized)
                .Where(f => f.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase))
                .ToArray();

            // Natural order puts view2.png before view10.png, so layer order follows the numbers
            // in file names.
            imageFiles = imageFiles.OrderBy(path => System.IO.Path.GetFileName(path), new NaturalComparer()).ToArray();


            if (imageFiles.Length == 0)
            {
                Debug.Log("no images in folder: " + filePathSanitized);
                return;
            }

            // The first image sets the reference width and height; later files of another size are
            // skipped.
            byte[] firstImageContents = System.IO.File.ReadAllBytes(imageFiles[0]);
            var firstImage = new Texture2D(2, 2);
            if (!firstImage.LoadImage(firstImageContents, false))
            {
                Debug.Log("Failed to load first image: " + imageFiles[0]);
                Destroy(firstImage);
                return;
            }

            TextureFormat textureFormat = TextureFormat.ARGB32;

            var texArray = new Texture2DArray(imageWidth, imageHeight, imageFiles.Length, textureFormat, true);
            texArray.wrapMode = TextureWrapMode.Clamp;

            // The layer index is the file index, so a skipped file leaves its layer without copied
            // pixels instead of shifting later images down.
            for (int i = 0; i < imageFiles.Length; i++)
            {
                byte[] imageContents = System.IO.File.ReadAllBytes(imageFiles[i]);
                var texture = new Texture2D(firstImage.width, firstImage.height, textureFormat, true);

                if (!texture.LoadImage(imageContents, false))
                {
                    Debug.Log("Skipping image (failed to load): " + imageFiles[i]);
                    Destroy(texture);
                    continue;
                }
                else if (texture.width != firstImage.width || texture.height != firstImage.height)
                {
                    Debug.Log("Skipping image (dimension mismatch): " + imageFiles[i]);
                    Destroy(texture);
                    continue;
                }

                texture.Apply();
                var resized = ResizeTexture(texture, imageWidth, imageHeight, textureFormat);
                Destroy(texture);

                // Copies mip 0 of the resized texture into layer i, mip 0; both sides are ARGB32
                // at the same size, which CopyTexture needs.
                Graphics.CopyTexture(resized, 0, 0, texArray, i, 0);
                Destroy(resized);
            }
            Destroy(firstImage);
            // The old array is destroyed only after the new one is built, so every early return
            // leaves the current photoset in place.
            Destroy(photoset);
            photoset = texArray;

        }
        else
        {
            string fileNameNoExt = System.IO.Path.GetFileNameWithoutExtension(filePathSanitized);
            int qsIndex = fileNameNoExt.LastIndexOf("qs", StringComparison.OrdinalIgnoreCase);
            if (qsIndex == -1)
            {
                Debug.Log("Filename missing 'qs' segment: " + fileNameNoExt);
                return;
            }

            // Example: name scene_qs8x6a0.75 gives segment 8x6a0.75, which splits on x and a into
            // 8, 6 and 0.75: 8 columns, 6 rows, aspect 0.75. LastIndexOf means the final qs in the
            // name is used.
            string segment = fileNameNoExt.Substring(qsIndex + 2);
            string[] parts = segment.Split(new char[] { 'x', 'a' });
            if (parts.Length != 3)
            {
                Debug.Log("Filename formatting incorrect for tiling: " + fileNameNoExt);
                return;
            }

            // int.Parse and float.Parse throw on non-numeric parts, and nothing here catches that.
            columns = int.Parse(parts[0]);
            rows = int.Parse(parts[1]);
            float aspect = float.Parse(parts[2]);


            if (!System.IO.File.Exists(filePathSanitized))
            {
                Debug.Log("File doesn't exist: " + filePathSanitized);
                return;
            }

            byte[] contents = System.IO.File.ReadAllBytes(filePathSanitized);
            var unloadedQuilt = new Texture2D(2, 2);

            if (!unloadedQuilt.LoadImage(contents, false))
            {
                Debug.Log("Failed to load image: " + filePathSanitized);
                Destroy(unloadedQuilt);
                return;
            }

            // Integer division drops leftover pixels: a 4096 by 4096 quilt with 8 columns and 6
            // rows gives 512 by 682 cells, leaving 4 pixel rows unread.
            int cellWidth = unloadedQuilt.width / columns;
            int cellHeight = unloadedQuilt.height / rows;
            int viewCount = columns * rows;
            TextureFormat textureFormat = TextureFormat.ARGB32;

            //create a new texture2Darray with the same number of layers as views in the quilt file
            var texArray = new Texture2DArray(imageWidth, imageHeight, viewCount, textureFormat, true);
            texArray.wrapMode = TextureWrapMode.Clamp;


            int viewIndex = 0;
            // GetPixels counts y from the bottom edge, so view 0 is the bottom-left cell and views
            // advance left to right, then upward.
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < columns; x++)
                {
                    var cell = new Texture2D(cellWidth, cellHeight, textureFormat, false);
                    cell.SetPixels(unloadedQuilt.GetPixels(x * cellWidth, y * cellHeight, cellWidth, cellHeight));
                    cell.Apply();
                    var resized = ResizeTexture(cell, imageWidth, imageHeight, textureFormat);
                    Graphics.CopyTexture(resized, 0, 0, texArray, viewIndex, 0);
                    Destroy(cell);
                    Destroy(resized);
                    viewIndex++;
                }
            }
            Destroy(unloadedQuilt);
            Destroy(photoset);
            photoset = texArray;

        }
        // Both branches reach here with photoset holding the new array, which each renderer's
        // material then receives as _MainTexArray.
        photoset.Apply(true);
        foreach (MeshRenderer meshRenderer in alcoveMeshRenderer)
        {
            meshRenderer.material.SetTexture("_MainTexArray", photoset);
        }
    }

    void Update()
    {
        // Pushes the layer count every frame, so materials follow whichever array is current.
        if (photoset != null)
        {
            foreach (MeshRenderer meshRenderer in alcoveMeshRenderer)
            {
                meshRenderer.material.SetInt("_ViewCount", photoset.depth);
            }
        }
    }

    public void GUIDraw()
    {
        // The panel stays hidden unless Remote Config's alcove-replacement-buttons flag is true;
        // before any fetch completes the default false applies.
        if (!RemoteConfigService.Instance.appConfig.GetBool("alcove-replacement-buttons", false)) return;
            GUILayout.Label("Alcove Loader");
            filePath = GUILayout.TextField(filePath);
            if (GUILayout.Button("Pick Photoset Folder"))
            {
                // A cancelled picker sets filePath to null, which LoadAlcove logs as no path and
                // ignores.
                filePath = PickPhotosetPath();
                LoadAlcove();
            }
            if (GUILayout.Button("Pick Quilt Image"))
            {
                filePath = PickQuiltPath();
                LoadAlcove();
            }
            if (GUILayout.Button("Load Alcove"))
            {
                LoadAlcove();
            }


    }

    public class NaturalComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            // Splits a name into alternating runs of digits and non-digits, e.g. img10.png into
            // img, 10 and .png.
            var re = new Regex(@"\d+|\D+");
            var matchesX = re.Matches(x);
            var matchesY = re.Matches(y);

            int count = Math.Min(matchesX.Count, matchesY.Count);
            for (int i = 0; i < count; i++)
            {
                string sx = matchesX[i].Value;
                string sy = matchesY[i].Value;

                // A digit run too large for int fails TryParse and falls back to text comparison.
                int? nx = int.TryParse(sx, out var nx_val) ? nx_val : null;
                int? ny = int.TryParse(sy, out var ny_val) ? ny_val : null;

                int cmp;
                // Numeric runs compare by value, so 2 sorts before 10; any other pair compares
                // case-insensitively as text.
                if (nx != null && ny != null)
                {
                    cmp = nx.Value.CompareTo(ny.Value);
                }
                else
                {
                    // fallback to ordinal comparison for non-numeric parts
                    cmp = string.Compare(sx, sy, StringComparison.OrdinalIgnoreCase);
                }

                if (cmp != 0) return cmp;
            }

            // When all shared runs are equal, the name with fewer runs sorts first.
            return matchesX.Count.CompareTo(matchesY.Count);
        }
    }

    public static Texture2D ResizeTexture(Texture2D source, int width, int height, TextureFormat format)
    {
        // Blitting into a render target of the requested size does the scaling on the GPU; setting
        // the source to bilinear also changes the caller's texture.
        RenderTexture rt = RenderTexture.GetTemporary(width, height, 0);
        RenderTexture.active = rt;
        source.filterMode = FilterMode.Bilinear;
        Graphics.Blit(source, rt);

        Texture2D result = new Texture2D(width, height, format, true);
        // ReadPixels copies from the active render target, so rt must stay active until here;
        // afterwards the active target is cleared and rt goes back to the pool.
        result.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        result.Apply(updateMipmaps: true, makeNoLongerReadable: false);
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(rt);

        // The caller owns the returned texture and must destroy it, as LoadAlcove does after each
        // copy.
        return result;
    }


}
