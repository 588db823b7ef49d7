/*
 * Stand-in for the game runtime's System.Type, wrapping the managed type it names.
 */
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppSystem;

public class Type : Il2CppObjectBase
{
    internal Type(System.Type managed) => Managed = managed;

    public System.Type Managed { get; }
}
