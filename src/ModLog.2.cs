using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Logging;

namespace SpellBrigadeLootBeams;

/// <summary>
/// Logging to the BepInEx console and to SpellBrigadeLootBeams.log, which is
/// recreated every launch and written straight to disk.
///
///  - the previous session's full log is kept as
///    SpellBrigadeLootBeams.prev.log, because the file above is overwritten by
///    the next launch;
///  - step markers ("STEP  ...") go to the file only and are flushed as they
///    are written. If the last STEP of the previous session is not
///    "clean exit", that step is where it crashed.
/// </summary>
internal static class ModLog
{
    /// <summary>
    /// Both stay null until Init, so any log call before Init is dropped without error.
    /// </summary>
    private static ManualLogSource? _log;
    private static StreamWriter? _file;

    public static string FilePath => Path.Combine(Paths.BepInExRootPath, ModMeta.Name + ".log");
    public static string PreviousFilePath => Path.Combine(Paths.BepInExRootPath, ModMeta.Name + ".prev.log");

    /// <summary>
    /// The tag a session ends with, written from OnApplicationQuit (see
    /// LootBeamsRunner). A previous log whose last tag is not this one crashed.
    /// </summary>
    public const string CleanExit = "clean exit";

    /// <summary>
    /// Last step of the previous session if it did not end with a clean Unity
    /// quit, otherwise null. Set once, in Init.
    /// </summary>
    public static string? PreviousCrashStep { get; private set; }

    public static void Init(ManualLogSource log)
    {
        _log = log;

        // Keep the previous session's full log before the next line replaces it,
        // so the last run can still be read after a crash (see the class summary).
        try
        {
            // The copy and the parse must run before the FileMode.Create below, which truncates
            // this file.
            if (File.Exists(FilePath))
            {
                File.Copy(FilePath, PreviousFilePath, overwrite: true);

                string? lastStep = null;
                // Only the last STEP line counts. A file with no STEP lines leaves
                // PreviousCrashStep null, so no crash is reported.
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    // Lines are "HH:mm:ss.fff LEVEL message".
                    var step = line.IndexOf(" STEP  ", StringComparison.Ordinal);
                    if (step >= 0)
                    {
                        lastStep = line[(step + " STEP  ".Length)..].Trim();
                    }
                }
                if (lastStep is not null && lastStep != CleanExit)
                {
                    PreviousCrashStep = lastStep;
                }
            }
        }
        catch (Exception e)
        {
            // A failure here only loses the crash report. The new log is still opened below.
            log.LogWarning($"Could not read the previous {FilePath}: {e.Message}");
        }

        try
        {
            // ReadWrite sharing: the file can be read while the game runs.
            _file = new StreamWriter(
                new FileStream(FilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            { AutoFlush = true };
            _file.WriteLine($"{ModMeta.Name} {ModMeta.Version} log, started {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            if (PreviousCrashStep is not null)
            {
                _file.WriteLine("Previous session did not exit cleanly; its last step was: " + PreviousCrashStep
                    + " (log kept as " + Path.GetFileName(PreviousFilePath) + ")");
            }
        }
        catch (Exception e)
        {
            log.LogWarning($"Could not open {FilePath}: {e.Message}");
        }
    }

    public static void Info(string msg) { _log?.LogInfo(msg); ToFile("INFO ", msg); }
    public static void Warn(string msg) { _log?.LogWarning(msg); ToFile("WARN ", msg); }
    public static void Error(string msg) { _log?.LogError(msg); ToFile("ERROR", msg); }
    public static void Debug(string msg) { _log?.LogDebug(msg); ToFile("DEBUG", msg); }

    /// <summary>
    /// A breadcrumb into the log file only (no console noise): flushed to disk
    /// as it is written, so it survives a native crash. The last one of the
    /// previous session tells where it died (see PreviousCrashStep).
    /// </summary>
    public static void Step(string msg) => ToFile("STEP ", msg);

    /// <summary>
    /// StepOnce prefixes its keys with "step:" so they never clash with other keys. InfoOnce and
    /// WarnOnce share the same keys with each other.
    /// </summary>
    private static readonly HashSet<string> Once = new();

    /// <summary>A single breadcrumb, the first time this key is used (once per launch).</summary>
    public static void StepOnce(string key, string msg)
    {
        if (Once.Add("step:" + key))
        {
            Step(msg);
        }
    }

    /// <summary>An info line, the first time this key is used (once per launch).</summary>
    public static void InfoOnce(string key, string msg)
    {
        if (Once.Add(key))
        {
            Info(msg);
        }
    }

    /// <summary>A warning, the first time this key is used (once per launch).</summary>
    public static void WarnOnce(string key, string msg)
    {
        if (Once.Add(key))
        {
            Warn(msg);
        }
    }

    private static readonly Dictionary<string, float> Throttle = new();

    /// <summary>An error line, at most one per <paramref name="seconds"/> per key.</summary>
    public static void ErrorThrottled(string key, Exception ex, float now, float seconds = 10f)
    {
        // The first call for a key always logs. With seconds = 10 and a log at 3.0, the next line
        // can appear at 13.0. Any exception type under the same key is suppressed during that
        // window.
        if (Throttle.TryGetValue(key, out var last) && now - last < seconds)
        {
            return;
        }
        Throttle[key] = now;
        Error($"[{key}] {ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}");
    }

    private static void ToFile(string level, string msg)
    {
        if (_file is null)
        {
            return;
        }
        try
        {
            // The lock serialises writes so that lines from different threads do not interleave.
            lock (_file)
            {
                _file.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {msg}");
            }
        }
        catch { /* Logging must never break the mod. */ }
    }
}
