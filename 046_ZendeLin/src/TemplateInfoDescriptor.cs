/*
 * Property-grid descriptor for a publication's template info, together with the attribute-marked
 * class that lays out its grid members. The constructor stores the parent publication and locks
 * the members if that publication is Active. Name edits are checked for uniqueness within the
 * publication. The TechInfo member opens a nested IxviDexInfoDescriptor.
 */
#region Using directives

using System;

using AlfaCore;
using QuanoLix;
using PrideRen;
using System.ComponentModel;

#endregion
namespace ZendeLin
{
	/// <summary>
	/// This class is the descriptor for template info in Publication Design.
	/// </summary>
	public class TemplateInfoDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// This fields contains the publication, to which the template info belongs.
		/// </summary>
		private AlfaPublicationDef parentPublication = null;


		public TemplateInfoDescriptor(IAlfaPropertyGrid aGrid, AlfaPublicationTemplateInfo anObject, AlfaPublicationDef aParentPublication)
			: base(aGrid, anObject, "Publication description", "ZendeLin.TemplateInfoTemplate,ZendeLin")
		{
			parentPublication = aParentPublication;
			EnableMembers();
		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)			
		{
			if (md.Name == "Name")
			{
				string aName = (string)aVal;
				AlfaPublicationTemplateInfo template = (AlfaPublicationTemplateInfo)this.BaseObject;
				// A duplicate name throws before base.ChangeMember, so the rejected name is never
				// stored on the template.
				if (!ms.PublicationManager.IsTemplateNameUnique(this.parentPublication, template, aName))
				{
					throw new Exception(Tr.Translate("A template with this name already exists."));
				}
			}
			
			return base.ChangeMember (md, aVal);
		}


		protected void EnableMembers()
		{
			// Members can be edited only while the publication is not Active.
			bool isAccepted = (parentPublication.State == AlfaReport.States.Active);

			for (int i = 0; i < this.Members.Count; i++)
			{
				AlfaMemberDescriptor member = (AlfaMemberDescriptor)this.Members[i];
				member.IsEnabled = !isAccepted;
				member.IsEditable = !isAccepted;
			}

			if (this.grid != null)
			{
				this.grid.Refresh();
			}
		}


		public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
		{
			// Only the TechInfo member opens a nested descriptor. Any other member returns null.
			if (attr.Getter == "TechInfo")
			{
				AlfaPublicationTemplateInfo info = this.baseObject as AlfaPublicationTemplateInfo;
				return new IxviDexInfoDescriptor(this.grid, info.TechInfo, false, false);
			}
			return null;
		}
	}


	[AlfaClassAttribute("AlfaDesignTemplate")]	
	public class TemplateInfoTemplate
	{
		[AlfaDMemberAttribute("Name", "Name")]
			public string Name;

		/// <summary>
		/// DesignTemplate names the member layout that the nested TechInfo descriptor uses.
		/// </summary>
		[AlfaDMemberAttribute("Tech Info", "TechInfo", DesignTemplate="ZendeLin.IxviDexInfoTemplate,ZendeLin", Description="For Briritor only. This attribute should not be edited.")]
			public int techInfo;


		public TemplateInfoTemplate()
		{}
	}
}
