using SpellBrigadeLootBeams.Core;
using UnityEngine;
using UnityEngine.InputSystem;
namespace SpellBrigadeLootBeams.Game;
/// <summary>
/// Dev-only hotkey, gated by <c>TestHotkeys</c>: Ctrl+L drops a Health Potion next to the
/// player's wizard, for checking the beam on a fresh pickup.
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

        // The flag is set before the read, so the two step logs wrap only the first
        // Keyboard.current access, even if that access throws.
        var firstRead = !_keyboardRead;
        _keyboardRead = true;
        if (firstRead)
        {
            ModLog.Step("first Keyboard.current read");
        }
        var kb = Keyboard.current;
        if (firstRead)
        {
            ModLog.Step("first Keyboard.current read done");
        }
        // Keyboard.current is null when no keyboard is present. Either Ctrl key counts.
        if (kb is null || (!kb.leftCtrlKey.isPressed && !kb.rightCtrlKey.isPressed))
        {
            return;
        }

        // wasPressedThisFrame is true for one frame per press, so holding L drops one potion, not
        // one per frame.
        if (kb.lKey.wasPressedThisFrame)
        {
            SpawnPotion();
        }
    }

    /// <summary>
    /// Drops a Health Potion three units to the side of the wizard through
    /// <c>PickupSpawner.SpawnPickup</c>. Only the server may spawn, so this needs a hosted or
    /// solo mission.
    /// </summary>
    private static void SpawnPotion()
    {
        var playerPosition = PickupWatcher.PlayerPosition;
        if (playerPosition is null)
        {
            ModLog.Info("Ctrl+L: only works in a mission, while your wizard is up.");
            return;
        }
        var spawner = NetworkSingleton<PickupSpawner>.Instance;
        // Only the server spawns; a client gets a message instead.
        if (spawner == null || !spawner.IsServer)
        {
            ModLog.Info("Ctrl+L: only works when you host (or play solo).");
            return;
        }

        // Three units along world x, not relative to where the wizard faces.
        var position = playerPosition.Value + new Vector3(3f, 0f, 0f);
        ModLog.Step("Ctrl+L: PickupSpawner.SpawnPickup");
        spawner.SpawnPickup(position, Quaternion.identity, spawner.HealthPickupPrefab);
        ModLog.Info("Ctrl+L: dropped a Health Potion next to you.");
    }
}
