/*
 * Stand-in for Il2CppInterop's array of wrapped objects, as Unity's searches return it.
 */
using System.Collections;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.InteropTypes.Arrays;

public class Il2CppReferenceArray<T> : IEnumerable<T> where T : Il2CppObjectBase
{
    private readonly T[] _items;

    public Il2CppReferenceArray(T[] items) => _items = items;

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
}
