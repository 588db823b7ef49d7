/*
 * Pure float rules turn a pickup's height, its distance to the player, the clock and the beam's
 * age into opacity, scale, core whiteness and texture alpha, and turn colour text into 0..1
 * channels. Alpha is the main path: it pulses the base opacity, lifts it toward 1 by the surge
 * factor that Burst produces, then multiplies by DistanceFade and FadeIn. BurstScale and CoreWhite
 * take the same surge factor, so size, whiteness and brightness peak together. Clamp01 maps NaN to
 * 0, so a NaN that reaches Alpha's final clamp gives an invisible beam instead of spreading
 * further.
 */
using System;
using System.Globalization;

namespace SpellBrigadeLootBeams.Core
{
    /// <summary>
    /// Pickup categories the beam layer cares about. <see cref="Modded"/> is a pickup from another mod.
    /// </summary>
    public enum PickupKind
    {
        Health,
        Magnet,
        Artifact,
        Modded,
    }

    /// <summary>
    /// Pure timing rules for the beam layer, kept free of Unity types so they can be tested without the game.
    /// Every method takes plain seconds; nothing here reads a clock or touches the scene.
    /// </summary>
    public static class BeamRules
    {
        /// <summary>Height above the ground it rested on before it counts as lifted (items bob in place).</summary>
        public const float LiftedHeight = 0.6f;

        /// <summary>How long a beam takes to appear once we know about the pickup.</summary>
        public const float FadeInSeconds = 0.08f;

        /// <summary>Fraction of the beam colour that goes white through the centre.</summary>
        public const float CoreWhiteness = 0.55f;

        /// <summary>True once the pickup has risen far enough above where it lay that it is no longer just bobbing.</summary>
        public static bool IsLifted(float y, float groundY)
        {
            // Non-finite heights never count as lifted. For example, y 1.0 over groundY 0.3 is
            // 0.7, which is lifted, while a rise of exactly 0.6 is not, because the comparison is
            // strict.
            return float.IsFinite(y) && float.IsFinite(groundY) && (y - groundY) > LiftedHeight;
        }

        /// <summary>
        /// How opaque the beam is at <paramref name="distance"/> from the nearest player.
        /// 1 while still far out; 0 inside a quarter of the fade distance; this is what keeps you from standing on top of a beam.
        /// A fade distance that is not above 0 turns the fade off (always 1).
        /// </summary>
        public static float DistanceFade(float distance, float fadeDistance)
        {
            // The negated comparison also catches a NaN fade distance, so NaN turns the fade off
            // the same way 0 does.
            if (!(fadeDistance > 0f))
            {
                return 1f;
            }

            // A NaN distance is treated as far away, so the beam stays fully visible instead of
            // vanishing.
            if (float.IsNaN(distance))
            {
                return 1f;
            }

            // With fadeDistance 8, near is 2. A distance of 5 maps to (5-2)/(8-2) = 0.5, which
            // SmoothStep returns as 0.5. A distance of 3.5 maps to 0.25, which gives about 0.156.
            float near = fadeDistance * 0.25f;
            if (distance >= fadeDistance)
            {
                return 1f;
            }

            if (distance <= near)
            {
                return 0f;
            }

            return SmoothStep((distance - near) / (fadeDistance - near));
        }

        /// <summary>
        /// Brightness multiplier for a pulsing beam: 1 at the top of the cycle, down to 1 - <paramref name="amount"/> at the
        /// bottom. <paramref name="speed"/> is cycles per second; if it is not above 0, or <paramref name="amount"/> is 0, it is steady.
        /// </summary>
        public static float Pulse(float time, float speed, float amount)
        {
            // Clamping stops an amount above 1 from driving the brightness below 0.
            amount = Clamp01(amount);
            if (!(speed > 0f) || amount == 0f)
            {
                return 1f;
            }

            // The wave runs from 0 to 1 with a period of 1/speed seconds. With speed 0.5 and
            // amount 0.4, time 0 gives 0.8, time 0.5 gives 1 and time 1.5 gives 0.6.
            float wave = 0.5f + 0.5f * MathF.Sin(time * speed * (2f * MathF.PI));
            return 1f - (amount * (1f - wave));
        }

        /// <summary>Opacity from fading in over the first <see cref="FadeInSeconds"/> of the beam's life.</summary>
        public static float FadeIn(float age)
        {
            // An age of 0.04 gives 0.5. A negative or NaN age clamps to 0 and hides the beam, and
            // any age from 0.08 on gives 1.
            return SmoothStep(age / FadeInSeconds);
        }

        /// <summary>
        /// Surge factor right after the hand-off: 1 the moment the beam is shown, easing back to 0 once
        /// <paramref name="age"/> reaches <paramref name="seconds"/> (and stays 0 after).
        /// </summary>
        public static float Burst(float age, float seconds)
        {
            if (!(seconds > 0f) || float.IsNaN(age) || age >= seconds)
            {
                return 0f;
            }

            if (age <= 0f)
            {
                return 1f;
            }

            // This is a quadratic ease-out: with seconds 0.5 and age 0.25, left is 0.5 and the
            // surge is 0.25.
            float left = 1f - (age / seconds);
            return left * left;
        }

        /// <summary>Scale multiplier for a beam currently at surge factor <paramref name="burst"/> (0 to 1).</summary>
        public static float BurstScale(float burst, float burstScale)
        {
            // A burstScale below 1 is treated as 1, so a surge can never shrink the beam. With
            // burstScale 1.5 and burst 0.25 the scale is 1.125.
            return 1f + ((Math.Max(1f, burstScale) - 1f) * Clamp01(burst));
        }

