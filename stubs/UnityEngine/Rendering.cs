// Stand-in for UnityEngine's textures, render textures, Graphics, materials and Screen. There is no
// GPU here: every texture keeps its pixels in memory, rows bottom-up as Unity counts them, and
// images are decoded with StbImageSharp. Mip levels other than 0 are not kept.
using System;
using System.Collections.Generic;
using System.Linq;
using StbImageSharp;

// QuiltPhotosetLoader imports this namespace; nothing of it is called.
namespace UnityEngine.Rendering
{
}

namespace UnityEngine
{
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear,
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed values in this stub; Unity gives the current screen or window size in pixels.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public abstract class Texture : Object
    {
        /// <summary>
        /// The textures made and not destroyed yet, as the engine keeps them until Destroy.
        /// </summary>
        internal static readonly List<Texture> loaded = new List<Texture>();

        protected Texture()
        {
            loaded.Add(this);
        }

        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        /// <summary>
        /// The pixels of one layer, row by row from the bottom.
        /// </summary>
        internal abstract Color[] Pixels(int element);
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            // The textureFormat and mipChain arguments are ignored in this stub, and every pixel
            // is kept as a float Color; Unity allocates the texture in the given format and builds
            // a mip chain when mipChain is true.
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        internal override Color[] Pixels(int element) => pixels;

        /// <summary>
        /// Decodes PNG or JPEG data and takes its size; false when the data is not an image.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                // The decoder's rows run from the top.
                int source = (height - 1 - y) * width * 4;
                for (int x = 0; x < width; x++, source += 4)
                {
                    pixels[y * width + x] = new Color(image.Data[source] / 255f, image.Data[source + 1] / 255f,
                        image.Data[source + 2] / 255f, image.Data[source + 3] / 255f);
                }
            }
            return true;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
            {
                Array.Copy(pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
            }
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, pixels, pixels.Length);
        }

        /// <summary>
        /// Copies a block of RenderTexture.active into this texture at destX, destY.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture active = RenderTexture.active;
            for (int row = 0; row < (int)source.height; row++)
            {
                Array.Copy(active.Pixels(0), ((int)source.y + row) * active.width + (int)source.x,
                    pixels, (destY + row) * width + destX, (int)source.width);
            }
        }

        /// <summary>
        /// Nothing to upload without a GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }
    }

    public class Texture2DArray : Texture
    {
        private readonly Color[][] layers;

        public int depth => layers.Length;

        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            layers = new Color[depth][];
            for (int i = 0; i < depth; i++)
            {
                layers[i] = new Color[width * height];
            }
        }

        internal override Color[] Pixels(int element) => layers[element];

        public Color[] GetPixels(int arrayElement)
        {
            return (Color[])layers[arrayElement].Clone();
        }

        public void Apply(bool updateMipmaps)
        {
        }
    }

    public class RenderTexture : Texture
    {
        private readonly Color[] pixels;

        public static RenderTexture active { get; set; }

        private RenderTexture(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        internal override Color[] Pixels(int element) => pixels;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            // The depthBuffer argument is ignored, and each call makes a new texture in this stub;
            // Unity may hand back a texture released earlier with ReleaseTemporary.
            return new RenderTexture(width, height);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            Destroy(temp);
        }
    }

    public static class Resources
    {
        /// <summary>
        /// The textures of type T not destroyed yet; scene objects are not looked at.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Texture
        {
            return Texture.loaded.OfType<T>().ToArray();
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Resamples the source into the whole target, bilinear between pixel centres.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            Color[] from = source.Pixels(0);
            Color[] to = dest.Pixels(0);
            for (int y = 0; y < dest.height; y++)
            {
                float sy = Math.Clamp((y + 0.5f) * source.height / dest.height - 0.5f, 0, source.height - 1);
                int y0 = (int)sy;
                int y1 = Math.Min(y0 + 1, source.height - 1);
                float ty = sy - y0;
                for (int x = 0; x < dest.width; x++)
                {
                    float sx = Math.Clamp((x + 0.5f) * source.width / dest.width - 0.5f, 0, source.width - 1);
                    int x0 = (int)sx;
                    int x1 = Math.Min(x0 + 1, source.width - 1);
                    float tx = sx - x0;
                    Color bottom = Lerp(from[y0 * source.width + x0], from[y0 * source.width + x1], tx);
                    Color top = Lerp(from[y1 * source.width + x0], from[y1 * source.width + x1], tx);
                    to[y * dest.width + x] = Lerp(bottom, top, ty);
                }
            }
        }

        /// <summary>
        /// Copies one whole layer; both textures must have the same size.
        /// </summary>
        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip)
        {
            if (src.width != dst.width || src.height != dst.height)
            {
                throw new ArgumentException($"CopyTexture: source {src.width}x{src.height} and destination {dst.width}x{dst.height} differ in size");
            }
            // This stub ignores srcMip and dstMip and always copies level 0, since it keeps no
            // other levels; Unity copies the mip levels it is given.
            Array.Copy(src.Pixels(srcElement), dst.Pixels(dstElement), src.width * src.height);
        }

        private static Color Lerp(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            return textures.TryGetValue(name, out Texture value) ? value : null;
        }

        public void SetInt(string name, int value)
        {
            ints[name] = value;
        }

        public int GetInt(string name)
        {
            return ints.TryGetValue(name, out int value) ? value : 0;
        }
    }

    public class MeshRenderer : Component
    {
        private Material instance;

        /// <summary>
        /// The renderer's own material, made on first use.
        /// </summary>
        public Material material => instance ??= new Material();
    }
}
