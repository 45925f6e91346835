/*
 * Describes an ADIF import entry to the design property grid with the ADIF_ImportEntryTemplate
 * layout. On construction it hides most members when the entry's subtype is Access, then refreshes
 * the grid. It validates new names and offers a sorted list of classes that have a table for
 * ClassName. It also moves the Events collection in and out of the grid's collection editor as
 * plain lists.
 */
using AlfaCore.Events;

namespace ZendeLin;

/// <summary>
/// Descriptor for ADIF_ImportEntry class
/// </summary>
public class ADIF_ImportEntryDescriptor : AlfaObjDescriptor
{
	/// <summary>
	/// Constructs ADIF_ImportEntry descriptor instance.
	/// </summary>
	/// <param name="aGrid">theGrid</param>
	/// <param name="anObject">a ADIF_ImportEntry instance</param>
	public ADIF_ImportEntryDescriptor(IAlfaPropertyGrid aGrid, ADIF_ImportEntry anObject)
		: base(aGrid, anObject, "ADIF Import Entry Description", "ZendeLin.ADIF_ImportEntryTemplate,ZendeLin",
		false, anObject)
	{
		EnableFields();
	}

	/// <summary>
	/// Runs from the constructor, so the hidden set is fixed when the descriptor is built; other
	/// subtypes keep every member visible. Name, Comments, IsActive, ImportTable, TempDBTable,
	/// Visibility and Accessibility are not in the list and stay shown for Access.
	/// </summary>
	protected virtual void EnableFields()
	{
		if (((ADIF_ImportEntry)BaseObject).SubType == ADIF_ImportEntry.SubTypes.Access)
		{
			// Member names must match the second argument of each TorlafenDMember; a mismatched
			// name leaves that field visible.
			SetMemberVisible("ColumnBinding,ImportStartRow,ImportStartRow,TableOwner,ReadParameters,SqueezeAuditTable,Events,"
				+ "Encoding,Delimiter,DateFormat,NumberDecimalDigits,NumberDecimalSeparator,NumberGroupSeparator,"
				+ "BooleanTrueValue,BooleanFalseValue,ClassName,CreateInstances,UpdateInstances,UseUpdateProperties,"
				+ "XmlDef,ExecutionInstructions,Assistant",
				false);
		}
		grid!.Refresh();
	}

	protected override string GetAssemblyClass()
	{
		return ((ADIF_ImportEntry)baseObject).Scheme.AssemblyClass;
	}

	protected override string GetAssemblyName()
	{
		return ((ADIF_ImportEntry)baseObject).Scheme.AssemblyName;
	}

	public override bool ChangeMember(AlfaMemberDescriptor md, object? aVal)
	{
		if (md.Name.Equals("Name"))
			MMDesignUtils.CheckName((string?)aVal, false, 128);

		return base.ChangeMember(md, aVal);
	}

	public override bool HasMemberCollection(AlfaMemberDescriptor md)
	{
		if (md.Name.Equals("ClassName"))
			return true;

		return base.HasMemberCollection(md);
	}

	public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
	{
		if (md.Name.Equals("ClassName"))
			return true;

		return base.IsMemberCollectionExclusive(md);
	}

	public override StandardValuesCollection? GetMemberCollection(AlfaMemberDescriptor md)
	{
		StandardValuesCollection? result;
		// Only classes whose HasTable is true are offered; when none qualify, the base collection
		// is returned.
		if (md.Name.Equals("ClassName"))
		{
			var res = new AlfaStrArray(300);
			for (var i = 0; i < ms.Classes.Count; i++)
				if (ms.Classes[i].HasTable)
					res.Add(ms.Classes[i].Name);

			res.Sort();
			if (res.Count > 0)
			{
				result = new StandardValuesCollection(res);

				return result;
			}
		}

		return base.GetMemberCollection(md);
	}

	/// <summary>
	/// Copies the entry's events one by one into a new ArrayList; any member other than Events gets
	/// an empty list.
	/// </summary>
	public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
	{
		var imprtEntry = (ADIF_ImportEntry)BaseObject!;

		if (pd.Name.Equals("Events"))
		{
			var evtList = new ArrayList();
			for (var i = 0; i < imprtEntry.Events.Count; ++i)
				evtList.Add(imprtEntry.Events[i]);

			return evtList;
		}

		return new ArrayList();
	}

	/// <summary>
	/// Rebuilds an ADIF_EventEntryArray in the editor's order, casting each item, and returns the
	/// new array without storing it on the entry; any other member gets null.
	/// </summary>
	public override object? SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
	{
		var imprtEntry = (ADIF_ImportEntry)BaseObject!;
		if (pd.Name.Equals("Events"))
		{
			var eventArray = new ADIF_EventEntryArray();
			for (var i = 0; i < resArray.Count; i++)
				eventArray.Add((ADIF_EventEntry)resArray[i]!);
			return eventArray;
		}

		return null;
	}
}
