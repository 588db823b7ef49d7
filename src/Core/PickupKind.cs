namespace SpellBrigadeLootBeams.Core;

/// <summary>
/// The kinds of pickup that get a beam.
/// </summary>
public enum PickupKind
{
    /// <summary>
    /// The numbers are explicit, so each kind keeps its value if members are reordered.
    /// </summary>
    Health = 0,
    Magnet = 1,
    Artifact = 2,
}
