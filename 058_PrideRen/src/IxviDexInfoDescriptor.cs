using QuanoLix;
using AlfaCore;
using System;
using System.Globalization;

namespace PrideRen;

/// <summary>
/// This class defines an Briritor Design Template class.
/// </summary>
[AlfaClass ("AlfaDesignTemplate")]
public class IxviDexInfoTemplate
{
	/// <summary>
	/// This member represents the creation date of a configuration object.
	/// </summary>
	[AlfaDMember ("Creation Date", "TechCreationDate", IsReadOnly = true,
		IsEditable = false, Description = "Specifies the date that the configuration object was created.")]
	public System.DateTime techCreationDate;

	/// <summary>
	/// This member represents the last update date of a configuration object.
	/// </summary>
	[AlfaDMember ("Last Update", "TechLastUpdate", Description = "Specifies the date that the configuration object was updated.")]
	public System.DateTime techLastUpdate;

	/// <summary>
	/// This member represents the version of a configuration object.
	/// </summary>
	[AlfaDMember ("Version", "TechVersion", Description = "Specifies the version of the configuration item.")]
	public string techVersion;

	/// <summary>
	/// This member represents the creator of a configuration object.
	/// </summary>
	[AlfaDMember ("Creator", "TechCreator", IsReadOnly = true, Description = "Specifies the user who created the configuration object.")]
	public string techCreator;
	/// <summary>
	/// This member represents the last updater of a configuration object.
	/// </summary>
	[AlfaDMember ("Last Update User", "TechAuthor", Description = "Specifies the user who updated the configuration object.")]
	public string techAuthor;

	/// <summary>
	/// This member represents implementation notes for a configuration object.
	/// </summary>
	[AlfaDMember ("Implementation Notes", "TechNotes", DesignEditorType =
		AlfaPropGridEditorTypes.TextEditor, Description = "Specifies technical information about the implementation.")]
	public string techNotes;

	/// <summary>
	/// This member represents whether a configuration object contains any error.
	/// </summary>
	[AlfaDMember ("Warning", "Warning", Description = "Specifies a potential error in the configuration.")]
	public bool bWarning;

	/// <summary>
	/// This member represents the system tag of a configuration object.
	/// </summary>
	[AlfaDMember ("System Tag", "SystemTag", ShowInExpand = false)]
	public string systemTag;

	/// <summary>
	/// This member represents the tags of a configuration object.
	/// </summary>
	[AlfaDMember ("Tags", "Tags", DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray,
		Description = "Specifies the solution tags for the configuration object. Solution tags are case-sensitive.")]
	public AlfaStrArray tags;

	/// <summary>
	/// This member represents the workspaces in which a configuration object is used.
	/// </summary>
	[AlfaDMember ("Used in Workspaces", "Workspaces", DesignEditorType = AlfaPropGridEditorTypes.CheckObjectsDlg,
		Description = "Specifies the workspaces for the configuration object.")]
	public AlfaStrArray workspaces;

	/// <summary>
	/// This member represents the configuration a configuration object belongs to.
	/// </summary>
	[AlfaDMember ("Configuration", "Configuration", Group = "Configuration", IsReadOnly = true)]
	public string configuration;
}

/// <summary>
/// This class represents a descriptor for Tech info of an object in Briritor.
/// </summary>
/// <remarks>
/// <para><b>category</b>: Descriptor.</para>
/// </remarks>
public class IxviDexInfoDescriptor : AlfaObjDescriptor
{
	/// <summary>
	/// This field represents the name of the Design template.
	/// </summary>
	public const string DESIGN_TEMPLATE = "PrideRen.IxviDexInfoTemplate,PrideRen";

	IxviDexInfo techInfo;

	/// <summary>
	/// This constructor creates an IxviDexInfoDescriptor object.
	/// </summary>
	/// <param name="aGrid">Reference to the Property Grid control.</param>
	/// <param name="techInfo">Information on the object.</param>
	/// <param name="bSupportTags">Checks if tags are supported.</param>
	/// <param name="bReadOnly">Checks whether the property grid is read only.</param>
	public IxviDexInfoDescriptor (IAlfaPropertyGrid aGrid, IxviDexInfo techInfo,
		bool bSupportTags, bool bReadOnly = false)
		: base (aGrid, techInfo, "Briritor Model Source", DESIGN_TEMPLATE)
	{
		this.techInfo = techInfo;
		// In read-only mode the Tags and Workspaces rules below are skipped.
		if (bReadOnly)
			SetMemberEnabled ("", false);
		else
		{
			// bSupportTags decides whether Tags is visible only when the object itself does not
			// support tags. Otherwise Tags keeps the visibility from the template.
			if (!techInfo.SupportTags)
				SetMemberVisible ("Tags", bSupportTags);
			// In design-light mode Workspaces is enabled only if a license manager exists and it
			// supports workspace design. Without a license manager it is disabled.
			if (IsDesignLight)
				SetMemberEnabled ("Workspaces", ms.LicenseManager != null && ms.LicenseManager.SupportWorkspace_Design);
		}
	}

	/// <summary>
	/// Validate the entry sent to deal with duplicate names.
	/// </summary>
	public override void ValidateMember (AlfaMemberDescriptor md, Object aVal)
	{
		if (md.Name == "Tags")
		{
			string sEntry = aVal as string;
			if (sEntry != null && techInfo.Tags != null && techInfo.Tags.Contains (sEntry))
				throw new AlfaCoreException (String.Format (Tr.Translate (AlfaError.DESC_MUST_BE_UNIQUE),
					sEntry, Tr.TranslateMM(md.Name)));
		}
	}

