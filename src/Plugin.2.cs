using BepInEx;
using BepInEx.Unity.IL2CPP;
using SpellBrigadeLootBeams.Game;

namespace SpellBrigadeLootBeams;

[BepInPlugin(Guid, Name, Version)]
public class Plugin : BasePlugin
{
    public const string Guid = ModMeta.Guid;
    public const string Name = ModMeta.Name;
    public const string Version = ModMeta.Version;

    public override void Load()
    {
        // ModLog starts first so that the config step below is already on disk. Config must be
        // bound before the runner exists, because its Update reads the entries.
        ModLog.Init(Log);
        ModLog.Step("Load: config");
        ModConfig.Init(Config);
        ModLog.Step("Load: registering LootBeamsRunner");
        AddComponent<LootBeamsRunner>();
        ModLog.Step("Load: done");
        // Enabled is read here only for this message. The watcher checks it on every frame.
        var off = ModConfig.Enabled.Value ? "" : " (General.Enabled is off: no beams are drawn)";
        ModLog.Info($"{Name} {Version} loaded{off}.");
    }
}
