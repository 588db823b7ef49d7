/*
 * Stand-in for Il2CppInterop's type lookup: Of<T> gives the runtime type object that Unity's
 * searches take.
 */
namespace Il2CppInterop.Runtime;

public static class Il2CppType
{
    public static Il2CppSystem.Type Of<T>() => new Il2CppSystem.Type(typeof(T));
}
