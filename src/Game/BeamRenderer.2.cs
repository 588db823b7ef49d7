using System;
using System.Collections.Generic;
using SpellBrigadeLootBeams.Core;
using UnityEngine;

namespace SpellBrigadeLootBeams.Game;

/// <summary>
/// One vertical light beam per visible pickup, drawn as a camera-facing
/// sprite strip with a brighter core.
/// </summary>
internal static class BeamRenderer
{
    private const int TexWidth = 64;
    private const int TexHeight = 256;
    /// <summary>
    /// A sprite 256 px tall at 64 px per unit is 4 units tall. For example, Height 8 with no burst
    /// gives localScale.y = 8 / 4 = 2.
    /// </summary>
    private const float SpriteHeight = 4f; // world units at localScale.y = 1

    /// <summary>
    /// Active mirrors Root's active state, so SetActive is called only when that state changes.
    /// </summary>
    private sealed class Beam
    {
        public GameObject Root = null!;
        public SpriteRenderer Renderer = null!;
        public SpriteRenderer Core = null!;
        public bool Active;
    }

    /// <summary>
    /// Slots 0 to used-1 are drawn each frame and the rest are hidden at the end of Render. Which
    /// slot a pickup gets can change from frame to frame.
    /// </summary>
    private static readonly List<Beam> Pool = new();
    private static GameObject? _root;
    private static Sprite? _sprite;
    private static readonly Dictionary<PickupKind, (string Hex, Color Color)> ColorCache = new();

