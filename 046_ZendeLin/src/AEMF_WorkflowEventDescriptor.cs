using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using AlfaCore.Events;
using System.Drawing.Design;
using System.ComponentModel;

namespace ZendeLin
{
	/// <summary>
	/// Organizes the Design-Time presentation of the Workflow Event Template.
	/// </summary>
	public class AEMF_WorkflowEventDescriptor : AlfaCore.Events.EventDesignDescriptor
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public AEMF_WorkflowEventDescriptor(IAlfaPropertyGrid aGrid, AEMF_WorkflowEventTemplate anObj)
		: base(aGrid, anObj, "Workflow Event Template", "ZendeLin.AEMF_WorkflowEventDesignTemplate,ZendeLin", true, null)
		{
			// Enable AlfaSQL and NativeSQL editing if template not used or queries are not defined...

			AlfaObjDescriptorHelpers.EnableQueryMembers(this, true, anObj.State == DefStates.Plan,
				anObj.BaseObjectsSql,
				"BaseObjectsSql",
				"BaseObjectsAlfaSql_Design",
				"BaseObjectsNativeSql_Design"
				);

			// The source-object query gets its own editability check, so the two query groups can
			// be locked or unlocked independently.
			AlfaObjDescriptorHelpers.EnableQueryMembers(this, true, anObj.State == DefStates.Plan,
				anObj.SourceObjectsSql,
				"SourceObjectsSql",
				"SourceObjectAlfaSql_Design",
				"SourceObjectNativeSql_Design"
				);
		}

		/// <summary>
		/// Called after the value of this Member has been changed though the Property Grid.
		/// </summary>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			switch (md.Name)
			{
				case "BaseObjectsSql":
				case "BaseObjectsAlfaSql_Design":
				case "BaseObjectsNativeSql_Design":

					// Any of the three views of the base-object query is rejected when the
					// framework reports it cannot change, so a used template's query text stays as
					// it was.
					if (((AlfaObjPropDescriptor)md).IsEditable_CanChange)
					{
						// The new text is checked before editability is recomputed, so a query
						// that fails the check throws and the member states are left untouched.
						AlfaSql.CheckSql(ms, (string)aVal, false);
						// Editability is recomputed from the new text rather than the stored
						// value, because the stored value has not been updated yet at this point.
						AlfaObjDescriptorHelpers.EnableQueryMembers(this, true, ((AEMF_WorkflowEventTemplate)this.baseObject).State == DefStates.Plan,
						(string)aVal,
						"BaseObjectsSql",
						"BaseObjectsAlfaSql_Design",
						"BaseObjectsNativeSql_Design"
						);
						break;
					}
					else
					{
						throw new System.Exception(string.Format(Tr.Translate("Member '{0}' cannot be changed."), md.DisplayName));
					}
				case "SourceObjectsSql":
				case "SourceObjectAlfaSql_Design":
				case "SourceObjectNativeSql_Design":
					// Same rule as the base-object query: locked members throw, editable ones are
					// checked and then re-evaluated against the incoming text.
					if (((AlfaObjPropDescriptor)md).IsEditable_CanChange)
					{
						AlfaSql.CheckSql(ms, (string)aVal, false);
						AlfaObjDescriptorHelpers.EnableQueryMembers(this, true, ((AEMF_WorkflowEventTemplate)this.baseObject).State == DefStates.Plan,
						(string)aVal,
						"SourceObjectsSql",
						"SourceObjectAlfaSql_Design",
						"SourceObjectNativeSql_Design"
						);
						break;
					}
					else
					{
						throw new System.Exception(string.Format(Tr.Translate("Member '{0}' cannot be changed."), md.DisplayName));
					}
			}

			// Every member, including the query members that passed their checks, still goes
			// through the base handler, which performs the actual change.
			return base.ChangeMember(md, aVal);
		}

		/// <summary>
		/// Checks whether the passed property has an associated collection.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			switch (md.Name)
			{
				case "WorkflowTemplate":
					return true;
			}

			return base.HasMemberCollection(md);
		}

		/// <summary>
		/// Checks whether the collection associated with the passed property is an exclusive collection.
		/// </summary>
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			switch (md.Name)
			{
				case "WorkflowTemplate":
					return true;
			}

			return base.IsMemberCollectionExclusive(md);
		}

		/// <summary>
		/// Collects the Values to the Collection associated with the given property.
		/// </summary>
		public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			switch (md.Name)
			{
				// The workflow list is exclusive, so only names gathered here can be chosen.
				case "WorkflowTemplate":
					AlfaStrArray arr = new AlfaStrArray();
					for ( int i = 0; i < ms.WorkflowManager.DesignTimeTemplates.Count; i ++ )
					{
						// Only active workflow templates marked for API use are offered; inactive
						// or non-API ones cannot be picked even if they exist.
						if ( ms.WorkflowManager.DesignTimeTemplates[i].ApplicableForApi && 
							ms.WorkflowManager.DesignTimeTemplates[i].IsActive )
							arr.Add( ms.WorkflowManager.DesignTimeTemplates[i].Name );
					}

					// The leading empty entry lets the user clear the selection; it is inserted
					// after the loop so it always stays first.
					arr.Insert( 0, "" );

					return new StandardValuesCollection(arr);
			}

			return base.GetMemberCollection(md);
		}


		public override AlfaStrArray GetObjectsForSelector(AlfaObjPropDescriptor pd)
		{
			switch ( pd.Name )
			{
				case "ConnectionSql":
					AlfaStrArray tmpObjects = new AlfaStrArray();
					tmpObjects.Add("Briritor_DBConnection");
					return tmpObjects;
			}
			// Members other than the connection query get no selector list.
			return null;
		}
	}
}
