using BepInEx.Configuration;
using SpellBrigadeLootBeams.Core;

namespace SpellBrigadeLootBeams;

/// <summary>
/// BepInEx config bindings.
/// </summary>
internal static class ModConfig
{
    /// <summary>
    /// Every entry is assigned only in Init, so none may be read before Plugin.Load has called it.
    /// Render and Scan read .Value on each frame or scan, so edits made while playing take effect
    /// without a restart.
    /// </summary>
    public static ConfigEntry<bool> Enabled = null!;
    public static ConfigEntry<bool> ShowHealth = null!;
    public static ConfigEntry<bool> ShowMagnet = null!;
    public static ConfigEntry<bool> ShowArtifact = null!;
    public static ConfigEntry<string> HealthColor = null!;
    public static ConfigEntry<string> MagnetColor = null!;
    public static ConfigEntry<string> ArtifactColor = null!;
    public static ConfigEntry<float> Height = null!;
    public static ConfigEntry<float> Width = null!;
    public static ConfigEntry<float> Opacity = null!;
    public static ConfigEntry<float> FadeDistance = null!;
    public static ConfigEntry<float> PulseSpeed = null!;
    public static ConfigEntry<float> PulseAmount = null!;
    public static ConfigEntry<float> BurstSeconds = null!;
    public static ConfigEntry<float> BurstScale = null!;
    public static ConfigEntry<float> CoreWidth = null!;
    public static ConfigEntry<float> ScanInterval = null!;
    public static ConfigEntry<bool> LogPickups = null!;
    public static ConfigEntry<bool> TestHotkeys = null!;

    /// <summary>
    /// Bind keeps any value already in the config file. BepInEx clamps a value outside an
    /// AcceptableValueRange to the nearest bound.
    /// </summary>
    public static void Init(ConfigFile cfg)
    {
        Enabled = cfg.Bind(
            "General", "Enabled", true,
            "Show a beam of light above potions and power-ups lying on the ground. Can be switched off while playing.");

        ShowHealth = cfg.Bind("Pickups", "Health", true,
            "Beam above Health Potions.");
        ShowMagnet = cfg.Bind("Pickups", "Magnet", true,
            "Beam above Magnets.");
        ShowArtifact = cfg.Bind("Pickups", "Artifact", true,
            "Beam above Artifacts.");

        // These stay strings here. BeamRenderer.ColorOf parses them, and a value it cannot parse
        // draws white with a warning.
        HealthColor = cfg.Bind("Colors", "Health", "#FF3B4E",
            "Beam colour for Health Potions, as #RRGGBB or #RRGGBBAA.");
        MagnetColor = cfg.Bind("Colors", "Magnet", "#3FA9FF",
            "Beam colour for Magnets, as #RRGGBB or #RRGGBBAA.");
        ArtifactColor = cfg.Bind("Colors", "Artifact", "#FFC93C",
            "Beam colour for Artifacts, as #RRGGBB or #RRGGBBAA.");

        Height = cfg.Bind("Beam", "Height", 8f, new ConfigDescription(
            "How tall the beam is, in world units.", new AcceptableValueRange<float>(1f, 30f)));
        Width = cfg.Bind("Beam", "Width", 1.4f, new ConfigDescription(
            "How wide the beam's glow is, in world units.", new AcceptableValueRange<float>(0.1f, 5f)));
        Opacity = cfg.Bind("Beam", "Opacity", 1f, new ConfigDescription(
            "How solid the beam is at its brightest (0 = invisible, 1 = fully solid).", new AcceptableValueRange<float>(0.05f, 1f)));
        FadeDistance = cfg.Bind("Beam", "FadeDistance", 3f, new ConfigDescription(
            "The beam starts fading when your wizard comes this close (world units) and is gone just before you reach the item. 0 = never fade.",
            new AcceptableValueRange<float>(0f, 20f)));
        PulseSpeed = cfg.Bind("Beam", "PulseSpeed", 0.6f, new ConfigDescription(
            "Pulses per second. 0 = no pulse.", new AcceptableValueRange<float>(0f, 5f)));
        PulseAmount = cfg.Bind("Beam", "PulseAmount", 0.2f, new ConfigDescription(
            "How much the beam dims during a pulse (0 = steady, 1 = fades out completely).", new AcceptableValueRange<float>(0f, 1f)));
        CoreWidth = cfg.Bind("Beam", "CoreWidth", 0.35f, new ConfigDescription(
            "Width of the bright, near-white core as a share of the beam's width. 0 = no core.",
            new AcceptableValueRange<float>(0f, 1f)));
        // Since is the scan time when the item was first seen, so a burst can begin up to one
        // ScanInterval after the actual drop.
        BurstSeconds = cfg.Bind("Burst", "Seconds", 1.5f, new ConfigDescription(
            "When an item drops, its beam starts bigger and brighter and settles to the normal look over this many seconds. 0 = no burst.",
            new AcceptableValueRange<float>(0f, 10f)));
        BurstScale = cfg.Bind("Burst", "Scale", 1.8f, new ConfigDescription(
            "How much bigger the beam is the moment the item drops (1 = same size).",
            new AcceptableValueRange<float>(1f, 5f)));

        // The 0.05 minimum allows at most 20 scans per second. Scan also runs at most once per
        // frame, because it is called from Update.
        ScanInterval = cfg.Bind("General", "ScanInterval", 0.25f, new ConfigDescription(
            "Seconds between looking for new pickups.", new AcceptableValueRange<float>(0.05f, 2f)));

        LogPickups = cfg.Bind("Debug", "LogPickups", false,
            "Write one line per pickup the first time it is seen: its kind, object name and position.");
        // Only LootBeamsRunner's call to TestHotkeys.Update acts on this.
        TestHotkeys = cfg.Bind("Debug", "TestHotkeys", false,
            "For testing, as host inside a run: Ctrl+L drops a Health Potion next to your wizard.");
    }
}
