// Stand-in for the Unity engine's rendering as plain data: renderers, materials, shaders, textures with real pixels,
// render textures and Blit, sprites, PNG encoding, lights, rigidbodies and colliders. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine;

public class Renderer : Component
{
    public bool enabled = true;
    [SerializeField] private Material m_sharedMaterial;
    [NonSerialized] private bool m_ownMaterial;
    private Dictionary<string, Color> m_block = new Dictionary<string, Color>();

    public Material sharedMaterial
    {
        get => m_sharedMaterial;
        set => m_sharedMaterial = value;
    }

    // the renderer's own copy of its shared material, made on first use, as in Unity
    public Material material
    {
        get
        {
            if (!m_ownMaterial && m_sharedMaterial != null)
            {
                m_sharedMaterial = new Material(m_sharedMaterial) { name = m_sharedMaterial.name + " (Instance)" };
                m_ownMaterial = true;
            }

            return m_sharedMaterial;
        }
        set
        {
            m_sharedMaterial = value;
            m_ownMaterial = true;
        }
    }

    /// <summary>
    /// Always a unit cube placed by the transform, whatever the mesh, whereas Unity's
    /// Renderer.bounds enclose the actual mesh in world space.
    /// </summary>
    public Bounds bounds => UnitCubeBounds(transform);

    // the world box around a unit cube placed by the transform (position, rotation, lossy scale)
    internal static Bounds UnitCubeBounds(Transform t)
    {
        Vector3 half = t.lossyScale * 0.5f, extents = Vector3.zero;
        foreach (Vector3 axis in new[] { new Vector3(half.x, 0f, 0f), new Vector3(0f, half.y, 0f), new Vector3(0f, 0f, half.z) })
        {
            Vector3 r = t.rotation * axis;
            extents += new Vector3(Mathf.Abs(r.x), Mathf.Abs(r.y), Mathf.Abs(r.z));
        }

        return new Bounds(t.position, extents * 2f);
    }

    public void SetPropertyBlock(MaterialPropertyBlock block) => m_block = new Dictionary<string, Color>(block.m_colors);
}

public class MeshRenderer : Renderer
{
}

public class ParticleSystemRenderer : Renderer
{
}

public class LineRenderer : Renderer
{
    public Color startColor = Color.white, endColor = Color.white;
    public float startWidth = 1f, endWidth = 1f;
    public bool loop;
    [SerializeField] private Vector3[] m_positions = new Vector3[0];

    public int positionCount
    {
        get => m_positions.Length;
        set => Array.Resize(ref m_positions, value);
    }

    public void SetPositions(Vector3[] positions) => Array.Copy(positions, m_positions, Math.Min(positions.Length, m_positions.Length));

    public Vector3 GetPosition(int index) => m_positions[index];
}

public class MaterialPropertyBlock
{
    internal Dictionary<string, Color> m_colors = new Dictionary<string, Color>();

    public void SetColor(string name, Color value) => m_colors[name] = value;

    public Color GetColor(string name) => m_colors.TryGetValue(name, out Color c) ? c : Color.clear;
}

public class Shader : Object
{
    private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

    /// <summary>
    /// Any name gives a shader, made and cached on first request, whereas Unity's Shader.Find
    /// returns null for a shader it cannot find.
    /// </summary>
    public static Shader Find(string name)
    {
        if (!s_shaders.TryGetValue(name, out Shader shader))
        {
            s_shaders[name] = shader = new Shader { name = name };
        }

        return shader;
    }
}

public class Material : Object
{
    public Shader shader;
    public Texture mainTexture;
    public Vector2 mainTextureScale = new Vector2(1f, 1f);
    private readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
    private readonly HashSet<string> m_keywords = new HashSet<string>();

    public Material(Shader shader)
    {
        this.shader = shader;
    }

    public Material(Material source)
    {
        name = source.name;
        shader = source.shader;
        mainTexture = source.mainTexture;
        mainTextureScale = source.mainTextureScale;
        m_colors = new Dictionary<string, Color>(source.m_colors);
        m_keywords = new HashSet<string>(source.m_keywords);
    }

    public Color color
    {
        get => GetColor("_Color");
        set => SetColor("_Color", value);
    }

    public void SetColor(string name, Color value) => m_colors[name] = value;

    public Color GetColor(string name) => m_colors.TryGetValue(name, out Color c) ? c : Color.clear;

    public void EnableKeyword(string keyword) => m_keywords.Add(keyword);

    public bool IsKeywordEnabled(string keyword) => m_keywords.Contains(keyword);
}

public enum TextureFormat
{
    RGBA32 = 4,
}

// pixels are kept as colours, row by row from the bottom, as Unity's GetPixels gives them
public class Texture : Object
{
    internal Color[] m_pixels;

    public int width { get; protected set; }

    public int height { get; protected set; }

    protected Texture(int width, int height, Color fill)
    {
        this.width = width;
        this.height = height;
        m_pixels = new Color[width * height];
        Array.Fill(m_pixels, fill);
    }

    // texel (x, y), wrapped around as Unity's default Repeat mode does
    internal Color Texel(int x, int y) => m_pixels[(y % height + height) % height * width + (x % width + width) % width];

    internal Color Bilinear(float u, float v)
    {
        float fx = u * width - 0.5f, fy = v * height - 0.5f;
        int x = Mathf.FloorToInt(fx), y = Mathf.FloorToInt(fy);
        float tx = fx - x, ty = fy - y;
        Color bottom = Color.Lerp(Texel(x, y), Texel(x + 1, y), tx);
        Color top = Color.Lerp(Texel(x, y + 1), Texel(x + 1, y + 1), tx);
        return Color.Lerp(bottom, top, ty);
    }
}

