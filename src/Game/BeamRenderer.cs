/*
 * Each frame, Render turns the watcher's tracked list into visible beams. For every pickup it
 * works out a position, skips lifted or invisible ones, and fills the next pooled beam in order,
 * so the first used entries of the pool are live and the rest are switched off. Size, colour and
 * alpha come from ModConfig and the formulas in BeamRules, with per-kind colours cached by their
 * hex string. EnsureReady builds the sprite and root on the first frame that has a camera and
 * something to draw. A test kit, found by reflection, can hide all beams.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SpellBrigadeLootBeams.Core;
using UnityEngine;

namespace SpellBrigadeLootBeams.Game;

/// <summary>
/// Builds and positions the beams.
///
/// ONE texture, ONE sprite, and a handful of GameObjects that are turned on or off and
/// moved each frame. A beam is a tall thin plane turned towards the camera on Y only, so it
/// reads as a vertical ray of light from any angle.
///
/// Each beam is two sprite renderers: the soft outer glow, and a narrower core made of the
/// same sprite, which turns towards white while the drop burst lasts.
///
/// The objects live under one root kept with DontDestroyOnLoad.
/// </summary>
internal static class BeamRenderer
{
    // The soft beam texture.
    private const int TexWidth = 64;
    private const int TexHeight = 256;

    /// <summary>World height of the sprite at scale 1, used to turn the configured Height into a scale.</summary>
    private const float SpriteHeight = 4f;

    private sealed class Beam
    {
        public GameObject Root;
        /// <summary>The soft glow.</summary>
        public SpriteRenderer Renderer;
        public SpriteRenderer Core;
        public bool Active;
    }

    private static readonly List<Beam> Pool = new List<Beam>();
    private static readonly Dictionary<PickupKind, (string Hex, Color Color)> ColorCache =
        new Dictionary<PickupKind, (string, Color)>();
    private static GameObject _root;
    private static Sprite _sprite;
    // Looked up once by reflection: the test kit is optional.
    private static PropertyInfo _kitFlag;
    private static bool _kitLooked;

    public static void Render(List<TrackedPickup> tracked, float now)
    {
        int used = 0;

        // The test kit can ask for the beams to be hidden (see KitHidden).
        Camera cam = tracked.Count > 0 && !KitHidden() ? Camera.main : null;
        if (cam != null && EnsureReady())
        {
            Vector3 camPos = cam.transform.position;
            Vector3? player = PickupWatcher.PlayerPosition;
            float h = ModConfig.Height.Value;
            float w = ModConfig.Width.Value;
            float opacity = ModConfig.Opacity.Value;
            float fadeDistance = ModConfig.FadeDistance.Value;
            float pulseSpeed = ModConfig.PulseSpeed.Value;
            float pulseAmount = ModConfig.PulseAmount.Value;
            float burstSeconds = ModConfig.BurstSeconds.Value;
            float burstScale = ModConfig.BurstScale.Value;
            float coreWidth = ModConfig.CoreWidth.Value;

            for (int i = 0; i < tracked.Count; i++)
            {
                TrackedPickup t = tracked[i];
                try
                {
                    Vector3 pos;
                    // Beams reported by other mods stand at their fixed spot. The others follow a
                    // Target, and a destroyed or inactive target is skipped.
                    if (t.Position.HasValue)
                    {
                        pos = t.Position.Value;
                    }
                    else
                    {
                        if (t.Target == null || !t.Target.gameObject.activeInHierarchy) continue;
                        pos = t.Target.position;
                    }

                    // A pickup lifted off the ground gets no beam until it lands again.
                    if (BeamRules.IsLifted(pos.y, t.GroundY)) continue;

                    // Items other mods report get a smaller beam, and their fade reaches
                    // further out.
                    bool modded = t.Kind == PickupKind.Modded;
                    float scale = modded ? ModConfig.ModdedSize.Value : 1f;
                    float beamFadeDistance = modded ? Mathf.Max(fadeDistance, ModConfig.ModdedFadeDistance.Value) : fadeDistance;

                    // Distance to the wizard, flattened onto the ground plane.
                    float dist = float.PositiveInfinity;
                    if (player.HasValue)
                    {
                        Vector3 d = pos - player.Value;
                        d.y = 0f;
                        dist = d.magnitude;
                    }

                    // A colour reported with the item wins over its kind's configured colour; its
                    // own alpha is kept and then scaled below.
                    Color beam = t.Color ?? ColorOf(t.Kind);
                    float age = now - t.Since;
                    float burst = BeamRules.Burst(age, burstSeconds);
                    float baseAlpha = opacity * (modded ? ModConfig.ModdedOpacity.Value : 1f);

                    // Offset the pulse phase per beam so a field of potions doesn't
                    // flash in unison.
                    float phase = (pos.x * 0.37f + pos.z * 0.61f) % 10f;
                    beam.a *= BeamRules.Alpha(baseAlpha, dist, beamFadeDistance, now + phase, pulseSpeed, pulseAmount, age, burst);
                    // Beams too faint to see are skipped before BeamAt, so they take no pool slot.
                    if (beam.a <= 0.003f) continue;
                    Beam b = BeamAt(used++);

                    Transform tr = b.Root.transform;
                    tr.position = pos;

                    float grow = BeamRules.BurstScale(burst, burstScale);
                    // The sprite is 64 by 256 pixels at 64 pixels per unit, so it is 1 by 4 units
                    // at scale 1. Width 1.4 and Height 8 with no burst give a scale of 1.4 by 2,
                    // which is a beam 1.4 wide and 8 tall.
                    tr.localScale = new Vector3(w * scale * grow, h * scale * grow / SpriteHeight, 1f);

                    // Face the camera on Y only, i.e. the plane stays vertical but spins to put
                    // its face towards the camera. No roll, no ground alignment.
                    Vector3 toCam = camPos - pos;
                    toCam.y = 0f;
                    // When the camera is straight above the item, the flattened vector is near
                    // zero and has no direction, so the previous rotation is kept.
                    if (toCam.sqrMagnitude > 0.0001f)
                        tr.rotation = Quaternion.LookRotation(-toCam.normalized, Vector3.up);

                    b.Renderer.color = beam;
                    bool coreWanted = coreWidth > 0f;
                    // The renderer is only toggled when the setting has changed, not every frame.
                    if (b.Core.enabled != coreWanted) b.Core.enabled = coreWanted;
                    if (coreWanted)
                    {
                        // The core fades with the beam and turns towards white during the burst.
                        b.Core.transform.localScale = new Vector3(coreWidth, 1f, 1f);
                        Color core = Color.Lerp(beam, Color.white, BeamRules.CoreWhite(burst));
                        // Lerp towards white also moves alpha towards 1, so the beam's faded alpha
                        // is put back.
                        core.a = beam.a;
                        b.Core.color = core;
                    }
                    // SetActive is called only when the state changes.
                    if (!b.Active) { b.Root.SetActive(true); b.Active = true; }
                }
                catch (Exception ex)
                {
                    // One broken pickup must not stop the others from getting their beams.
                    ModLog.ErrorThrottled("beam", ex, now);
                }
            }
        }

        // Return the unused beams to the pool (do NOT destroy them).
        for (int i = used; i < Pool.Count; i++)
        {
            Beam b = Pool[i];
            if (b.Active)
            {
                b.Active = false;
                // Unity's null check also catches a root destroyed outside this code.
                if (b.Root != null) b.Root.SetActive(false);
            }
        }
    }

    /// <summary>True while the SpellBrigadeTestKit asks for the beams to be hidden. Looked up once by reflection, then cached; without the kit this costs nothing.</summary>
    private static bool KitHidden()
    {
        // The lookup runs once per session. Without the kit, _kitFlag stays null and every later
        // call returns false at once.
        if (!_kitLooked)
        {
            _kitLooked = true;
            try
            {
                _kitFlag = Type.GetType("SpellBrigadeTestKit.SelfTestApi, SpellBrigadeTestKit")?.GetProperty("LootBeamsHidden");
            }
            catch { _kitFlag = null; }
        }
        if (_kitFlag == null) return false;
        try
        {
            object v = _kitFlag.GetValue(null);
            return v is bool on && on;
        }
        catch { _kitFlag = null; return false; }
    }

    // ------------------------------------------------------------------ internals

    private static bool EnsureReady()
    {
        // Unity's == null is also true after the object is destroyed. The pooled beams were its
        // children, so the pool is emptied along with it.
        if (_root == null)
        {
            ModLog.Step("BeamRenderer: creating the beam root");
            Pool.Clear();
            _root = new GameObject("SpellBrigadeLootBeams");
            UnityEngine.Object.DontDestroyOnLoad(_root);
        }
        if (_sprite == null)
        {
            ModLog.Step("BeamRenderer: building the beam sprite");
            _sprite = BuildSprite();
            ModLog.Step("BeamRenderer: beam sprite built");
        }
        // Returns false, and so draws no beams this frame, if the sprite could not be built.
        return _sprite != null;
    }

    /// <summary>A white texture whose alpha comes from <see cref="BeamTexture.AlphaAt"/>.</summary>
    private static Sprite BuildSprite()
    {
        var tex = new Texture2D(TexWidth, TexHeight, TextureFormat.RGBA32, false);
        tex.name = "SpellBrigadeLootBeams.Beam";
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Bilinear;

        for (int y = 0; y < TexHeight; y++)
        {
            for (int x = 0; x < TexWidth; x++)
            {
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, BeamTexture.AlphaAt(x, y, TexWidth, TexHeight)));
            }
        }
        // Uploads the pixels and drops the CPU copy, so SetPixel can no longer be used on this
        // texture.
        tex.Apply(updateMipmaps: false, makeNoLongerReadable: true);
        // DontUnloadUnusedAsset keeps the texture and sprite from being freed by an unused-asset
        // sweep while no beams are showing.
        tex.hideFlags = HideFlags.DontUnloadUnusedAsset;

        // Pivot at the bottom centre, so the beam rises from the item.
        Sprite s = Sprite.Create(tex, new Rect(0, 0, TexWidth, TexHeight), new Vector2(0.5f, 0f), 64f);
        s.name = tex.name;
        s.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return s;
    }

    private static Beam BeamAt(int index)
    {
        // Grows the pool one beam at a time until index exists. Beams are never removed, so the
        // pool holds as many beams as were ever drawn at once.
        while (Pool.Count <= index)
        {
            var host = new GameObject("Beam");
            host.transform.SetParent(_root.transform, false);
            var r = host.AddComponent<SpriteRenderer>();
            r.sprite = _sprite;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            r.sortingOrder = 0;

            // The core is the same sprite on a child object, so it shares the beam's
            // position, rotation and scale; only its width is narrowed each frame.
            var child = new GameObject("Core");
            child.transform.SetParent(host.transform, false);
            var c = child.AddComponent<SpriteRenderer>();
            c.sprite = _sprite;
            c.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            c.receiveShadows = false;
            // Sorting order 1, over the glow's 0, draws the core on top.
            c.sortingOrder = 1;
            // Slightly in front of the glow.
            child.transform.localPosition = new Vector3(0f, 0f, -0.01f);

            // Only the first beam ever created logs it.
            if (Pool.Count == 0)
            {
                // Shared material: log once so a render mode that needs it shows up in the log.
                Material m = r.sharedMaterial;
                ModLog.Info($"Beams use material '{(m == null ? "none" : m.name)}'.");
            }

            // New beams start hidden, and Render activates them once they are filled.
            host.SetActive(false);
            Pool.Add(new Beam { Root = host, Renderer = r, Core = c });
        }
        return Pool[index];
    }

    private static Color ColorOf(PickupKind kind)
    {
        string hex;
        switch (kind)
        {
            case PickupKind.Magnet: hex = ModConfig.MagnetColor.Value; break;
            case PickupKind.Artifact: hex = ModConfig.ArtifactColor.Value; break;
            // Health, Modded and any other kind fall back to the health colour when no colour came
            // with the item.
            default: hex = ModConfig.HealthColor.Value; break;
        }
        // The cache is keyed by kind and checked against the current hex, so a colour edited while
        // playing is parsed again, and a bad value warns once rather than every frame.
        if (ColorCache.TryGetValue(kind, out var cached) && cached.Hex == hex) return cached.Color;

        Color c;
        if (HexColor.TryParse(hex, out float r, out float g, out float b, out float a))
            c = new Color(r, g, b, a);
        else
        {
            c = Color.white;
            ModLog.Warn($"Colors.{kind}: '{hex}' is not a colour like #FF3B4E; using white.");
        }
        ColorCache[kind] = (hex, c);
        return c;
    }
}
