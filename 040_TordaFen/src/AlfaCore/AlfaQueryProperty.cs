/*
 * Describes one column of a query or workbench: a model property, a stakeholder role type, an
 * indicator or a sub-select field, addressed by class (or alias) and a dot-separated property
 * path. AlfaQueryProperty holds that description, resolves captions against the model source, and
 * reads and writes itself as an XML element whose attributes depend on the column type. The two
 * picker filters decide which plain properties may be offered, and build extra role-type and
 * indicator entries from the ClassConfiguration data of a class. AlfaSelectSql is a select
 * statement that also carries a list of instance references and appends them to the base statement
 * when serialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.Reflection;
using QuanoLix;
using System.Data;
using System.Linq;
using QuanoLix.Utilities;
using System.Linq.Expressions;
using API = QuanoLix;

namespace AlfaCore
{
    public class AlfaQueryProperty : IComparable
    {
        /// <summary>
        /// Column kind; the comparisons in the type-dependent members use the four QueryProperty*
        /// constants, and a new instance defaults to a plain property.
        /// </summary>
        private string type = QueryPropertyProperty;          //Property, RoleType, Indicator, SubSelect
        private  string className = "";
        private  string classAlias = "";
        private  string name = "";
        private string showName = ""; //This is the language independentt ShowName
        private string function = "";
        private string typeInfo = "";
        private AlfaReference reference = AlfaReference.Empty;
        /// <summary>
        /// Default value text matches DefaultPersonShowProps; both image-prop fields are written to
        /// XML only for role-type columns.
        /// </summary>
        private string imageProps1 = "Name,FirstName";
        private string imageProps2 = "Name";
        private bool bShowAsIcon = true;
        public const string QueryPropertyProperty = "Property";
        public const string QueryPropertyRoleType = "RoleType";
        public const string QueryPropertyIndicator = "Indicator";
        public const string QueryPropertySubSelect = "SubSelect";
        public static readonly IList<string> QueryPropertyIndicatorClasses = new List<string>() { "Indicator", "ProjectIndicator", "AspectIndicator", "CapabilityIndicator", "ComplianceIndicator", "ServiceLevelIndicator" };

        public const string DefaultPersonShowProps = "Name,FirstName";
        public const string DefaultOrgaUnitShowProps = "Name";
        // SubSelect
        public AlfaSubSelectQueryProperty SubSelectQueryProperty { get; set; }
        [XmlIgnore]
        public string PropertyGroup { get; set; }
        // Measurment unit
        [XmlIgnore]
        public string MeasurmentUnit { private get; set; } = string.Empty;
        /// <summary>
        /// Formats a unit for appending to a caption, for example "kg" gives " (kg)"; null or empty
        /// gives an empty string so callers can append unconditionally.
        /// </summary>
        public static string GetMeasurmentUnitDisplay(string mu)
        {
            if (String.IsNullOrEmpty(mu))
            {
                return "";
            }
            return (" (" + mu + ")");
        }
        [XmlIgnore]
        public string MeasurmentUnitDisplay
        {
            get { return GetMeasurmentUnitDisplay(MeasurmentUnit); }
        }

        public AlfaQueryProperty()
        {
        }

        public AlfaQueryProperty(string aClassName, string aName)
        {
            className = aClassName;
            name = aName;
        }
        /// <summary>
        /// Copies every field of the source; the sub-select part is rebuilt through its own copy
        /// constructor so the copy gets a separate instance, and stays null when the source has
        /// none.
        /// </summary>
        public AlfaQueryProperty(AlfaQueryProperty aShowProp)
        {
            type = aShowProp.type;
            className = aShowProp.className;
            classAlias = aShowProp.classAlias;
            name = aShowProp.name;
            showName = aShowProp.showName;
            function = aShowProp.function;
            typeInfo = aShowProp.typeInfo;
            reference = aShowProp.reference;
            imageProps1 = aShowProp.imageProps1;
            imageProps2 = aShowProp.imageProps2;
            bShowAsIcon = aShowProp.bShowAsIcon;
            MeasurmentUnit = aShowProp.MeasurmentUnit;
            PropertyGroup = aShowProp.PropertyGroup;
            if (aShowProp.SubSelectQueryProperty != null)
            {
                this.SubSelectQueryProperty = new AlfaSubSelectQueryProperty(aShowProp.SubSelectQueryProperty);
            }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }
        public string ClassName
        {
            get { return className; }
            set { className = value; }
        }
        public string ClassAlias
        {
            get { return classAlias; }
            set { classAlias = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string ShowName
        {
            get { return showName; }
            set { showName = value; }
        }
        public string Function
        {
            get { return function; }
            set { function = value; }
        }
        /// <summary>
        /// The type for user attributes
        /// </summary>
        public string TypeInfo
        {
            get { return typeInfo; }
            set { typeInfo = value; }
        }
        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }
        public string ImageProps1
        {
            get { return imageProps1; }
            set { imageProps1 = value; }
        }
        public string ImageProps2
        {
            get { return imageProps2; }
            set { imageProps2 = value; }
        }
        public bool ShowAsIcon
        {
            get { return bShowAsIcon; }
            set { bShowAsIcon = value; }
        }
        /// <summary>
        /// Orders by the ToString text, which includes show name and type, so two entries that are
        /// Equal can still compare as unequal here.
        /// </summary>
        public int CompareTo(object anObj)
        {
            AlfaQueryProperty o = (AlfaQueryProperty)anObj;
            
            string s1=this.ToString();
            string s2 = o.ToString();

            return s1.CompareTo(s2);
        }
        /// <summary>
        /// Hashes the same four fields that Equals compares, with "|" separators, so equal entries
        /// always share a hash code; type and show name are ignored by both.
        /// </summary>
        public override int GetHashCode()
        {
            return (className + "|" + classAlias + "|" + name + "|" + function).GetHashCode();
        }

		public bool IsProperty
		{
			get
			{
				return type == QueryPropertyProperty;
			}
		}

        /// <summary>Is a property created by Subselect</summary>
        public bool IsSubSelectField
        {
            get
            {
                return type == QueryPropertySubSelect;
            }
        }

        /// <summary>
        /// Example: alias "", class "Person", name "Name", function "COUNT", show name "N", type
        /// Property gives COUNT(Person.Name) "N" - Property; a set alias replaces the class name in
        /// the prefix.
        /// </summary>
        public override string ToString()
        {
			string s = "";
            if (this.classAlias == "")
            {
                if (!QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(this.className))
                {
                    s = this.className + ".";
                }
            }
            else
            {
                s = this.classAlias + ".";
            }
			s += this.name;
			if(this.function!="")
			{
				s = function + "(" + s + ")";
			}
			if(this.showName!="") 
			{ 
				s = s + " \"" + this.showName + "\""; 
			}
            s = s + " - " + this.type;
			return s;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
			if (obj is AlfaQueryProperty)
            {
                AlfaQueryProperty o = (AlfaQueryProperty)obj;
                // Name is compared with string.Equals, so a null name on the other entry is
                // tolerated but a null name here would throw.
                return (o.className == this.className && o.classAlias == this.classAlias && o.name.Equals(this.name) && o.function==this.function);
            }
            return false;
        }

        /// <summary>
        /// Builds a caption by walking the dotted path: each segment's property caption is appended
        /// with a space, and a reference property switches the lookup class to its first TypeInfo
        /// class for the next segment. For "Owner.Name" on Application this yields the Owner
        /// caption followed by the Name caption of the referenced class. A set show name wins
        /// outright, and an unknown class, missing segment or unresolved reference target falls
        /// back to "ClassOrAlias.path".
        /// </summary>
        public string GetDefaultShowName(AlfaModelSource aMS, bool bAddClasPrefix)
        {
            string result = this.showName;
            if (result != "")
            {
                return result;
            }

			result = this.GetClassName() + "." + name;
            AlfaClass cls =aMS.FindClassByName(this.className);
			if(cls==null)
			{
				return result;
			}
            AlfaStrArray propList = new AlfaStrArray(name, '.');
            if (propList.Count == 0)
            {
                return result;
            }
            string captionResult = "";
            if (bAddClasPrefix)
            {
                captionResult = Tr.TranslateMM(cls.Caption);
            }
            for (int i = 0; i < propList.Count; i++)
            {
                if (captionResult != "")
                {
                    captionResult += " ";
                }
                AlfaProperty prop = cls.GetProperty(propList[i]);
				if(prop!=null)
				{
					captionResult += aMS.Context.GetPropertyCaption(cls, prop, true);
					if (prop.IsReference())
					{
						// A reference property without TypeInfo keeps the current class, so the
						// next segment is looked up on the same class.
						if (prop.TypeInfo.Count != 0)
						{
							cls = aMS.FindClassByName(prop.TypeInfo[0]);
						}
						if (cls == null)
						{
							return result;
						}
					}
				}
				else
				{
					return result;
				}
            }
            return captionResult;
        }
        
        /// <summary>
        /// Same path walk as GetDefaultShowName, but every returned string is cut to at most length
        /// characters, and the class prefix prefers the alias, then the translated class caption,
        /// then the raw class name.
        /// </summary>
        public string GetDefaultShowNameForDbView(AlfaModelSource aMS, bool bAddClasPrefix,int length)
        {
            string result = this.showName;
            if (result != "")
            {
                if (result.Length > length)
                    result = result.Substring(0, length);
                return result;
            }
            result = this.GetClassName() + "." + name;

            // The fallback is truncated up front, so the later re-checks on the early-return paths
            // find it already short enough.
            if (result.Length > length)
                result = result.Substring(0, length);

            AlfaClass cls = aMS.FindClassByName(this.className);
            if (cls == null)
            {
                if (result.Length > length)
                    result = result.Substring(0, length);
                return result;
            }
            AlfaStrArray propList = new AlfaStrArray(name, '.');
            if (propList.Count == 0)
            {
                if (result.Length > length)
                    result = result.Substring(0, length);
                return result;
            }
            string captionResult = "";
            if (bAddClasPrefix)
            {
                if (!string.IsNullOrEmpty(classAlias))
                    captionResult = classAlias;
                else
                    if(!string.IsNullOrEmpty(cls.Caption))
                        captionResult = Tr.TranslateMM(cls.Caption);
                    else
                        captionResult = cls.Name;
            }
            for (int i = 0; i < propList.Count; i++)
            {
                if (captionResult != "")
                {
                    captionResult += " ";
                }
                AlfaProperty prop = cls.GetProperty(propList[i]);
                if (prop != null)
                {
                    captionResult += aMS.Context.GetPropertyCaption(cls, prop, true);
                    if (prop.IsReference())
                    {
                        if (prop.TypeInfo.Count != 0)
                        {
                            cls = aMS.FindClassByName(prop.TypeInfo[0]);
                        }
                        if (cls == null)
                        {
                            if (result.Length > length)
                                result = result.Substring(0, length);

                            return result;
                        }
                    }
                }
                else
                {
                    if (result.Length > length)
                        result = result.Substring(0, length);

                    return result;
                }
            }

            // Only the final joined caption is truncated; segments are not shortened individually,
            // so with length 10 "Owner Name Text" becomes "Owner Name".
            if (captionResult.Length >length)
                captionResult = captionResult.Substring(0, length);
            return captionResult;
        }

		/// <summary>
		/// It returns Class alias if present else classname
		/// </summary>
		public string GetClassName()
        {
			if( this.classAlias != "" )
            {
				return this.classAlias;
			}

 			return this.className;
		}

		/// <summary>
		/// Returns Actual class this is referring to
		/// </summary>
		public AlfaClass GetClass(AlfaModelSource ms)
		{
			return ms.FindClassByName(this.className);
		}

        /// <summary>
        /// Resolves the whole name as one property of the entry's own class, without following a
        /// dotted path, so a path such as "Owner.Name" usually finds nothing and returns null.
        /// </summary>
        public AlfaProperty GetProperty(AlfaModelSource ms)
        {
            AlfaProperty prop = null;
            AlfaClass cls = GetClass(ms);
            if (cls != null)
            {
                prop = cls.GetProperty(this.name);
            }
            return prop;
        }

        /// <summary>
        /// Role types, indicators and sub-select fields always count as nullable, as does a
        /// property that cannot be resolved; a resolved property is non-nullable only when it has a
        /// defined default value.
        /// </summary>
        public bool IsNullableProperty(AlfaModelSource ms)
        {
            if (type != QueryPropertyProperty)
            {
                return true;
            }
            AlfaProperty prop = GetProperty(ms);
            if ( prop == null)
            { 
                return true; 
            }

            return (prop.DefaultValue == null || !prop.DefaultValue.Defined());

        }


        /// <summary>
        /// Example: alias "A" and name "Owner.Name" give the segments A, Owner, Name; without an
        /// alias the class name takes the first slot.
        /// </summary>
        public AlfaStrArray GetFullPath()
        {
            AlfaStrArray result = new AlfaStrArray(name, '.');
            result.Insert(0, GetClassName());
            return result;
        }

        /// <summary>
        /// Reads the attributes of the current element into the fields, then, for a non-empty
        /// element, scans child nodes for a sub-select element until the first end element this
        /// loop sees. Attributes that are absent leave the field at its current value.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
				switch( reader.Name )
				{
					case "Type":
						type = reader.Value;
						break;
					// The constant holds "Name", so this branch reads the Name attribute that
					// WriteXml writes.
					case DefaultOrgaUnitShowProps:
						name = reader.Value;
                        break;
                    case "ClassName":
                        className = reader.Value;
                        break;
                    case "ClassAlias":
                        classAlias = reader.Value;
                        break;
                    case "ShowName":
						showName = reader.Value;
                        break;
                    case "Function":
						function = reader.Value;
                        break;
                    case "Reference":
                        // A reference that cannot be parsed is logged at debug level and the
                        // previous reference is kept, so one bad attribute does not abort loading
                        // the element.
                        try
                        {
                            reference = new AlfaReference(reader.Value);
                        }
                        catch (Exception e)
                        {
							LogHelper.WriteDebug(LogSubjects.REST, e.Message, e);
						}
                        break;
                    case "ImageProps1":
                        imageProps1 = reader.Value;
                        break;
                    case "ImageProps2":
                        imageProps2 = reader.Value;
                        break;
                    case "ShowAsIcon":
                        // Same tolerance for a non-boolean ShowAsIcon value: the default true, or
                        // the prior value, stays in place.
                        try
                        {
                            bShowAsIcon = XmlConvert.ToBoolean(reader.Value);
                        }
                        catch (Exception e)
                        {
							LogHelper.WriteDebug(LogSubjects.REST, e.Message, e);
						}
						break;
                    case "MeasurmentUnit":
						MeasurmentUnit = reader.Value;
						break;
                    case "GenericAttributeName":
                        // The generic attribute name is only applied when the instance is the
                        // workbench configuration subclass; for a plain entry the attribute is
                        // ignored.
                        if (this is AlfaDataWorkbencConfigProperty)
						{
							((AlfaDataWorkbencConfigProperty) this).GenericAttributeName = reader.Value;
						}
						break;
				}
            }
            // Returns the reader from the last attribute to the element node, which IsEmptyElement
            // and the following Read need.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return;  //nothing more to do here
            }

            while (reader.Read())  //Read the next node
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == AlfaSubSelectQueryProperty.TagName)
						{
                            this.SubSelectQueryProperty = new AlfaSubSelectQueryProperty(); 
                            this.SubSelectQueryProperty.ReadXml(reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;  //OK. All done here.
                }
            }
        }
		/// <summary>
		/// Writes one element named aTagName with type, class and name always present and the other
		/// attributes only where the column type uses them: Function for plain properties, image
		/// props for role types, ShowAsIcon and unit for indicators. ReadXml accepts all of them
		/// regardless of type, so omitted ones simply keep their defaults on reload.
		/// </summary>
		public void WriteXml(AlfaXmlWriter writer, string aTagName)
		{
			writer.WriteStartElement(aTagName);
			writer.WriteAttributeString("Type", type);
			writer.WriteAttributeString("ClassName", className);
            if (this.classAlias != "")
            {
                writer.WriteAttributeString("ClassAlias", classAlias);
            }
            writer.WriteAttributeString("Name", name);
			if (showName != "")
            {
                writer.WriteAttributeString("ShowName", showName);
            }
            if (type == QueryPropertyProperty && function != "")
            {
                writer.WriteAttributeString("Function", function);
            }

			if( type == QueryPropertyRoleType )
			{
				if(imageProps1 != "")
				{
					writer.WriteAttributeString("ImageProps1",imageProps1);
				}
				if(imageProps2 != "")
				{
					writer.WriteAttributeString("ImageProps2",imageProps2);
				}
			}
			if( type == QueryPropertyIndicator )
			{
				writer.WriteAttributeString("ShowAsIcon",XmlConvert.ToString(bShowAsIcon));
                writer.WriteAttributeString("MeasurmentUnit", MeasurmentUnit);
            }
			
			if(this is AlfaDataWorkbencConfigProperty )
			{
				writer.WriteAttributeString("GenericAttributeName",((AlfaDataWorkbencConfigProperty) this).GenericAttributeName);
			}
            // The sub-select child is written only for sub-select columns; a sub-select object on
            // another column type is not saved.
            if (this.IsSubSelectField && this.SubSelectQueryProperty != null)
            {
                this.SubSelectQueryProperty.WriteXml(writer);
            }
			writer.WriteEndElement();
		}
        /// <summary>
        /// Maps the column kind to a value type: role types become references, indicators reals,
        /// and sub-select fields use the sub-select's column type, or String when that part is
        /// missing.
        /// </summary>
        public AlfaValueType GetExtendedColumnType()
        {
			if(type == AlfaQueryProperty.QueryPropertyRoleType)
			{

				return AlfaValueType.Reference;
			}
			if(type == AlfaQueryProperty.QueryPropertyIndicator)
			{
				return AlfaValueType.Real;
			}
            if (this.IsSubSelectField)
            {
                if (this.SubSelectQueryProperty == null) return AlfaValueType.String;
                return SubSelectQueryProperty.ColType;
            }
			return AlfaValueType.Real;
        }
    }


	/// <summary>
	/// Picker filter that offers only plain properties and adds role-type and indicator entries
	/// read from the first ClassConfiguration row of the class.
	/// </summary>
	public class AlfaQueryShowPropsFilter : AlfaPropPickerFilter
    {

        /// <summary>
        /// Accepts only plain property entries whose class and property resolve and whose value
        /// type is neither Document nor Bindata; every other case returns false.
        /// </summary>
        public override bool CanShow(AlfaModelSource aMS, AlfaQueryProperty qp)
        {
            if (qp.Type == AlfaQueryProperty.QueryPropertyProperty)
            {
                AlfaClass cls = aMS.FindClassByName(qp.ClassName);
                if (cls == null)
                {
                    return false;
                }
                AlfaProperty prop = cls.GetProperty(qp.Name);
                if (prop == null) return false;
                if (prop.Type != AlfaValueType.Document && prop.Type != AlfaValueType.Bindata)
                {
                    return true;
                }                
            }
            return false;
        }

		public override bool CanShow(AlfaClass aClass)
		{
				return true;
		}

		public override bool CanSelect(AlfaClass aClass)
		{
			return false;
		}

		/// <summary>
		/// Looks up the ClassConfiguration row for the class, loads its instance, then adds one
		/// role-type entry per referenced RoleType (sorted by Name) and indicator entries from up
		/// to four evaluation-type collections. Any exception is logged and whatever was collected
		/// so far is returned.
		/// </summary>
		public override AlfaQueryPropArray GetAdditionalEntries(AlfaModelSource aMS, AlfaClass aClass, string aClassAlias, string stereotype = null)
		{
			AlfaQueryPropArray returnValue = new AlfaQueryPropArray();
			try
			{
				AlfaClass cls = aMS.FindClassByName("ClassConfiguration");
				if (cls == null)
				{
					return returnValue;
				}
				AlfaSql sql = new AlfaSql("ClassConfiguration", "");
				sql.Where = "ClassName ='" + aClass.Name + "'";
				AlfaDataSet ds = aMS.GetDataSet(sql);
                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    return returnValue;
                }
				// Only the first matching configuration row is used even if the query returns
				// several.
				AlfaInstance inst = aMS.GetInstance(ds[0].Reference);
				if (inst == null)
				{
					return returnValue;
				}

				cls = aMS.FindClassByName("RoleType");
				if (cls != null)
				{
					AlfaRefCValue refs = inst.GetRefCValue("RoleTypes");
					if (!AlfaValue.IsNullOrEmpty(refs))
					{
						ds = aMS.GetDataSet(refs.GetReferences(), "Name", "Name");
                        if (!AlfaDataSet.IsNullOrEmpty(ds))
                        {
                            for (int i = 0; i < ds.Count; i++)
                            {
                                AlfaQueryProperty ap = new AlfaQueryProperty(aClass.Name, ds.GetString(i, "Name"));
                                ap.ClassAlias = aClassAlias;
                                ap.Type = AlfaQueryProperty.QueryPropertyRoleType;
                                ap.Reference = ds[i].Reference;
                                returnValue.Add(ap);
                            }
                        }
					}
				}
				cls = aMS.FindClassByName("IndicatorType");
				if (aClass != null)
				{
					AlfaRefCValue refs = inst.GetRefCValue("EvaluationTypes");
					AlfaRefCValue arefs = inst.GetRefCValue("AspectEvaluationTypes");
					AlfaRefCValue crefs = inst.GetRefCValue("ProjectEvaluationTypes");
					AlfaRefCValue trefs = inst.GetRefCValue("TimeSeriesEvaluationTypes");
                    // Collects the four evaluation-type collections, skipping empty ones and any
                    // collection equal to one already added, so each distinct collection is
                    // queried once.
                    AlfaValArray evas = new AlfaValArray();
					if (!AlfaValue.IsNullOrEmpty(refs))
					{
						evas.Add(refs);
					}
					if (!AlfaValue.IsNullOrEmpty(arefs) && !evas.Contains(arefs))
					{
						evas.Add(arefs);
					}
					if (!AlfaValue.IsNullOrEmpty(crefs) && !evas.Contains(crefs))
					{
						evas.Add(crefs);
					}
					if (!AlfaValue.IsNullOrEmpty(trefs) && !evas.Contains(trefs))
					{
						evas.Add(trefs);
					}
					for (int j = 0; j < evas.Count; j++)
					{
						refs = (AlfaRefCValue)evas[j];
						if (!AlfaValue.IsNullOrEmpty(refs))
						{
							sql = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name", "EvaluationType.Name,IndicatorType.Name");
							sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
							sql.Where = "IndicatorType.EvaluationType CONTAINSOR '" + refs.Datum.ToCommaString() + "'";
							ds = aMS.GetDataSet(sql);
                            if (!AlfaDataSet.IsNullOrEmpty(ds))
                            {
                                for (int i = 0; i < ds.Count; i++)
                                {
                                    // Indicator entry names join the evaluation type and indicator
                                    // type names with "/", for example "Cost/Budget".
                                    AlfaQueryProperty ap = new AlfaQueryProperty(aClass.Name, ds.GetCombinedString(i, "EvaluationType.Name,IndicatorType.Name", "/", true));
                                    ap.ClassAlias = aClassAlias;
                                    ap.Type = AlfaQueryProperty.QueryPropertyIndicator;
                                    ap.Reference = ds[i].Reference;
                                    returnValue.Add(ap);
                                }
                            }
						}
					}
				}
			}
			catch( Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.REST, ex.Message, ex);
			}
			return returnValue;
		}

	}
	/// <summary>
	/// Show Entries will be fetched from ClassConfiguration - StakeHolders, KPIs, DecisionPointKPI will be listed
	/// </summary>
	public class AlfaQueryShowPropsFilterEx : AlfaPropPickerFilter
	{
		/// <summary>
		/// Same acceptance rule as the basic filter: only resolvable plain properties that are
		/// neither Document nor Bindata.
		/// </summary>
		public override bool CanShow(AlfaModelSource aMS, AlfaQueryProperty qp)
		{
			if (qp.Type == AlfaQueryProperty.QueryPropertyProperty)
			{
				AlfaClass cls = aMS.FindClassByName(qp.ClassName);
				if (cls == null)
				{
					return false;
				}
				AlfaProperty prop = cls.GetProperty(qp.Name);
				if (prop == null) return false;
				if (prop.Type != AlfaValueType.Document && prop.Type != AlfaValueType.Bindata)
				{
					return true;
				}
			}
			return false;
		}

		public override bool CanShow(AlfaClass aClass)
		{
			return true;
		}

		public override bool CanSelect(AlfaClass aClass)
		{
			return false;
		}

		/// <summary>
		/// Queries every matching configuration row once, merges their four evaluation-type columns
		/// into one de-duplicated list, then runs one role-type query over all configuration
		/// references and one indicator query over all evaluation types. Exceptions are logged and
		/// the partial list is returned.
		/// </summary>
		public override AlfaQueryPropArray GetAdditionalEntries(AlfaModelSource aMS, AlfaClass aClass,
			string aClassAlias, string stereotype = null)
		{
			var returnValue = new AlfaQueryPropArray();
			try
			{
				AlfaClass classConfigCls = aMS.FindClassByName("ClassConfiguration");
				if (classConfigCls == null)
				{
					return returnValue;
				}
				var sql = new AlfaSql("ClassConfiguration",
					"EvaluationTypes,TimeSeriesEvaluationTypes,AspectEvaluationTypes,ProjectEvaluationTypes");
				// Three stereotype cases: a non-empty value must match exactly; an empty string
				// accepts rows with no stereotype or a stereotype equal to the class name; null
				// applies no stereotype condition at all.
				if (!string.IsNullOrEmpty(stereotype))
				{
					sql.Where = $"(AND ClassName ='{aClass.Name}' Stereotype ='{stereotype}')";
				}
				else if (stereotype == "")
				{
					sql.Where = $"(AND ClassName ='{aClass.Name}' (OR Stereotype IS NULL Stereotype = '{aClass.Name}') )";
				}
				else
				{
					sql.Where = $"ClassName ='{aClass.Name}'";
				}

				AlfaDataSet ds = aMS.GetDataSet(sql);
                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    return returnValue;
                }

                // Row references are kept for the role-type join below, since ds is reused for
                // later queries.
                var classConfigRefs = ds.GetRowsReferences();
				var evaTypes = ds.GetColumnRefArray("EvaluationTypes");
				var aeTypes = ds.GetColumnRefArray("AspectEvaluationTypes");
				var peTyes = ds.GetColumnRefArray("ProjectEvaluationTypes");
				var teTypes = ds.GetColumnRefArray("TimeSeriesEvaluationTypes");
				evaTypes.AddRange(aeTypes);
				evaTypes.AddRange(peTyes);
				evaTypes.AddRange(teTypes);
				evaTypes.RemoveDuplications();

				// Get Stake Holders
				AlfaClass roleTypeCls = aMS.FindClassByName("RoleType");
				if (roleTypeCls != null)
				{
					sql = new AlfaSql("RoleType", "RoleType.Name", "RoleType.Name");
					sql.Join =
						" INNERJOIN RoleTypeConfig ON RoleTypeConfig.RoleType = RoleType.RefStr" +
						" INNERJOIN ClassConfiguration ON RoleTypeConfig.ClassConfiguration = ClassConfiguration.RefStr";
					// Builds an OR group with one REFSTR condition per configuration row, so role
					// types linked to any matching configuration are listed.
					sql.Where = "(OR";
					for (int i = 0; i < classConfigRefs.Count; i++)
					{
						sql.Where += " ClassConfiguration.REFSTR = '" + classConfigRefs[i] + "'";
					}
					sql.Where += ")";

					ds = aMS.GetDataSet(sql);
                    if (!AlfaDataSet.IsNullOrEmpty(ds))
                    {
                        for (int i = 0; i < ds.Count; i++)
                        {
                            AlfaQueryProperty ap = new AlfaQueryProperty(aClass.Name, ds.GetString(i, "RoleType.Name"));
                            ap.ShowName = ds.GetString(i, "RoleType.Name", true);
                            ap.ClassAlias = aClassAlias;
                            ap.Type = AlfaQueryProperty.QueryPropertyRoleType;
                            ap.Reference = ds[i].Reference;
                            returnValue.Add(ap);
                        }
                    }
				}
				// Get KPIs, DecisionPointKPI (stereotype Indicator and DecisionPointKPI)
				AlfaClass cls = aMS.FindClassByName("IndicatorType");
				// No indicator query runs when the merged evaluation-type list is empty.
				if (aClass != null && evaTypes.Count > 0)
				{
					// Fetched once before the loop and reused for every indicator flagged to use
					// the default currency.
					string currency = IndicatorType.GetDefaultCurrencySymbol(aMS);
					
					sql = new AlfaSql("IndicatorType",
						"EvaluationType.Name,IndicatorType.Name,IndicatorType.UseDefaultCurrencyAsMeasurementUnit,Currency.Symbol,MeasurementUnit.Symbol",
						"EvaluationType.Name,IndicatorType.Name");
					// The indicator's MeasurementUnit reference is left-joined against both
					// MeasurementUnit and Currency, so whichever table holds the referenced row
					// supplies a symbol while the other column stays empty.
					sql.Join =
						"INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR" +
						" LEFTJOIN MeasurementUnit ON IndicatorType.MeasurementUnit = MeasurementUnit.REFSTR"
						+ " LEFTJOIN Currency ON IndicatorType.MeasurementUnit = Currency.REFSTR";
					sql.Where = $"IndicatorType.EvaluationType CONTAINSOR '{evaTypes.ToCommaString()}'";
					ds = aMS.GetDataSet(sql);
                    if (!AlfaDataSet.IsNullOrEmpty(ds))
                    {
                        for (int i = 0; i < ds.Count; i++)
                        {
                            // The entry name uses the column values directly while ShowName uses
                            // the same columns read with the extra true argument; both are joined
                            // with "/".
                            string displayName = ds.GetString(i, "EvaluationType.Name")
                                                 + "/" + ds.GetString(i, "IndicatorType.Name");
                            AlfaQueryProperty ap = new AlfaQueryProperty(aClass.Name, displayName);
                            ap.ShowName = ds.GetString(i, "EvaluationType.Name", true)
                                          + "/" + ds.GetString(i, "IndicatorType.Name", true);
                            ap.ClassAlias = aClassAlias;
                            ap.Type = AlfaQueryProperty.QueryPropertyIndicator;
                            ap.Reference = ds[i].Reference;
                            // Unit choice: the default currency symbol when the flag is set and
                            // that symbol is non-empty, otherwise the Currency symbol, otherwise
                            // the MeasurementUnit symbol.
                            var isDefaultMeasure = ds.GetBool(i, "IndicatorType.UseDefaultCurrencyAsMeasurementUnit");
                            var measure = string.Empty;
                            if (isDefaultMeasure) measure = currency;
                            if (string.IsNullOrEmpty(measure))
                            {
                                // First check for Currency symbol, if Currency is NULL then check for MeasurementUnit Symbol
                                measure = ds.GetString(i, "Currency.Symbol", true);
                                if (string.IsNullOrEmpty(measure))
                                {
                                    measure = ds.GetString(i, "MeasurementUnit.Symbol", true);
                                }
                            }
                            ap.MeasurmentUnit = measure;
                            returnValue.Add(ap);
                        }
                    }
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.REST, ex.Message, ex);
			}
			return returnValue;
		}
	}

	/// <summary>
	/// User can specify system attributes (RidAction, RidInstance) in a query & workbench.
	/// They will be fetched from a repository. This class is implemented to enforce loading
	/// from the Repository
	/// </summary>
	public class AlfaSelectSql : AlfaSql
	{
        /// <summary>
        /// References that the select is restricted to; the constructors fill it and the
        /// serialization overrides append it after the base statement data.
        /// </summary>
        private AlfaRefArray whereRefs = new AlfaRefArray();
        
        internal AlfaSelectSql()
        {
            this.type = SqlObjectType.Select;
        }

        public AlfaSelectSql(string aClassName, AlfaRefArray refs, string aShow, string aSort)
			: base(aClassName, aShow, aSort)
        {
            this.type = SqlObjectType.Select;
            // Replaces the contents of the list with the given references.
            this.whereRefs.Set(refs);
        }
        public AlfaSelectSql(string aClassName, AlfaRefArray refs, string aShow)
            : base(aClassName, aShow)
        {
            this.type = SqlObjectType.Select;
            this.whereRefs.Set(refs);
        }
        public AlfaSelectSql(string aClassName, AlfaReference aRef, string aShow, string aSort)
			: base(aClassName, aShow, aSort)
        {
            this.type = SqlObjectType.Select;
            this.whereRefs.Add(aRef);

        }
        public AlfaSelectSql(string aClassName, AlfaReference aRef, string aShow)
            : base(aClassName, aShow)
        {
            this.type = SqlObjectType.Select;
            this.whereRefs.Add(aRef);
        }
        public AlfaRefArray WhereRefs
        {
            get { return this.whereRefs; }
        }

        /// <summary>
        /// Reads the base data first and then the references, matching the order PutIntoBuffer
        /// writes them; the list is cleared so earlier references do not mix with the loaded ones.
        /// </summary>
        public override void GetFromBuffer(AlfaBuffer aBuffer)
        {
            base.GetFromBuffer(aBuffer);
            whereRefs.Clear();
            whereRefs.GetFromBuffer(aBuffer);
        }
        public override void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            base.PutIntoBuffer(aBuffer);
            whereRefs.PutIntoBuffer(aBuffer);
        }
        public override void PutIntoStream(BinaryWriter aWriter)
        {
            base.PutIntoStream(aWriter);
            whereRefs.PutIntoStream(aWriter);
        }
        /// <summary>
        /// Stream counterpart of GetFromBuffer, with the same base-then-references order that
        /// PutIntoStream writes.
        /// </summary>
        public override void GetFromStream(BinaryReader aReader)
        {
            base.GetFromStream(aReader);
            this.whereRefs.Clear();
            whereRefs.GetFromStream(aReader);
        }
	}
}