	/// <summary>
	/// Sets the parent descriptor for the descriptors
	/// associated with the Design properties for an AlfaObjDescriptor.
	/// </summary>
	/// <param name="aParent">Associated embedded descriptor.</param>
	public override void SetMembersParent (AlfaObjPropDescriptor aParent)
	{
		base.SetMembersParent (aParent);
		if (IsDesignLight)
		{
			// Lock private elements.
			IAlfaDesignLightInfo dli = Parent != null ? Parent.BaseObject as IAlfaDesignLightInfo : null;
			// Nothing is locked when there is no parent or when the parent's base object is not an
			// IAlfaDesignLightInfo.
			if (dli != null && AlfaDesignLightInfoUtiliies.IsPrivate (dli))
			{
				// A private object is both made non-editable and disabled, so its members can be
				// neither edited nor selected for change.
				SetMemberEditable ("", false);
				SetMemberEnabled ("", false);
			}
		}
	}

	/// <summary>
	/// This method indicates if the named member has a collection of values.
	/// </summary>
	/// <param name="md">Specific member of the base object.</param>
	/// <returns>True if multi-descriptor editing is supported, False otherwise.</returns>
	public override bool HasMemberCollection (AlfaMemberDescriptor md)
	{
		// Configuration offers a list of choices, which GetMemberCollection builds below.
		if (md.Name == "Configuration")
			return true;
		return base.HasMemberCollection (md);
	}

	/// <summary>
	/// This method defines if the collection is defined only by given options.
	/// </summary>
	/// <param name="md">Specific member of the base object.</param>
	/// <returns>True or False.</returns>
	public override bool IsMemberCollectionExclusive (AlfaMemberDescriptor md)
	{
		// The Configuration list is exclusive: combined with GetMemberCollection, only the empty
		// entry or the primary configuration can be chosen.
		if (md.Name == "Configuration")
			return true;
		return base.IsMemberCollectionExclusive (md);
	}

	/// <summary>
	/// This method converts an edited value to its original type.
	/// </summary>
	/// <param name="md">Name of a member in the design description as a string.</param>
	/// <param name="ci">Culture of the current thread.</param>
	/// <param name="val">Original value to convert.</param>
	/// <returns>Object converted from one type to another.</returns>
	public override Object ConvertMemberFrom (AlfaMemberDescriptor md, CultureInfo ci, Object val)
	{
		// Workspaces values are returned unchanged instead of going through the base conversion.
		// This keeps the edited array of ids as it is.
		if (md.Name == "Workspaces")
			return val;
		return base.ConvertMemberFrom (md, ci, val);
	}

	/// <summary>
	/// This method accepts a value of a property in the AlfaObjPropDescriptor for an AlfaObjDescriptor.
	/// </summary>
	/// <param name="md">Name of a member in the design description as a string.</param>
	/// <param name="ci">Culture of the current thread.</param>
	/// <param name="val">Object value of the AlfaObjPropDescriptor given in text input.</param>
	/// <param name="aType">Type of the text value contained in the AlfaObjPropDescriptor.</param>
	/// <returns>Returns the new value of the AlfaObjPropDescriptor in the PropertyGrid as an object.</returns>
	public override Object ConvertMemberTo (AlfaMemberDescriptor md, CultureInfo ci, Object val, System.Type aType)
	{
		// Workspaces values skip the base conversion here too, so conversion is a no-op in both
		// directions.
		if (md.Name == "Workspaces")
			return val;
		return base.ConvertMemberTo (md, ci, val, aType);
	}

	/// <summary>
	/// This method overwrites the value provided by the owner.
	/// </summary>
	/// <param name="pd">Descriptor of the embedded object.</param>
	/// <param name="val">Value to overwrite.</param>
	/// <param name="displayVal">Display value.</param>
	/// <returns>Returns the new value of the property of the string collection type as an object.</returns>
	public override bool GetDisplayMemberValue (AlfaObjPropDescriptor pd, Object val, out Object displayVal)
	{
		// Workspaces are stored as ids, but the grid shows their names instead. This only happens
		// when a license manager with a product scope manager exists; otherwise the base display
		// value is used.
		if (pd.Name == "Workspaces" && ms.LicenseManager != null && ms.LicenseManager.ProductScopeManager != null)
		{
			AlfaStrArray values = val as AlfaStrArray;
			AlfaStrArray sa = new AlfaStrArray ();
			foreach (string ws in values)
			{
				AlfaCore.Licensing.IWorkspace wsInfo = ms.LicenseManager.ProductScopeManager.GetWorkspaceById (ws);
				// An id with no matching workspace is left out, so the displayed list can be
				// shorter than the stored one.
				if (wsInfo != null)
					sa.Add (wsInfo.Name);
			}
			// A new array is returned for display, so the stored id array is not changed.
			displayVal = sa;
			return true;
		}
		return base.GetDisplayMemberValue (pd, val, out displayVal);
	}

	/// <summary>
	/// This method creates a collection of possible values of a property collection of string values.
	/// </summary>
	/// <param name="md">Name of a member in the design description as a string.</param>
	/// <returns>Returns a declared AlfaStandardValuesCollection variable that holds all possible values of the property of the string array collection type.</returns>
	public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection (AlfaMemberDescriptor md)
	{
		if (md.Name == "Configuration")
		{
			// The choices always start with an empty entry. The primary configuration name is
			// added only when this instance is the primary.
			AlfaStrArray sa = new AlfaStrArray ();
			sa.Add ("");
			// Only the primary instance can offer its configuration name; other instances are left
			// with just the empty choice.
			if (ms.MultiConfigManager.IsPrimary)
				sa.Add (ms.MultiConfigManager.PrimaryConfig);
			return new System.ComponentModel.TypeConverter.StandardValuesCollection (sa);
		}
		return base.GetMemberCollection (md);
	}
}
