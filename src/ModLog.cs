/*
 * Sends messages both to the BepInEx console and to a session log file, and uses that file to spot
 * a session that did not end cleanly. Init first copies the old file aside and scans it for its
 * last STEP line; anything other than the clean-exit marker becomes PreviousCrashStep. It then
 * truncates the file and opens it with AutoFlush, so every later line reaches disk at once. Step
 * lines go only to the file, and the Once set and Throttle map keep repeated messages down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Logging;

namespace SpellBrigadeLootBeams;

/// <summary>
/// Writes a permanent log on top of the BepInEx console.
///
/// <c>BepInEx\SpellBrigadeLootBeams.log</c> is rewritten every session; the previous one is
/// kept as <c>SpellBrigadeLootBeams.prev.log</c>. <see cref="Step"/> lines go to the file only:
/// they mark, in order, the work the mod does, so when a session never exits cleanly its last
/// step shows where it stopped.
/// </summary>
internal static class ModLog
{
    private static ManualLogSource _log;
    private static StreamWriter _file;
    /// <summary>
    /// Shared by StepOnce, InfoOnce and WarnOnce. StepOnce prefixes its keys, but InfoOnce and
    /// WarnOnce do not, so the same key used in both logs only whichever call comes first.
    /// </summary>
    private static readonly HashSet<string> Once = new HashSet<string>();
    /// <summary>
    /// Maps each key to the time its error was last written.
    /// </summary>
    private static readonly Dictionary<string, float> Throttle = new Dictionary<string, float>();

    public const string CleanExit = "clean exit";

    /// <summary>This session's log.</summary>
    public static string FilePath => Path.Combine(Paths.BepInExRootPath, "SpellBrigadeLootBeams.log");
    /// <summary>The log of the previous session. Its last step sitting at something that is not <see cref="CleanExit"/> means that session did not end cleanly.</summary>
    public static string PreviousFilePath => Path.Combine(Paths.BepInExRootPath, "SpellBrigadeLootBeams.prev.log");

    /// <summary>What the last session's last step was before it died; null when the session ended cleanly or there was no previous log.</summary>
    public static string PreviousCrashStep { get; private set; }

    public static void Init(ManualLogSource log)
    {
        _log = log;

        // The previous session's log tells us how the last run ended, so keep it before
        // this session overwrites it.
        try
        {
            if (File.Exists(FilePath))
            {
                File.Copy(FilePath, PreviousFilePath, overwrite: true);

                string last = null;
                // The last STEP line wins. The level is padded to five characters and followed by
                // a space, which gives two spaces and the offset of 7: "12:00:00.000 STEP  Load:
                // done" yields "Load: done".
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    int at = line.IndexOf(" STEP  ", StringComparison.Ordinal);
                    if (at >= 0) last = line.Substring(at + 7).Trim();
                }
                // A log with no STEP lines at all counts as a clean end.
                if (last != null && last != CleanExit)
                    PreviousCrashStep = last;
            }
        }
        catch (Exception ex) { log.LogWarning($"Could not read the previous {FilePath}: {ex.Message}"); }

        try
        {
            // FileMode.Create truncates the old log, which was already copied aside;
            // FileShare.ReadWrite lets the file be read while the game holds it open.
            _file = new StreamWriter(new FileStream(FilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                AutoFlush = true   // a crash must not swallow the last lines
            };
            _file.WriteLine($"{Plugin.Name} {Plugin.Version} log, started {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            if (PreviousCrashStep != null)
                _file.WriteLine("Previous session did not exit cleanly; its last step was: " + PreviousCrashStep + " (log kept as SpellBrigadeLootBeams.prev.log)");
        }
        catch (Exception ex)
        {
            log.LogWarning($"Could not open {FilePath}: {ex.Message}");
        }
    }

    public static void Info(string msg) { _log?.LogInfo(msg); ToFile("INFO ", msg); }
    public static void Warn(string msg) { _log?.LogWarning(msg); ToFile("WARN ", msg); }
    public static void Error(string msg) { _log?.LogError(msg); ToFile("ERROR", msg); }
    public static void Debug(string msg) { _log?.LogDebug(msg); ToFile("DEBUG", msg); }

    /// <summary>A checkpoint in the boot/refresh path. The order of these lines IS the crash report.</summary>
    public static void Step(string msg) => ToFile("STEP ", msg);

    public static void StepOnce(string key, string msg)
    {
        if (Once.Add("step:" + key)) Step(msg);
    }

    public static void InfoOnce(string key, string msg) { if (Once.Add(key)) Info(msg); }
    public static void WarnOnce(string key, string msg) { if (Once.Add(key)) Warn(msg); }

    /// <summary>An exception in Update repeats every frame; one line per key every few seconds is all anyone reads.</summary>
    public static void ErrorThrottled(string key, Exception ex, float now, float seconds = 10f)
    {
        // The first error for a key always goes through. With the default 10 seconds, errors at 3,
        // 8 and 13 are logged at 3 and 13 only.
        if (Throttle.TryGetValue(key, out var at) && now - at < seconds) return;
        Throttle[key] = now;
        Error($"[{key}] {ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}");
    }

    private static void ToFile(string level, string msg)
    {
        // Before Init, or if the file could not be opened, file lines are dropped here, while the
        // console calls still run.
        if (_file == null) return;
        try
        {
            // The lock keeps concurrent callers from interleaving their writes on the one shared
            // writer.
            lock (_file) _file.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {msg}");
        }
        catch { /* logging must never take the game down */ }
    }
}
