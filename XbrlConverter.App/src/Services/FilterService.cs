/*
 * Edits the default and custom axis filters stored on the data service's current package, then
 * announces the edits through the weak-reference messenger. The default filter maps an axis id to
 * member entries. The custom filter maps a key to a list of axes, each holding members with a
 * selection flag. Setting default visibility for an axis also strips that axis from every custom
 * entry. Renaming or deleting an open dimension member updates both filters. Apart from renaming,
 * each edit prunes the axes and keys it leaves empty.
 */
using TaxonomyReader;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using XbrlConverter.App.Messages;
using XbrlConverter.Model;

namespace XbrlConverter.Services;

public class FilterService : IFilterService
{
    private IDataService _data;

    public FilterService(IDataService data)
    {
        _data = data;
    }

    /// <summary>
    /// Both properties read and write the current package directly, so the service keeps no filter
    /// state of its own.
    /// </summary>
    public SerializableDictionary<string, List<DomainInfo>> DefaultFilter
    {
        get => _data.Package.DefaultFilter;
        set => _data.Package.DefaultFilter = value;
    }

    public SerializableDictionary<string, List<AxisFilter>> CustomFilter
    {
        get => _data.Package.CustomFilter;
        set => _data.Package.CustomFilter = value;
    }

    /// <summary>
    /// Merges the changes, which map an axis id to member ids and their selected flags, into the
    /// custom filter under key. Flags of existing members are overwritten and unknown members are
    /// appended. A missing key or axis is created first, then dropped again if it stays empty. A
    /// CustomFilterChangedMessage is always sent.
    /// </summary>
    public void ApplyCustomFilterChanges(string key, Dictionary<string, Dictionary<string, bool>> changes)
    {
        List<AxisFilter> axisCustomList = null;

        if (!CustomFilter.TryGetValue(key, out axisCustomList))
        {
            axisCustomList = new List<AxisFilter>();
            CustomFilter.Add(key, axisCustomList);
        }
        // ToDictionary throws on duplicate ids, so axis ids within a list, and member ids within
        // an axis, must be unique.
        var axisCustomById = axisCustomList.ToDictionary(p => p.Id, p => p);

        foreach (var axisId in changes.Keys)
        {
            AxisFilter axisCustom;
            axisCustomById.TryGetValue(axisId, out axisCustom);

            if (axisCustom == null)
            {
                axisCustom = new AxisFilter() { Id = axisId, Members = new List<DomainInfo>() };
                axisCustomList.Add(axisCustom);
            }

            var memberList = axisCustom.Members.ToDictionary(p => p.Id, p => p);

            foreach (var memberValue in changes[axisId].Keys)
            {
                DomainInfo memberCustom;
                memberList.TryGetValue(memberValue, out memberCustom);

                bool isSelected = changes[axisId][memberValue];

                if (memberCustom == null)
                {
                    memberCustom = new DomainInfo() { Id = memberValue, IsSelected = isSelected };
                    axisCustom.Members.Add(memberCustom);
                }
                else
                {
                    memberCustom.IsSelected = isSelected;
                }
            }

            // Members are only added or updated here, so an axis ends up empty only when its
            // change set was empty; for example, changes {"A": {}} for a new axis A create A and
            // then remove it.
            if (!axisCustom.Members.Any())
            {
                CustomFilter[key].Remove(axisCustom);
            }
        }

        if (!CustomFilter[key].Any())
        {
            CustomFilter.Remove(key);
        }

        WeakReferenceMessenger.Default.Send(new CustomFilterChangedMessage());
    }

    /// <summary>
    /// True means visible and false hidden. Only hidden members are stored, so a member switched to
    /// visible is removed rather than flagged. For example, a default entry A = [m2] with changes
    /// {"A": {"m1": false, "m2": true}} becomes A = [m1 with IsSelected false].
    /// </summary>
    public void SetDefaultFilterChanges(Dictionary<string, Dictionary<string, bool>> changes)
    {
        List<DomainInfo> axisDefaultList = null;

        foreach (var axisId in changes.Keys)
        {
            if (!DefaultFilter.TryGetValue(axisId, out axisDefaultList))
            {
                axisDefaultList = new List<DomainInfo>();
                DefaultFilter.Add(axisId, axisDefaultList);
            }
            var memberDefaultById = axisDefaultList.ToDictionary(p => p.Id, p => p);

            foreach (var memberValue in changes[axisId].Keys)
            {
                DomainInfo memberDefault;
                memberDefaultById.TryGetValue(memberValue, out memberDefault);

                bool isVisible = changes[axisId][memberValue];
                if (memberDefault == null)
                {
                    if (!isVisible)
                    {
                        memberDefault = new DomainInfo() { Id = memberValue, IsSelected = false };
                        axisDefaultList.Add(memberDefault);
                    }
                }
                else
                {
                    if (!isVisible)
                    {
                        memberDefault.IsSelected = false;
                    }
                    else
                    {
                        axisDefaultList.Remove(memberDefault);
                    }
                }
            }

            // An axis with no hidden members left is dropped from the default filter.
            if (!axisDefaultList.Any())
            {
                DefaultFilter.Remove(axisId);
            }

            // Remove the same axis domains in custom filter
            var keys = CustomFilter.Keys;
            // Emptied keys are collected and removed after the loop, and each axis list is
            // iterated as an array copy, because neither collection may change while it is
            // enumerated.
            var removeKeyList = new List<string>();
            foreach (var key in keys)
            {
                var axisCustomList = CustomFilter[key];
                foreach (var axisCustom in CustomFilter[key].ToArray())
                {
                    if (axisCustom.Id == axisId)
                    {
                        axisCustomList.Remove(axisCustom);
                    }
                }
                if (axisCustomList.Count == 0)
                {
                    removeKeyList.Add(key);
                }
            }
            foreach (string key in removeKeyList)
            {
                CustomFilter.Remove(key);
            }
        }

        // One message is sent after all axes are processed, even when changes is empty.
        WeakReferenceMessenger.Default.Send(new DefaultFilterChangedMessage());
    }

