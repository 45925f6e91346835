/*
 * Property-grid descriptors for two kinds of culture objects. AlfaMMCultureDescriptor checks each
 * edit to a metamodel culture before passing it to the base ChangeMember. Display names must be
 * unique and resolvable, only one culture may be default, and the default and instance-translation
 * flags exclude each other. After every edit, EnableFields shows ConfigCultureDisplayName only for
 * the default culture. AlfaApiCultureDescriptor rejects duplicate API culture names and shows
 * pattern and separator members only while the matching format is Pattern, resetting members that
 * end up disabled.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;
using System;
using System.Globalization;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace ZendeLin
{
	/// <summary>
	/// Summary description for AlfaMMCultureDescriptor.
	/// </summary>
	public class AlfaMMCultureDescriptor : AlfaObjDescriptor
	{
		public AlfaMMCultureDescriptor(IAlfaPropertyGrid aGrid,AlfaMMCulture anObj)
			: base(aGrid,anObj,"Briritor Metamodel Culture Template","ZendeLin.AlfaMMCultureTemplate,ZendeLin")
		{
			// This runs once at construction so the ConfigCultureDisplayName visibility already
			// matches IsDefault before the first edit.
			EnableFields();
		}

		public override bool ChangeMember(AlfaMemberDescriptor md,object aVal)
		{
			// All checks below throw before base.ChangeMember is reached, so a rejected value
			// never reaches the culture.
			AlfaMMCulture cc = (AlfaMMCulture)baseObject;
			if(md.Name == "DisplayName")
			{
				// A temporary culture resolves the chosen display name into a BaseCulture. The
				// CultureInfo constructor throws if .NET does not know that culture, which rejects
				// the value.
				AlfaMMCulture newCulture = new AlfaMMCulture();
				newCulture.DisplayName = (string)aVal;
				CultureInfo mci = new CultureInfo(newCulture.BaseCulture);
				newCulture = ms.MultiCultureManager.GetCulture(newCulture.BaseCulture);
				// If the manager already holds a culture with this base culture and it is not the
				// one being edited, the name counts as a duplicate.
				if(newCulture != null && newCulture != cc)
				{
					throw new Exception(Tr.Translate("The culture already exists."));
				}
				// Renaming also points both design format cultures at the same display string.
				// These two assignments write to the object directly rather than going through
				// ChangeMember.
				cc.DesignDateFormatCulture = (string)aVal;
				cc.DesignNumberFormatCulture = (string)aVal;
			}
			else
			if(md.Name == "DesignDateFormatCulture")
			{
				// Here the temporary culture and CultureInfo only check that the display name
				// resolves; nothing on cc changes. The help and number-format branches repeat this
				// check.
				AlfaMMCulture mmc = new AlfaMMCulture();
				mmc.DisplayName = (string)aVal;
				CultureInfo ci = new CultureInfo(mmc.BaseCulture);
			}
			else
			if(md.Name == "DesignHelpCulture")
			{
				AlfaMMCulture mmc = new AlfaMMCulture();
				mmc.DisplayName = (string)aVal;
				CultureInfo ci = new CultureInfo(mmc.BaseCulture);
			}
			else
			if(md.Name == "DesignNumberFormatCulture")
			{
				AlfaMMCulture mmc = new AlfaMMCulture();
				mmc.DisplayName = (string)aVal;
				CultureInfo ci = new CultureInfo(mmc.BaseCulture);
			}
			else
			if(md.Name == "IsDefault")
			{
				bool bVal = (bool)aVal;
				// Both operands are bool, so & yields true only when the culture supports instance
				// translation and is being made default.
				if(cc.IsInstTrans & bVal)
				{
					throw new Exception(Tr.Translate("The culture cannot currently be set as the the primary culture because the Support Data Translation attribute = True. To change this setting, select Deactivate Support for Data Translation in the context menu of the culture."));
				}
				AlfaMMCulture baseCulture = ms.MultiCultureManager.DefaultCulture;
				// Whenever the manager's default culture is marked default and is a different
				// culture, this throws for either value of IsDefault.
				if(baseCulture.IsDefault && baseCulture != (AlfaMMCulture)baseObject)
				{
					throw new Exception(baseCulture.DisplayName + " is already set as Default.");
				}
				// When a culture becomes default and its config culture differs from its base
				// culture, ConfigCulture is set to 1033. The metamodel must contain a culture with
				// that ID; if not, the old value is restored before throwing.
				if(bVal && cc.BaseCulture != cc.ConfigCulture)
				{
					var oldConfigCulture = cc.ConfigCulture;
					cc.ConfigCulture = 1033;
					AlfaMMCulture mmc = ms.MultiCultureManager.MMCultures.Find(cc.ConfigCulture);
					if(mmc == null)
					{
						string msg = string.Format(Tr.Translate(@"The Default Configuration Culture {0} must be a Meta-Model culture."),cc.ConfigCultureDisplayName);
						cc.ConfigCulture = oldConfigCulture;
						throw new Exception(msg);
					}
					// The culture found for 1033 is switched to instance translation if it was not
					// already.
					if(!mmc.IsInstTrans)
						mmc.IsInstTrans = true;
				}
			}
			else
			if(md.Name == "IsInstTrans")
			{
				bool bVal = (bool)aVal;
				// This mirrors the IsDefault check: a default culture cannot also take instance
				// translation.
				if(cc.IsDefault & bVal)
				{
					throw new Exception(Tr.Translate("The culture cannot support instance translation because it is the default."));
				}
				// Turning instance translation off always throws here, so this path never reaches
				// base.ChangeMember.
				if(bVal == false)
				{
					//warning before this action
					throw new AlfaException(@"All instance translations in " + cc.DisplayName + " will be removed!");
				}
			}
			// EnableFields runs after the base change so visibility reflects the new IsDefault
			// value.
			bool bChg = base.ChangeMember(md,aVal);
			EnableFields();
			return bChg;
		}
		private void EnableFields()
		{
			AlfaMMCulture aMMCulture = baseObject as AlfaMMCulture;
			// The culture is cast with as, and the member is visible exactly when that culture is
			// default. A grid refresh follows so the change shows at once.
			SetMemberVisible("ConfigCultureDisplayName",aMMCulture.IsDefault);
			grid.Refresh();
		}

		/// <summary>
		/// The five culture members named here get a value list. IsMemberCollectionExclusive
		/// returns true for the same five, so the grid only accepts values from those lists.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if(md.Name == "DesignDateFormatCulture")
				return true;
			else
				if(md.Name == "DesignNumberFormatCulture")
				return true;
			else
				if(md.Name == "DesignHelpCulture")
				return true;
			else
				if(md.Name == "DisplayName")
				return true;
			else
				if(md.Name == "ConfigCultureDisplayName")
				return true;
			return base.HasMemberCollection(md);
		}
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if(md.Name == "DesignDateFormatCulture")
				return true;
			else
				if(md.Name == "DesignNumberFormatCulture")
				return true;
			else
				if(md.Name == "DesignHelpCulture")
				return true;
			else
				if(md.Name == "DisplayName")
				return true;
			else
				if(md.Name == "ConfigCultureDisplayName")
				return true;
			return base.IsMemberCollectionExclusive(md);
		}
		public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if(md.Name == "DesignDateFormatCulture" || md.Name == "DesignNumberFormatCulture" || md.Name == "DesignHelpCulture")
			{
				// The three design cultures choose from every culture that GetAllCulturesForSelect
				// returns with no argument.
				return new StandardValuesCollection(AlfaMultiCultureManager.GetAllCulturesForSelect());
			}
			else
				if(md.Name == "DisplayName")
			{
				// DisplayName and ConfigCultureDisplayName both build their lists by passing the
				// manager's CultureLCIDs to GetAllCulturesForSelect.
				return new StandardValuesCollection(AlfaMultiCultureManager.GetAllCulturesForSelect(ms.MultiCultureManager.CultureLCIDs));
			}
			else
				if(md.Name == "ConfigCultureDisplayName")
			{
				return new StandardValuesCollection(AlfaMultiCultureManager.GetAllCulturesForSelect(ms.MultiCultureManager.CultureLCIDs));
			}
			return base.GetMemberCollection(md);
		}
		public override AlfaIcon GetIcon(string aName)
		{
			// The icon is looked up by name in the metamodel's small-icon set.
			return ms.IconManager.SmallIcons.FindByName(aName);
		}
	}

	/// <summary>
	/// Summary description for AlfaApiCultureDescriptor.
	/// </summary>
	public class AlfaApiCultureDescriptor : AlfaObjDescriptor
	{
		public AlfaApiCultureDescriptor(IAlfaPropertyGrid aGrid,AlfaApiCulture anObj)
			: base(aGrid,anObj,"ZenviRex Culture Template","ZendeLin.AlfaApiCultureTemplate,ZendeLin")
		{
			// Each pattern member starts visible only when its format is Pattern. The date format
			// controls both date patterns, and the number format controls all three number
			// members.
			this.SetMemberVisible("DatePattern",anObj.DateFormat == AlfaApiCulture.DateFormats.Pattern);
			this.SetMemberVisible("DateTimePattern",anObj.DateFormat == AlfaApiCulture.DateFormats.Pattern);
			this.SetMemberVisible("TimePattern",anObj.TimeFormat == AlfaApiCulture.TimeFormats.Pattern);
			this.SetMemberVisible("NumberDecimalDigits",anObj.NumberFormat == AlfaApiCulture.NumberFormats.Pattern);
			this.SetMemberVisible("NumberDecSeparator",anObj.NumberFormat == AlfaApiCulture.NumberFormats.Pattern);
			this.SetMemberVisible("NumberGroupSeparator",anObj.NumberFormat == AlfaApiCulture.NumberFormats.Pattern);
		}

		public override bool ChangeMember(AlfaMemberDescriptor md,object aVal)
		{
			AlfaApiCulture cc = (AlfaApiCulture)baseObject;
			// The same duplicate check as for metamodel cultures, but matched on Name through
			// GetApiCulture.
			if(md.Name == "Name")
			{
				//check a double name
				AlfaApiCulture newCulture = new AlfaApiCulture();
				newCulture.Name = (string)aVal;
				newCulture = ms.MultiCultureManager.GetApiCulture(newCulture.Name);
				if(newCulture != null && newCulture != cc)
				{
					throw new Exception(Tr.Translate("The API culture already exists."));
				}
			}
			// These branches are separate ifs, not else-ifs, but at most one matches because the
			// member names differ.
			if(md.Name == "DateFormat")
			{
				this.SetMemberVisible("DatePattern",(AlfaApiCulture.DateFormats)aVal == AlfaApiCulture.DateFormats.Pattern);
				this.SetMemberVisible("DateTimePattern",(AlfaApiCulture.DateFormats)aVal == AlfaApiCulture.DateFormats.Pattern);
				AlfaMemberDescriptor amd = this.FindMember("DatePattern");
				// A pattern member that the descriptor reports as disabled after the visibility
				// change is reset through a recursive ChangeMember call. That call matches none of
				// these branches and goes straight to the base change.
				if(amd != null && !((AlfaObjPropDescriptor)amd).IsEnabled)
				{
					ChangeMember(amd,"");
				}
				amd = this.FindMember("DateTimePattern");
				if(amd != null && !((AlfaObjPropDescriptor)amd).IsEnabled)
				{
					ChangeMember(amd,"");
				}
			}
			if(md.Name == "NumberFormat")
			{
				this.SetMemberVisible("NumberGroupSeparator",(AlfaApiCulture.NumberFormats)aVal == AlfaApiCulture.NumberFormats.Pattern);
				this.SetMemberVisible("NumberDecSeparator",(AlfaApiCulture.NumberFormats)aVal == AlfaApiCulture.NumberFormats.Pattern);
				this.SetMemberVisible("NumberDecimalDigits",(AlfaApiCulture.NumberFormats)aVal == AlfaApiCulture.NumberFormats.Pattern);
				
				AlfaMemberDescriptor amd = this.FindMember("NumberGroupSeparator");
				if(amd != null && !((AlfaObjPropDescriptor)amd).IsEnabled)
				{
					ChangeMember(amd,"");
				}
				amd = this.FindMember("NumberDecSeparator");
				if(amd != null && !((AlfaObjPropDescriptor)amd).IsEnabled)
				{
					ChangeMember(amd,"");
				}
				amd = this.FindMember("NumberDecimalDigits");
				if(amd != null && !((AlfaObjPropDescriptor)amd).IsEnabled)
				{
					// Unlike the separators, which are cleared to an empty string, decimal digits
					// are reset to 2.
					ChangeMember(amd,2);
				}
			}
			if(md.Name == "TimeFormat")
			{
				this.SetMemberVisible("TimePattern",(AlfaApiCulture.TimeFormats)aVal == AlfaApiCulture.TimeFormats.Pattern);
				AlfaMemberDescriptor amd = this.FindMember("TimePattern");
				if(amd != null && !((AlfaObjPropDescriptor)amd).IsEnabled)
				{
					ChangeMember(amd,"");
				}
			}
			// The grid is refreshed before the base change is applied.
			grid.Refresh();
			return base.ChangeMember(md,aVal);
		}


		/// <summary>
		/// These three overrides only delegate to the base class.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			return base.HasMemberCollection (md);
		}
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			return base.IsMemberCollectionExclusive (md);
		}
		public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			return base.GetMemberCollection (md);
		}
		public override AlfaIcon GetIcon(string aName)
		{
			return ms.IconManager.SmallIcons.FindByName(aName);
		}
	}

}
