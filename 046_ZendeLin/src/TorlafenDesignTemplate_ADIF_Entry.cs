/*
 * Defines read-only design templates whose attributed fields pair a grid caption with a member
 * name of a class, property, class key or enum object. It also defines descriptors that bind each
 * of those objects to its template for a property grid. Each descriptor passes the grid, the
 * object, a title and an assembly-qualified template type name ("type,assembly") to the
 * AlfaObjDescriptor base. Only the property descriptor does more: after base construction it runs
 * a fixed series of Enable methods that show or hide members depending on the property's value
 * type. Some of these methods also clear data on the property when they hide a member, and most of
 * them rescan a member they made visible when IsDesignLight is set.
 */
using System;
using AlfaCore;
using QuanoLix;
using System.ComponentModel;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Every field below is marked IsReadOnly, IsEditable=false or read-only in expand mode, so the
	/// grid shows these property members without offering to change them.
	/// </summary>
	[AlfaClass(AlfaClassmodelConstr.ClassnameAlfaDesignTemplate)]
	public class ADIF_PropertyTemplate
	{
		[AlfaDMember("(Name)","Name",IsReadOnly=true)]
		public String name;
		
		[AlfaDMember("Tech Name","TechName",IsReadOnly=true)]
		public String techName;
		
		[AlfaDMember("Caption","Caption",IsReadOnly=true)]
		public String caption;
		
		/// <summary>
		/// Comment and hint use the text editor type but stay non-editable, both in the grid and in
		/// expand mode.
		/// </summary>
		[AlfaDMember("Comments","Comment",IsEditable=false,EditInExpand=ExpandEditModes.ReadOnly
		          ,DesignEditorType=AlfaPropGridEditorTypes.TextEditor)]
		public String comment;
		
		[AlfaDMember("Hint","Hint",IsEditable=false,EditInExpand=ExpandEditModes.ReadOnly
		          ,DesignEditorType=AlfaPropGridEditorTypes.TextEditor)]
		public String hint;
		
		[AlfaDMember("Property Type","Type",IsReadOnly=true)]
		public AlfaValueType type;
		
		[AlfaDMember("Size","Size",IsReadOnly=true)]
		public int size;

		[AlfaDMember("Enable Data Translation","Translatable",IsReadOnly=true)]
		public bool translatable;
		
		[AlfaDMember("Type Info","TypeInfoAsString",IsReadOnly=true)]
		public String typeInfo;

		[AlfaDMember("Back Reference","BackReference",IsReadOnly=true)]
		public String backReference;
		
		[AlfaDMember("Mandatory","Mandatory",IsReadOnly=true)]
		public bool bMandatory;
		
		[AlfaDMember("Enumeration","EnumInfo",IsReadOnly=true)]
		public String enumInfo;
		
		[AlfaDMember("Default Value","DefaultValueString",IsReadOnly=true)]
		public AlfaValue deafultValue;

		[AlfaDMember("Reference Support","HasRefSupport",IsReadOnly=true)]
		public bool refSupport;
		
		[AlfaDMember("Counter Start","CounterStart",IsReadOnly=true)]
		public int counterStart;

		/// <summary>
		/// Unlike the other fields, this one has no IsReadOnly flag; it is shown in expand mode,
		/// read-only there.
		/// </summary>
		[AlfaDMember("Automatically Managed","AutomaticallyManaged",ShowInExpand=true
		             ,EditInExpand=ExpandEditModes.ReadOnly)]
		public bool bAutoManaged;

	} // Class ADIF_PropertyTemplate

	/// <summary>
	/// Class-level template; its caption maps to "CaptionRealValue" rather than "Caption", and its
	/// XML-valued members (integrity info, stereotypes) use the text editor in read-only form.
	/// </summary>
	[AlfaClass(AlfaClassmodelConstr.ClassnameAlfaDesignTemplate)]
	public class ADIF_ClassTemplate
	{
		[AlfaDMember("(Name)","Name",IsReadOnly=true)]
		public String name;
		
		[AlfaDMember("Tech Name","TechName",IsReadOnly=true)]
		public String techName;
		
		[AlfaDMember("Audit","Audit",IsReadOnly=true)]
		public bool bAudit;
		
		[AlfaDMember("Caption","CaptionRealValue",IsReadOnly=true)]
		public String caption;
		
		[AlfaDMember("Comments","Comment",IsEditable=false,EditInExpand=ExpandEditModes.ReadOnly
		          ,DesignEditorType=AlfaPropGridEditorTypes.TextEditor)]
		public String comment;
		
		[AlfaDMember("Hint","Hint",IsEditable=false,EditInExpand=ExpandEditModes.ReadOnly
		          ,DesignEditorType=AlfaPropGridEditorTypes.TextEditor)]
		public String hint;
		
		[AlfaDMember("Integrity Info","IntegrityInfoXml",IsEditable=false,EditInExpand=ExpandEditModes.ReadOnly
		          ,DesignEditorType=AlfaPropGridEditorTypes.TextEditor)]
		public String integrityInfo;
		
		[AlfaDMember("ID Prefix","IDPrefix",IsReadOnly=true)]
		public String idPrefix;

		[AlfaDMember("Has Table","HasTable",IsReadOnly=true)]
		public bool bHasTable;

		[AlfaDMember("Can Have Mandates","HasMandates",IsReadOnly=true)]
		public bool bMandate;		

		[AlfaDMember("Object Class Stereotypes","StereotypesXml"
		             ,DesignEditorType=AlfaPropGridEditorTypes.TextEditor,IsEditable=false,EditInExpand=ExpandEditModes.ReadOnly)]		
		public String stereotypes;
		
		[AlfaDMember("Automatically Managed","AutomaticallyManaged",ShowInExpand=true
		             ,EditInExpand=ExpandEditModes.ReadOnly)]
		public bool bAutoManaged;
		
	} // ADIF_ClassTemplate

	/// <summary>
	/// Template for a class key: its name, its properties as one string, and the unique and
	/// activated flags, all read-only.
	/// </summary>
	[AlfaClass(AlfaClassmodelConstr.ClassnameAlfaDesignTemplate)]
	public class ADIF_ClassKeyTemplate
	{
		[AlfaDMember("(Name)","Name",IsReadOnly=true)]
		public String name;
		
		[AlfaDMember("Properties","Properties",IsReadOnly=true
		             ,EditInExpand=ExpandEditModes.ReadOnly)]
		public String props;
		
		[AlfaDMember("Unique","Unique",IsReadOnly=true)]
		public bool bUnique;

		[AlfaDMember("Activated","IsActivated",IsReadOnly=true)]
		public bool bActivated;
	} // ADIF_ClassKeyTemplate

	/// <summary>
	/// Template for an enum: its name, comments and items, with the last two using the text editor
	/// in read-only form.
	/// </summary>
	[AlfaClass(AlfaClassmodelConstr.ClassnameAlfaDesignTemplate)]
	public class ADIF_EnumTemplate
	{
		[AlfaDMember("(Name)","Name",IsReadOnly=true)]
		public String name;

		[AlfaDMember("Comments","Comment"
		             ,DesignEditorType=AlfaPropGridEditorTypes.TextEditor,IsEditable=false,EditInExpand=ExpandEditModes.ReadOnly)]
		public String comment;

		[AlfaDMember("Items","ItemText"
		             ,DesignEditorType=AlfaPropGridEditorTypes.TextEditor,IsEditable=false,EditInExpand=ExpandEditModes.ReadOnly)]
		public String items;
	} // ADIF_EnumTemplate

	/// <summary>
	/// Binds an AlfaClass to ADIF_ClassTemplate and adds no visibility rules of its own.
	/// </summary>
	public class ADIF_ClassDescriptor : AlfaObjDescriptor
	{
		public 	ADIF_ClassDescriptor(IAlfaPropertyGrid aGrid, AlfaClass aClass)
		: base(aGrid,aClass,"Briritor Class","ZendeLin.ADIF_ClassTemplate,ZendeLin")
		{
		} // ADIF_ClassDescriptor()
	} // ADIF_ClassDescriptor

	public class ADIF_PropertyDescriptor : AlfaObjDescriptor
	{
		AlfaProperty property;
		
		public 	ADIF_PropertyDescriptor(IAlfaPropertyGrid aGrid, AlfaProperty aProp)
		: base(aGrid,aProp,"briritor Property","ZendeLin.ADIF_PropertyTemplate,ZendeLin")
		{
			property = aProp;
			// The type is read once and handed to every Enable method; EnableDefaultValue reads
			// p.Type instead, which holds the same value here.
			AlfaValueType aType = aProp.Type;
						
		  // These calls run after the base constructor has received the template name. The
		  // TypeInfo and Translatable steps can also change the property itself, not only the
		  // grid.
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

		/// <summary>
		/// Shows TypeInfo only for Reference types. For any other type it empties the property's
		/// TypeInfo, so switching away from Reference drops it. Nothing is cleared when no
		/// "TypeInfo" member is found.
		/// </summary>
		protected void EnableTypeInfo(AlfaValueType aType)
		{
			// The constructor always passes an AlfaProperty as the base object, so this cast
			// yields the same property.
			var pg = baseObject as AlfaProperty;
				
			AlfaMemberDescriptor md = FindMember("TypeInfo");
		  	if (md != null)
		  	{
			  	if (aType == AlfaValueType.Reference || aType == AlfaValueType.Reference)
			  	{
			  		md.Visible = true;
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

		/// <summary>
		/// As written, the third clause makes the member visible for every type except Real; for
		/// example, String gives true and Real gives false.
		/// </summary>
		protected void EnableEnumInfo(AlfaValueType aType)
		{
				
			AlfaMemberDescriptor md = FindMember("EnumInfo");
		  	if (md != null)
		  	{
		  		md.Visible =  aType == AlfaValueType.Enum 
		  						|| aType == AlfaValueType.Integer
		  						|| aType != AlfaValueType.Real;
		  		
		  		if (IsDesignLight && md.Visible)
		  			RescanMemberForDesignLight(md);
		  	} // if
		} // EnableEnumInfo()

		/// <summary>
		/// Precision is visible for Real and String types only.
		/// </summary>
		protected void EnablePrecision(AlfaValueType aType)
		{
				
			AlfaMemberDescriptor md = FindMember("Precision");
		  	if (md != null)
		  	{
		  		md.Visible = aType == AlfaValueType.Real || aType == AlfaValueType.String;		  				  		
		  		if (IsDesignLight && md.Visible)
		  			RescanMemberForDesignLight(md);
		  	} // if
		} // EnablePrecision()
		
		/// <summary>
		/// Size is visible only for Enum.
		/// </summary>
		protected void EnableSize(AlfaValueType aType)
		{
				
			AlfaMemberDescriptor md = FindMember("Size");
		  	if (md != null)
		  	{
		  		md.Visible = aType == AlfaValueType.Enum;		  				  		
		  		if (IsDesignLight && md.Visible)
		  			RescanMemberForDesignLight(md);
		  	} // if
		} // EnableSize()

		/// <summary>
		/// The member starts hidden and can become visible only in design mode, for Reference
		/// types; this method never calls the design-light rescan.
		/// </summary>
		protected void EnableIntegrity(AlfaValueType aType)
		{				
			AlfaMemberDescriptor md = FindMember("IsIntegrity");
		  	if (md != null)
		  	{
		  		md.Visible = false;
		  		
		  		if (IsDesign)
			  		md.Visible = aType == AlfaValueType.Reference 
			  						|| aType == AlfaValueType.Reference;
		  	} // if
		} // EnableIntegrity()
		
		/// <summary>
		/// Visible only for Reference; no design-light rescan is done here.
		/// </summary>
		protected void EnableReferenceSuport(AlfaValueType aType)
		{				
			AlfaMemberDescriptor md = FindMember("HasRefSupport");
		  	if (md != null)
		  	{		  		
		  		md.Visible = aType == AlfaValueType.Reference;
		  	} // if
		} // EnableReferenceSuport()

		/// <summary>
		/// Back reference is visible only for Reference types.
		/// </summary>
		protected void EnableBackReference(AlfaValueType aType)
		{				
			AlfaMemberDescriptor md = FindMember("BackReference");
		  	if (md != null)
		  	{		  		
		  		md.Visible = aType == AlfaValueType.Reference  || aType == AlfaValueType.Reference;
		  		
		  		if (IsDesignLight && md.Visible)
		  			RescanMemberForDesignLight(md);		  		
		  	} // if
		} // EnableBackReference()

		/// <summary>
		/// String and Enum types show the member and return early. Every other type falls through,
		/// resets DataTranslation to None and hides the member, so a property changed to, say,
		/// Integer loses its translation setting.
		/// </summary>
		protected void EnableTranslatable(AlfaValueType aType)
		{
			AlfaMemberDescriptor md = FindMember("Translatable");
		  	if (md != null)
		  	{
		  		var p = baseObject as AlfaProperty;
		  		if (aType == AlfaValueType.String || aType == AlfaValueType.Enum)
		  		{
		  			md.Visible = true;		  			
		  			
			  		if (IsDesignLight && md.Visible)
			  			RescanMemberForDesignLight(md);		  		
		  			
		  			return;
		  		} // if 
		  		
		  		p.DataTranslation = AlfaProperty.DataTranslatableOption.None;
		  		md.Visible = false;
		  	} // if
		} // EnableTranslatable()
		
		/// <summary>
		/// The searchable list includes Text but not String or Reference; for example, Date gives
		/// true and String gives false.
		/// </summary>
		protected void EnableSearchable(AlfaValueType aType)
		{				
			AlfaMemberDescriptor md = FindMember("Searchable");
		  	if (md != null)
		  	{		  		
		  		md.Visible = aType == AlfaValueType.Boolean
		  						|| aType == AlfaValueType.Enum
		  						|| aType == AlfaValueType.Integer
		  						|| aType == AlfaValueType.Real
		  						|| aType == AlfaValueType.Date
		  						|| aType == AlfaValueType.DateTime
		  						|| aType == AlfaValueType.Text;
		  		if (IsDesignLight && md.Visible)
		  			RescanMemberForDesignLight(md);
		  	} // if
		} // EnableSearchable()

		/// <summary>
		/// Covers the scalar types plus String and Text, leaving Reference hidden. Hiding the
		/// member does not clear the stored default; that is left to ResetDefaultValue.
		/// </summary>
		protected void EnableDefaultValue(AlfaValueType aType)
		{				
			AlfaMemberDescriptor md = FindMember("DefaultValueString");
		  	if (md != null)
		  	{
		  		AlfaProperty p = baseObject as AlfaProperty;
		  		md.Visible = p.Type == AlfaValueType.Boolean
		  					|| p.Type == AlfaValueType.Enum
		  					|| p.Type == AlfaValueType.Integer
		  					|| p.Type == AlfaValueType.Real
		  					|| p.Type == AlfaValueType.Date
		  					|| p.Type == AlfaValueType.DateTime
		  					|| p.Type == AlfaValueType.String
		  					|| p.Type == AlfaValueType.Text;
		  		
		  		if (IsDesignLight && md.Visible)
		  			RescanMemberForDesignLight(md);
		  	} // if
		} // EnableDefaultValue()

		/// <summary>
		/// The validator member is visible only for Enum.
		/// </summary>
		protected void EnableValidator(AlfaValueType aType)
		{	
			AlfaMemberDescriptor md = FindMember("Validator");
		  	if (md != null)
		  	{
		  		md.Visible = aType == AlfaValueType.Enum;		  				  		
		  		if (IsDesignLight && md.Visible)
		  			RescanMemberForDesignLight(md);
		  	} // if
		} // EnableValidator()		
		
		/// <summary>
		/// The counter start member is visible only for Integer.
		/// </summary>
		protected void EnableCounterStart(AlfaValueType aType)
		{				
			AlfaMemberDescriptor md = FindMember("CounterStart");
		  	if (md != null)
		  	{
		  		md.Visible = aType == AlfaValueType.Integer;
		  		if (IsDesignLight && md.Visible)
		  			RescanMemberForDesignLight(md);				  		
		  	} // if
		} // EnableCounterStart()
				
		/// <summary>
		/// Sets the property's DefaultValue to null, but only if the grid has a
		/// "DefaultValueString" member; the constructor does not call this method.
		/// </summary>
		protected void ResetDefaultValue()
		{				
			AlfaMemberDescriptor md = FindMember("DefaultValueString");
		  	if (md != null)
		  	{
		  		AlfaProperty p = baseObject as AlfaProperty;
		  		p.DefaultValue = null;
		  	} // if
		} // ResetDefaultValue()

	} // ADIF_PropertyDescriptor

	/// <summary>
	/// Binds an AlfaClassKey to ADIF_ClassKeyTemplate without extra visibility rules.
	/// </summary>
	public class ADIF_ClassKeyDescriptor : AlfaObjDescriptor
	{
		public 	ADIF_ClassKeyDescriptor(IAlfaPropertyGrid aGrid, AlfaClassKey aClassKey)
		: base(aGrid,aClassKey,"Briritor Class Key","ZendeLin.ADIF_ClassKeyTemplate,ZendeLin")
		{
		} // ADIF_ClassKeyDescriptor()
	} // ADIF_ClassKeyDescriptor

	/// <summary>
	/// Binds an AlfaEnum to ADIF_EnumTemplate without extra visibility rules.
	/// </summary>
	public class ADIF_EnumDescriptor : AlfaObjDescriptor
	{
		public 	ADIF_EnumDescriptor(IAlfaPropertyGrid aGrid, AlfaEnum anEnum)
		: base(aGrid,anEnum,"Briritor Class Key","ZendeLin.ADIF_EnumTemplate,ZendeLin")
		{
		} // ADIF_EnumDescriptor()
	} // ADIF_EnumDescriptor
} // Namespace
