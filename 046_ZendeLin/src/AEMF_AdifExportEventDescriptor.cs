/*
 * Builds the property-grid view of an ADIF export event template.
 * AEMF_AdifExportEventDesignTemplate declares the members the grid shows, and the descriptor is
 * bound to it by its type-name string. The descriptor is created with the template being edited
 * and the list of ADIF schemes. It then serves that scheme list as the pick list for Scheme. It
 * also validates edits to the three variable-query members and re-runs the editing switch for
 * them. Every edit ends in the base ChangeMember.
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
	/// <summary>
	/// Each field's second attribute argument is the member name that the descriptor's switch
	/// statements compare against, for example "Scheme" and "VarSql", so these strings must match
	/// exactly.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class AEMF_AdifExportEventDesignTemplate : AlfaCore.Events.EventDesignTemplate
	{
		[AlfaDMember("ADIF Scheme", "Scheme", HasConverter = true, IsReadOnly = true, EditInExpand = ExpandEditModes.All)]
		public string				Scheme;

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

	public class AEMF_AdifExportEventDescriptor : AlfaCore.Events.EventDesignDescriptor
	{
		private ADIF_SchemeArray schemes;

		/// <summary>
		/// The design template is named by its namespace-qualified type and assembly, so renaming
		/// or moving AEMF_AdifExportEventDesignTemplate means changing this string too.
		/// </summary>
		public AEMF_AdifExportEventDescriptor(IAlfaPropertyGrid aGrid, AEMF_AdifExportEventTemplate aTempl, ADIF_SchemeArray schemes)
		: base(aGrid, aTempl, "Adif Export Event Template", "ZendeLin.AEMF_AdifExportEventDesignTemplate,ZendeLin", true, null)
		{
			// The scheme list is only read later, by GetMemberCollection, so it must be set before
			// the grid asks for the Scheme choices.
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
			// Only Scheme and the three query members get extra handling here. Any other member
			// name goes straight to the base call.
			switch (md.Name)
			{
				case "Scheme":
					// A Scheme change is only checked for editability and then passed on to the
					// base unchanged.
					if ( !((AlfaObjPropDescriptor)md).IsEditable_CanChange )
						throw new AlfaSystemException(string.Format(Tr.Translate("Member '{0}' cannot be changed."), md.DisplayName));
					break;

				case "VarSql":
				case "VarAlfaSql_Design":
				case "VarNativeSql_Design":

					if ( ((AlfaObjPropDescriptor)md).IsEditable_CanChange )
					{
						// The new query text is checked first. If the check raises, the three
						// members are not re-evaluated and the base call is not reached. When it
						// passes, the helper runs again with the new text, so the set of editable
						// query members follows what was just entered.
						AlfaSql.CheckSql(ms, (string)aVal, false);
						AlfaObjDescriptorHelpers.EnableQueryMembers(this, true, ((AEMF_AdifEventTemplate)baseObject).State == DefStates.Plan,
							(string)aVal,
							"VarSql",
							"VarAlfaSql_Design",
							"VarNativeSql_Design"
							);
					}
					else
						throw new System.Exception(string.Format(Tr.Translate("Member '{0}' cannot be changed."), md.DisplayName));

					break;
			}

			// Both handled cases fall through to here when they do not throw, so the base sees
			// every accepted change.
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
					// The list is built afresh from the stored schemes on each call. Only
					// API-applicable schemes whose kind matches the template's kind are kept. For
					// example, take schemes [ExpA (API), ImpB (API), ExpC (not API)]. An export
					// template gets ["", "ExpA"] and an import template gets ["", "ImpB"].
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

					// The empty entry is placed at index 0, ahead of the scheme names. The names
					// keep the order of the scheme array, since no sort is done.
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
			// Names other than ConnectionSql return null here and are not passed to the base
			// class.
			return null;
		}
	}
}
