/*
 * BepInEx entry point: Load opens the log, binds the config and adds LootBeamsRunner, which does
 * all the per-frame work. The order matters, because the runner and the logging both read what
 * comes before them.
 */
using BepInEx;
using BepInEx.Unity.IL2CPP;
using SpellBrigadeLootBeams.Game;

namespace SpellBrigadeLootBeams;

[BepInPlugin(Guid, Name, Version)]
public class Plugin : BasePlugin
{
    public const string Guid = "com.zalrifen.spellbrigadelootbeams";
    public const string Name = "SpellBrigadeLootBeams";
    public const string Version = "0.3.5";

    public override void Load()
    {
        // Logging comes first, so even the config step is recorded and a failure after it leaves a
        // trail in the file.
        ModLog.Init(Log);
        ModLog.Step("Load: config");

        // Config first: everything that follows reads it.
        ModConfig.Init(Config);

        // The whole mod is one small MonoBehaviour. Registering a MonoBehaviour in Il2Cpp
        // needs its C#/Il2Cpp-constructor pair, so the work lives in LootBeamsRunner rather
        // than in Plugin.
        ModLog.Step("Load: registering LootBeamsRunner");
        AddComponent<LootBeamsRunner>();

        ModLog.Step("Load: done");

        string offNote = ModConfig.Enabled.Value ? "" : " (General.Enabled is off: no beams are drawn)";
        ModLog.Info($"{Name} {Version} loaded{offNote}.");
    }
}
