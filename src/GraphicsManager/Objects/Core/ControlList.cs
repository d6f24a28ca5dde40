using System.Collections;
using GraphicsManager.Interfaces;

namespace GraphicsManager.Objects.Core;

/// <summary>
/// Ordered list of render objects. Add and Insert raise events around the change, Remove and Clear
/// raise ControlRemoved afterwards, and list order is what the indexers expose.
/// </summary>
public class ControlList
{
    private bool Clearing = false;

    public IRenderObject this[int Index] => this._internal[Index];
    public IRenderObject this[uint Index] => this._internal[(int)Index];

    /// <summary>
    /// Returns an IEnumerable<IRenderObject /> collection that contains the elements from
    /// the current collection that satisfy the condition specified by the
    /// <paramref name="func" /> delegate.
    /// </summary>
    public IEnumerable<IRenderObject> Where(Func<IRenderObject, bool> func)
    {
        return this._internal.Where(func);
    }

    /// <summary>
    /// Determines whether the current collection contains a specific value.
    /// </summary>
    public bool Contains(IRenderObject Control)
    {
        return _internal.Contains(Control);
    }

    /// <summary>
    /// Searches for the specified control and returns the zero-based index of the first occurrence
    /// within the current collection.
    /// </summary>
    public int IndexOf(IRenderObject Control)
    {
        return _internal.IndexOf(Control);
    }

    /// <summary>
    /// The internal number of elements.
    /// </summary>
    public int Length => this._internal.Count;

    /// <summary>
    /// Occurs when a control is added to the collection.
    /// </summary>
    public event Func<int, IRenderObject, Task> ControlAdded = null;

    /// <summary>
    /// Occurs after a control is added to the collection.
    /// </summary>
    public event Func<int, IRenderObject, Task> ControlAfterAdded = null;

    /// <summary>
    /// Occurs when a control is removed from the collection.
    /// </summary>
    public event Func<Task> ControlRemoved;

    /// <summary>
    /// Removes the first occurrence of a specific control from the collection.
    /// </summary>
    public void Remove(IRenderObject item, bool purge = true)
    {
        _internal.Remove(item);
        // With purge false the control is only detached and not cleaned, so it can still be used,
        // for example after moving it to another list.
        if (purge) {
            item.Clean();
            item = null;
        }
        GC.Collect();
        // Not raised while Clear is running, because Clear raises the event once itself after the
        // list is empty.
        if (ControlRemoved != null && !Clearing)
            ControlRemoved.Invoke();
    }

    /// <summary>
    /// Raises no events. Only the control's index changes, which alters draw or lookup order for
    /// callers that walk the list.
    /// </summary>
    public void MoveControlToEnd(IRenderObject item)
    {
        _internal.Remove(item);
        _internal.Add(item);
    }


    /// <summary>
    /// Appends a control to the end of the collection
    /// </summary>
    public void Add(IRenderObject item)
    {
        // ControlAdded runs before the control is stored and gets the index it will take, the
        // current count. Handlers are waited on synchronously, so Add blocks until they finish.
        if (ControlAdded != null)
            ControlAdded(_internal.Count, item).Wait();
        _internal.Add(item);
        // Gets the index the control now holds. For example, adding to a list of 3 gives 3 to both
        // events.
        if (ControlAfterAdded != null)
            ControlAfterAdded(_internal.Count - 1, item).Wait();
    }

    /// <summary>
    /// Inserts a control into the collection at a specified index
    /// </summary>
    public void Insert(int index, IRenderObject item)
    {
        // The index is not checked here. List.Insert throws for an index outside 0..Count, but
        // only after ControlAdded has already run.
        if (ControlAdded != null)
            ControlAdded(index, item).Wait();
        _internal.Insert(index, item);
        if (ControlAfterAdded != null)
            ControlAfterAdded(index, item).Wait();
    }

    /// <summary>
    /// Removes all controls from the collection
    /// </summary>
    public void Clear(bool purge = true)
    {
        // Set before cleaning so any Remove triggered from a Clean call does not raise
        // ControlRemoved.
        Clearing = true;
        for (int i = 0; i < _internal.Count; i++)
        {
            if (purge) {
                _internal[i].Clean();
                _internal[i] = null;
            }
        }
        _internal.Clear();
        GC.Collect();
        Clearing = false;
        // Raised once, even when the list was already empty.
        if (ControlRemoved != null)
            ControlRemoved.Invoke();
    }

    internal List<IRenderObject> _internal = new();
}
