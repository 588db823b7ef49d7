using System;

namespace SpellBrigadeLootBeams.Core;
/// <summary>
/// The beam's glow mask, computed in code.
///
/// Lateral: gaussian core plus a softer skirt, so the body is bright across its width.
/// Vertical: a short ramp up from the base, then a falloff toward the head.
/// </summary>
public static class BeamTexture
{
    /// <summary>The alpha of one pixel. Non-positive dimensions give 0.</summary>
    public static float AlphaAt(int x, int y, int width, int height)
    {
        if (width <= 0 || height <= 0)
        {
            return 0f;
        }
        // u runs from -1 to 1 across the width at pixel centres. v runs from 0 at row 0, the base,
        // toward 1.
        var u = (x + 0.5f) / width * 2f - 1f;
        var v = (y + 0.5f) / height;
        var d = Math.Abs(u);
        // At the edge, core is exp(-30) and skirt is 0, so the edges fade to nothing.
        var core = MathF.Exp(-d * d * 30f);
        var skirt = MathF.Pow(Math.Max(0f, 1f - d), 1.6f) * 0.7f;
        // At the centre, core 1 plus skirt 0.7 is capped to 1.
        var lateral = Math.Min(1f, core + skirt);
        var vertical = Math.Min(1f, v / 0.06f)        // ramp over the first 6% of the height
            * MathF.Pow(1f - v, 0.8f);                // falling off toward the head
        return lateral * vertical;
    }
}
