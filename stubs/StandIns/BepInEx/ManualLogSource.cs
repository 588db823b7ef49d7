/*
 * Stand-in for BepInEx's log source: each line goes to the console with its level and source,
 * the way the BepInEx console shows it.
 */
using System;

namespace BepInEx.Logging;

public class ManualLogSource
{
    public ManualLogSource(string sourceName) => SourceName = sourceName;

    public string SourceName { get; }

    public void LogInfo(object data) => Write("Info", data);
    public void LogWarning(object data) => Write("Warning", data);
    public void LogError(object data) => Write("Error", data);
    public void LogDebug(object data) => Write("Debug", data);

    private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
}
