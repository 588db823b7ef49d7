/*
 * One test a job of the plug-in, each through Plugin.Load and the frames of the stand-in game.
 */
using System.Linq;
using SpellBrigadeLootBeams.Core;
using SpellBrigadeLootBeams.Game;
using UnityEngine;
using Xunit;
using StandInGame = GameHost.Game;

namespace SpellBrigadeLootBeams.Tests;

public class JobTests
{
    /// <summary>
    /// Shared pickup spot, also used as the wizard's position to stand exactly on top of an item.
    /// </summary>
    private static readonly Vector3 Spot = new(5f, 0f, 5f);

    [Fact]
    public void Load_writes_the_log_and_config_and_adds_the_runner()
    {
        // No config is written here, so the file checked below is the one the plug-in writes with
        // its defaults.
        using (var s = new Session())
        {
            Assert.Contains("STEP  Load: done", s.Log);
            Assert.Contains("SpellBrigadeLootBeams 0.3.5 loaded.", s.Log);
            Assert.Contains("Height = 8", Session.Read(s.Game.Plugin.Config.ConfigFilePath));
            // Load must add exactly one runner, or every job would run twice per frame.
            Assert.Single(Object.FindObjectsOfType(Il2CppInterop.Runtime.Il2CppType.Of<LootBeamsRunner>()));
        }
        // This session's config file exists before Load, so the disabled state is read at start.
        using (var off = new Session("[General]\nEnabled = false\n"))
            Assert.Contains("loaded (General.Enabled is off: no beams are drawn).", off.Log);
    }

    [Fact]
    public void Pickups_get_beams_in_their_kinds_colours_until_collected_inactive_lifted_or_switched_off()
    {
        using var s = new Session();
        StandInGame g = s.Game;
        g.Pickup(PointerType.CollectableHealth, Spot);
        g.Pickup(PointerType.CollectableMagnet, new Vector3(-4f, 0f, 2f));
        g.Pickup(PointerType.CollectableArtifact, new Vector3(0f, 0f, 8f));
        g.Frames(30);
        Assert.Equal(3, s.Beams.Count);
        Assert.Contains(s.Beams, b => b.StartsWith("beam at=5.00,0.00,5.00") && b.Contains(Session.Red));
        Assert.Contains(s.Beams, b => b.StartsWith("beam at=-4.00,0.00,2.00") && b.Contains(Session.Blue));
        Assert.Contains(s.Beams, b => b.StartsWith("beam at=0.00,0.00,8.00") && b.Contains(Session.Yellow));

        // Three ways to lose a beam: collected, inactive, and lifted. The third pickup rises 1
        // above its ground height, past the lift height; a rise of exactly 0.6 would still count
        // as bobbing.
        g.Take(1);
        g.PickupAt(2).SetActive(false);
        g.Move(3, new Vector3(0f, 1f, 8f));
        g.Frames(30);
        Assert.Empty(s.Beams);

        g.Pickup(PointerType.CollectableHealth, Spot);
        g.Frames(30);
        Assert.Single(s.Beams);
        // Switching a kind off removes its beam even though the pickup is still there.
        g.Set("Pickups", "Health", "false");
        g.Frames(30);
        Assert.Empty(s.Beams);
    }

    [Fact]
    public void A_beam_is_sized_by_the_settings_and_burst_fades_near_the_wizard_and_can_lose_its_core()
    {
        // PulseAmount 0 keeps brightness steady, so the size and alpha strings below are exact.
        using var s = new Session("[Beam]\nWidth = 2\nHeight = 10\nPulseAmount = 0\n[Burst]\nSeconds = 1\nScale = 2\n");
        StandInGame g = s.Game;
        g.Pickup(PointerType.CollectableHealth, Spot);
        g.Frames(2);
        // The expected size uses the burst growth at one frame's age. Width is 2 times that growth
        // and height is 10 times it divided by 4.
        float grow = BeamRules.BurstScale(BeamRules.Burst(StandInGame.FrameSeconds, 1f), 2f);
        Assert.Contains(FormattableString($"scale={2f * grow:F2},{10f * grow / 4f:F2} "), s.Beams.Single());
        g.Frames(60);
        // One second of burst has passed, so the size rests at 2 and 10 / 4 = 2.50.
        Assert.Contains("scale=2.00,2.50 yaw=18.43", s.Beams.Single());

        // Two units away, inside the fade distance of 3, and on top of the item.
        // The wizard is looked up at most once a second.
        g.Player(new Vector3(5f, 0f, 7f));
        // 62 frames span the once-a-second wizard lookup, so the new position has surely been
        // seen.
        g.Frames(62);
        Assert.EndsWith(FormattableString($",{BeamRules.DistanceFade(2f, 3f):F2} core=1.00,0.65,0.69,{BeamRules.DistanceFade(2f, 3f):F2}"), s.Beams.Single());
        g.Player(Spot);
        // At distance 0, inside a quarter of the fade distance, the fade is 0 and the beam is not
        // drawn at all.
        g.Frames(2);
        Assert.Empty(s.Beams);

        g.Player(null);
        g.Set("Beam", "CoreWidth", "0");
        g.Frames(60);
        // A core width of 0 drops the core, while the glow beam remains.
        Assert.EndsWith("core=off", s.Beams.Single());

        // Where the player manager has no list, the wizard is found by the scene search.
        g = s.Start();
        g.Pickup(PointerType.CollectableHealth, Spot);
        g.Player(Spot);
        // The beam still vanishes with no identity list, which shows the scene search found the
        // wizard.
        g.Players.Identities = null;
        g.Frames(30);
        Assert.Empty(s.Beams);
    }

