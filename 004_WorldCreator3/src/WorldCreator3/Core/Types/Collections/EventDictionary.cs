/*
 * Wraps a sorted dictionary and raises an event when a pair is added, removed or overwritten. Each
 * change goes to the inner SortedList first and the event follows, so handlers see the updated
 * contents. A change that throws, such as adding a duplicate key, raises no event. Reads, lookups
 * and enumeration pass straight through and follow the key order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace WorldCreator3.Core.Types.Collections;

public class EventDictionary<TKey, TValue> : IDictionary<TKey, TValue> {
   [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
   public event Action<KeyValuePair<TKey, TValue>> OnChildRemove;
   [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
   public event Action<KeyValuePair<TKey, TValue>> OnChildAdd;
   [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
   public event Action<KeyValuePair<TKey, TValue>> OnChildChanged;

   /// <summary>
   /// This is always a SortedList, so Keys, Values and enumeration come out in key order.
   /// </summary>
   private readonly IDictionary<TKey, TValue> internalDict;

   public EventDictionary() {
      this.internalDict = new SortedList<TKey, TValue>();
   }
   public EventDictionary(IComparer<TKey> comparer) {
      this.internalDict = new SortedList<TKey, TValue>(comparer);
   }
   public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
      return this.internalDict.GetEnumerator();
   }
   IEnumerator IEnumerable.GetEnumerator() {
      return this.GetEnumerator();
   }

   /// <summary>
   /// Gets the index of the element with the given key
   /// </summary>
   public int GetIndex(TKey key) {
      // Walks Keys in sorted order, so the result is the key's sorted position: keys 3, 7, 9 give
      // 1 for key 7. Matching uses the default equality comparer, not the comparer given to the
      // constructor, and a missing key gives -1.
      int index = 0;
      foreach (TKey keyi in this.Keys) {
         if (EqualityComparer<TKey>.Default.Equals(keyi, key))
            return index;
         index++;
      }
      return -1;
   }
   /// <summary>
   /// Find a value in the list with the given predicate
   /// </summary>
   public KeyValuePair<TKey, TValue> Find(Predicate<KeyValuePair<TKey, TValue>> predicate) {
      foreach (var kv in this.internalDict) {
         if (predicate.Invoke(kv))
            return kv;
      }
      // With no match the default pair is returned, which looks the same as a stored pair with a
      // default key and value.
      return default;
   }

   #region ICollection<KeyValuePair<TKey, TValue>> Implementation
   public int Count => this.internalDict.Count;
   public bool IsReadOnly => this.internalDict.IsReadOnly;
   public void Add(KeyValuePair<TKey, TValue> item) {
      this.internalDict.Add(item.Key, item.Value);
      this.OnChildAdd?.Invoke(item);
   }
   public void Clear() {
      // Remove events fire for every pair before the list is emptied, so handlers still see all
      // the pairs.
      foreach (var kv in this.internalDict)
         this.OnChildRemove?.Invoke(kv);
      this.internalDict.Clear();
   }
   public bool Contains(KeyValuePair<TKey, TValue> item) {
      return this.internalDict.Contains(item);
   }
   public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
      this.internalDict.CopyTo(array, arrayIndex);
   }
   public bool Remove(KeyValuePair<TKey, TValue> item) {
      // The cast reaches the pair-based Remove, which removes only when both the key and the value
      // match.
      if (((ICollection<KeyValuePair<TKey, TValue>>)this.internalDict).Remove(item)) {
         this.OnChildRemove?.Invoke(item);
         return true;
      } else {
         return false;
      }
   }
   #endregion
   #region IDictionary<TKey, TValue> Implementation
   public void Add(TKey key, TValue value) {
      this.internalDict.Add(key, value);
      this.OnChildAdd?.Invoke(new KeyValuePair<TKey, TValue>(key, value));
   }
   public bool ContainsKey(TKey key) {
      return this.internalDict.ContainsKey(key);
   }
   public bool Remove(TKey key) {
      // The value is read before removal so that the event can carry the removed pair.
      if (this.internalDict.TryGetValue(key, out var value)) {
         this.internalDict.Remove(key);
         this.OnChildRemove?.Invoke(new KeyValuePair<TKey, TValue>(key, value));
         return true;
      } else {
         return false;
      }
   }
   public bool TryGetValue(TKey key, out TValue value) {
      // A null key returns false and never reaches the SortedList.
      if (key != null)
         return this.internalDict.TryGetValue(key, out value);
      value = default;
      return false;
   }
   public TValue this[TKey key] {
      get => this.internalDict[key];
      set {
         this.internalDict[key] = value;
         // Fires for both new and existing keys and carries the value read back from the list.
         this.OnChildChanged?.Invoke(new KeyValuePair<TKey, TValue>(key, this.internalDict[key]));
      }
   }
   public ICollection<TKey> Keys => this.internalDict.Keys;
   public ICollection<TValue> Values => this.internalDict.Values;
   #endregion
}
