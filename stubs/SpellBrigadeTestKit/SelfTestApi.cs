/*
 * Stand-in for the optional test kit, another mod. BeamRenderer looks up this type by its name
 * and hides every beam while LootBeamsHidden is true.
 */
namespace SpellBrigadeTestKit;

public static class SelfTestApi
{
    public static bool LootBeamsHidden { get; set; }
}
