/*
 * Lets other mods put a beam on their own items: Show hands the caller's key, position and colour
 * to PickupWatcher, stamped with unscaled time like the mod's own beams, so the drop burst is
 * timed the same way.
 */
using UnityEngine;
using SpellBrigadeLootBeams.Game;

namespace SpellBrigadeLootBeams;

/// <summary>
/// A way for other mods to put a beam on their own items: they do not need to know
/// this beam's look, they just say where the item is and pick a colour.
/// </summary>
public static class LootBeamsApi
{
    /// <summary>Bump this only when Show's parameter list or meaning changes.</summary>
    public const int ApiVersion = 1;

    /// <summary>Borrow the existing beam look under your own key. <paramref name="source"/> together with <paramref name="id"/> names the item.</summary>
    public static void Show(string source, int id, Vector3 position, Color color)
    {
        // While the mod is switched off, reports are simply dropped.
        if (!ModConfig.Enabled.Value) return;
        PickupWatcher.ShowModded(source, id, position, color, Time.unscaledTime);
    }
}
