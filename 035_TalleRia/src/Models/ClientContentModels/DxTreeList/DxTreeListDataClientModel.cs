using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels.DxTreeList;

/// <summary>
/// A row is a set of plain dictionary entries, so each property reads and writes a fixed key. A
/// missing key reads as null.
/// </summary>
public class DxTreeListDataClientModel : Dictionary<string, object>
{
    /// <summary>
    /// This is the shared key for HasSubRows. Changing it renames the field that rows carry.
    /// </summary>
    public const string HasItemsPropertyName = "hasSubRows";

    public DxTreeListDataClientModel()
    {
    }

    /**
     * Просто копирование сущности по примеру из DX (в коде не было пояснения зачем)
     * https://js.devexpress.com/Documentation/ApiReference/UI_Components/dxTreeList/Configuration/dataSource/#self
     */
    public DxTreeListDataClientModel(IEnumerable<KeyValuePair<string, object>> proto) : base(proto)
    {
    }

    /// <summary>
    /// Идентификатор строки дерева.
    /// В случае если при загрузке узла (записи) выяснится, что для него есть дочерние записи,
    /// то в Items будет передан массив элементов-дочерних узлов (записей).
    /// </summary>
    public string RowId
    {
        get
        {
            TryGetValue("rowId", out var val);
            return (string)val;
        }
        // Assigning null keeps the key with a null value instead of removing it.
        set => this["rowId"] = value;
    }

    /// <summary>
    /// Уровень записи (строки) в дереве
    /// </summary>
    public int? Level
    {
        get
        {
            TryGetValue("level", out var val);
            // Unboxing needs the exact type, so a boxed long or any other non-int stored here
            // throws InvalidCastException.
            return (int?)val;
        }
        set => this["level"] = value;
    }

    /// <summary>
    /// Список дочерних узлов (записей) относительно записи (строки) элемента дерева.
    /// </summary>
    public IList<DxTreeListDataClientModel> Items
    {
        get
        {
            TryGetValue("items", out var val);
            // A value that is not an IList<DxTreeListDataClientModel>, such as a list of plain
            // dictionaries, fails this cast.
            return (IList<DxTreeListDataClientModel>)val;
        }
        set => this["items"] = value;
    }

    /// <summary>
    /// Идентификатор родительского узла дерева (относительно текущей записи).
    /// </summary>
    public string ParentId
    {
        get
        {
            TryGetValue("parentId", out var val);
            return (string)val;
        }
        set => this["parentId"] = value;
    }

    public bool? CanNavigate
    {
        get
        {
            TryGetValue("canNavigate", out var val);
            return (bool?)val;
        }
        set => this["canNavigate"] = value;
    }

    public bool HasSubRows
    {
        get
        {
            TryGetValue(HasItemsPropertyName, out var val);
            // An absent or null value reads as false, unlike the nullable flags.
            return (bool)(val ?? false);
        }
        set => this[HasItemsPropertyName] = value;
    }

    public bool? IsSelected
    {
        get
        {
            TryGetValue("isSelected", out var val);
            return (bool?)val;
        }
        set => this["isSelected"] = value;
    }

    public bool? IsSelectable
    {
        get
        {
            TryGetValue("isSelectable", out var val);
            return (bool?)val;
        }
        set => this["isSelectable"] = value;
    }

    public bool HasHierarchicalSubLevels
    {
        get
        {
            TryGetValue("hasHierarchicalSubLevels", out var val);
            return (bool)(val ?? false);
        }
        set => this["hasHierarchicalSubLevels"] = value;
    }
}
