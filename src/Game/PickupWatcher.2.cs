using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime;
using SpellBrigadeLootBeams.Core;
using UnityEngine;
using Unity.Netcode;

namespace SpellBrigadeLootBeams.Game;

/// <summary>
/// Since is Time.unscaledTime when the pickup was first seen. It is not reset while the pickup
/// stays tracked.
/// </summary>
internal sealed class TrackedPickup
{
    public Transform? Target;
    public PickupKind Kind;
    public float Since;
}

/// <summary>
/// Reads ScreenPointerManager, which holds one ScreenPointer per live pointer,
/// keyed by the transform it follows. A pickup whose pointer is gone is
/// dropped.
/// </summary>
internal static class PickupWatcher
{
    private const float PlayerLookupSeconds = 1f;

    /// <summary>
    /// Entries are keyed by the native transform pointer, so different managed wrappers of one
    /// transform match. Seen and Gone are reused on every scan.
    /// </summary>
    private static readonly Dictionary<IntPtr, TrackedPickup> ByPtr = new();
    private static readonly HashSet<IntPtr> Seen = new();
    private static readonly List<IntPtr> Gone = new();
    /// <summary>
    /// This is rebuilt only on a scan or a clear. Render reads it on every frame, so a target may
    /// be destroyed in between.
    /// </summary>
    public static readonly List<TrackedPickup> Tracked = new();

    /// <summary>Your own wizard, for fading beams up close. Read every frame;
    /// the identity lookup runs at most once per PlayerLookupSeconds.</summary>
    public static Vector3? PlayerPosition { get; private set; }

    private static float _nextScan;
    private static float _nextPlayerLookup;
    private static GameplayPlayerIdentity? _local;

    public static void Update(float now)
    {
        if (!ModConfig.Enabled.Value)
        {
            // An empty list hides every beam on the next Render. After re-enabling, each pickup
            // gets a new Since and bursts again.
            Clear();
            return;
        }

        UpdatePlayer(now);

        if (now < _nextScan)
        {
            return;
        }
        // Scheduling from now, not from the previous _nextScan, means a long frame never triggers
        // catch-up scans.
        _nextScan = now + ModConfig.ScanInterval.Value;
        Scan(now);
    }

    private static void Clear()
    {
        if (ByPtr.Count == 0 && Tracked.Count == 0)
        {
            return;
        }
        ByPtr.Clear();
        Tracked.Clear();
    }

    private static void UpdatePlayer(float now)
    {
        try
        {
            // The lookup runs again when the wizard is lost or no longer owned. FindObjectsOfType
            // searches the whole scene, so it runs at most once per PlayerLookupSeconds.
            if (_local == null || !_local.IsOwner)
            {
                if (now >= _nextPlayerLookup)
                {
                    _nextPlayerLookup = now + PlayerLookupSeconds;
                    _local = LocalIdentity();
                }
            }
            var obj = _local == null ? null : _local.currentGameplayPlayer;
            PlayerPosition = obj == null ? null : obj.transform.position;
        }
        catch (Exception e)
        {
            // Resetting lets a later frame retry the lookup. The warning appears once per launch.
            _local = null;
            PlayerPosition = null;
            ModLog.WarnOnce("player", "Could not find your wizard; beams will not fade up close. " + e.Message);
        }
    }

    /// <summary>The GameplayPlayerIdentity that is yours (IsOwner).</summary>
    private static GameplayPlayerIdentity? LocalIdentity()
    {
        ModLog.StepOnce("identity", "PickupWatcher: first GameplayPlayerIdentity lookup");
        // Il2Cpp needs Il2CppType.Of for the type and TryCast for a typed wrapper. The first owned
        // identity is returned.
        var ids = UnityEngine.Object.FindObjectsOfType(Il2CppType.Of<GameplayPlayerIdentity>());
        if (ids is null)
        {
            return null;
        }
        foreach (var o in ids)
        {
            var id = o?.TryCast<GameplayPlayerIdentity>();
            if (id != null && id.IsOwner)
            {
                return id;
            }
        }
        return null;
    }

    private static void Scan(float now)
    {
        ModLog.StepOnce("pointers", "PickupWatcher: first ScreenPointerManager read");
        // ScreenPointerManager singleton.
        var mgr = Singleton<ScreenPointerManager>.Instance;
        var dict = mgr != null ? mgr.activePointers : null;
        // Without the manager or its dictionary, every beam is dropped.
        if (dict is null)
        {
            Clear();
            return;
        }

        Seen.Clear();
        var e = dict.GetEnumerator();
        while (e.MoveNext())
        {
            var kv = e.Current;
            var key = kv.Key;
            var ptr = kv.Value;

            // Only the pickup kinds that are switched on.
            if (key == null || ptr == null || !TryKind(ptr.pointerType, out var kind) || !Wanted(kind))
            {
                continue;
            }
            // Skip pointers whose target is inactive.
            if (!key.gameObject.activeInHierarchy)
            {
                continue;
            }
            var iptr = key.Pointer;
            Seen.Add(iptr);

            // Existing entries keep their Kind and Since, so the burst plays only once per pickup.
            if (!ByPtr.ContainsKey(iptr))
            {
                ByPtr[iptr] = new TrackedPickup { Target = key, Kind = kind, Since = now };
                if (ModConfig.LogPickups.Value)
                {
                    var p = key.position;
                    ModLog.Info($"Pickup {kind}: '{key.name}' at ({p.x:0.#}, {p.y:0.#}, {p.z:0.#}).");
                }
            }
        }

        // Drop anything that is no longer pointed at.
        Gone.Clear();
        // Removal is collected into Gone first because ByPtr cannot change while its keys are
        // being enumerated.
        foreach (var k in ByPtr.Keys)
        {
            if (!Seen.Contains(k))
            {
                Gone.Add(k);
            }
        }
        for (int i = 0; i < Gone.Count; i++)
        {
            ByPtr.Remove(Gone[i]);
        }

        Tracked.Clear();
        foreach (var t in ByPtr.Values)
        {
            Tracked.Add(t);
        }
    }

    // The three pointer types that mark pickups.
    private static bool TryKind(PointerType type, out PickupKind kind)
    {
        switch (type)
        {
            case PointerType.PickupHealth:
                kind = PickupKind.Health;
                return true;
            case PointerType.Magnet:
                kind = PickupKind.Magnet;
                return true;
            case PointerType.PotionRare:
                kind = PickupKind.Artifact;
                return true;
            // The out value is unused when this returns false.
            default:
                kind = PickupKind.Health;
                return false;
        }
    }

    private static bool Wanted(PickupKind kind) => kind switch
    {
        PickupKind.Health => ModConfig.ShowHealth.Value,
        PickupKind.Magnet => ModConfig.ShowMagnet.Value,
        PickupKind.Artifact => ModConfig.ShowArtifact.Value,
        _ => false,
    };
}
