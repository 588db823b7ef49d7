using System.Globalization;

namespace SpellBrigadeLootBeams.Core;

/// <summary>
/// Hex colour parsing in one place. Alpha defaults to 1 and every channel comes out in
/// 0.0-1.0.
/// </summary>
public static class HexColor
{
    /// <summary>
    /// #RRGGBB or #RRGGBBAA, with or without the #, case-insensitive. Nothing else: null,
    /// empty, other lengths and non-hex digits all fail, leaving the outputs at opaque black,
    /// so the caller's defaults win.
    /// </summary>
    public static bool TryParse(string? text, out float r, out float g, out float b, out float a)
    {
        // Set before any return, so every failure leaves opaque black.
        r = g = b = 0f;
        a = 1f;
        if (text is null)
        {
            return false;
        }
        var s = text.Trim();
        if (s.StartsWith("#"))
        {
            s = s.Substring(1);
        }
        // Checked before parsing, since the parser alone would accept shorter digit strings. Eight
        // hex digits exactly fill a uint.
        if (s.Length != 6 && s.Length != 8)
        {
            return false;
        }
        if (!uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgba))
        {
            return false;
        }
        if (s.Length == 6)
        {
            // A missing alpha becomes FF. Example: "FF8000" becomes 0xFF8000FF, giving r 1, g
            // about 0.502, b 0, a 1.
            rgba = (rgba << 8) | 0xFFu;
        }
        r = ((rgba >> 24) & 0xFFu) / 255f;
        g = ((rgba >> 16) & 0xFFu) / 255f;
        b = ((rgba >> 8) & 0xFFu) / 255f;
        a = (rgba & 0xFFu) / 255f;
        return true;
    }
}
