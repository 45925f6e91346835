using System;
using TorlafenCore;
using QuanoLix;
using System.ComponentModel;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Read-only template for showing a schema property; nearly every member is IsReadOnly.
	/// </summary>
	[TorlafenClass(TorlafenClassmodelConstr.ClassnameTorlafenDesignTemplate)]
	public class ADIF_PropertyTemplate
	{
		[TorlafenDMember("(Name)","Name",IsReadOnly=true)]
		public String name;
		
		[TorlafenDMember("Tech Name","TechName",IsReadOnly=true)]
		public String techName;
		
		[TorlafenDMember("Caption","Caption",IsReadOnly=true)]
		public String caption;
		
		[TorlafenDMember("Comments","Comment",IsEditable=false,EditInExpand=ExpandEditModes.Hidden
		          ,DesignEditorType=TorlafenPropGridEditorTypes.MultilineEditor)]
		public String comment;
		
		[TorlafenDMember("Hint","Hint",IsEditable=false,EditInExpand=ExpandEditModes.Hidden
		          ,DesignEditorType=TorlafenPropGridEditorTypes.MultilineEditor)]
		public String hint;
		
		[TorlafenDMember("Property Type","Type",IsReadOnly=true)]
		public TorlafenValueType type;
		
		[TorlafenDMember("Size","Size",IsReadOnly=true)]
		public int size;

		[TorlafenDMember("Enable Data Translation","Translatable",IsReadOnly=true)]
		public bool translatable;
		
		[TorlafenDMember("Type Info","TypeInfoAsString",IsReadOnly=true)]
		public String typeInfo;

		[TorlafenDMember("Back Reference","BackReference",IsReadOnly=true)]
		public String backReference;
		
		[TorlafenDMember("Mandatory","Mandatory",IsReadOnly=true)]
		public bool bMandatory;
		
		[TorlafenDMember("Enumeration","EnumInfo",IsReadOnly=true)]
		public String enumInfo;
		
		/// <summary>
		/// Field name is spelled as it stands; only the bound member name "DefaultValueString"
		/// matters for lookup.
		/// </summary>
		[TorlafenDMember("Default Value","DefaultValueString",IsReadOnly=true)]
		public TorlafenValue deafultValue;

		[TorlafenDMember("Reference Support","HasRefSupport",IsReadOnly=true)]
		public bool refSupport;
		
		[TorlafenDMember("Counter Start","CounterStart",IsReadOnly=true)]
		public int counterStart;

		/// <summary>
		/// Shown in expand view but never editable there.
		/// </summary>
		[TorlafenDMember("Automatically Managed","AutomaticallyManaged",ShowInExpand=true
		             ,EditInExpand=ExpandEditModes.Hidden)]
		public bool bAutoManaged;

	} // Class ADIF_PropertyTemplate

	[TorlafenClass(TorlafenClassmodelConstr.ClassnameTorlafenDesignTemplate)]
	public class ADIF_ClassTemplate
	{
		[TorlafenDMember("(Name)","Name",IsReadOnly=true)]
		public String name;
		
		[TorlafenDMember("Tech Name","TechName",IsReadOnly=true)]
		public String techName;
		
		[TorlafenDMember("Audit","Audit",IsReadOnly=true)]
		public bool bAudit;
		
		[TorlafenDMember("Caption","CaptionRealValue",IsReadOnly=true)]
		public String caption;
		
		[TorlafenDMember("Comments","Comment",IsEditable=false,EditInExpand=ExpandEditModes.Hidden
		          ,DesignEditorType=TorlafenPropGridEditorTypes.MultilineEditor)]
		public String comment;
		
		[TorlafenDMember("Hint","Hint",IsEditable=false,EditInExpand=ExpandEditModes.Hidden
		          ,DesignEditorType=TorlafenPropGridEditorTypes.MultilineEditor)]
		public String hint;
		
		[TorlafenDMember("Integrity Info","IntegrityInfoXml",IsEditable=false,EditInExpand=ExpandEditModes.Hidden
		          ,DesignEditorType=TorlafenPropGridEditorTypes.MultilineEditor)]
		public String integrityInfo;
		
		[TorlafenDMember("ID Prefix","IDPrefix",IsReadOnly=true)]
		public String idPrefix;

		[TorlafenDMember("Has Table","HasTable",IsReadOnly=true)]
		public bool bHasTable;

		[TorlafenDMember("Can Have Mandates","HasMandates",IsReadOnly=true)]
		public bool bMandate;		

		[TorlafenDMember("Object Class Stereotypes","StereotypesXml"
		             ,DesignEditorType=TorlafenPropGridEditorTypes.MultilineEditor,IsEditable=false,EditInExpand=ExpandEditModes.Hidden)]		
		public String stereotypes;
		
		[TorlafenDMember("Automatically Managed","AutomaticallyManaged",ShowInExpand=true
		             ,EditInExpand=ExpandEditModes.Hidden)]
		public bool bAutoManaged;
		
	} // ADIF_ClassTemplate

	[TorlafenClass(TorlafenClassmodelConstr.ClassnameTorlafenDesignTemplate)]
	public class ADIF_ClassKeyTemplate
	{
		[TorlafenDMember("(Name)","Name",IsReadOnly=true)]
		public String name;
		
		[TorlafenDMember("Properties","Properties",IsReadOnly=true
		             ,EditInExpand=ExpandEditModes.Hidden)]
		public String props;
		
		[TorlafenDMember("Unique","Unique",IsReadOnly=true)]
		public bool bUnique;

		[TorlafenDMember("Activated","IsActivated",IsReadOnly=true)]
		public bool bActivated;
	} // ADIF_ClassKeyTemplate

	[TorlafenClass(TorlafenClassmodelConstr.ClassnameTorlafenDesignTemplate)]
	public class ADIF_EnumTemplate
	{
		[TorlafenDMember("(Name)","Name",IsReadOnly=true)]
		public String name;

		[TorlafenDMember("Comments","Comment"
		             ,DesignEditorType=TorlafenPropGridEditorTypes.MultilineEditor,IsEditable=false,EditInExpand=ExpandEditModes.Hidden)]
		public String comment;

		[TorlafenDMember("Items","ItemText"
		             ,DesignEditorType=TorlafenPropGridEditorTypes.MultilineEditor,IsEditable=false,EditInExpand=ExpandEditModes.Hidden)]
		public String items;
	} // ADIF_EnumTemplate

	/// <summary>
	/// Read-only descriptor for a class, driven only by ADIF_ClassTemplate.
	/// </summary>
	public class ADIF_ClassDescriptor : TorlafenObjDescriptor
	{
		public 	ADIF_ClassDescriptor(ITorlafenPropertyGrid aGrid, TorlafenClass aClass)
		: base(aGrid,aClass,"Briritor Class","ZendeLin.ADIF_ClassTemplate,ZendeLin")
		{
		} // ADIF_ClassDescriptor()
	} // ADIF_ClassDescriptor

	/// <summary>
	/// Descriptor for a schema property; the constructor sets member visibility once from the
	/// property type, and some steps also clear data that no longer fits that type.
	/// </summary>
	public class ADIF_PropertyDescriptor : TorlafenObjDescriptor
	{
		TorlafenProperty property;
		
		public 	ADIF_PropertyDescriptor(ITorlafenPropertyGrid aGrid, TorlafenProperty aProp)
		: base(aGrid,aProp,"briritor Property","ZendeLin.ADIF_PropertyTemplate,ZendeLin")
		{
			property = aProp;
			// The type is read once; all Enable steps use this value, so a later type change is
			// not reflected until a new descriptor is built.
			TorlafenValueType aType = aProp.Type;
						
		  // TypeInfo runs first and clears the property's type info for types other than OBJ_REF
		  // and MASTER_DETAIL, so this changes the object, not just the display.
		  EnableTypeInfo(aType);
		  EnableEnumInfo(aType);
		  EnablePrecision(aType);
		  EnableSize(aType);		  		  
		  EnableIntegrity(aType);
		  EnableReferenceSuport(aType);
		  EnableBackReference(aType);
		  EnableTranslatable(aType);
		  EnableSearchable(aType);			  
		  EnableDefaultValue(aType);
		  EnableValidator(aType);
		  EnableCounterStart(aType);
		} // ADIF_PropertyDescriptor()

		protected void EnableTypeInfo(TorlafenValueType aType)
		{
			var pg = baseObject as TorlafenProperty;
				
			// FindMember returns null when the template has no such member, and every step then
			// does nothing.
			TorlafenMemberDescriptor md = FindMember("TypeInfo");
		  	if (md != null)
		  	{
			  	if (aType == TorlafenValueType.OBJ_REF || aType == TorlafenValueType.MASTER_DETAIL)
			  	{
			  		md.Visible = true;
			  		// Design-light mode needs a rescan of each member that becomes visible; hidden
			  		// members are never rescanned.
			  		if (IsDesignLight && md.Visible)			  			
			  			RescanMemberForDesignLight(md);
			  	}
			  	else
			  	{
			  		pg.TypeInfo.Clear();
			  		md.Visible = false;
			  	} // else
		  	} // if
		} // EnableTypeInfo()

		protected void EnableEnumInfo(TorlafenValueType aType)
		{
				
			TorlafenMemberDescriptor md = FindMember("EnumInfo");
		  	if (md != null)
		  	{
		  		// Because of the last condition this is true for every type except REAL.
		  		md.Visible =  aType == TorlafenValueType.TENUM 
		  						|| aType == TorlafenValueType.INTEGER
		  						|| aType != TorlafenValueType.REAL;
		  		
		  		if (IsDesignLight && md.Visible)
		  			RescanMemberForDesignLight(md);
		  	} // if
		} // EnableEnumInfo()

		protected void EnablePrecision(TorlafenValueType aType)
		{
				
			TorlafenMemberDescriptor md = FindMember("Precision");
		  	if (md != null)
		  	{
		  		// Precision is only found if the template defines it; ADIF_PropertyTemplate has no
		  		// such field, so FindMember may return null.
		  		md.Visible = aType == TorlafenValueType.REAL || aType == TorlafenValueType.ENCRYPTED;		  				  		
		  		if (IsDesignLight && md.Visible)
		  			RescanMemberForDesignLight(md);
		  	} // if
		} // EnablePrecision()
		
		protected void EnableSize(TorlafenValueType aType)
		{
				
			TorlafenMemberDescriptor md = FindMember("Size");
		  	if (md != null)
		  	{
		  		md.Visible = aType == TorlafenValueType.TENUM;		  				  		
		  		if (IsDesignLight && md.Visible)
		  			RescanMemberForDesignLight(md);
		  	} // if
		} // EnableSize()

		protected void EnableIntegrity(TorlafenValueType aType)
		{				
			TorlafenMemberDescriptor md = FindMember("IsIntegrity");
		  	if (md != null)
		  	{
		  		// Hidden by default and only shown in design mode, for reference types.
		  		md.Visible = false;
		  		
		  		if (IsDesign)
			  		md.Visible = aType == TorlafenValueType.OBJ_REF 
			  						|| aType == TorlafenValueType.MASTER_DETAIL;
		  	} // if
		} // EnableIntegrity()
		
		protected void EnableReferenceSuport(TorlafenValueType aType)
		{				
			TorlafenMemberDescriptor md = FindMember("HasRefSupport");
		  	if (md != null)
		  	{		  		
		  		// Only for MASTER_DETAIL; no design-light rescan happens for this member.
		  		md.Visible = aType == TorlafenValueType.MASTER_DETAIL;
		  	} // if
		} // EnableReferenceSuport()

		protected void EnableBackReference(TorlafenValueType aType)
		{				
			TorlafenMemberDescriptor md = FindMember("BackReference");
		  	if (md != null)
		  	{		  		
		  		md.Visible = aType == TorlafenValueType.OBJ_REF  || aType == TorlafenValueType.MASTER_DETAIL;
		  		
		  		if (IsDesignLight && md.Visible)
		  			RescanMemberForDesignLight(md);		  		
		  	} // if
		} // EnableBackReference()

		/// <summary>
		/// For types other than STRING and TENUM this resets the property to NotTranslatable as
		/// well as hiding the member, so opening such a property in the grid changes its stored
		/// setting.
		/// </summary>
		protected void EnableTranslatable(TorlafenValueType aType)
		{
			TorlafenMemberDescriptor md = FindMember("Translatable");
		  	if (md != null)
		  	{
		  		var p = baseObject as TorlafenProperty;
		  		if (aType == TorlafenValueType.STRING || aType == TorlafenValueType.TENUM)
		  		{
		  			md.Visible = true;		  			
		  			
			  		if (IsDesignLight && md.Visible)
			  			RescanMemberForDesignLight(md);		  		
		  			
		  			// Early return keeps the translation setting of string and enum properties
		  			// unchanged.
		  			return;
		  		} // if 
		  		
		  		p.DataTranslation = TorlafenProperty.DataTranslatableOption.NotTranslatable;
		  		md.Visible = false;
		  	} // if
		} // EnableTranslatable()
		
		protected void EnableSearchable(TorlafenValueType aType)
		{				
			TorlafenMemberDescriptor md = FindMember("Searchable");
		  	if (md != null)
		  	{		  		
		  		md.Visible = aType == TorlafenValueType.BOOLEAN
		  						|| aType == TorlafenValueType.TENUM
		  						|| aType == TorlafenValueType.INTEGER
		  						|| aType == TorlafenValueType.REAL
		  						|| aType == TorlafenValueType.DATE
		  						|| aType == TorlafenValueType.DATETIME
		  						|| aType == TorlafenValueType.TEXT;
		  		if (IsDesignLight && md.Visible)
		  			RescanMemberForDesignLight(md);
		  	} // if
		} // EnableSearchable()

		protected void EnableDefaultValue(TorlafenValueType aType)
		{				
			TorlafenMemberDescriptor md = FindMember("DefaultValueString");
		  	if (md != null)
		  	{
		  		// Checks the property's own type rather than aType; both come from the same
		  		// property in the constructor.
		  		TorlafenProperty p = baseObject as TorlafenProperty;
		  		md.Visible = p.Type == TorlafenValueType.BOOLEAN
		  					|| p.Type == TorlafenValueType.TENUM
		  					|| p.Type == TorlafenValueType.INTEGER
		  					|| p.Type == TorlafenValueType.REAL
		  					|| p.Type == TorlafenValueType.DATE
		  					|| p.Type == TorlafenValueType.DATETIME
		  					|| p.Type == TorlafenValueType.STRING
		  					|| p.Type == TorlafenValueType.TEXT;
		  		
		  		if (IsDesignLight && md.Visible)
		  			RescanMemberForDesignLight(md);
		  	} // if
		} // EnableDefaultValue()

		protected void EnableValidator(TorlafenValueType aType)
		{	
			TorlafenMemberDescriptor md = FindMember("Validator");
		  	if (md != null)
		  	{
		  		md.Visible = aType == TorlafenValueType.TENUM;		  				  		
		  		if (IsDesignLight && md.Visible)
		  			RescanMemberForDesignLight(md);
		  	} // if
		} // EnableValidator()		
		
		protected void EnableCounterStart(TorlafenValueType aType)
		{				
			TorlafenMemberDescriptor md = FindMember("CounterStart");
		  	if (md != null)
		  	{
		  		md.Visible = aType == TorlafenValueType.INTEGER;
		  		if (IsDesignLight && md.Visible)
		  			RescanMemberForDesignLight(md);				  		
		  	} // if
		} // EnableCounterStart()
				
		/// <summary>
		/// Clears the stored default, but only when the template has a DefaultValueString member.
		/// </summary>
		protected void ResetDefaultValue()
		{				
			TorlafenMemberDescriptor md = FindMember("DefaultValueString");
		  	if (md != null)
		  	{
		  		TorlafenProperty p = baseObject as TorlafenProperty;
		  		p.DefaultValue = null;
		  	} // if
		} // ResetDefaultValue()

	} // ADIF_PropertyDescriptor

	/// <summary>
	/// Read-only descriptor for a class key, driven by ADIF_ClassKeyTemplate.
	/// </summary>
	public class ADIF_ClassKeyDescriptor : TorlafenObjDescriptor
	{
		public 	ADIF_ClassKeyDescriptor(ITorlafenPropertyGrid aGrid, TorlafenClassKey aClassKey)
		: base(aGrid,aClassKey,"Briritor Class Key","ZendeLin.ADIF_ClassKeyTemplate,ZendeLin")
		{
		} // ADIF_ClassKeyDescriptor()
	} // ADIF_ClassKeyDescriptor

	/// <summary>
	/// Read-only descriptor for an enumeration; its caption text is the same as the class key
	/// descriptor's.
	/// </summary>
	public class ADIF_EnumDescriptor : TorlafenObjDescriptor
	{
		public 	ADIF_EnumDescriptor(ITorlafenPropertyGrid aGrid, TorlafenEnum anEnum)
		: base(aGrid,anEnum,"Briritor Class Key","ZendeLin.ADIF_EnumTemplate,ZendeLin")
		{
		} // ADIF_EnumDescriptor()
	} // ADIF_EnumDescriptor
} // Namespace
