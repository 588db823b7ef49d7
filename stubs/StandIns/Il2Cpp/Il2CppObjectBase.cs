/*
 * Stand-in for Il2CppInterop's base of every wrapped native object. Pointer is the native address;
 * here each object gets a number of its own, handed out once, so two objects never share one.
 */
using System;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes;

public class Il2CppObjectBase
{
    private static long _lastPointer = 0x10000;

    public Il2CppObjectBase() : this(NewPointer()) { }

    public Il2CppObjectBase(IntPtr pointer) => Pointer = pointer;

    public IntPtr Pointer { get; }

    /// <summary>A fresh address, as the runtime gives a new native object.</summary>
    public static IntPtr NewPointer() => new IntPtr(Interlocked.Add(ref _lastPointer, 16));

    /// <summary>This object as a T, or null when it is not one.</summary>
    public T TryCast<T>() where T : Il2CppObjectBase => this as T;
}
