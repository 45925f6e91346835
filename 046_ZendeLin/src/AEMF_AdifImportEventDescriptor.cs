/*
 * Builds the property-grid view of an ADIF import event template.
 * AEMF_AdifImportEventDesignTemplate declares the members the grid shows, adding an import file
 * name and a delete-after-run flag. The descriptor is created with the template being edited and
 * the ADIF scheme list. It offers the matching scheme names as choices for Scheme. When a known
 * import scheme is picked, it has the template create its parameters from that scheme. Query
 * member edits are validated and the editing switch for the three query members is re-run.
 * Accepted changes then go to the base ChangeMember.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore.Events;
using System.Drawing.Design;
using AlfaCore;
using System.ComponentModel;

namespace ZendeLin
{
	[AlfaClass("AlfaDesignTemplate")]
	public class AEMF_AdifImportEventDesignTemplate : AlfaCore.Events.EventDesignTemplate
	{
		/// <summary>
		/// The second attribute argument, "Scheme", is the name that ChangeMember and the
		/// collection methods switch on.
		/// </summary>
		[AlfaDMember("ADIF Scheme", "Scheme", IsReadOnly = true, EditInExpand = ExpandEditModes.All, HasConverter = true)]
		public string				Scheme;

		[AlfaDMember("Import File", "FileName", IsReadOnly = true)]
		public string				fileName;

		[AlfaDMember("Delete Import File after Job Execution", "DeleteImportFile", EditInExpand = ExpandEditModes.All)]
		public bool					bDeleteImportFile;

		[AlfaDMember("Inherit ADIF Parameters", "SupportParameters", EditInExpand = ExpandEditModes.All)]
		public bool					bSupportParams;

		[AlfaDMember("Values for Variables via Briritor Query", "VarAlfaSql_Design", IsReadOnly = true, EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.AQLEditor)]
		public string				varQueryAlfaSql;

		[AlfaDMember("Values for Variables via Native Query", "VarNativeSql_Design", IsReadOnly = true, EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.SQLEditor)]
		public string				varQueryNativeSql;

		[AlfaDMember("Values for Variables via Query as Text", "VarSql", IsReadOnly = true, EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
		public string				VarQueryAsText;

		[AlfaDMember("Variable Names", "VarNames", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditInExpand = ExpandEditModes.All)]
		public AlfaStrArray			VarNames;

		[AlfaDMember("Verbose Logging for ADIF Job", "Verbose", IsReadOnly = true, EditInExpand = ExpandEditModes.All)]
		public bool					bVerbose;

		[AlfaDMember("ADIF Job finishing mode", "FinishingMode", IsReadOnly = true, EditInExpand = ExpandEditModes.All)]
		public AEMF_EventTemplate.FinishingModes		mode;

		[AlfaDMember("Enabled for Event Feedback", "SupportResulFeedback", EditInExpand = ExpandEditModes.All, IsEditable = true, Group = "Event Feedback")]
		public bool					bSupportEventFeedback;

		[AlfaDMember("Success Message", "ResultFeedbackSuccessMessage", EditInExpand = ExpandEditModes.All, IsEditable = true, Group = "Event Feedback", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
		public string				bSuccessMessage;

		[AlfaDMember("Failure Message", "ResultFeedbackFailureMessage", EditInExpand = ExpandEditModes.All, IsEditable = true, Group = "Event Feedback", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
		public string				bFailureMessage;

		[AlfaDMember("Download Caption", "ResultFeedbackDownloadCaption", EditInExpand = ExpandEditModes.All, IsEditable = true, Group = "Event Feedback", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
		public string				bDownloadCaption;

		[AlfaDMember("Log Caption", "ResultFeedbackLogCaption", EditInExpand = ExpandEditModes.All, IsEditable = true, Group = "Event Feedback", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
		public string				bLogCaption;

		[AlfaDMember("Reregister in Min", "ReregisterMin", EditInExpand = ExpandEditModes.All)]
		public int					min;
	}

	/// <summary>
	/// Organizes the Design-Time presentation of the ADIF Import Template.
	/// </summary>
	public class AEMF_AdifImportEventDescriptor : AlfaCore.Events.EventDesignDescriptor
	{
		private ADIF_SchemeArray schemes;

		/// <summary>
		/// The type-name string must stay in step with AEMF_AdifImportEventDesignTemplate's
		/// namespace, class name and assembly.
		/// </summary>
		public AEMF_AdifImportEventDescriptor(IAlfaPropertyGrid aGrid, AEMF_AdifImportEventTemplate aTempl, ADIF_SchemeArray schemes)
		: base(aGrid, aTempl, "Adif Import Event Template", "ZendeLin.AEMF_AdifImportEventDesignTemplate,ZendeLin", true, null)
		{
			// This array serves two purposes: it feeds the Scheme pick list and it resolves a
			// picked name back to a scheme object in ChangeMember.
			this.schemes = schemes;

			// Enable AlfaSQL and NativeSQL editing if template not used or queries are not defined...
			AlfaObjDescriptorHelpers.EnableQueryMembers(this, true, aTempl.State == DefStates.Plan,
			aTempl.VarSql,
			"VarSql",
			"VarAlfaSql_Design",
			"VarNativeSql_Design"
			);
		}

		/// <summary>
		/// Called after the value of this Member has been changed though the Property Grid.
		/// </summary>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			switch ( md.Name )
			{
				case "Scheme":

					// A locked Scheme member is refused before any lookup. No parameters are
					// touched and the base call is skipped.
					if ( !((AlfaObjPropDescriptor)md).IsEditable_CanChange )
						throw new AlfaSystemException(string.Format(Tr.Translate("Member '{0}' cannot be changed."), md.DisplayName));

					// The "as" cast yields null both when the name is not found and when it names
					// a scheme that is not an import scheme.
					ADIF_ImportScheme scheme = schemes.FindByName((aVal as string)) as ADIF_ImportScheme;

					// Selecting the empty first entry, or any name that does not resolve to an
					// import scheme, leaves the template's parameters as they were. Only a real
					// import scheme triggers CreateParametersFromAdifScheme.
					if ( scheme != null )
						((AlfaCore.Events.AEMF_AdifImportEventTemplate)this.BaseObject).CreateParametersFromAdifScheme(scheme);

					// After parameters are created, the Scheme change still continues to the base
					// ChangeMember.
					break;

				case "VarSql":
				case "VarAlfaSql_Design":
				case "VarNativeSql_Design":

					if ( ((AlfaObjPropDescriptor)md).IsEditable_CanChange )
					{
						// The query text is validated before the editing switch is recomputed. An
						// exception here leaves the three members as they were and skips the base
						// call.
						AlfaSql.CheckSql(ms, (string)aVal, false);
						// The template is in Plan state and the new query text is passed in, so
						// the editability of the VarSql, VarAlfaSql_Design and VarNativeSql_Design
						// members is re-decided after every accepted edit.
						AlfaObjDescriptorHelpers.EnableQueryMembers(this, true, ((AEMF_AdifImportEventTemplate)baseObject).State == DefStates.Plan,
							(string)aVal,
							"VarSql",
							"VarAlfaSql_Design",
							"VarNativeSql_Design"
							);
						break;
					}
					else
						throw new System.Exception(string.Format(Tr.Translate("Member '{0}' cannot be changed."), md.DisplayName));
			}

			// Reached by every member name except a refused Scheme or query edit, which throw
			// instead.
			return base.ChangeMember(md, aVal);
		}

		/// <summary>
		/// Checks whether the passed property has an associated collection.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			switch (md.Name)
			{
				case "Scheme":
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
				case "Scheme":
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
				case "Scheme":
					// Only API-applicable schemes of the same kind as the template are listed. For
					// an import template, that means ADIF_ImportScheme entries only.
					AlfaStrArray arr = new AlfaStrArray();
					for (int i = 0; i < schemes.Count; i ++ )
					{
						if ( schemes[i].ApplicableForApi )
						{
							if (baseObject is AEMF_AdifExportEventTemplate && schemes[i] is ADIF_ExportScheme )
								arr.Add( schemes[i].Name );
							else if (baseObject is AEMF_AdifImportEventTemplate && schemes[i] is ADIF_ImportScheme )
								arr.Add( schemes[i].Name );
						}
					}

					// An empty choice is placed first. The scheme names follow in array order,
					// unsorted.
					arr.Insert(0, "");
					return new StandardValuesCollection(arr);
			}

			return base.GetMemberCollection(md);
		}

		/// <summary>
		/// Returns a list of well-known objects id's.
		/// </summary>
		public override AlfaStrArray GetObjectsForSelector(AlfaObjPropDescriptor pd)
		{
			switch ( pd.Name )
			{
				case "ConnectionSql":
					AlfaStrArray tmpObjects = new AlfaStrArray();
					tmpObjects.Add("Briritor_DBConnection");
					return tmpObjects;
			}
			// Any selector name other than ConnectionSql returns null rather than deferring to the
			// base class.
			return null;
		}

	}
}
