// Stand-in for Mirror: SyncList and SyncDictionary. Not replicated; the dictionary's Callback event
// fires on every change, on the side that makes it (as old Mirror does on the server and on a host).
// src/ declares a SyncList subclass but never uses one, so SyncList holds only what it overrides.
using System.Collections;
using System.Collections.Generic;

namespace Mirror
{
    public class SyncList<T>
    {
        public virtual void SerializeItem(NetworkWriter writer, T item) { }
        public virtual T DeserializeItem(NetworkReader reader) => default;
    }

    public class SyncDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        public enum Operation { OP_ADD, OP_CLEAR, OP_REMOVE, OP_SET }
        public delegate void SyncDictionaryChanged(Operation op, TKey key, TValue item);
        public event SyncDictionaryChanged Callback;

        readonly Dictionary<TKey, TValue> objects = new Dictionary<TKey, TValue>();

        public virtual void SerializeKey(NetworkWriter writer, TKey item) { }
        public virtual TKey DeserializeKey(NetworkReader reader) => default;
        public virtual void SerializeItem(NetworkWriter writer, TValue item) { }
        public virtual TValue DeserializeItem(NetworkReader reader) => default;

        public int Count => objects.Count;
        /// <summary>
        /// Fixed at false, so either side may change the dictionary; in Mirror a client's copy is
        /// read-only and changing it throws.
        /// </summary>
        public bool IsReadOnly => false;
        public ICollection<TKey> Keys => objects.Keys;
        public ICollection<TValue> Values => objects.Values;

        public TValue this[TKey key]
        {
            get => objects[key];
            set
            {
                Operation op = objects.ContainsKey(key) ? Operation.OP_SET : Operation.OP_ADD;
                objects[key] = value;
                Callback?.Invoke(op, key, value);
            }
        }

        public void Add(TKey key, TValue value) { objects.Add(key, value); Callback?.Invoke(Operation.OP_ADD, key, value); }
        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
        public bool Remove(TKey key)
        {
            if (!objects.Remove(key, out TValue item)) return false;
            Callback?.Invoke(Operation.OP_REMOVE, key, item);
            return true;
        }
        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);
        public void Clear() { objects.Clear(); Callback?.Invoke(Operation.OP_CLEAR, default, default); }
        public bool ContainsKey(TKey key) => objects.ContainsKey(key);
        public bool TryGetValue(TKey key, out TValue value) => objects.TryGetValue(key, out value);
        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)objects).Contains(item);
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)objects).CopyTo(array, arrayIndex);
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => objects.GetEnumerator();
    }
}
