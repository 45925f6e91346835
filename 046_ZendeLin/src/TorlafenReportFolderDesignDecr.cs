/*
 * Defines the grid rows for a report folder and the descriptor that edits an AlfaReportFolder
 * through them. The descriptor keeps the report design manager so it can look up other folders.
 * Its ChangeMember rejects a duplicate name or the Protected accessibility before passing any
 * value to the base class.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;
using System;

namespace ZendeLin
{
	[AlfaClass("AlfaDesignTemplate", true)]
	public class AlfaReportFolderDesignTemplate
	{
		[AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.ReadOnly|ExpandEditModes.All, Description = "Enter a unique name for the report folder. The name is used to identify the report folders in technical processes, for example when merging configurations.")]
		public string name;
		[AlfaDMember("Technical Comment", "TechComment", EditInExpand = ExpandEditModes.ReadOnly|ExpandEditModes.All, Description = "Specify a comment for the report folder.")]
		public string techComment;
		[AlfaDMember("Caption", "CaptionRealValue", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Description = "Enter a caption for the report folder.")]
		public string caption;
		[AlfaDMember("Description", "Description", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Enter a short, meaningful description that helps users understand the content of the report folder.")]
		public string descr;
		[AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
		public AlfaAccessibility accessibility;
		[AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
		public Visibility visibility;
		[AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "For Briritor only. This attribute should not be edited.")]
		public int techInfo;
		[AlfaDMember("Selector Behavior", "AlfaUIBehaviour", IsEditable = false, IsReadOnly = true, EditInExpand = ExpandEditModes.ReadOnly | ExpandEditModes.All, Description = "The visibility of the report folder in report selectors.")]
		public AlfaUIReportBehaviourTypes alfaUIBehaviour;
	}

	public class AlfaReportFolderDesignDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// Supplies the folder list that the name check searches; it is set once in the
		/// constructor.
		/// </summary>
		IReportDesignManager mngr;
		public AlfaReportFolderDesignDescriptor(IAlfaPropertyGrid aGrid, AlfaReportFolder aFolder, IReportDesignManager aMngr)
			: base(aGrid, (object)aFolder, "Briritor Report Folder", "ZendeLin.AlfaReportFolderDesignTemplate,ZendeLin")
		{
			mngr = aMngr;
			ObjectDescriptorHelper.EnableByRepository(this);
		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			if( md.Name == "Name" )
			{
				string newName = (string)aVal;
				MMDesignUtils.CheckName(newName, false, 64);
				// A match on this same folder is allowed, so keeping the current name passes. For
				// example, renaming folder A to A finds A itself and continues, while renaming it
				// to B throws if another folder named B exists.
				AlfaReportFolder folder = (AlfaReportFolder)mngr.ReportFolders.Find(newName, false);
				if (folder != null && folder != baseObject)
					throw new Exception(Tr.Translate("Name already exists."));
			}
			if (md.Name == "Accessibility")
			{
				// Only Protected is refused here; every other accessibility value goes on to the
				// base.
				if( (AlfaAccessibility)aVal == AlfaAccessibility.Protected )
				{
					throw new Exception(Tr.Translate("Report folders cannot be set to protected"));
				}
			}

			// Both checks throw before this call, so a rejected value never reaches the base.
			// Otherwise the base result is passed on unchanged.
			if (!base.ChangeMember(md, aVal))
				return false;
			return true;

		}
	}
}
