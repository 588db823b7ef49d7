/*
 * Polls the keyboard every frame while the test option is on and, on a fresh Ctrl+L press, drops a
 * health potion beside the local wizard. The drop depends on PickupWatcher.Update having already
 * set PlayerPosition and on this game instance being the server.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace SpellBrigadeLootBeams.Game;

/// <summary>
/// Hotkeys for testing. Off by default (ModConfig.TestHotkeys); flip it on while testing, off before a release.
///
///   Ctrl+L  drops one Health Potion next to the wizard through PickupSpawner.SpawnPickup.
///           Host or solo only, and only while the wizard is up in a mission.
/// </summary>
internal static class TestHotkeys
{
    private static bool _keyboardRead;

    public static void Update()
    {
        if (!ModConfig.TestHotkeys.Value)
        {
            return;
        }

        // The flag makes the step logs around the first Keyboard.current read appear only once.
        bool firstRead = !_keyboardRead;
        _keyboardRead = true;
        if (firstRead)
        {
            ModLog.Step("first Keyboard.current read");
        }
        Keyboard keyboard = Keyboard.current;
        if (firstRead)
        {
            ModLog.Step("first Keyboard.current read done");
        }

        if (keyboard == null)
        {
            return;
        }

        bool ctrl = keyboard.leftCtrlKey.isPressed || keyboard.rightCtrlKey.isPressed;
        if (!ctrl)
        {
            return;
        }

        // wasPressedThisFrame fires once per press, and Ctrl must already be held in that same
        // frame, so holding the keys down does not repeat the drop.
        if (keyboard.lKey.wasPressedThisFrame)
        {
            SpawnPotion();
        }
    }

    /// <summary>
    /// Drops a potion three units from the wizard through the host's own PickupSpawner.
    /// Does nothing outside a mission or when not the server.
    /// </summary>
    private static void SpawnPotion()
    {
        // This position is the one set by the last PickupWatcher.Update; it is null when no wizard
        // is in play.
        Vector3? player = PickupWatcher.PlayerPosition;
        if (player == null)
        {
            ModLog.Info("Ctrl+L: only works in a mission, while your wizard is up.");
            return;
        }

        PickupSpawner spawner = NetworkSingleton<PickupSpawner>.Instance;
        if (spawner == null || !spawner.IsServer)
        {
            ModLog.Info("Ctrl+L: only works when you host (or play solo).");
            return;
        }

        // Straight out to the side of you, far enough away to walk to.
        Vector3 at = player.Value + new Vector3(3f, 0f, 0f);

        ModLog.Step("Ctrl+L: PickupSpawner.SpawnPickup");
        spawner.SpawnPickup(at, Quaternion.identity, spawner.HealthPickupPrefab);
        ModLog.Info("Ctrl+L: dropped a Health Potion next to you.");
    }
}
