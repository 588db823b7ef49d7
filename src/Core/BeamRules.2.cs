using System;

namespace SpellBrigadeLootBeams.Core;
/// <summary>
/// Pure beam math. No game, Unity or BepInEx types, so it can be checked on its own.
/// </summary>
public static class BeamRules
{
    /// <summary>
    /// Seconds over which a new beam fades in, with an ease-out.
    /// </summary>
    public const float FadeInSeconds = 0.08f;

    /// <summary>
    /// How much of the beam core is pushed toward white outside a burst; the burst carries it
    /// further.
    /// </summary>
    public const float CoreWhiteness = 0.55f;

    /// <summary>
    /// Fades the beam out as the viewer comes close: 1 at or beyond the fade distance, 0 within
    /// a quarter of it, smooth in between. A non-positive fade distance or a NaN distance leave
    /// the beam at 1.
    /// </summary>
    public static float DistanceFade(float distance, float fadeDistance)
    {
        // Written as !(x > 0) so a NaN fade distance also returns 1, which a <= 0 test would let
        // through.
        if (!(fadeDistance > 0f))
        {
            return 1f;
        }
        if (float.IsNaN(distance))
        {
            return 1f;
        }
        // Example: fade distance 20 gives close 5; at distance 12.5, t is 0.5 and the fade is 0.5.
        var close = fadeDistance * 0.25f;
        if (distance >= fadeDistance)
        {
            return 1f;
        }
        if (distance <= close)
        {
            return 0f;
        }
        return SmoothStep((distance - close) / (fadeDistance - close));
    }

    /// <summary>
    /// Opacity pulse: a sine of <paramref name="speed"/> cycles per second that dims the beam by
    /// up to <paramref name="amount"/>. A speed or amount of 0 means no pulse (1).
    /// </summary>
    public static float Pulse(float time, float speed, float amount)
    {
        // Clamped first, so a negative amount means no pulse and anything above 1 dims fully.
        amount = Clamp01(amount);
        if (!(speed > 0f) || amount == 0f)
        {
            return 1f;
        }
        // The sine is mapped into 0 to 1. With amount 0.4 the result swings between 0.6 and 1, and
        // is 0.8 at time 0.
        var sine = 0.5f + 0.5f * MathF.Sin(time * speed * 2f * MathF.PI);
        return 1f - amount * (1f - sine);
    }

    /// <summary>The beam fades in over <see cref="FadeInSeconds"/>, smoothed.</summary>
    public static float FadeIn(float age) => SmoothStep(age / FadeInSeconds);

    /// <summary>
    /// The creation burst: 1 on the creating frame, falling away quadratically, exactly zero
    /// at <paramref name="seconds"/>. Non-positive duration and NaN age read as no burst, so a
    /// bad number can never freeze a beam at 1.
    /// </summary>
    public static float Burst(float age, float seconds)
    {
        // A NaN duration fails the > test. The age test makes the burst exactly 0 from the end
        // onward.
        if (!(seconds > 0f) || float.IsNaN(age) || age >= seconds)
        {
            return 0f;
        }
        if (age <= 0f)
        {
            return 1f;
        }
        // Example: age 0.1 of 0.4 seconds gives t 0.75 and burst 0.5625.
        var t = 1f - age / seconds;
        return t * t;
    }

    /// <summary>How much wider the beam is during its burst, up to <paramref name="burstScale"/>.</summary>
    public static float BurstScale(float burst, float burstScale) =>
        1f + (Math.Max(1f, burstScale) - 1f) * Clamp01(burst);

    /// <summary>
    /// The beam's final opacity: base opacity times pulse, lifted toward 1 by the burst, then
    /// faded by distance and age.
    /// </summary>
    public static float Alpha(float opacity, float distance, float fadeDistance,
        float time, float pulseSpeed, float pulseAmount, float age, float burst = 0f)
    {
        burst = Clamp01(burst);
        var baseAlpha = Clamp01(opacity) * Pulse(time, pulseSpeed, pulseAmount);
        // A full burst lifts the alpha to 1 whatever the opacity and pulse. Distance and fade-in
        // still apply after it.
        var lifted = baseAlpha + (1f - baseAlpha) * burst;
        return Clamp01(lifted * DistanceFade(distance, fadeDistance) * FadeIn(age));
    }

    /// <summary>
    /// How much a beam is whitened: its base <see cref="CoreWhiteness"/>, carried toward 0.9 by
    /// the burst.
    /// </summary>
    public static float CoreWhite(float burst) => CoreWhiteness + (0.9f - CoreWhiteness) * Clamp01(burst);

    private static float SmoothStep(float t)
    {
        t = Clamp01(t);
        // 3t² − 2t³ has zero slope at both ends.
        return t * t * (3f - 2f * t);
    }

    /// <summary>
    /// NaN becomes 0, so a bad input hides the beam rather than spreading.
    /// </summary>
    private static float Clamp01(float v) => float.IsNaN(v) ? 0f : v < 0f ? 0f : v > 1f ? 1f : v;
}