    /// <summary>
    /// Ids are rewritten in place, so no entries are added or removed. Each message is sent only if
    /// its filter had a matching member.
    /// </summary>
    public void RenameOpenDimensionMember(string axisId, string memberValueOld, string memberValueNew)
    {
        bool isCustomChanged = false;
        bool isDefaultChanged = false;

        List<DomainInfo> domainsDefault = null;
        if (DefaultFilter.TryGetValue(axisId, out domainsDefault))
        {
            foreach (var memberPattern in domainsDefault.Where(p => p.Id == memberValueOld).ToList())
            {
                memberPattern.Id = memberValueNew;
                isDefaultChanged = true;
            }
        }

        foreach (var key in CustomFilter.Keys)
        {
            foreach (var item in CustomFilter[key])
            {
                if (item.Id == axisId)
                {
                    foreach (var memberPattern in item.Members.Where(p => p.Id == memberValueOld).ToList())
                    {
                        memberPattern.Id = memberValueNew;
                        isCustomChanged = true;
                    }
                }
            }
        }

        if (isCustomChanged)
        {
            WeakReferenceMessenger.Default.Send(new CustomFilterChangedMessage());
        }
        if (isDefaultChanged)
        {
            WeakReferenceMessenger.Default.Send(new DefaultFilterChangedMessage());
        }
    }

    /// <summary>
    /// Removes every member with this id on axisId from both filters. It then prunes the default
    /// axis, the custom axes and the custom keys left empty. A message is sent only for a filter
    /// that lost a member.
    /// </summary>
    public void DeleteOpenDimensionMember(string axisId, string memberValue)
    {
        bool isCustomChanged = false;
        bool isDefaultChanged = false;

        // 1. the default filter
        List<DomainInfo> domainDefaults = null;
        if (DefaultFilter.TryGetValue(axisId, out domainDefaults))
        {
            foreach (var memberPattern in domainDefaults.Where(p => p.Id == memberValue).ToList())
            {
                domainDefaults.Remove(memberPattern);
                isDefaultChanged = true;
            }
            // Remove empty entry
            if (domainDefaults.Count == 0)
            {
                DefaultFilter.Remove(axisId);
            }
        }

        // 2. the custom filter
        var keys = CustomFilter.Keys;
        // Keys are copied to a list because CustomFilter.Remove runs inside this loop.
        foreach (var key in keys.ToList())
        {
            var axisCustomList = CustomFilter[key];
            // Empty axes are gathered here and removed after the inner loop, since that list is
            // being enumerated.
            List<AxisFilter> removeAxisList = new List<AxisFilter>();
            foreach (var axisCustom in CustomFilter[key])
            {
                if (axisCustom.Id == axisId)
                {
                    foreach (var memberPattern in axisCustom.Members.Where(p => p.Id == memberValue).ToList())
                    {
                        axisCustom.Members.Remove(memberPattern);
                        isCustomChanged = true;
                    }
                    // Remove empty entry
                    if (axisCustom.Members.Count == 0)
                    {
                        removeAxisList.Add(axisCustom);
                    }
                }
            }
            foreach (var axisCustom in removeAxisList)
            {
                axisCustomList.Remove(axisCustom);
            }
            if (axisCustomList.Count == 0)
            {
                CustomFilter.Remove(key);
            }
        }

        if (isCustomChanged)
        {
            WeakReferenceMessenger.Default.Send(new CustomFilterChangedMessage());
        }
        if (isDefaultChanged)
        {
            WeakReferenceMessenger.Default.Send(new DefaultFilterChangedMessage());
        }
    }
}
