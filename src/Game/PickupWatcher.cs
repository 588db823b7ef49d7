/*
 * Keeps one list of pickups that should get a beam, rebuilt on every Update call, which is the
 * only entry point besides ShowModded. Each Update refreshes the local wizard's position, rereads
 * the game's screen-pointer registry when the scan interval has passed, drops modded announcements
 * that are older than half a second, and then joins game and modded pickups into Tracked. Game
 * pickups are keyed by the native address of their Transform, so the same object keeps one entry
 * across scans, along with its first-seen time and ground height. Modded pickups stay only while
 * ShowModded keeps being called for them. All state is static and shared with readers of Tracked
 * and PlayerPosition.
 */
using System.Collections.Generic;
using SpellBrigadeLootBeams.Core;
using Unity.Netcode;
using UnityEngine;

namespace SpellBrigadeLootBeams.Game;

/// <summary>
/// Finds pickups worth a beam, read-only.
///
/// The registry is ScreenPointerManager.activePointers: one ScreenPointer entry per pickup,
/// keyed by the pickup's Transform, with pointerType the pickup category. A pickup is dropped
/// once its entry is gone from the registry.
/// Pickups from other mods come in through <see cref="ShowModded"/> and are forgotten once they
/// stop being announced.
/// </summary>
internal static class PickupWatcher
{
    /// <summary>
    /// Entries survive from scan to scan, so Since and GroundY keep the values from the first
    /// sighting until the pickup leaves the registry.
    /// </summary>
    private static readonly Dictionary<nint, TrackedPickup> ByPtr = new();
    private static readonly HashSet<nint> Seen = new();
    /// <summary>
    /// These scratch collections are cleared and reused rather than reallocated on each pass.
    /// </summary>
    private static readonly List<nint> Gone = new();

    /// <summary>
    /// Readers see the state left by the most recent Update; the list is cleared and refilled each
    /// time.
    /// </summary>
    public static readonly List<TrackedPickup> Tracked = new();
    private static readonly List<TrackedPickup> GameItems = new();

    private static readonly Dictionary<(string Source, int Id), TrackedPickup> Modded = new();
    private static readonly List<(string Source, int Id)> ModdedGone = new();
    private const float ModdedTimeout = 0.5f;

    private const float PlayerLookupSeconds = 1f;
    /// <summary>
    /// Both deadlines start at 0, so the first Update with a non-negative time scans and looks up
    /// the player at once.
    /// </summary>
    private static float _nextScan;
    private static float _nextPlayerLookup;

    // The local wizard, for the close-up fade.
    private static GameplayPlayerIdentity _local;

    public static Vector3? PlayerPosition { get; private set; }

