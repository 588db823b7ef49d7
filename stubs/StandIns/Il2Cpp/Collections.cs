/*
 * Stand-ins for the game runtime's List and Dictionary, as the game's managers hold them. Both
 * hand their work on to .NET's own collections; the Dictionary is walked through its Enumerator
 * and KeyValuePair, as Il2CppInterop wraps them.
 */
namespace Il2CppSystem.Collections.Generic;

public class List<T>
{
    private readonly System.Collections.Generic.List<T> _items = new();

    public int Count => _items.Count;

    public T this[int index] => _items[index];

    public void Add(T item) => _items.Add(item);

    public bool Remove(T item) => _items.Remove(item);
}

public class Dictionary<TKey, TValue>
{
    private readonly System.Collections.Generic.Dictionary<TKey, TValue> _items = new();

    public TValue this[TKey key] { set => _items[key] = value; }

    public bool Remove(TKey key) => _items.Remove(key);

    public Enumerator GetEnumerator() => new(_items.GetEnumerator());

    public class Enumerator
    {
        private System.Collections.Generic.Dictionary<TKey, TValue>.Enumerator _inner;

        internal Enumerator(System.Collections.Generic.Dictionary<TKey, TValue>.Enumerator inner) => _inner = inner;

        public KeyValuePair<TKey, TValue> Current => new(_inner.Current.Key, _inner.Current.Value);

        public bool MoveNext() => _inner.MoveNext();
    }
}

public struct KeyValuePair<TKey, TValue>
{
    public KeyValuePair(TKey key, TValue value)
    {
        Key = key;
        Value = value;
    }

    public TKey Key { get; }
    public TValue Value { get; }
}
