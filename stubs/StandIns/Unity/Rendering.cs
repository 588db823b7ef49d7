/*
 * Stand-in for UnityEngine.Rendering's shadow setting; nothing casts shadows here.
 */
namespace UnityEngine.Rendering;

public enum ShadowCastingMode
{
    Off = 0,
}
