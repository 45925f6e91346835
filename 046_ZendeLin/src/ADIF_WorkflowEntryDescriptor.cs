/*
 * Describes an ADIF workflow entry to the design property grid with the ADIF_WorkflowEntryTemplate
 * layout. The assembly class and name come from the entry's scheme, and new names go through
 * MMDesignUtils.CheckName with the arguments false and 128. The WFTemplate member gets a sorted,
 * exclusive list of design-time workflow template names.
 */
using AlfaCore.Events;

namespace ZendeLin;

/// <summary>
/// Descriptor for ADIF_WorkflowEntry class
/// </summary>
public class ADIF_WorkflowEntryDescriptor : AlfaObjDescriptor
{
	/// <summary>
	/// Constructs ADIF_WorkflowEntry descriptor instance.
	/// </summary>
	/// <param name="aGrid">theGrid</param>
	/// <param name="anObject">a ADIF_WorkflowEntry instance</param>
	public ADIF_WorkflowEntryDescriptor(IAlfaPropertyGrid aGrid, ADIF_WorkflowEntry anObject)
		: base(aGrid, anObject, "ADIF Workflow Description", "ZendeLin.ADIF_WorkflowEntryTemplate,ZendeLin", false, anObject)
	{ }

	/// <summary>
	/// The described object is cast to ADIF_Entry to reach its Scheme, so an object of another type
	/// fails the cast.
	/// </summary>
	protected override string GetAssemblyClass()
	{
		return ((ADIF_Entry)baseObject).Scheme.AssemblyClass;
	}

	protected override string GetAssemblyName()
	{
		return ((ADIF_Entry)baseObject).Scheme.AssemblyName;
	}

	public override bool ChangeMember(AlfaMemberDescriptor md, object? aVal)
	{
		if (md.Name.Equals("Name"))
			MMDesignUtils.CheckName((string?)aVal, false, 128);

		return base.ChangeMember(md, aVal);
	}

	public override bool HasMemberCollection(AlfaMemberDescriptor md)
	{
		if (md.Name.Equals("WFTemplate"))
			return true;

		return base.HasMemberCollection(md);
	}

	public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
	{
		if (md.Name.Equals("WFTemplate"))
			return true;

		return base.IsMemberCollectionExclusive(md);
	}

	/// <summary>
	/// Reads names from the workflow manager's DesignTimeTemplates and sorts them; when there are
	/// none, the base collection is returned.
	/// </summary>
	public override StandardValuesCollection? GetMemberCollection(AlfaMemberDescriptor md)
	{
		StandardValuesCollection? result;
		if (md.Name.Equals("WFTemplate"))
		{
			var names = new AlfaStrArray(300);
			for (var i = 0; i < ms.WorkflowManager.DesignTimeTemplates.Count; i++)
				names.Add(ms.WorkflowManager.DesignTimeTemplates[i].Name);

			names.Sort();
			if (names.Count > 0)
			{
				result = new StandardValuesCollection(names);

				return result;
			}
		}

		return base.GetMemberCollection(md);
	}
}