    [Fact]
    public void Settings_come_from_the_file_a_bad_colour_draws_white_once_warned_and_changes_show_next_frame()
    {
        using var s = new Session("[Colors]\nHealth = #00FF00\nMagnet = nope\n");
        StandInGame g = s.Game;
        g.Pickup(PointerType.CollectableHealth, Spot);
        g.Pickup(PointerType.CollectableMagnet, new Vector3(-4f, 0f, 2f));
        g.Frames(30);
        Assert.Contains(s.Beams, b => b.Contains("glow=0.00,1.00,0.00,"));
        Assert.Contains(s.Beams, b => b.Contains("glow=1.00,1.00,1.00,"));
        // The warning is counted after 30 frames, so a bad value is reported once, not every
        // frame.
        Assert.Equal(1, s.Count("Colors.Magnet: 'nope' is not a colour"));

        g.Set("Colors", "Magnet", "#3FA9FF");
        g.Frame();
        Assert.Contains(s.Beams, b => b.Contains(Session.Blue));
    }

    [Fact]
    public void Switching_off_hides_every_beam_and_switching_on_brings_them_back_with_a_fresh_burst()
    {
        using var s = new Session();
        StandInGame g = s.Game;
        g.Pickup(PointerType.CollectableHealth, Spot);
        g.Announce("OtherMod", 1, new Vector3(1f, 0f, 1f), Color.white);
        g.Frames(120);
        Assert.Equal(2, s.Beams.Count);
        // The game pickup at default size: the default height 8 gives 8 / 4 = 2.00.
        Assert.Contains(s.Beams, b => b.Contains("scale=1.40,2.00 "));

        g.Set("General", "Enabled", "false");
        g.Frame();
        Assert.Empty(s.Beams);

        // Game pickups come back with the next scan, at most ScanInterval later.
        g.Set("General", "Enabled", "true");
        g.Frames(20);
        Assert.Equal(2, s.Beams.Count);
        // Neither beam is at its resting size, so both restarted their burst, which only grows a
        // beam.
        Assert.DoesNotContain(s.Beams, b => b.Contains("scale=1.40,2.00 ") || b.Contains("scale=0.77,1.10 "));
    }

    [Fact]
    public void Other_mods_items_get_their_own_colour_at_their_size_until_they_stop_calling()
    {
        using var s = new Session();
        StandInGame g = s.Game;
        g.Announce("OtherMod", 7, new Vector3(2f, 0f, 3f), new Color(0.5f, 0f, 1f, 1f));
        g.Frames(120);
        // The other mod's item rests at its own smaller size, not the game pickup's.
        Assert.Contains("scale=0.77,1.10 ", s.Beams.Single());
        Assert.Contains("glow=0.50,0.00,1.00,", s.Beams.Single());

        // A later report moves and recolours the beam without restarting its burst.
        g.Announce("OtherMod", 7, new Vector3(-1f, 0f, 4f), new Color(0f, 1f, 0f, 1f));
        g.Frame();
        // The resting size right after the move shows the burst was not restarted.
        Assert.Contains("beam at=-1.00,0.00,4.00 scale=0.77,1.10 ", s.Beams.Single());
        Assert.Contains("glow=0.00,1.00,0.00,", s.Beams.Single());

        g.Set("Pickups", "OtherMods", "false");
        g.Frame();
        Assert.Empty(s.Beams);
        g.Set("Pickups", "OtherMods", "true");
        g.Unannounce("OtherMod", 7);
        // The beam outlives the last report for more than 25 frames and is gone within 35.
        g.Frames(25);
        Assert.Single(s.Beams);
        g.Frames(10);
        Assert.Empty(s.Beams);

        // A report made while the mod is off is dropped, so nothing shows once it is on again.
        g.Set("General", "Enabled", "false");
        // Calls the API directly, once, unlike Announce, so no later report brings it back.
        LootBeamsApi.Show("OtherMod", 8, new Vector3(2f, 0f, 3f), Color.white);
        g.Set("General", "Enabled", "true");
        g.Frames(5);
        Assert.Empty(s.Beams);
    }

