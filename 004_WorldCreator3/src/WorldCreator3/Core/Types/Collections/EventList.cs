/*
 * Wraps a List<T> and raises events whenever items are added, removed or replaced, then bubbles a
 * hierarchy-changed notification up through parent lists. When T is itself an EventList<T>, each
 * child's Parent is set to this list when it is added and cleared when it is removed, so
 * HierarchyChanged can climb the chain and GetRoot can find the top. AddRange and Clear share a
 * flag that mutes hierarchy notifications per item and raise a single one at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using WorldCreator3.Util;

namespace WorldCreator3.Core.Types.Collections;

[JsonObject]
[DataContract]
public class EventList<T> : IList<T>, IDisposable
{
    public event Action<T, int> OnChildRemove;
    public event Action<T, int> OnChildAdd;
    public event Action<T, int> OnChildChanged;
    public event Action OnHierarchyChanged;

    public virtual bool ChildrenVisible => true;

    private EventList<T> parent;
    [IgnoreDataMember]
    public virtual EventList<T> Parent
    {
        get => parent;
        set
        {
            parent = value;
        }
    }

    public IEnumerator<T> GetEnumerator()
    {
        return internalList.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
    
    /// <summary>
    /// Returns default(T) when nothing matches, so a stored default value looks the same as no
    /// match.
    /// </summary>
    public T Find(Predicate<T> predicate)
    {
        foreach (T t in internalList)
        {
            if (predicate(t)) return t;
        }
        return default;
    }
    
    /// <summary>
    /// Lazy: the predicate runs only while the caller enumerates, over the live list, so changing
    /// the list mid-enumeration makes List's enumerator throw.
    /// </summary>
    public IEnumerable<T> FindAll(Predicate<T> predicate)
    {
        foreach (T t in internalList)
        {
            if (predicate(t))
                yield return t;
        }
    }

    public void AddRange(IEnumerable<T> range)
    {
        deactivateHierarchyChange = true;
        foreach (T item in range)
            Add(item);
        deactivateHierarchyChange = false;
        HierarchyChanged();
    }

    /// <summary>
    /// Set once in the constructor; true only when T is EventList&lt;T&gt; or derives from it,
    /// which makes the casts below valid.
    /// </summary>
    private bool isEventList;

    public virtual void Add(T item)
    {
        internalList.Add(item);
        if (isEventList) (item as EventList<T>).Parent = this;
        // The index reported is the new last position.
        OnChildAdd?.Invoke(item, internalList.Count - 1);
        HierarchyChanged();
    }

    public virtual void Clear()
    {
        deactivateHierarchyChange = true;
        while (internalList.Count > 0)
            RemoveAt(internalList.Count - 1);
        deactivateHierarchyChange = false;
        HierarchyChanged();
    }

    public bool Contains(T item)
    {
        return internalList.Contains(item);
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        internalList.CopyTo(array, arrayIndex);
    }

    public virtual bool Remove(T item)
    {
        // The index is taken before removal because the item is gone afterwards; both calls act on
        // the first equal occurrence.
        int index = internalList.IndexOf(item);
        if (internalList.Remove(item))
        {
            OnChildRemove?.Invoke(item, index);
            if (isEventList) (item as EventList<T>).Parent = null;
            HierarchyChanged();
            return true;
        }
        return false;
    }
    
    [JsonIgnore]
    public int Count => internalList.Count;
    
    [JsonIgnore]
    public bool IsReadOnly => false;

    public int IndexOf(T item)
    {
        return internalList.IndexOf(item);
    }

    public virtual void Insert(int index, T item)
    {
        // Any index at or past Count appends. For example, with Count 3, Insert(5, x) puts x at
        // index 3 and logs an error.
        if (index == Count)
        {
            Add(item);
        }
        else if (index > Count)
        {
            Add(item);
            Logger.Log($"EventList.Insert index was incorrectly defined ({item} wanted to be inserted at {index} with only {Count} items)", LogType.Error);
        }
        else
        {
            internalList.Insert(index, item);
            if (isEventList) (item as EventList<T>).Parent = this;
            HierarchyChanged();
            // Unlike Add, hierarchy listeners here run before OnChildAdd.
            OnChildAdd?.Invoke(item, index);
        }
    }

    public virtual void RemoveAt(int index)
    {
        Remove(internalList[index]);
    }

    public virtual T this[int index]
    {
        get => internalList[index];
        set
        {
            T oldValue = internalList[index];
            // The replaced child is detached without an OnChildRemove event; only OnChildChanged
            // reports the swap.
            if(isEventList) (oldValue as EventList<T>).Parent = null;

            internalList[index] = value;

            if (isEventList) (value as EventList<T>).Parent = this;
            OnChildChanged?.Invoke(value, index);
            HierarchyChanged();
        }
    }

    /// <summary>
    /// The stored items are the only serialized member; events and Parent are not.
    /// </summary>
    [DataMember]
    private readonly List<T> internalList;
    private bool deactivateHierarchyChange;
    
    public EventList()
    {
        isEventList = typeof(EventList<T>).IsAssignableFrom(typeof(T));
        deactivateHierarchyChange = false;
        internalList = new List<T>();
    }

    private void HierarchyChanged()
    {
        // Returning here also stops the notification from reaching parents.
        if (deactivateHierarchyChange) return;
        OnHierarchyChanged?.Invoke();
        Parent?.HierarchyChanged();
    }

    public virtual void Unload() { }

    public virtual void Dispose() { }
    
    public EventList<T> GetRoot()
    {
        EventList<T> e = this;
        // Follows the parent field up to the list that has no parent; a list without a parent is
        // its own root.
        while (e.parent != null)
            e = e.parent;
        return e;
    }
}
