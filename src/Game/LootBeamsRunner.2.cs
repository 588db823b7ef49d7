using System;
using UnityEngine;

namespace SpellBrigadeLootBeams.Game;

/// <summary>
/// Drives the watcher, the renderer and the debug hotkeys every frame.
/// </summary>
public class LootBeamsRunner : MonoBehaviour
{
    /// <summary>
    /// Il2CppInterop needs this pointer constructor for injected component types.
    /// </summary>
    public LootBeamsRunner(IntPtr ptr) : base(ptr) { }

    public void Update()
    {
        // Unscaled time keeps pulses and bursts running through pauses or slowed time, and it
        // matches the Since stamps.
        float now = Time.unscaledTime;
        // Each stage has its own try. A failed scan still lets the last Tracked list be drawn.
        try
        {
            PickupWatcher.Update(now);
        }
        catch (Exception e)
        {
            ModLog.ErrorThrottled("watcher", e, now);
        }
        try
        {
            BeamRenderer.Render(PickupWatcher.Tracked, now);
        }
        catch (Exception e)
        {
            ModLog.ErrorThrottled("beams", e, now);
        }
        try
        {
            TestHotkeys.Update();
        }
        catch (Exception e)
        {
            ModLog.ErrorThrottled("hotkeys", e, now);
        }
    }

    /// <summary>
    /// This writes the tag that ModLog.Init looks for on the next launch. A session ending any
    /// other way is reported as a crash.
    /// </summary>
    public void OnApplicationQuit()
    {
        ModLog.Step(ModLog.CleanExit);
    }
}
