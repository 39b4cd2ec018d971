/*
 * Checks how QuiltPhotosetLoader turns a quilt image or a folder of views into a Texture2DArray
 * and hands it to the alcove material. In a quilt, the qs part of the name gives columns by rows,
 * so qs3x2 yields six layers. A folder's images become layers in natural numeric order. A name
 * without qs loads nothing. The on-screen loader buttons depend on the remote config.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class QuiltPhotosetLoaderTests : SceneTest
{
    /// <summary>
    /// GetPixels is row-major, so for a 1024x2048 layer the middle pixel is at index 1024 * 1024 +
    /// 512.
    /// </summary>
    private static Color Center(Texture2DArray photoset, int layer)
    {
        return photoset.GetPixels(layer)[photoset.height / 2 * photoset.width + photoset.width / 2];
    }

    [Fact]
    public void AQuiltLoadsOneLayerPerCellFromTheBottomLeft()
    {
        // Cell (column, row from the bottom) is colored red = 40 * column, green = 100 * row.
        scene.quiltPhotosetLoader.filePath = WritePng("scene_qs3x2a0.75.png", 3 * 8, 2 * 16,
            (x, y) => new byte[] { (byte)(40 * (x / 8)), (byte)(100 * (1 - y / 16)), 200, 255 });

        scene.quiltPhotosetLoader.LoadAlcove();
        Player.RunFrame();

        Texture2DArray photoset = scene.quiltPhotosetLoader.photoset;
        // Every layer is scaled to 1024x2048, whatever the cell size; here the cells are 8x16.
        Assert.Equal((6, 1024, 2048), (photoset.depth, photoset.width, photoset.height));
        for (int layer = 0; layer < 6; layer++)
        {
            Color color = Center(photoset, layer);
            // Layers run left to right along the bottom row, then along the row above. Layer 4 is
            // column 1, row 1, so it has red 40 and green 100. The float channels are rounded back
            // to bytes.
            Assert.Equal((40 * (layer % 3), 100 * (layer / 3)), ((int)(color.r * 255 + 0.5f), (int)(color.g * 255 + 0.5f)));
        }
        Assert.Same(photoset, scene.alcoveMeshRenderer.material.GetTexture("_MainTexArray"));
        Assert.Equal(6, scene.alcoveMeshRenderer.material.GetInt("_ViewCount"));
    }

    [Fact]
    public void AFolderLoadsItsViewsInNaturalOrder()
    {
        string folder = Path.Combine(tempFolder, "views");
        Directory.CreateDirectory(folder);
        foreach (int view in new[] { 10, 2, 1 })
        {
            File.Move(WritePng($"view{view}.png", 4, 8, (x, y) => new byte[] { (byte)view, 0, 0, 255 }),
                Path.Combine(folder, $"view{view}.png"));
        }
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a view");
        // An image that does not decode is skipped and its layer stays blank.
        File.WriteAllText(Path.Combine(folder, "view5.png"), "not an image");

        scene.quiltPhotosetLoader.filePath = folder;
        scene.quiltPhotosetLoader.LoadAlcove();

        Texture2DArray photoset = scene.quiltPhotosetLoader.photoset;
        // Views 1, 2 and 10 sort numerically. The undecodable view5 takes the third slot with red
        // 0, and notes.txt adds no layer.
        Assert.Equal(new[] { 1, 2, 0, 10 }, Enumerable.Range(0, photoset.depth).Select(i => (int)(Center(photoset, i).r * 255 + 0.5f)));

        // Loading a quilt over it keeps only the new array: every texture made on the way, and the
        // folder's array, are destroyed.
        scene.quiltPhotosetLoader.filePath = WritePng("scene_qs2x1a0.5.png", 8, 8, (x, y) => new byte[] { 0, 0, 0, 255 });
        scene.quiltPhotosetLoader.LoadAlcove();
        Assert.Same(scene.quiltPhotosetLoader.photoset, Assert.Single(Resources.FindObjectsOfTypeAll<Texture>()));
    }

    [Fact]
    public void ANameWithoutQsLoadsNothing()
    {
        scene.quiltPhotosetLoader.filePath = WritePng("scene_3x2a0.75.png", 6, 4, (x, y) => new byte[] { 0, 0, 0, 255 });

        scene.quiltPhotosetLoader.LoadAlcove();

        Assert.Null(scene.quiltPhotosetLoader.photoset);
    }

    [Fact]
    public void TheLoaderButtonsShowOnlyWhenConfiguredAndLoadTheTypedPath()
    {
        string quilt = WritePng("scene_qs2x1a0.5.png", 8, 8, (x, y) => new byte[] { 0, 0, 0, 255 });
        WriteConfig("{\"alcove-replacement-buttons\": false}");
        AnswerConsent("Decline");
        // Text and a press are queued for the next OnGUI. The config turns the buttons off, so
        // nothing is drawn or loaded.
        GUILayout.QueueText(quilt);
        GUILayout.QueuePress("Load Alcove");
        Player.RunFrame();
        Assert.Empty(GUILayout.DrawnButtons);
        Assert.Null(scene.quiltPhotosetLoader.photoset);

        // With the variable cleared, checking for updates fetches the default config, which shows
        // the buttons. The same queued path then loads the 2x1 quilt into two layers.
        System.Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", null);
        scene.buttons["CheckForUpdatesButton"].onClick.Invoke();
        scene.RunFramesUntilIdle();
        GUILayout.QueueText(quilt);
        GUILayout.QueuePress("Load Alcove");
        Player.RunFrame();

        Assert.Contains("Load Alcove", GUILayout.DrawnButtons);
        Assert.Equal(2, scene.quiltPhotosetLoader.photoset.depth);
    }
}
