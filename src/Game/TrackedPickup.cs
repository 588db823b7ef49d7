/*
 * Carries one beam's state between PickupWatcher, whose Tracked list holds it, and BeamRenderer,
 * which reads it each frame to place, colour and time the beam.
 */
using SpellBrigadeLootBeams.Core;
using UnityEngine;

namespace SpellBrigadeLootBeams.Game;

/// <summary>
/// One item that gets a beam: either a live object in the scene, or a fixed position
/// reported by another mod.
/// </summary>
internal sealed class TrackedPickup
{
    public Transform Target;
    public PickupKind Kind;
    /// <summary>When the item was first seen; the drop burst counts from here.</summary>
    public float Since;
    /// <summary>Set when the beam stands at a fixed spot instead of following <see cref="Target"/>.</summary>
    public Vector3? Position;
    /// <summary>The item's own colour; null means the configured colour of its kind.</summary>
    public Color? Color;
    public float LastShown;
    /// <summary>
    /// Starts as NaN. BeamRenderer hands it, with the current y, to BeamRules.IsLifted to hold back
    /// beams of lifted items.
    /// </summary>
    public float GroundY = float.NaN;
}
