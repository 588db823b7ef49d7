/*
 * One start of the plug-in in a fresh game folder, through the stand-in game as the loader starts
 * it. The plug-in keeps its state in static classes, so each start first puts every static field
 * back as a new process would find it; the tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;
using StandInGame = GameHost.Game;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpellBrigadeLootBeams.Tests;

internal sealed class Session : IDisposable
{
    public const string Red = "glow=1.00,0.23,0.31,";
    public const string Blue = "glow=0.25,0.66,1.00,";
    public const string Yellow = "glow=1.00,0.79,0.24,";

    public readonly string Folder = Path.Combine(Path.GetTempPath(), "lootbeams-" + Guid.NewGuid().ToString("N"));

    /// <summary>Starts the plug-in; <paramref name="config"/> is written to its config file first.</summary>
    public Session(string config = null)
    {
        if (config != null)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(Folder, "BepInEx", "config", Plugin.Guid + ".cfg"), config);
        }
        Start();
    }

    public StandInGame Game { get; private set; }

    public List<string> Beams => Game.Beams();

    /// <summary>A new session in the same game folder, as the next start of the game.</summary>
    public StandInGame Start()
    {
        foreach (Type type in typeof(Plugin).Assembly.GetTypes())
        {
            if (type.ContainsGenericParameters) continue;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.IsLiteral) continue;
                object value = field.GetValue(null);
                (value as IDisposable)?.Dispose();
                if (field.IsInitOnly) value?.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(value, null);
                else field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
        }
        return Game = new StandInGame(Folder);
    }

    public static string Read(string path)
    {
        using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        return reader.ReadToEnd();
    }

    public string Log => Read(ModLog.FilePath);

    public int Count(string text) => Log.Split(text).Length - 1;

    public void Dispose()
    {
        SpellBrigadeTestKit.SelfTestApi.LootBeamsHidden = false;
        Directory.Delete(Folder, recursive: true);
    }
}
