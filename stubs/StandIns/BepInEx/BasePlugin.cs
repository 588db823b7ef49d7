/*
 * Stand-in for the base class of BepInEx IL2CPP plug-ins. Its Log and Config are made from the
 * plug-in's own BepInPlugin attribute, as the loader makes them: the log source carries its Name,
 * and the config file is BepInEx/config/<GUID>.cfg.
 */
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Unity.IL2CPP;

public abstract class BasePlugin
{
    protected BasePlugin()
    {
        BepInPlugin meta = GetType().GetCustomAttribute<BepInPlugin>();
        Log = new ManualLogSource(meta.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"));
    }

    public ManualLogSource Log { get; }
    public ConfigFile Config { get; }

    public abstract void Load();

    /// <summary>Puts a new component of type T on its own object that survives scene loads.</summary>
    public T AddComponent<T>() where T : Component
    {
        var host = new GameObject(typeof(T).FullName);
        Object.DontDestroyOnLoad(host);
        return host.AddComponent<T>();
    }
}
