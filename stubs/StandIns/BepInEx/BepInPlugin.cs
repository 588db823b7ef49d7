/*
 * Stand-in for BepInEx's plug-in attribute and its Paths. The loader reads the attribute to name
 * the plug-in's log source and config file; Paths.BepInExRootPath is the BepInEx folder inside the
 * game folder, which the stand-in game sets before it loads the plug-in.
 */
using System;
using System.IO;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = Version;
    }

    public string GUID { get; }
    public string Name { get; }
    public string Version { get; }
}

public static class Paths
{
    public static string BepInExRootPath { get; set; }

    /// <summary>Where each plug-in's .cfg file lives.</summary>
    public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
}
