/*
 * Stores AlfaMMUpdateObjectInfo entries in a dictionary whose key is Type and Name joined by one
 * backslash. Lookups by that pair go straight to the key and return null or Modes.NotSpecified
 * when it is missing. Queries by Type alone scan every value.
 */
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore;

public class AlfaMMUpdateObjectInfoArray
{
    private Dictionary<string, AlfaMMUpdateObjectInfo> _array = new Dictionary<string, AlfaMMUpdateObjectInfo>();

    public void Clear()
    {
        _array.Clear();
    }

    public int Count => _array.Count;

    public IEnumerable<AlfaMMUpdateObjectInfo> GetInfos()
    {
        foreach (AlfaMMUpdateObjectInfo info in _array.Values)
        {
            yield return info;
        }
    }

    public IEnumerable<AlfaMMUpdateObjectInfo> GetInfos(string aType)
    {
        foreach (AlfaMMUpdateObjectInfo info in _array.Values)
        {
            if (info.Type == aType)
            {
                yield return info;
            }
        }
    }

    public void Add(AlfaMMUpdateObjectInfo anInfo)
    {
        // Dictionary.Add throws if the same Type and Name is already stored. For example, Type
        // "Class" with Name "A" gives the key Class\A.
        _array.Add(anInfo.Type + "\\" + anInfo.Name, anInfo);
    }
    public void Remove(AlfaMMUpdateObjectInfo anInfo)
    {
        if (_array.ContainsKey(anInfo.Type + "\\" + anInfo.Name))
        {
            _array.Remove(anInfo.Type + "\\" + anInfo.Name);
        }
    }
    /// <summary>
    /// Unlike the lazy GetInfos(aType), this builds a separate list, so the caller may call Remove
    /// while looping over the result without breaking the enumeration.
    /// </summary>
    public List<AlfaMMUpdateObjectInfo> Find(string aType)
    {
        List<AlfaMMUpdateObjectInfo> found = new List<AlfaMMUpdateObjectInfo>();
        foreach (AlfaMMUpdateObjectInfo info in _array.Values)
        {
            if (info.Type == aType)
                found.Add(info);
        }
        return found;
    }

    public AlfaMMUpdateObjectInfo GetObjectInfo(string aType, string aName)
    {
        if (_array.TryGetValue(aType + "\\" + aName, out AlfaMMUpdateObjectInfo info))
            return info;
        return null;
    }

    public AlfaMMUpdateObjectInfo.Modes GetObjectMode(string aType, string aName)
    {
        if (_array.TryGetValue(aType + "\\" + aName, out AlfaMMUpdateObjectInfo info))
            return info.Mode;
        return AlfaMMUpdateObjectInfo.Modes.NotSpecified;
    }
}
