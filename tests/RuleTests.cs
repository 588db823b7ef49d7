/*
 * The rules the jobs rest on: the beam formulas, colour parsing, the glow mask, the throttled
 * error log, the watcher's registry rules and the runner's guarded stages.
 */
using System;
using System.Linq;
using SpellBrigadeLootBeams.Core;
using UnityEngine;
using Xunit;

namespace SpellBrigadeLootBeams.Tests;

public class RuleTests
{
    [Theory]
    [InlineData(1.0f, 0.3f, true)]
    [InlineData(0.6f, 0f, false)]     // exactly the lift height is still bobbing
    [InlineData(5f, float.NaN, false)] // an item from another mod has no ground height
    [InlineData(float.PositiveInfinity, 0f, false)]
    public void IsLifted_needs_a_finite_rise_above_the_lift_height(float y, float groundY, bool lifted) =>
        Assert.Equal(lifted, BeamRules.IsLifted(y, groundY));

    [Theory]
    [InlineData(5f, 0f, 1f)]          // fade off
    [InlineData(5f, float.NaN, 1f)]
    [InlineData(float.NaN, 8f, 1f)]   // a distance that is not known counts as far
    [InlineData(8f, 8f, 1f)]
    [InlineData(2f, 8f, 0f)]          // inside a quarter of the fade distance
    [InlineData(5f, 8f, 0.5f)]
    [InlineData(3.5f, 8f, 0.15625f)]
    public void DistanceFade_goes_from_full_far_out_to_nothing_at_a_quarter(float distance, float fadeDistance, float fade) =>
        Assert.Equal(fade, BeamRules.DistanceFade(distance, fadeDistance), 4);

    [Theory]
    [InlineData(0f, 0.5f, 0.4f, 0.8f)]
    [InlineData(0.5f, 0.5f, 0.4f, 1f)]
    [InlineData(1.5f, 0.5f, 0.4f, 0.6f)]
    [InlineData(1.5f, 0.5f, 3f, 0f)]   // an amount above 1 dims no further than dark
    [InlineData(1.5f, 0f, 0.4f, 1f)]   // no speed, no pulse
    [InlineData(1.5f, 0.5f, 0f, 1f)]
    public void Pulse_dims_by_up_to_the_amount(float time, float speed, float amount, float pulse) =>
        Assert.Equal(pulse, BeamRules.Pulse(time, speed, amount), 4);

    [Theory]
    [InlineData(-1f, 0f)]
    [InlineData(float.NaN, 0f)]
    [InlineData(0.04f, 0.5f)]
    [InlineData(0.5f, 1f)]
    public void FadeIn_takes_the_first_moments_of_a_beam(float age, float alpha) =>
        Assert.Equal(alpha, BeamRules.FadeIn(age), 4);

    [Theory]
    [InlineData(0f, 0.5f, 1f)]
    [InlineData(0.25f, 0.5f, 0.25f)]
    [InlineData(0.5f, 0.5f, 0f)]
    [InlineData(0.1f, 0f, 0f)]        // no burst
    [InlineData(float.NaN, 0.5f, 0f)]
    public void Burst_eases_out_from_full_to_nothing(float age, float seconds, float burst) =>
        Assert.Equal(burst, BeamRules.Burst(age, seconds), 4);

    [Fact]
    public void BurstScale_CoreWhite_and_Alpha_follow_the_surge()
    {
        Assert.Equal(1.125f, BeamRules.BurstScale(0.25f, 1.5f), 4);
        Assert.Equal(1f, BeamRules.BurstScale(1f, 0.5f), 4);       // a surge never shrinks the beam
        Assert.Equal(0.725f, BeamRules.CoreWhite(0.5f), 4);
        Assert.Equal(0.9f, BeamRules.CoreWhite(3f), 4);
        Assert.Equal(0.8f, BeamRules.Alpha(0.6f, 100f, 8f, 0f, 0f, 0f, 1f, 0.5f), 4);
        Assert.Equal(0f, BeamRules.Alpha(1f, 1f, 8f, 0f, 0f, 0f, 1f, 1f));     // a full surge still fades up close
        Assert.Equal(0f, BeamRules.Alpha(1f, 100f, 8f, 0f, 0f, 0f, 0f, 1f));   // and at age 0
        Assert.Equal(0f, BeamRules.Alpha(float.NaN, 100f, 8f, 0f, 0f, 0f, 1f)); // NaN hides the beam
    }

