/*
 * Property-grid descriptors and template classes for ADIF attributes, export attributes, roles,
 * indicators and SQL commands. Each template's AlfaDMember fields define the grid members, and its
 * descriptor names that template in its base constructor call. The descriptors enable, disable,
 * show or hide members when the grid is built or a member is edited. For chosen members they also
 * supply drop-down lists through HasMemberCollection, IsMemberCollectionExclusive and
 * GetMemberCollection. These lists come from the parent entry's class, the data cultures, tabled
 * classes, the entry's attributes, or the evaluation types loaded when the descriptor is created.
 * Every other member falls through to the base implementation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System.Globalization;



namespace ZendeLin
{
	/// <summary>
	/// Grid descriptor for an import ADIF_Attribute. The input and output text-format members are
	/// kept editable only while the attribute's data type is String.
	/// </summary>
	public class ADIF_AttributeDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// Entry that owns the attribute; its ClassName selects the class whose properties are
		/// offered for PropertyName.
		/// </summary>
		private ADIF_Entry parentEntry;
		/// <summary>
		/// Member names shared by the constructor and ChangeMember so that both toggle the same two
		/// members.
		/// </summary>
		private string eInTextFormat = "InputTextFormat";
		private string eOutTextFormat = "OutputTextFormat";
		public ADIF_AttributeDescriptor(IAlfaPropertyGrid aGrid, ADIF_Attribute anObject, ADIF_Entry aParentEntry) :
			base(aGrid, anObject, "ADIF Attribute Description", "ZendeLin.ADIF_AttributeTemplate,ZendeLin", false, aParentEntry)
		{
			parentEntry = aParentEntry;
			EnableFields();

			// A non-String attribute has its text formats reset to None on opening, so a stale
			// conversion cannot remain on a numeric or date column.
			if (anObject.DataType != ADIF_DataType.String)
			{
				// not string data type - there is no need to set conversion
				anObject.InputTextFormat = TextFormat.None;
				anObject.OutputTextFormat = TextFormat.None;
				SetMemberEnabled(eInTextFormat, false);
				SetMemberEnabled(eOutTextFormat, false);
			}
			else
			{
				SetMemberEnabled(eInTextFormat, true);
				SetMemberEnabled(eOutTextFormat, true);
			}
		}
		private void EnableFields()
		{
			SetMemberEnabled("Comments", IsDesign);
		}


		/// <summary>
		/// Handles three member edits before passing every edit, matched or not, to the base. A new
		/// PropertyName copies the settings of the matching class property into the attribute. A
		/// new DataType re-evaluates the text-format members. A new input format toggles the
		/// output-format member.
		/// </summary>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			if (md.Name.Equals("PropertyName"))
			{
				ADIF_Attribute a = (ADIF_Attribute)baseObject;
				// Settings are copied only when the name really changes, so re-selecting the same
				// property keeps manual edits.
				if (!a.PropertyName.Equals((string)aVal))
				{
					AlfaClass c = ms.FindClassByName(this.parentEntry.ClassName);
					if (c != null)
					{
						AlfaProperty p = c.GetProperty((string)aVal);
						if (p != null)
						{
							a.SetFromProperty(p);
						}
					}
				}
			}

			// aVal is parsed through its string form, so both an enum value and its name are
			// accepted. A value that does not parse leaves the members unchanged.
			if (md.Name.Equals("DataType"))
			{
				ADIF_DataType result;
				if (Enum.TryParse(aVal.ToString(), out result))
				{
					bool enableEditorButon = UpdateTextConvertionProps(md, result);
					// After a data-type change the output format is always disabled. It becomes
					// editable again only once a non-None input format is chosen (next block).
					SetMemberEnabled(eOutTextFormat, false);
					SetMemberEnabled(eInTextFormat, enableEditorButon);
				}
			}

			if (md.Name.Equals(eInTextFormat))
			{
				TextFormat result;
				if (Enum.TryParse(aVal.ToString(), out result))
				{
					// For example, input None disables the output member, while any other parsed
					// format enables it.
					if (result == TextFormat.None)
					{
						SetMemberEnabled(eOutTextFormat, false);
					}
					else
					{
						SetMemberEnabled(eOutTextFormat, true);
					}
				}
				
			}

			return base.ChangeMember(md, aVal);
		}


		/// <summary>
		/// Decides whether the input-format member may be edited for the given data type. It
		/// returns false at once when the bound property exists and has no rich text, and in that
		/// case the stored formats are left untouched. When the class or property cannot be found,
		/// only the data type decides. String returns true, and any other type clears both formats
		/// to None and returns false.
		/// </summary>
		public bool UpdateTextConvertionProps(AlfaMemberDescriptor md, ADIF_DataType result)
		{
			bool enableEditorButon = false;
			ADIF_Attribute a = (ADIF_Attribute)baseObject;

			AlfaClass c = ms.FindClassByName(this.parentEntry.ClassName);
			if (c != null)
			{
				AlfaProperty p = c.GetProperty(a.PropertyName);
				if (p != null && !p.HasRichText)
				{
					return enableEditorButon;
				}
			}

			if (result == ADIF_DataType.String)
			{
				enableEditorButon = true;
			}
			else
			{
				a.InputTextFormat = TextFormat.None;
				a.OutputTextFormat = TextFormat.None;
			}
			return enableEditorButon;
		}


		/// <summary>
		/// These three members get drop-down lists, and the next method makes each list exclusive.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "ToClass")
				return true;
			if (md.Name == "PropertyName")
				return true;
			if (md.Name == "Language")
				return true;

			return base.HasMemberCollection(md);
		}


		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "ToClass")
				return true;
			if (md.Name == "PropertyName")
				return true;
			if (md.Name == "Language")
				return true;

			return base.IsMemberCollectionExclusive(md);
		}


		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			// PropertyName choices need a parent entry with a non-empty ClassName. Otherwise, or
			// when no property qualifies, the base list is used.
			if (md.Name == "PropertyName" && parentEntry!=null && parentEntry.ClassName != "")
			{
				AlfaClass c = ms.FindClassByName(this.parentEntry.ClassName);
				if (c != null)
				{
					AlfaPropertyArray pa = c.GlobalProperties;
					AlfaStrArray names = new AlfaStrArray(pa.Count);
					for (int i = 0; i < pa.Count; i++)
					{
						AlfaProperty p = pa[i];
						// The two last-update bookkeeping properties are never offered, and only
						// simple, text or DateTime properties are. For example, with globals
						// {Code, LastUpdate, Notes(text), Items(collection)} the list is [Code,
						// Notes].
						if (!p.Name.Equals(AlfaInstance.LastUpdateProperty) && !p.Name.Equals(AlfaInstance.LastUpdateUserProperty))
						{
							if (p.IsSimple() || p.IsText() || p.Type == AlfaValueType.DateTime)
							{
								names.Add(p.Name);
							}
						}
					}
					names.Sort();
					if (names.Count > 0)
						return new TypeConverter.StandardValuesCollection(names);
				}
			}

			if (md.Name == "Language")
			{
				// Each data culture is stored as an integer identifier and turned into its culture
				// name through CultureInfo. The list is returned even when it is empty.
				AlfaIntArray lgs = ms.MultiCultureManager.DataCultures;
				AlfaStrArray res = new AlfaStrArray();
				for (int i = 0; i < lgs.Count; i++)
				{
					res.Add(new CultureInfo(lgs[i]).Name);
				}
				return new TypeConverter.StandardValuesCollection(res);
			}

			if (md.Name == "ToClass")
			{
				// 300 is only the initial capacity; every class with a table is added, and then
				// the names are sorted.
				AlfaStrArray aa = new AlfaStrArray(300);
				for (int i = 0; i < ms.Classes.Count; i++)
				{
					if (ms.Classes[i].HasTable)
						aa.Add(ms.Classes[i].Name);
				}

				aa.Sort();
				if (aa.Count > 0)
				{
					return new TypeConverter.StandardValuesCollection(aa);
				}
			}

			return base.GetMemberCollection(md);
		}
	}



	/// <summary>
	/// Grid descriptor for an attribute of an export entry. Its evaluation and indicator type
	/// members offer lists built from the evaluation types.
	/// </summary>
	public class ADIF_ExportAttributeDescriptor : AlfaObjDescriptor
	{
		private ADIF_Entry parentEntry;
		private EvaluationTypeArray evals;

		public ADIF_ExportAttributeDescriptor(IAlfaPropertyGrid aGrid, ADIF_Attribute anObject, ADIF_Entry aParentEntry) :
			base(aGrid, anObject, "ADIF Attribute Description", "ZendeLin.ADIF_ExportAttributeTemplate,ZendeLin", false, aParentEntry)
		{
			parentEntry = aParentEntry;
			// GenerateDoc is editable only in design mode and only for Excel-type exports.
			SetMemberEnabled("GenerateDoc", ((ADIF_ExportEntry)parentEntry).IsExcelType && IsDesign);

			if ((parentEntry is ADIF_ExportEntry))
			{
				ADIF_ExportEntry et = (ADIF_ExportEntry)(parentEntry);

				// The three XML-related members are editable only when the parent export writes
				// XML.
				SetMemberEnabled("DataType", et.ExportType == ADIF_ExportType.XML);
				SetMemberEnabled("XmlType", et.ExportType == ADIF_ExportType.XML);
				SetMemberEnabled("XmlTag", et.ExportType == ADIF_ExportType.XML);
			}
			// Evaluation types are loaded once per descriptor, so the lists reflect what existed
			// when the grid was opened.
			evals = EvaluationManager.GetAllEvaluationtypes(ms.Context);
		}

		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "IndicatorType" || md.Name == "EvaluationType")
				return true;

			return base.HasMemberCollection(md);
		}


		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			// The lists are exclusive only when IsDesignLight is true; otherwise they are offered
			// as suggestions.
			if (md.Name == "IndicatorType" || md.Name == "EvaluationType")
				return IsDesignLight;

			return base.IsMemberCollectionExclusive(md);
		}


		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			// Blank technical names are dropped and the rest are sorted. An empty string is then
			// put first so the selection can be cleared, e.g. {"B", " ", "A"} gives ["", "A",
			// "B"].
			if (md.Name == "EvaluationType")
			{
				AlfaStrArray names = new AlfaStrArray();
				for (int i = 0; i < evals.Count; i++)
				{
					if (!String.IsNullOrWhiteSpace(evals[i].TechName))
					{
						names.Add(evals[i].TechName);
					}
				}
				names.Sort();
				names.Insert(0, "");
				return new TypeConverter.StandardValuesCollection(names);
			}


			// Indicator choices depend on the attribute's current EvaluationType. An unknown or
			// empty evaluation type yields just [""], so EvaluationType must be set first.
			if (md.Name == "IndicatorType")
			{
				AlfaStrArray names = new AlfaStrArray();
				ADIF_Attribute a = this.BaseObject as ADIF_Attribute;
				EvaluationType eval = evals.FindByTechName(a.EvaluationType);
				if (eval != null)
				{
					for (int i = 0; i < eval.IndicatorTypes.Count; i++)
					{
						if (!String.IsNullOrWhiteSpace(eval.IndicatorTypes[i].TechName))
						{
							names.Add(eval.IndicatorTypes[i].TechName);
						}
					}
				}
				names.Sort();
				names.Insert(0, "");
				return new TypeConverter.StandardValuesCollection(names);
			}


			return base.GetMemberCollection(md);
		}
	}



	/// <summary>
	/// Template for ADIF_Role grid members. The second AlfaDMember argument is the member name the
	/// descriptors compare against, such as "DBColumn".
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class ADIF_RoleTemplate
	{
		[AlfaDMember("Class Name", "ClassName", EditInExpand = ExpandEditModes.All)]
		public string className;

		[AlfaDMember("Role Type Name", "Name", EditInExpand = ExpandEditModes.All)]
		public string name;

		[AlfaDMember("Database Column", "DBColumn", HasConverter=true, EditInExpand=ExpandEditModes.All)]
		public string DBColumn;
	}


	/// <summary>
	/// Grid descriptor for an ADIF_Role. Its DBColumn member must be picked from the parent entry's
	/// unbound attribute columns.
	/// </summary>
	public class ADIF_RoleDescriptor : AlfaObjDescriptor
	{
		private ADIF_Entry parentEntry;

		public ADIF_RoleDescriptor(IAlfaPropertyGrid aGrid, ADIF_Role anObject, ADIF_Entry aParentEntry) :
			base(aGrid, anObject, "ADIF Role Description", "ZendeLin.ADIF_RoleTemplate,ZendeLin", false, aParentEntry)
		{
			parentEntry = aParentEntry;
		}

		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "DBColumn")
				return true;


			return base.HasMemberCollection(md);
		}


		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "DBColumn")
				return true;


			return base.IsMemberCollectionExclusive(md);
		}

		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			// Only attributes with no PropertyName contribute their DBColumn, so these are columns
			// not mapped to a class property. An empty result falls back to the base list.
			if (md.Name == "DBColumn" && parentEntry!=null)
			{
				AlfaStrArray names = new AlfaStrArray();
				for (int i = 0; i < parentEntry.Attributes.Count; i++)
				{
					ADIF_Attribute p = parentEntry.Attributes[i];

					if (String.IsNullOrEmpty(p.PropertyName))
					{
						names.Add(p.DBColumn);
					}
				}

				names.Sort();
				if (names.Count > 0)
					return new TypeConverter.StandardValuesCollection(names);
			}

			return base.GetMemberCollection(md);
		}
	}


	/// <summary>
	/// Template for ADIF_Indicator grid members. The indicator and evaluation type members have
	/// converters so that the descriptor can offer lists for them.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class ADIF_IndicatorTemplate
	{
		[AlfaDMember("Indicator Type Technical Name", "IndicatorType", HasConverter = true, EditInExpand = ExpandEditModes.All)]
		public string name;

		[AlfaDMember("Evaluation Type Technical Name", "EvaluationType", HasConverter = true, EditInExpand = ExpandEditModes.All)]
		public string evalType;

		[AlfaDMember("Database Column", "DBColumn", HasConverter = true, EditInExpand = ExpandEditModes.All)]
		public string DBColumn;
	}


	/// <summary>
	/// Grid descriptor for an ADIF_Indicator. It combines the role's DBColumn list with the export
	/// attribute's evaluation and indicator lists.
	/// </summary>
	public class ADIF_IndicatorDescriptor : AlfaObjDescriptor
	{
		private ADIF_Entry parentEntry;
		private EvaluationTypeArray evals;

		public ADIF_IndicatorDescriptor(IAlfaPropertyGrid aGrid, ADIF_Indicator anObject, ADIF_Entry aParentEntry) :
			base(aGrid, anObject, "ADIF Indicator Description", "ZendeLin.ADIF_IndicatorTemplate,ZendeLin", false, aParentEntry)
		{
			parentEntry = aParentEntry;

			evals = EvaluationManager.GetAllEvaluationtypes(ms.Context);
		}

		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "DBColumn")
				return true;

			if (md.Name == "IndicatorType" || md.Name == "EvaluationType")
				return true;

			return base.HasMemberCollection(md);
		}


		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			// DBColumn must come from the list, while the two type members are exclusive only in
			// light design mode.
			if (md.Name == "DBColumn")
				return true;

			if (md.Name == "IndicatorType" || md.Name == "EvaluationType")
				return IsDesignLight;

			return base.IsMemberCollectionExclusive(md);
		}

		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "DBColumn" && parentEntry != null)
			{
				AlfaStrArray names = new AlfaStrArray();
				for (int i = 0; i < parentEntry.Attributes.Count; i++)
				{
					ADIF_Attribute p = parentEntry.Attributes[i];
					// Same filter as for roles: only columns of attributes without a bound
					// property are offered.
					if (String.IsNullOrEmpty(p.PropertyName))
					{
						names.Add(p.DBColumn);
					}
				}

				names.Sort();
				if (names.Count > 0)
					return new TypeConverter.StandardValuesCollection(names);
			}


			if (md.Name == "EvaluationType")
			{
				AlfaStrArray names = new AlfaStrArray();
				for (int i = 0; i < evals.Count; i++)
				{
					if (!String.IsNullOrWhiteSpace(evals[i].TechName))
					{
						names.Add(evals[i].TechName);
					}
				}
				names.Sort();
				names.Insert(0, "");
				return new TypeConverter.StandardValuesCollection(names);
			}


			// The indicator list follows the indicator's own EvaluationType, so it stays [""]
			// until a known evaluation type is chosen.
			if (md.Name == "IndicatorType")
			{
				AlfaStrArray names = new AlfaStrArray();
				ADIF_Indicator i = this.BaseObject as ADIF_Indicator;
				EvaluationType eval = evals.FindByTechName(i.EvaluationType);
				if (eval != null)
				{
					for (int j = 0; j < eval.IndicatorTypes.Count; j ++)
					{
						if (!String.IsNullOrWhiteSpace(eval.IndicatorTypes[j].TechName))
						{
							names.Add(eval.IndicatorTypes[j].TechName);
						}
					}
				}
				names.Sort();
				names.Insert(0, "");
				return new TypeConverter.StandardValuesCollection(names);
			}


			return base.GetMemberCollection(md);
		}
	}


	/// <summary>
	/// Template for ADIF_SqlCommand grid members. The "Stored Procedure" and "Xml" groups are shown
	/// or hidden by ADIF_SqlCommandDescriptor.EnableFields.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class ADIF_SqlCommandTemplate
	{
		[AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.All)]
		public string Name;

		[AlfaDMember("Comments", "Comments", EditInExpand = ExpandEditModes.All, DesignEditorType=AlfaPropGridEditorTypes.TextEditor)]
		public string comments;

		[AlfaDMember("Command Type", "CommandType", EditInExpand = ExpandEditModes.All)]
		public ADIF_SqlCommandType cmdType;

		[AlfaDMember("Apply To", "ApplyTo", EditInExpand = ExpandEditModes.All)]
		public ADIF_SqlCommandObject applyTo;

		[AlfaDMember("Ignore Errors", "IgnoreErrors", EditInExpand = ExpandEditModes.All)]
		public bool bIgnoreErrors;

		[AlfaDMember("Stored Procedure Parameter Name", "SpParamName", Group="Stored Procedure", EditInExpand = ExpandEditModes.All)]
		public string spParamName;

		[AlfaDMember("Stored Procedure Parameter Value", "SpParamValue", Group = "Stored Procedure", EditInExpand = ExpandEditModes.All)]
		public string spParamValue;


		/// <summary>
		/// Read-only execution time. EnableFields compares it with "OnActivate", "OnStart" and
		/// "OnComplete".
		/// </summary>
		[AlfaDMember("Execution Time", "Type", IsReadOnly = true)]
		public string Type;

		[AlfaDMember("Message", "Message", EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
		public string message;

		[AlfaDMember("Check Result Type", "ResultType", EditInExpand = ExpandEditModes.All)]
		public string ResultType;

		[AlfaDMember("Text", "Text", EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.None)]
		public string Text;


		// xml properties

		[AlfaDMember("Command Parameter Name", "ParamName", Group="Xml", EditInExpand = ExpandEditModes.All)]
		public string aParamName;

		[AlfaDMember("XML Tag Name", "XmlTagName", Group = "Xml", EditInExpand = ExpandEditModes.All)]
		public string xmlTagName;

		[AlfaDMember("Sequence XML Tag Name", "SequenceXmlTagName", Group = "Xml", EditInExpand = ExpandEditModes.All)]
		public string seqXmlTagName;

		[AlfaDMember("Write Empty Attribute Values", "WriteEmptyXmlAttributes", Group = "Xml", EditInExpand = ExpandEditModes.All)]
		public bool bFlag1;

		[AlfaDMember("Write Empty Element Values", "WriteEmptyXmlElements", Group = "Xml", EditInExpand = ExpandEditModes.All)]
		public bool bFlag2;

		/// <summary>
		/// Nested commands are edited through the collection editor, which the descriptor fills and
		/// reads back.
		/// </summary>
		[AlfaDMember("Sub-Commands", "SqlCommands", IsEditable=false,
			EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor,
			Description="Defines an ordered list of commands.")]
		public ADIF_SqlCommandArray subCommands;

		[AlfaDMember("Is Active", "IsActive", IsEditable = true,
			EditInExpand = ExpandEditModes.All,
			Description = "Defines if object is active.")]
		public bool bActive;
	}




	/// <summary>
	/// Grid descriptor for an ADIF_SqlCommand. Member visibility is set once, at construction, from
	/// the command type, the execution time and the kind of parent entry.
	/// </summary>
	public class ADIF_SqlCommandDescriptor : AlfaObjDescriptor
	{
		public ADIF_SqlCommandDescriptor(IAlfaPropertyGrid aGrid, ADIF_SqlCommand anObject, IAlfaDesignLightInfo aParent) :
			base(aGrid,anObject,"ADIF SqlCommand Description","ZendeLin.ADIF_SqlCommandTemplate,ZendeLin", false, aParent)
		{
			EnableFields();
		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			ADIF_SqlCommand c = (ADIF_SqlCommand)baseObject;
			if (md.Name.Equals("Name"))
			{
				// The new name goes through CheckName with a limit argument of 128 before the base
				// call handles the edit.
				QuanoLix.MMDesignUtils.CheckName((string)aVal, false, 128);
			}
			return base.ChangeMember(md, aVal);
		}

		/// <summary>
		/// Visibility rules: stored-procedure parameters show only for stored-procedure commands.
		/// OnActivate commands hide all XML members and sub-commands. ApplyTo shows for DB exports,
		/// and for OnStart/OnComplete commands of database import sets. XML members show only for
		/// XML exports.
		/// </summary>
		protected void EnableFields()
		{
			ADIF_SqlCommand c = (ADIF_SqlCommand)(this.BaseObject);

			SetMemberVisible("SpParamName", c.CommandType == ADIF_SqlCommandType.StoredProcedure);
			SetMemberVisible("SpParamValue", c.CommandType == ADIF_SqlCommandType.StoredProcedure);
			// The early return skips the ApplyTo logic and the grid refresh at the end.
			if (c.Type.Equals("OnActivate"))
			{
				SetMemberVisible("ParamName", false);
				SetMemberVisible("XmlTagName", false);
				SetMemberVisible("SequenceXmlTagName", false);
				SetMemberVisible("WriteEmptyXmlAttributes", false);
				SetMemberVisible("WriteEmptyXmlElements", false);
				SetMemberVisible("SqlCommands", false);
				return;
			}
			

			ADIF_Entry e = c.GetParentEntry();

			// ApplyTo is hidden first, so it stays hidden unless one of the two following cases
			// turns it on.
			SetMemberVisible("ApplyTo", false);
			if (e != null && e is ADIF_ExportEntry &&
				((ADIF_ExportEntry)e).ExportType == ADIF_ExportType.DB)
			{
				SetMemberVisible("ApplyTo", true);
			}

			if (e != null && e is ADIF_ImportEntry && ((ADIF_ImportEntry)e).ImportSet is ADIF_DatabaseImportSet)
			{
				if (c.Type.Equals("OnStart") || c.Type.Equals("OnComplete"))
				{
					SetMemberVisible("ApplyTo", true);
				}
			}


			// The six XML and sub-command members are switched together, so they are either all
			// visible or all hidden.
			if (e != null && e is ADIF_ExportEntry && ((ADIF_ExportEntry)e).ExportType == ADIF_ExportType.XML)
			{
				SetMemberVisible("ParamName", true);
				SetMemberVisible("XmlTagName", true);
				SetMemberVisible("SequenceXmlTagName", true);
				SetMemberVisible("WriteEmptyXmlAttributes", true);
				SetMemberVisible("WriteEmptyXmlElements", true);
				SetMemberVisible("SqlCommands", true);
			}
			else
			{
				SetMemberVisible("ParamName", false);
				SetMemberVisible("XmlTagName", false);
				SetMemberVisible("SequenceXmlTagName", false);
				SetMemberVisible("WriteEmptyXmlAttributes", false);
				SetMemberVisible("WriteEmptyXmlElements", false);
				SetMemberVisible("SqlCommands", false);
			}
			// The refresh runs only on the non-OnActivate path, after all visibility changes are
			// made.
			grid.Refresh();
		}
		/// <summary>
		/// For SqlCommands the editor gets a new ArrayList holding the same command objects, so
		/// adding or removing items does not change the command's own array. Any other property
		/// gets an empty list.
		/// </summary>
		public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			ADIF_SqlCommand se = (ADIF_SqlCommand)this.BaseObject;
			if (pd.Name == "SqlCommands")
			{
				ArrayList res = new ArrayList();
				for (int i = 0; i < se.SqlCommands.Count; i++)
				{
					res.Add(se.SqlCommands[i]);
				}
				return res;
			}
			return new ArrayList();
		}

		/// <summary>
		/// Builds a new command array in the order the editor returns. Each item is cast to
		/// ADIF_SqlCommand, so any other item type throws. Properties other than SqlCommands yield
		/// null.
		/// </summary>
		public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
			ADIF_SqlCommand se = (ADIF_SqlCommand)this.BaseObject;
			if (pd.Name == "SqlCommands")
			{
				ADIF_SqlCommandArray oAttr = new ADIF_SqlCommandArray();
				for (int i = 0; i < resArray.Count; i++)
				{
					oAttr.Add((ADIF_SqlCommand)resArray[i]);
				}
				return oAttr;
			}
			return null;
		}
	}

	/// <summary>
	/// Template for a command group, which shows only its read-only type and the editable list of
	/// sub-commands.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class ADIF_CommandGroupTemplate
	{
		[AlfaDMember("Type", "Type", IsReadOnly = true)]
		public string Type;

		[AlfaDMember("Sub-Commands", "SqlCommands", IsEditable = false,
			EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor,
			Description = "Defines an ordered list of commands.")]
		public ADIF_SqlCommandArray subCommands;
	}

}