    /// <summary>Called for every pickup another mod announced.</summary>
    public static void ShowModded(string source, int id, Vector3 position, Color color, float now)
    {
        // Keying on source and id together keeps equal ids from different mods apart.
        if (!Modded.TryGetValue((source, id), out TrackedPickup entry))
        {
            // Since is set only on the first announcement. Later calls move the pickup, recolour
            // it and refresh LastShown without restarting its fade-in.
            entry = new TrackedPickup
            {
                Kind = PickupKind.Modded,
                Since = now,
            };
            Modded[(source, id)] = entry;

            if (ModConfig.LogPickups.Value)
            {
                ModLog.Info($"Pickup from {source} #{id} at ({position.x:0.#}, {position.y:0.#}, {position.z:0.#}).");
            }
        }

        entry.Position = position;
        entry.Color = color;
        entry.LastShown = now;
    }
    // Changes to the beams.
    public static void Update(float now)
    {
        if (!ModConfig.Enabled.Value)
        {
            // Modded entries are wiped as well, so after re-enabling, pickups still being
            // announced come back as new entries with a fresh Since.
            Clear();
            return;
        }

        // The player is refreshed before the scan, so PlayerPosition is current for anything
        // reading it after this call.
        UpdatePlayer(now);

        if (now >= _nextScan)
        {
            // The next scan is scheduled from now rather than from the old deadline. An interval
            // of 0 or less makes it scan every frame.
            _nextScan = now + ModConfig.ScanInterval.Value;
            Scan(now);
        }

        // Forget modded pickups that have stopped being announced (they were deleted).
        ModdedGone.Clear();
        // Expired keys are gathered first because removing from a Dictionary while enumerating it
        // throws.
        foreach (KeyValuePair<(string Source, int Id), TrackedPickup> pair in Modded)
        {
            // The comparison is strict: a pickup last shown at 10.0 is dropped on the first Update
            // after 10.5.
            if (now - pair.Value.LastShown > ModdedTimeout)
            {
                ModdedGone.Add(pair.Key);
            }
        }
        foreach ((string Source, int Id) key in ModdedGone)
        {
            Modded.Remove(key);
        }

        // Rebuild the beam list every frame.
        Tracked.Clear();
        // GameItems changes only on scans, so between scans the game pickups stay as last scanned.
        // Modded pickups are appended after them, and turning ShowModded off only hides them; they
        // are still tracked and still expire.
        Tracked.AddRange(GameItems);
        if (ModConfig.ShowModded.Value)
        {
            foreach (TrackedPickup entry in Modded.Values)
            {
                Tracked.Add(entry);
            }
        }
    }

    private static void Clear()
    {
        ByPtr.Clear();
        GameItems.Clear();
        Modded.Clear();
        Tracked.Clear();
    }

    private static void UpdatePlayer(float now)
    {
        try
        {
            // A new lookup happens only when there is no identity or it is no longer owned, and at
            // most once per second. Until one is found, PlayerPosition stays null.
            if (_local == null || !_local.IsOwner)
            {
                if (now >= _nextPlayerLookup)
                {
                    _nextPlayerLookup = now + PlayerLookupSeconds;
                    _local = LocalIdentity();
                }
            }

            // A null currentGameplayPlayer also leaves PlayerPosition null. TestHotkeys reads that
            // null as no wizard in play.
            NetworkObject player = _local != null ? _local.currentGameplayPlayer : null;
            PlayerPosition = player != null
                ? player.transform.position
                : null;
        }
        catch (System.Exception ex)
        {
            // Dropping the cached identity makes a later Update look it up again once the throttle
            // allows, while the warning is logged only once.
            _local = null;
            PlayerPosition = null;
            ModLog.WarnOnce("player", $"Could not find your wizard; beams will not fade up close. {ex.Message}");
        }
    }

    private static GameplayPlayerIdentity LocalIdentity()
    {
        // Take the mission's own player list first; fall back to a scene search.
        ModLog.StepOnce("identity", "PickupWatcher: first GameplayPlayerIdentity lookup");
        try
        {
            GameplayPlayerManager manager = Singleton<GameplayPlayerManager>.Instance;
            Il2CppSystem.Collections.Generic.List<GameplayPlayerIdentity> players = manager != null ? manager.Identities : null;
            if (players != null)
            {
                for (int i = 0; i < players.Count; i++)
                {
                    GameplayPlayerIdentity player = players[i];
                    if (player != null && player.IsOwner)
                    {
                        return player;
                    }
                }

                // When the manager's list exists but holds no owned identity, the result is null
                // without any scene search; the fallback runs only when there is no list or
                // reading it threw.
                return null;
            }
        }
        catch
        {
            // Fall back to the scene list below.
        }

        // FindObjectsOfType returns base Objects, so each one needs TryCast to reach the identity
        // type.
        Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<UnityEngine.Object> found =
            UnityEngine.Object.FindObjectsOfType(Il2CppInterop.Runtime.Il2CppType.Of<GameplayPlayerIdentity>());
        if (found == null)
        {
            return null;
        }

        foreach (UnityEngine.Object candidate in found)
        {
            GameplayPlayerIdentity player = candidate?.TryCast<GameplayPlayerIdentity>();
            if (player != null && player.IsOwner)
            {
                return player;
            }
        }

        return null;
    }