    [Theory]
    [InlineData("#FF8000", true, 1f, 0.50196f, 0f, 1f)]
    [InlineData(" 11223344 ", true, 0.06667f, 0.13333f, 0.2f, 0.26667f)]
    [InlineData(null, false, 0f, 0f, 0f, 1f)]
    [InlineData("#FFF", false, 0f, 0f, 0f, 1f)]
    [InlineData("#GG0000", false, 0f, 0f, 0f, 1f)]
    [InlineData("+FF000", false, 0f, 0f, 0f, 1f)]
    public void HexColor_reads_six_or_eight_digits_and_leaves_opaque_black_otherwise(string text, bool ok, float r, float g, float b, float a)
    {
        Assert.Equal(ok, HexColor.TryParse(text, out float pr, out float pg, out float pb, out float pa));
        Assert.Equal(new[] { r, g, b, a }, new[] { pr, pg, pb, pa }, (x, y) => Math.Abs(x - y) < 1e-4f);
    }

    [Theory]
    [InlineData(32, 128, 64, 256, 0.57255f)] // centre, halfway up
    [InlineData(0, 128, 64, 256, 0.00052f)]  // the edge fades to almost nothing
    [InlineData(32, 0, 64, 256, 0.0325f)]   // the base ramps up
    [InlineData(32, 255, 64, 256, 0.0068f)] // the head thins out
    [InlineData(0, 0, 0, 256, 0f)]
    public void BeamTexture_AlphaAt_is_a_soft_column_rising_from_the_base(int x, int y, int width, int height, float alpha) =>
        Assert.Equal(alpha, BeamTexture.AlphaAt(x, y, width, height), 1e-4f);

    [Fact]
    public void ErrorThrottled_writes_a_key_at_most_once_per_window()
    {
        using var s = new Session();
        var ex = new InvalidOperationException("boom");
        foreach (float now in new[] { 3f, 8f, 13f }) ModLog.ErrorThrottled("a", ex, now);
        ModLog.ErrorThrottled("b", ex, 8f);
        ModLog.ErrorThrottled("b", ex, 8.5f, seconds: 0.25f);
        Assert.Equal(2, s.Count("[a] InvalidOperationException: boom"));
        Assert.Equal(2, s.Count("[b] InvalidOperationException: boom"));
    }

    [Fact]
    public void Without_the_pointer_registry_game_pickups_go_and_other_mods_items_stay()
    {
        using var s = new Session();
        s.Game.Pickup(PointerType.CollectableHealth, new Vector3(5f, 0f, 5f));
        s.Game.Pickup((PointerType)99, new Vector3(-5f, 0f, 5f)); // not a pickup
        s.Game.Announce("OtherMod", 1, new Vector3(1f, 0f, 1f), Color.white);
        s.Game.Frames(30);
        Assert.Equal(2, s.Beams.Count);
        UnityEngine.Object.Destroy(s.Game.Pointers);
        s.Game.Frames(30);
        Assert.Contains("at=1.00,0.00,1.00", s.Beams.Single());
    }

    [Fact]
    public void An_identity_that_is_not_yours_does_not_fade_the_beams()
    {
        using var s = new Session();
        s.Game.Pickup(PointerType.CollectableHealth, new Vector3(5f, 0f, 5f));
        s.Game.Player(new Vector3(5f, 0f, 5f));
        s.Game.Players.Identities[0].IsOwner = false;
        s.Game.Frames(30);
        Assert.Single(s.Beams);
    }

    [Fact]
    public void A_runner_stage_that_throws_leaves_the_others_running()
    {
        using var s = new Session("[Debug]\nTestHotkeys = true\nLogPickups = true\n");
        s.Game.Pickup(PointerType.CollectableHealth, new Vector3(5f, 0f, 5f));
        s.Game.Frames(30);

        // The watcher fails (its setting is gone): the last beams are still drawn and Ctrl+L still answers.
        var interval = ModConfig.ScanInterval;
        ModConfig.ScanInterval = null;
        s.Game.PressCtrlL();
        s.Game.Frames(30);
        Assert.Single(s.Beams);
        Assert.Contains("[watcher] NullReferenceException", s.Log);
        Assert.Contains("Ctrl+L: only works in a mission", s.Log);

        // The renderer fails: the watcher still finds new pickups.
        ModConfig.ScanInterval = interval;
        ModConfig.Height = null;
        s.Game.Pickup(PointerType.CollectableMagnet, new Vector3(-4f, 0f, 2f));
        s.Game.Frames(30);
        Assert.Contains("[beams] NullReferenceException", s.Log);
        Assert.Contains("Pickup Magnet:", s.Log);
    }
}