public class Texture2D : Texture
{
    public TextureFormat format;
    private Color[][] m_mips;

    // Unity fills a new texture with this grey
    public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
    {
    }

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        : base(width, height, new Color(205f / 255f, 205f / 255f, 205f / 255f, 205f / 255f))
    {
        format = textureFormat;
        int levels = 1;
        while (mipChain && Math.Max(width, height) >> levels > 0)
        {
            levels++;
        }

        m_mips = new Color[levels][];
        m_mips[0] = m_pixels;
        Apply();
    }

    private int MipWidth(int mip) => Math.Max(1, width >> mip);

    public Color GetPixel(int x, int y) => Texel(x, y);

    public void SetPixel(int x, int y, Color color) => m_pixels[y * width + x] = color;

    public Color[] GetPixels() => GetPixels(0);

    public Color[] GetPixels(int mip) => (Color[])m_mips[mip].Clone();

    public void SetPixels(Color[] colors) => SetPixels(colors, 0);

    public void SetPixels(Color[] colors, int mip) => Array.Copy(colors, m_mips[mip], m_mips[mip].Length);

    public Color GetPixelBilinear(float u, float v) => Bilinear(u, v);

    /// <summary>
    /// Reads straight from RenderTexture.active and throws when that is null, whereas Unity then
    /// reads from the screen.
    /// </summary>
    public void ReadPixels(Rect source, int destX, int destY)
    {
        RenderTexture from = RenderTexture.active;
        for (int y = 0; y < (int)source.height; y++)
        {
            for (int x = 0; x < (int)source.width; x++)
            {
                SetPixel(destX + x, destY + y, from.m_pixels[((int)source.y + y) * from.width + (int)source.x + x]);
            }
        }
    }

    // rebuilds the smaller mip levels from the full one, each texel the mean of (up to) four above it
    public void Apply()
    {
        for (int mip = 1; mip < m_mips.Length; mip++)
        {
            int w = MipWidth(mip), h = Math.Max(1, height >> mip), pw = MipWidth(mip - 1), ph = Math.Max(1, height >> (mip - 1));
            Color[] above = m_mips[mip - 1], level = m_mips[mip] ??= new Color[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int x0 = Math.Min(2 * x, pw - 1), x1 = Math.Min(2 * x + 1, pw - 1), y0 = Math.Min(2 * y, ph - 1), y1 = Math.Min(2 * y + 1, ph - 1);
                    level[y * w + x] = (above[y0 * pw + x0] + above[y0 * pw + x1] + above[y1 * pw + x0] + above[y1 * pw + x1]) * 0.25f;
                }
            }
        }
    }
}

public class RenderTexture : Texture
{
    public static RenderTexture active;

    public RenderTexture(int width, int height) : base(width, height, Color.clear)
    {
    }

    /// <summary>
    /// Always a fresh texture cleared to transparent, whereas Unity may hand back a pooled texture
    /// whose contents are undefined.
    /// </summary>
    public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height);

    // no pool here: a released temporary is simply left to the garbage collector
    public static void ReleaseTemporary(RenderTexture temp)
    {
    }
}

public static class Graphics
{
    /// <summary>
    /// Leaves RenderTexture.active untouched, whereas Unity's Blit makes dest the active render
    /// target; no shader runs here, only a straight copy or a bilinear resample.
    /// </summary>
    public static void Blit(Texture source, RenderTexture dest)
    {
        if (source.width == dest.width && source.height == dest.height)
        {
            Array.Copy(source.m_pixels, dest.m_pixels, dest.m_pixels.Length);
            return;
        }

        for (int y = 0; y < dest.height; y++)
        {
            for (int x = 0; x < dest.width; x++)
            {
                dest.m_pixels[y * dest.width + x] = source.Bilinear((x + 0.5f) / dest.width, (y + 0.5f) / dest.height);
            }
        }
    }
}

public class Sprite : Object
{
    public Texture2D texture;
    public Rect rect;
    public Vector2 pivot;

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
}

public static class ImageConversion
{
    // RGBA bytes, rows top-down (Unity keeps them bottom-up), handed to StbImageWriteSharp
    public static byte[] EncodeToPNG(this Texture2D texture)
    {
        int w = texture.width, h = texture.height;
        var data = new byte[w * h * 4];
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                Color c = texture.m_pixels[(h - 1 - y) * w + x];
                int i = (y * w + x) * 4;
                data[i] = ToByte(c.r);
                data[i + 1] = ToByte(c.g);
                data[i + 2] = ToByte(c.b);
                data[i + 3] = ToByte(c.a);
            }
        }

        using var stream = new MemoryStream();
        new ImageWriter().WritePng(data, w, h, ColorComponents.RedGreenBlueAlpha, stream);
        return stream.ToArray();
    }

    private static byte ToByte(float f) => (byte)MathF.Round(Mathf.Clamp01(f) * 255f);
}

public class Light : Behaviour
{
    public Color color = Color.white;
}

/// <summary>
/// Empty: no mass, velocity or physics step acts on it, unlike Unity's Rigidbody.
/// </summary>
public class Rigidbody : Component
{
}

public class Collider : Component
{
    public bool enabled = true;

    /// <summary>
    /// Gives a unit cube from the transform whatever the collider's shape, even when disabled,
    /// whereas Unity's Collider.bounds fit the real shape and are empty for a disabled collider.
    /// </summary>
    public Bounds bounds => Renderer.UnitCubeBounds(transform);
}
