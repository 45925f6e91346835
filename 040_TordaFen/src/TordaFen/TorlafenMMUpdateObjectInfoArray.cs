using QuanoLix;

namespace TordaFen;

/// <summary>
/// Entries are keyed by type and name joined with a backslash, so a name is unique only within its
/// type.
/// </summary>
public class TorlafenMMUpdateObjectInfoArray
{
    private Dictionary<string, TorlafenMMUpdateObjectInfo> _array = new Dictionary<string, TorlafenMMUpdateObjectInfo>();

    public void Clear()
    {
        _array.Clear();
    }

    public int Count => _array.Count;

    public IEnumerable<TorlafenMMUpdateObjectInfo> GetInfos()
    {
        foreach (TorlafenMMUpdateObjectInfo info in _array.Values)
        {
            yield return info;
        }
    }

    public IEnumerable<TorlafenMMUpdateObjectInfo> GetInfos(string aType)
    {
        foreach (TorlafenMMUpdateObjectInfo info in _array.Values)
        {
            if (info.Type == aType)
            {
                yield return info;
            }
        }
    }

    /// <summary>
    /// Adding a second entry with the same type and name throws, since Dictionary.Add rejects
    /// duplicate keys.
    /// </summary>
    public void Add(TorlafenMMUpdateObjectInfo anInfo)
    {
        _array.Add(anInfo.Type + "\\" + anInfo.Name, anInfo);
    }
    /// <summary>
    /// Removing an entry that is absent does nothing.
    /// </summary>
    public void Remove(TorlafenMMUpdateObjectInfo anInfo)
    {
        if (_array.ContainsKey(anInfo.Type + "\\" + anInfo.Name))
        {
            _array.Remove(anInfo.Type + "\\" + anInfo.Name);
        }
    }
    /// <summary>
    /// Unlike the lazy GetInfos overload, this returns a snapshot list, so the caller may change
    /// the collection while using it.
    /// </summary>
    public List<TorlafenMMUpdateObjectInfo> Find(string aType)
    {
        List<TorlafenMMUpdateObjectInfo> found = new List<TorlafenMMUpdateObjectInfo>();
        foreach (TorlafenMMUpdateObjectInfo info in _array.Values)
        {
            if (info.Type == aType)
                found.Add(info);
        }
        return found;
    }

    public TorlafenMMUpdateObjectInfo GetObjectInfo(string aType, string aName)
    {
        if (_array.TryGetValue(aType + "\\" + aName, out TorlafenMMUpdateObjectInfo info))
            return info;
        return null;
    }

    /// <summary>
    /// An unknown type and name yields NotSpecified rather than null or an exception.
    /// </summary>
    public TorlafenMMUpdateObjectInfo.Modes GetObjectMode(string aType, string aName)
    {
        if (_array.TryGetValue(aType + "\\" + aName, out TorlafenMMUpdateObjectInfo info))
            return info.Mode;
        return TorlafenMMUpdateObjectInfo.Modes.NotSpecified;
    }
}