    public static void Render(List<TrackedPickup> tracked, float now)
    {
        int used = 0;

        // Camera.main is looked up only when something may be drawn. With no camera or no sprite,
        // used stays 0 and every beam is hidden below.
        var cam = tracked.Count > 0 ? Camera.main : null;
        if (cam != null && EnsureReady())
        {
            var camPos = cam.transform.position;
            // A null position leaves dist infinite for the fade rule.
            Vector3? player = PickupWatcher.PlayerPosition;
            float height = ModConfig.Height.Value;
            float width = ModConfig.Width.Value;
            float opacity = ModConfig.Opacity.Value;
            float fade = ModConfig.FadeDistance.Value;
            float pulseSpeed = ModConfig.PulseSpeed.Value;
            float pulseAmount = ModConfig.PulseAmount.Value;
            float burststSeconds = ModConfig.BurstSeconds.Value;
            float burstScale = ModConfig.BurstScale.Value;
            float coreWidth = ModConfig.CoreWidth.Value;

            for (int i = 0; i < tracked.Count; i++)
            {
                var t = tracked[i];
                // Each pickup has its own try, so one bad target does not hide the others. These
                // errors throttle under "beam", apart from the runner's "beams".
                try
                {
                    // Unity's == null is also true for destroyed objects, which covers a pickup
                    // destroyed since the last scan.
                    if (t.Target == null || !t.Target.gameObject.activeInHierarchy)
                    {
                        continue;
                    }

                    var feetPos = t.Target.position;

                    // Distance on the ground plane, so jumps and flight do not fade it.
                    float dist = float.PositiveInfinity;
                    if (player is { } p)
                    {
                        var d = feetPos - p;
                        d.y = 0f;
                        dist = d.magnitude;
                    }

                    var color = ColorOf(t.Kind);
                    float sinceDrop = now - t.Since;
                    float burst = BeamRules.Burst(sinceDrop, burststSeconds);
                    // Offset by position so the beams do not pulse in lockstep.
                    float phase = (feetPos.x * 0.37f + feetPos.z * 0.61f) % 10f;
                    color.a *= BeamRules.Alpha(opacity, dist, fade, now + phase, pulseSpeed, pulseAmount, sinceDrop, burst);
                    // A nearly invisible beam takes no pool slot.
                    if (color.a <= 0.003f)
                    {
                        continue;
                    }

                    // used grows only for beams actually drawn, which keeps the drawn slots
                    // contiguous from 0.
                    var beam = BeamAt(used++);
                    var tr = beam.Root.transform;
                    tr.position = feetPos;
                    float burstFactor = BeamRules.BurstScale(burst, burstScale);
                    // The sprite is 1 unit wide, so x is the width in world units. For example,
                    // 1.4 × 1.8 burst = 2.52.
                    tr.localScale = new Vector3(width * burstFactor, height * burstFactor / SpriteHeight, 1f);

                    // Face the camera but stay vertical: only yaw from the camera.
                    var toCam = camPos - feetPos;
                    toCam.y = 0f;
                    // With the camera straight above, the flat direction is near zero and
                    // LookRotation would be undefined, so the previous rotation is kept.
                    if (toCam.sqrMagnitude > 1e-4f)
                    {
                        // Forward points away from the camera, so the sprite's front face is
                        // toward it.
                        tr.rotation = Quaternion.LookRotation(-toCam.normalized, Vector3.up);
                    }

                    beam.Renderer.color = color;

                    bool wantCore = coreWidth > 0f;
                    if (beam.Core.enabled != wantCore)
                    {
                        beam.Core.enabled = wantCore;
                    }
                    if (wantCore)
                    {
                        // The scale is relative to the parent, so x is a share of the beam width
                        // and the core always spans the full height.
                        beam.Core.transform.localScale = new Vector3(coreWidth, 1f, 1f);
                        var c = Color.Lerp(color, Color.white, BeamRules.CoreWhite(burst));
                        // The Lerp also moves alpha toward 1, so the beam's alpha is put back.
                        c.a = color.a;
                        beam.Core.color = c;
                    }

                    if (!beam.Active)
                    {
                        beam.Root.SetActive(true);
                        beam.Active = true;
                    }
                }
                catch (Exception e)
                {
                    ModLog.ErrorThrottled("beam", e, now);
                }
            }
        }

        // Return anything the watcher no longer reports (picked up, fully faded,
        // or no camera / not playing).
        for (int i = used; i < Pool.Count; i++)
        {
            var b = Pool[i];
            if (b.Active)
            {
                b.Active = false;
                if (b.Root != null)
                {
                    b.Root.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Creates the shared beam sprite and the host object. False means "no
    /// beams this frame, try again later".
    /// </summary>
    private static bool EnsureReady()
    {
        // The pooled beams are children of _root, so a destroyed root means they are gone too. The
        // pool is therefore rebuilt. DontDestroyOnLoad keeps the root across scene loads.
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
        // _root is always set by this point, so only the sprite decides the result.
        return _sprite != null;
    }

    private static Sprite? BuildSprite()
    {
        // This builds 64 × 256 pixels once. SetPixel must finish before Apply, and after Apply the
        // texture is no longer readable from script.
        var tex = new Texture2D(TexWidth, TexHeight, TextureFormat.RGBA32, false)
        {
            name = ModMeta.Name + ".Beam",
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear,
        };
        for (int y = 0; y < TexHeight; y++)
        {
            for (int x = 0; x < TexWidth; x++)
            {
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, BeamTexture.AlphaAt(x, y, TexWidth, TexHeight)));
            }
        }
        tex.Apply(updateMipmaps: false, makeNoLongerReadable: true);
        // DontUnloadUnusedAsset keeps Resources.UnloadUnusedAssets from freeing the texture while
        // no beam uses it.
        tex.hideFlags = HideFlags.DontUnloadUnusedAsset;

        // With the pivot at bottom centre and 64 px per unit, the sprite is 1 × 4 units
        // (SpriteHeight).
        var sprite = Sprite.Create(tex,
            new Rect(0, 0, TexWidth, TexHeight),
            new Vector2(0.5f, 0f), // pivot at the bottom: the beam rises from the point
            pixelsPerUnit: TexWidth / 1.0f); // quad is 1 world unit wide
        sprite.name = tex.name;
        sprite.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return sprite;
    }

    /// <summary>
    /// This grows the pool up to index. It needs EnsureReady to have set _root and _sprite first.
    /// New beams start inactive and Render activates them.
    /// </summary>
    private static Beam BeamAt(int index)
    {
        while (Pool.Count <= index)
        {
            var go = new GameObject("Beam");
            go.transform.SetParent(_root!.transform, worldPositionStays: false);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = _sprite;
            sr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            sr.receiveShadows = false;
            sr.sortingOrder = 0;

            // Bright core down the middle; its width is CoreWidth in config.
            var core = new GameObject("Core");
            core.transform.SetParent(go.transform, worldPositionStays: false);
            var coreSr = core.AddComponent<SpriteRenderer>();
            coreSr.sprite = _sprite;
            coreSr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            coreSr.receiveShadows = false;
            // A higher sortingOrder draws the core over the glow.
            coreSr.sortingOrder = 1;
            // Slightly in front of the glow.
            core.transform.localPosition = new Vector3(0f, 0f, -0.01f);

            // Diagnostic: which material the beams actually render with.
            if (Pool.Count == 0)
            {
                var mat = sr.sharedMaterial;
                ModLog.Info("Beams use material '" + (mat == null ? "none" : mat.name) + "'.");
            }

            go.SetActive(false);
            Pool.Add(new Beam { Root = go, Renderer = sr, Core = coreSr });
        }
        return Pool[index];
    }

    /// <summary>
    /// Any kind other than Magnet or Artifact uses the Health colour. A bad hex is cached as white
    /// together with that hex, so it warns once per value rather than every frame.
    /// </summary>
    private static Color ColorOf(PickupKind kind)
    {
        string hex = kind switch
        {
            PickupKind.Magnet => ModConfig.MagnetColor.Value,
            PickupKind.Artifact => ModConfig.ArtifactColor.Value,
            _ => ModConfig.HealthColor.Value,
        };

        // Only parse when the setting changes.
        if (ColorCache.TryGetValue(kind, out var cached) && cached.Hex == hex)
        {
            return cached.Color;
        }
        Color c;
        if (HexColor.TryParse(hex, out float r, out float gr, out float b, out float a))
        {
            c = new Color(r, gr, b, a);
        }
        else
        {
            c = Color.white;
            ModLog.Warn($"Colors.{kind}: '{hex}' is not a colour like #FF3B4E; using white.");
        }
        ColorCache[kind] = (hex, c);
        return c;
    }

}
