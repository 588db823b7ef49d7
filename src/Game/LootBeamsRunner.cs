/*
 * Drives the mod from Unity's update loop: each frame the watcher refreshes its tracked list, the
 * renderer draws from that same list, and then the test hotkeys are polled. All three share one
 * unscaled timestamp, so slowing or pausing the game's time scale does not stall scans, pulses or
 * bursts.
 */
using System;
using UnityEngine;

namespace SpellBrigadeLootBeams.Game;

/// <summary>
/// The whole mod is this one small MonoBehaviour: every frame it lets the watcher look for
/// pickups, draws the beams and polls the test hotkeys. Each step is guarded on its own, so
/// one failing does not stop the others.
/// </summary>
public class LootBeamsRunner : MonoBehaviour
{
    /// <summary>
    /// Il2CppInterop calls this pointer constructor when it wraps the native object.
    /// </summary>
    public LootBeamsRunner(IntPtr ptr) : base(ptr) { }

    public void Update()
    {
        float now = Time.unscaledTime;
        try { PickupWatcher.Update(now); }
        catch (Exception ex) { ModLog.ErrorThrottled("watcher", ex, now); }
        try { BeamRenderer.Render(PickupWatcher.Tracked, now); }
        catch (Exception ex) { ModLog.ErrorThrottled("beams", ex, now); }
        try { TestHotkeys.Update(); }
        catch (Exception ex) { ModLog.ErrorThrottled("hotkeys", ex, now); }
    }

    /// <summary>A quit that goes through Unity's own shutdown marks the session as ended on purpose; without it the next session reads the last step as where this one died.</summary>
    public void OnApplicationQuit() => ModLog.Step(ModLog.CleanExit);
}
