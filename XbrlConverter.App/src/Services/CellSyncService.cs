/*
 * Keeps cells that show the same fact in step. Each cell is filed under a key made of its instance
 * context and concept. A value sent from one cell is pushed to every other live cell under that
 * key. Cells are held by weak references, so a cell that is never deregistered can still be
 * collected. A PackageSetNullMessage clears every registration.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using XbrlConverter.App.Messages;
using XbrlConverter.Instance;

namespace XbrlConverter.Services;

/// <summary>
/// Value-equal key: two cells with equal contexts (by Context.Equals) and equal concepts land in
/// the same dictionary bucket.
/// </summary>
public class SyncCellKey
{
    public SyncCellKey(Context xBRLInstanceContext, System.Xml.XmlQualifiedName xBRLInstanceConcept)
    {
        this.XBRLInstanceContext = xBRLInstanceContext;
        this.XBRLInstanceConcept = xBRLInstanceConcept;
    }

    public SyncCellKey(ISyncValue value)
    {
        this.XBRLInstanceContext = value.XBRLInstanceContext;
        this.XBRLInstanceConcept = value.XBRLInstanceConcept;
    }

    public Context XBRLInstanceContext { get; private set; }
    public System.Xml.XmlQualifiedName XBRLInstanceConcept { get; private set; }

    public override bool Equals(object obj)
    {
        return obj is SyncCellKey key &&
               EqualityComparer<Context>.Default.Equals(XBRLInstanceContext, key.XBRLInstanceContext) &&
               EqualityComparer<System.Xml.XmlQualifiedName>.Default.Equals(XBRLInstanceConcept, key.XBRLInstanceConcept);
    }

    /// <summary>
    /// Mixes both component hashes, so keys that are equal under Equals hash alike; a null
    /// component contributes zero through the default comparer.
    /// </summary>
    public override int GetHashCode()
    {
        int hashCode = 1046037207;
        hashCode = hashCode * -1521134295 + EqualityComparer<Context>.Default.GetHashCode(XBRLInstanceContext);
        hashCode = hashCode * -1521134295 + EqualityComparer<System.Xml.XmlQualifiedName>.Default.GetHashCode(XBRLInstanceConcept);
        return hashCode;
    }
}

public class DummyCellSyncService : ICellSyncService
{
    public void DeregisterCell(ISyncValue obj) { }
    public void RegisterCell(ISyncValue obj) { }
    public void SyncValue(ISyncValue value) { }
}

public class CellSyncService : ObservableRecipient, ICellSyncService, IRecipient<PackageSetNullMessage>
{
    /// <summary>
    /// WeakReference does not override Equals, so a set only rejects the same WeakReference object;
    /// registering one cell twice would add two entries, which RegisterCell avoids by deregistering
    /// first.
    /// </summary>
    private Dictionary<SyncCellKey, HashSet<WeakReference>> dictCellsByContext = new Dictionary<SyncCellKey, HashSet<WeakReference>>();
    public CellSyncService()
    {
        // Setting IsActive runs OnActivated, which subscribes this instance to each message type
        // it implements IRecipient for.
        IsActive = true;
    }

    protected override void OnActivated()
    {
        WeakReferenceMessenger.Default.RegisterAll(this);
    }

    /// <summary>
    /// An unknown key yields a fresh empty set that is not stored, so lookups never add dictionary
    /// entries.
    /// </summary>
    private HashSet<WeakReference> getCellsByKey(SyncCellKey key)
    {
        HashSet<WeakReference> cellList = null;
        if (!dictCellsByContext.TryGetValue(key, out cellList))
        {
            cellList = new HashSet<WeakReference>();
        }
        return cellList;
    }

    void AddCell(ISyncValue value)
    {
        HashSet<WeakReference> cellList = null;
        SyncCellKey key = new SyncCellKey(value);

        if (!dictCellsByContext.TryGetValue(key, out cellList))
        {
            cellList = new HashSet<WeakReference>();
            dictCellsByContext.Add(key, cellList);
        }

        cellList.Add(new WeakReference(value));
    }

    /// <summary>
    /// Deregistration looks only in the bucket for the cell's current context and concept, so an
    /// entry filed under an earlier key is left alone.
    /// </summary>
    public void RegisterCell(ISyncValue value)
    {
        DeregisterCell(value);
        AddCell(value);
    }

    /// <summary>
    /// The source cell is skipped by reference, so a different object with the same key still
    /// receives the value.
    /// </summary>
    public void SyncValue(ISyncValue value)
    {
        var key = new SyncCellKey(value);
        // Looping over a copy keeps the enumeration valid if a cell registers or deregisters while
        // handling SyncValue.
        var cellList = new List<WeakReference>(getCellsByKey(key));
        HashSet<WeakReference> deadList = null;

        foreach (var curr in cellList)
        {
            if (curr.Target is ISyncValue cell)
            {
                if (cell != value)
                {
                    cell.SyncValue(value);
                }
            }
            else
            {
                if (deadList == null)
                {
                    deadList = new HashSet<WeakReference>();
                }
                deadList.Add(curr);
            }
        }
        if (deadList != null)
        {
            foreach (var dead in deadList)
            {
                cellList.Remove(dead);
            }
        }
    }

    /// <summary>
    /// Removes the cell's own entry plus any entry whose target was collected, collecting them
    /// first because a HashSet cannot change while it is enumerated; an emptied bucket stays in the
    /// dictionary.
    /// </summary>
    public void DeregisterCell(ISyncValue value)
    {
        var key = new SyncCellKey(value);
        var cellList = getCellsByKey(key);
        HashSet<WeakReference> deadList = null;

        foreach (var curr in cellList)
        {
            if (curr.Target is ISyncValue cell)
            {
                if (cell == value)
                {
                    if (deadList == null)
                    {
                        deadList = new HashSet<WeakReference>();
                    }
                    deadList.Add(curr);
                }
            }
            else
            {
                if (deadList == null)
                {
                    deadList = new HashSet<WeakReference>();
                }
                deadList.Add(curr);
            }
        }

        if (deadList != null)
        {
            foreach (var dead in deadList)
            {
                cellList.Remove(dead);
            }
        }
    }

    public void Receive(PackageSetNullMessage message)
    {
        dictCellsByContext.Clear();
    }
}
