/*
 * Stand-ins for Unity's sprite rendering: the renderers, sprites, textures and materials hold
 * what is set on them and draw nothing. A texture keeps its pixels until Apply is told to drop
 * them, after which SetPixel fails, as in Unity.
 */
using System;
using UnityEngine.Rendering;

namespace UnityEngine;

public class Renderer : Component
{
    public bool enabled { get; set; } = true;
    public ShadowCastingMode shadowCastingMode { get; set; }
    public bool receiveShadows { get; set; } = true;
    public int sortingOrder { get; set; }
    public Material sharedMaterial { get; set; }
}

public sealed class SpriteRenderer : Renderer
{
    public Sprite sprite { get; set; }
    public Color color { get; set; } = Color.white;
}

public sealed class Material : Object
{
}

public sealed class Sprite : Object
{
    private Sprite() { }

    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    public Vector2 pivot { get; private set; }
    public float pixelsPerUnit { get; private set; }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
        new() { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
}

public enum TextureFormat
{
    RGBA32 = 4,
}

public enum TextureWrapMode
{
    Clamp = 1,
}

public enum FilterMode
{
    Bilinear = 1,
}

public sealed class Texture2D : Object
{
    private Color[] _pixels;

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
    {
        this.width = width;
        this.height = height;
        _pixels = new Color[width * height];
    }

    public int width { get; }
    public int height { get; }
    public TextureWrapMode wrapMode { get; set; }
    public FilterMode filterMode { get; set; }

    public void SetPixel(int x, int y, Color color)
    {
        if (_pixels == null) throw new InvalidOperationException($"Texture '{name}' is not readable.");
        _pixels[(y * width) + x] = color;
    }

    /// <summary>Uploads the pixels; with makeNoLongerReadable the CPU copy is dropped.</summary>
    public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
    {
        if (makeNoLongerReadable) _pixels = null;
    }
}