    [Fact]
    public void LogPickups_writes_one_line_per_new_pickup()
    {
        using var s = new Session("[Debug]\nLogPickups = true\n");
        StandInGame g = s.Game;
        g.Pickup(PointerType.CollectableHealth, Spot);
        g.Frames(60);
        Assert.Equal(1, s.Count("Pickup Health: 'CollectableHealth' at (5, 0, 5)."));
        g.Pickup(PointerType.CollectableMagnet, new Vector3(-4f, 0f, 2.5f));
        g.Frames(60);
        // A pickup already logged is not logged again on later scans.
        Assert.Equal(1, s.Count("Pickup Health:"));
        Assert.Equal(1, s.Count("Pickup Magnet: 'CollectableMagnet' at (-4, 0, 2.5)."));
    }

    [Fact]
    public void CtrlL_drops_a_potion_beside_the_wizard_only_as_server_in_a_mission()
    {
        using var s = new Session("[Debug]\nTestHotkeys = true\n");
        StandInGame g = s.Game;
        g.PressCtrlL();
        g.Frame();
        // Pressed with no wizard at all.
        Assert.Contains("Ctrl+L: only works in a mission, while your wizard is up.", s.Log);

        g.Player(new Vector3(1f, 0f, 1f));
        g.Spawner.IsServer = false;
        // 60 frames let the once-a-second wizard lookup find the new wizard before the press.
        g.Frames(60);
        g.PressCtrlL();
        g.Frame();
        Assert.Contains("Ctrl+L: only works when you host (or play solo).", s.Log);

        g.Spawner.IsServer = true;
        g.PressCtrlL();
        g.Frames(30);
        Assert.Contains("Ctrl+L: dropped a Health Potion next to you.", s.Log);
        // The potion lands 3 units along x from the wizard at (1, 0, 1) and gets the red Health
        // colour.
        Assert.StartsWith("beam at=4.00,0.00,1.00", s.Beams.Single());
        Assert.Contains(Session.Red, s.Beams.Single());
    }

    [Fact]
    public void The_session_log_names_a_session_that_did_not_quit_cleanly()
    {
        using var s = new Session();
        s.Game.Pickup(PointerType.CollectableHealth, Spot);
        s.Game.Frames(10);
        string crashed = s.Log;
        Assert.Contains("STEP  BeamRenderer: beam sprite built", crashed);

        // Starting again without Quit stands for a crash, since the earlier session never wrote
        // its clean exit.
        s.Start();
        Assert.Contains("Previous session did not exit cleanly; its last step was: BeamRenderer: beam sprite built", s.Log);
        // The earlier log is kept word for word as the previous log.
        Assert.Equal(crashed, Session.Read(ModLog.PreviousFilePath));

        s.Game.Quit();
        Assert.EndsWith("STEP  clean exit", s.Log.TrimEnd());
        s.Start();
        Assert.DoesNotContain("did not exit cleanly", s.Log);
    }

    [Fact]
    public void The_test_kit_can_hide_the_beams()
    {
        using var s = new Session();
        s.Game.Pickup(PointerType.CollectableHealth, Spot);
        s.Game.Frames(30);
        Assert.Single(s.Beams);
        // Session.Dispose puts this flag back, so later tests see beams again.
        SpellBrigadeTestKit.SelfTestApi.LootBeamsHidden = true;
        s.Game.Frame();
        Assert.Empty(s.Beams);
    }

    /// <summary>
    /// Invariant formatting keeps '.' as the decimal mark, matching the beam lines whatever the
    /// machine's culture.
    /// </summary>
    private static string FormattableString(System.FormattableString text) => System.FormattableString.Invariant(text);
}