    private static void Scan(float now)
    {
        ModLog.StepOnce("pointers", "PickupWatcher: first ScreenPointerManager read");

        ScreenPointerManager manager = Singleton<ScreenPointerManager>.Instance;
        Il2CppSystem.Collections.Generic.Dictionary<Transform, ScreenPointer> pointers = manager != null ? manager.activePointers : null;
        if (pointers == null)
        {
            // With no registry, every game pickup is dropped at once. Modded pickups are not
            // touched.
            ByPtr.Clear();
            GameItems.Clear();
            return;
        }

        // Walk the Il2Cpp dictionary with its enumerator directly.
        Seen.Clear();
        Il2CppSystem.Collections.Generic.Dictionary<Transform, ScreenPointer>.Enumerator enumerator = pointers.GetEnumerator();
        while (enumerator.MoveNext())
        {
            Il2CppSystem.Collections.Generic.KeyValuePair<Transform, ScreenPointer> pair = enumerator.Current;
            Transform target = pair.Key;
            ScreenPointer pointer = pair.Value;
            if (target == null || pointer == null)
            {
                continue;
            }

            // Skipped pointers never reach Seen, so turning off a kind in the config removes its
            // existing beams on the next scan.
            if (!TryKind(pointer.pointerType, out PickupKind kind) || !Wanted(kind))
            {
                continue;
            }

            // An inactive object counts as gone. If it comes back, it gets a new entry with a new
            // Since and GroundY.
            if (!target.gameObject.activeInHierarchy)
            {
                continue;
            }

            nint ptr = target.Pointer;
            Seen.Add(ptr);

            if (!ByPtr.ContainsKey(ptr))
            {
                // GroundY is captured only here, at the first sighting, and IsLifted compares
                // later heights against it.
                ByPtr[ptr] = new TrackedPickup
                {
                    Target = target,
                    Kind = kind,
                    Since = now,
                    GroundY = target.position.y,
                };

                if (ModConfig.LogPickups.Value)
                {
                    Vector3 p = target.position;
                    ModLog.Info($"Pickup {kind}: '{target.name}' at ({p.x:0.#}, {p.y:0.#}, {p.z:0.#}).");
                }
            }
        }

        // Removal is done in two passes, for the same reason as with the modded entries.
        Gone.Clear();
        foreach (nint ptr in ByPtr.Keys)
        {
            if (!Seen.Contains(ptr))
            {
                Gone.Add(ptr);
            }
        }
        for (int i = 0; i < Gone.Count; i++)
        {
            ByPtr.Remove(Gone[i]);
        }

        GameItems.Clear();
        foreach (TrackedPickup pickup in ByPtr.Values)
        {
            GameItems.Add(pickup);
        }
    }

    /// <summary>
    /// Only the three collectable pointer types map to a kind, so Modded never comes from the
    /// registry.
    /// </summary>
    private static bool TryKind(PointerType type, out PickupKind kind)
    {
        switch (type)
        {
            case PointerType.CollectableHealth:
                kind = PickupKind.Health;
                return true;
            case PointerType.CollectableMagnet:
                kind = PickupKind.Magnet;
                return true;
            case PointerType.CollectableArtifact:
                kind = PickupKind.Artifact;
                return true;
            default:
                kind = default;
                return false;
        }
    }

    private static bool Wanted(PickupKind kind)
    {
        switch (kind)
        {
            case PickupKind.Health:
                return ModConfig.ShowHealth.Value;
            case PickupKind.Magnet:
                return ModConfig.ShowMagnet.Value;
            case PickupKind.Artifact:
                return ModConfig.ShowArtifact.Value;
            default:
                return false;
        }
    }
}
