/*
 * Stand-in for the game and for BepInEx's IL2CPP loader, doing the host's part and no more. It
 * builds a scene with one camera, the game's pointer and player managers, a pickup spawner that is
 * the server (as in solo play) and a keyboard; then, like the loader, it makes the plug-in and
 * calls Load. Each frame adds 1/60 s to the unscaled clock and calls Update, by name, on every
 * active component, as Unity does; Quit calls OnApplicationQuit the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using Il2CppInterop.Runtime;
using SpellBrigadeLootBeams;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace GameHost;

public sealed class Game
{
    public const float FrameSeconds = 1f / 60f;

    private readonly List<GameObject> _pickups = new();
    private readonly Dictionary<(string Source, int Id), (Vector3 At, Color Color)> _announced = new();
    private GameplayPlayerIdentity _identity;
    private bool _ctrlL;

    public Game(string gameFolder)
    {
        // A new scene: whatever an earlier game in this process left is gone, and the clock
        // starts at 0.
        foreach (Object old in Object.FindObjectsOfType(Il2CppType.Of<Object>())) Object.Destroy(old);
        Time.unscaledTime = 0f;
        Keyboard.current = Keyboard = new Keyboard();
        Camera = new GameObject("Main Camera").AddComponent<Camera>();
        Camera.transform.position = new Vector3(0f, 20f, -10f);
        Pointers = new GameObject("ScreenPointerManager").AddComponent<ScreenPointerManager>();
        Players = new GameObject("GameplayPlayerManager").AddComponent<GameplayPlayerManager>();
        Spawner = new GameObject("PickupSpawner").AddComponent<PickupSpawner>();
        Spawner.IsServer = true;
        Spawner.HealthPickupPrefab = new GameObject("HealthPotion");
        Spawner.HealthPickupPrefab.SetActive(false);

        // Like the loader: the BepInEx folder inside the game folder, then the plug-in.
        Paths.BepInExRootPath = Path.Combine(gameFolder, "BepInEx");
        Directory.CreateDirectory(Paths.ConfigPath);
        Plugin = new Plugin();
        Plugin.Load();
    }

    public Plugin Plugin { get; }
    public Camera Camera { get; }
    public ScreenPointerManager Pointers { get; }
    public GameplayPlayerManager Players { get; }
    public PickupSpawner Spawner { get; }
    public Keyboard Keyboard { get; }

    /// <summary>A pickup object at <paramref name="at"/> with its pointer registered; returns its number, counting from 1.</summary>
    public int Pickup(PointerType type, Vector3 at)
    {
        var pickup = new GameObject(type.ToString());
        pickup.transform.position = at;
        Pointers.activePointers[pickup.transform] = new ScreenPointer { pointerType = type };
        _pickups.Add(pickup);
        return _pickups.Count;
    }

    public GameObject PickupAt(int number) => _pickups[number - 1];

    public void Move(int number, Vector3 at) => PickupAt(number).transform.position = at;

    /// <summary>The pickup is collected: its pointer leaves the registry and its object is destroyed.</summary>
    public void Take(int number)
    {
        GameObject pickup = PickupAt(number);
        Pointers.activePointers.Remove(pickup.transform);
        Object.Destroy(pickup);
    }

    /// <summary>Your wizard stands at <paramref name="at"/>; null takes it out of the mission.</summary>
    public void Player(Vector3? at)
    {
        if (at == null)
        {
            if (_identity == null) return;
            Players.Identities.Remove(_identity);
            Object.Destroy(_identity.currentGameplayPlayer.gameObject);
            Object.Destroy(_identity.gameObject);
            return;
        }
        if (_identity == null)
        {
            _identity = new GameObject("GameplayPlayerIdentity").AddComponent<GameplayPlayerIdentity>();
            _identity.IsOwner = true;
            _identity.currentGameplayPlayer = new GameObject("Wizard").AddComponent<NetworkObject>();
            Players.Identities.Add(_identity);
        }
        _identity.currentGameplayPlayer.transform.position = at.Value;
    }

    /// <summary>In the next frame Ctrl is held and L goes down.</summary>
    public void PressCtrlL() => _ctrlL = true;

    /// <summary>From now on another mod reports this item through LootBeamsApi.Show every frame.</summary>
    public void Announce(string source, int id, Vector3 at, Color color) => _announced[(source, id)] = (at, color);

    public void Unannounce(string source, int id) => _announced.Remove((source, id));

    /// <summary>Sets a config entry while playing, as an in-game settings menu would.</summary>
    public void Set(string section, string key, string value) => Plugin.Config[section, key].SetSerializedValue(value);

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++) Frame();
    }

    public void Frame()
    {
        Time.unscaledTime += FrameSeconds;
        Keyboard.leftCtrlKey.isPressed = Keyboard.lKey.isPressed = Keyboard.lKey.wasPressedThisFrame = _ctrlL;
        foreach (KeyValuePair<(string Source, int Id), (Vector3 At, Color Color)> item in _announced)
            LootBeamsApi.Show(item.Key.Source, item.Key.Id, item.Value.At, item.Value.Color);
        CallOnActive("Update");
        _ctrlL = Keyboard.leftCtrlKey.isPressed = Keyboard.lKey.isPressed = Keyboard.lKey.wasPressedThisFrame = false;
    }

    /// <summary>A clean quit, through Unity's own shutdown.</summary>
    public void Quit() => CallOnActive("OnApplicationQuit");

    /// <summary>One line per active beam: where it stands, its size, which way it faces and its two colours.</summary>
    public List<string> Beams()
    {
        var lines = new List<string>();
        var all = Object.FindObjectsOfType(Il2CppType.Of<SpriteRenderer>());
        foreach (Object o in all)
        {
            var glow = (SpriteRenderer)o;
            if (glow.name != "Beam" || !glow.gameObject.activeInHierarchy) continue;
            SpriteRenderer core = null;
            foreach (Object c in all)
                if (((SpriteRenderer)c).transform.parent == glow.transform) core = (SpriteRenderer)c;
            Transform t = glow.transform;
            Vector3 facing = t.rotation * Vector3.forward;
            float yaw = MathF.Atan2(facing.x, facing.z) * 180f / MathF.PI;
            lines.Add(Fmt($"beam at={t.position.x:F2},{t.position.y:F2},{t.position.z:F2} scale={t.localScale.x:F2},{t.localScale.y:F2} yaw={yaw:F2} glow={Rgba(glow.color)} core=")
                + (core != null && core.enabled ? Rgba(core.color) : "off"));
        }
        return lines;
    }

    private static string Rgba(Color c) => Fmt($"{c.r:F2},{c.g:F2},{c.b:F2},{c.a:F2}");

    private static string Fmt(FormattableString text) => FormattableString.Invariant(text);

    private static void CallOnActive(string method)
    {
        foreach (Object o in Object.FindObjectsOfType(Il2CppType.Of<MonoBehaviour>()))
        {
            var behaviour = (MonoBehaviour)o;
            if (behaviour == null || !behaviour.enabled || !behaviour.gameObject.activeInHierarchy) continue;
            MethodInfo call = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try { call?.Invoke(behaviour, null); }
            catch (TargetInvocationException ex) { Console.WriteLine($"{method} of {behaviour.GetType().Name} threw: {ex.InnerException}"); }
        }
    }
}