        /// <summary>
        /// Final opacity of a beam: its own opacity, breathed by the pulse, brightened by any hand-off surge,
        /// multiplied by <see cref="DistanceFade"/> and <see cref="FadeIn"/>, then clamped to 0..1.
        /// </summary>
        public static float Alpha(float opacity, float distance, float fadeDistance, float time, float pulseSpeed, float pulseAmount, float age, float burst = 0f)
        {
            burst = Clamp01(burst);
            float pulsed = Clamp01(opacity) * Pulse(time, pulseSpeed, pulseAmount);
            // The burst blends the pulsed opacity toward 1, so pulsed 0.6 at burst 0.5 gives 0.8.
            // The distance and fade-in factors still multiply afterwards, so even a full surge
            // stays invisible inside the near radius or at age 0.
            return Clamp01((pulsed + ((1f - pulsed) * burst)) * DistanceFade(distance, fadeDistance) * FadeIn(age));
        }

        /// <summary>Whiteness of the beam core at surge factor <paramref name="burst"/>: a little whiter than usual at the high moment.</summary>
        public static float CoreWhite(float burst)
        {
            // This blends linearly from 0.55 at burst 0 to 0.9 at burst 1, giving 0.725 at burst
            // 0.5.
            return CoreWhiteness + ((0.9f - CoreWhiteness) * Clamp01(burst));
        }

        private static float SmoothStep(float t)
        {
            t = Clamp01(t);
            // This is 3t² - 2t³, whose slope is zero at both ends, so fades start and finish
            // without a visible jump.
            return t * t * (3f - (2f * t));
        }

        private static float Clamp01(float v)
        {
            // NaN is checked first because it fails both range comparisons below and would
            // otherwise pass through unchanged.
            if (float.IsNaN(v))
            {
                return 0f;
            }

            if (v < 0f)
            {
                return 0f;
            }

            if (v > 1f)
            {
                return 1f;
            }

            return v;
        }
    }

    /// <summary>
    /// Pure math for the beam texture: a tall vertical gradient with a soft glow falling off to the sides and fading to nothing at the top.
    /// </summary>
    public static class BeamTexture
    {
        /// <summary>
        /// Alpha for the pixel at (x,y) on a width-by-height texture.
        /// x runs across the beam with 0 at the centre, y runs up the beam with 0 at the bottom.
        /// Two terms are added across the width:
        ///   - a narrow Gaussian gives the hot core,
        ///   - a wider car-headlight profile Pow(1 - |x|, 1.6) keeps colour carrying out to the sides.
        /// Bottom-to-top fade multiplies by Min(1, y / 0.06) then Pow(1 - y, 0.8) toward the top,
        /// so the beam hugs the ground and thins as it rises.
        /// </summary>
        public static float AlphaAt(int x, int y, int width, int height)
        {
            // An empty texture size gives 0 instead of dividing by zero.
            if (width <= 0 || height <= 0)
            {
                return 0f;
            }
            // Pixel centres map into -1..1. With width 64, x 0 gives about -0.984 and x 32 gives
            // about 0.016, so an even width has no pixel exactly at 0.
            float cx = (((x + 0.5f) / width) * 2f) - 1f;
            float cy = (y + 0.5f) / height;

            float abs = Math.Abs(cx);
            // At |cx| 0.2 the core is about 0.30 and the headlight about 0.49. At the centre they
            // sum to 1.7, which the Min below caps at 1.
            float core = MathF.Exp(-abs * abs * 30f);
            float headlight = MathF.Pow(Math.Max(0f, 1f - abs), 1.6f) * 0.7f;
            float cone = Math.Min(1f, core + headlight);

            float bottomFade = Math.Min(1f, cy / 0.06f);
            // Because cy is taken at pixel centres it stays below 1. On a 100-pixel texture the
            // top row has cy 0.995 and keeps about 0.014 of its alpha, while the bottom-fade ramp
            // covers the first 6% of the height.
            float topFade = MathF.Pow(1f - cy, 0.8f);
            return cone * bottomFade * topFade;
        }
    }

    /// <summary>
    /// Parses the colour settings that come in as text.
    /// </summary>
    public static class HexColor
    {
        /// <summary>
        /// Reads <c>#RRGGBBAA</c>, <c>RRGGBBAA</c> or <c>RRGGBB</c> (alpha defaults to 255) as 0..1 floats.
        /// Returns false on anything malformed; the outputs are then black with full alpha.
        /// </summary>
        public static bool TryParse(string text, out float r, out float g, out float b, out float a)
        {
            // The outputs are set before any early return, so every failure leaves opaque black.
            r = g = b = 0f;
            a = 1f;
            if (text == null)
            {
                return false;
            }

            string body = text.Trim();
            if (body.StartsWith("#"))
            {
                body = body.Substring(1);
            }

            // The length is checked before parsing, so at most eight hex digits reach
            // uint.TryParse, and they always fit. HexNumber also rejects a sign or a 0x prefix.
            if (body.Length != 6 && body.Length != 8)
            {
                return false;
            }

            if (!uint.TryParse(body, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
            {
                return false;
            }

            if (body.Length == 6)
            {
                // Six digits are shifted up one byte with alpha appended as FF. For example,
                // FF8000 becomes 0xFF8000FF, which reads as r 1, g about 0.502, b 0 and a 1.
                value = (value << 8) | 0xFFu;
            }

            r = ((value >> 24) & 0xFF) / 255f;
            g = ((value >> 16) & 0xFF) / 255f;
            b = ((value >> 8) & 0xFF) / 255f;
            a = (value & 0xFF) / 255f;
            return true;
        }
    }
}
