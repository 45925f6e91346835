/*
 * Defines a wizard: window size, captions, button and display flags, a tree of steps, handler
 * methods, secondary views and optional dynamic code. ReadXml loads the scalar settings from
 * attributes, raises the size to fixed minimums and then reads the child elements; WriteXml emits
 * the same attributes followed by children in a fixed order. GetAllSteps flattens the step tree
 * and is used for enabled-step filtering, lookup by name, unique step names and query scanning.
 * NumerateSteps gives top-level steps level IDs and every flattened step a sequential number.
 * AlfaWizardDefArray is a list with lookup by name and by reference.
 */
using System;
using System.Xml;
using Newtonsoft.Json;

namespace QuanoLix;

public class AlfaWizardDef : AlfaObjectDef, System.IComparable, IIxviDexInfo, IAlfaXmlSerializable,
	IAlfaQueryScan, IAlfaDynamicCodeOwner
{
	public const string XMLTAG = "AlfaWizard";

	[JsonIgnore]
	public override string XmlElementTag => XMLTAG;

	protected string guid = "";
	/// <summary>
	/// The defaults of 700 and 800 are below the minimums ReadXml enforces (825 wide, 740 high), so
	/// only an instance that is never read from XML keeps them.
	/// </summary>
	protected int height = 700;
	protected int width = 800;
	protected string formatStr = "";
	protected string caption = "";
	protected string group = "";
	protected string comment = "";
	protected string className = "";
	protected string exitButtonName = "EXIT";
	protected string assemblyName = "";
	protected string assemblyClass = "";
	protected AlfaWizardStepArray steps = new AlfaWizardStepArray();
	protected AlfaMethodArray methods = new AlfaMethodArray();
	protected bool bDoCheckOnBack = false;
	protected IxviDexInfo techInfo = new IxviDexInfo(true, true);
	protected bool bShowSteps = true;
	protected bool bShowCommentsPanel = true;
	protected bool bCheckRights = true;
	protected bool bHasBackButton = true;
	protected bool bHasResetButton = true;
	protected AlfaWizardType type = AlfaWizardType.Straight;
	protected string decisionTreeName = "";
	protected string automatedHelpIndex = "";

	public bool DoCheckInTransaction { get; set; }

	private System.Collections.Generic.List<SecondaryViewDef> secondaryViews =
		new System.Collections.Generic.List<SecondaryViewDef>();

	public System.Collections.Generic.List<SecondaryViewDef> SecondaryViews => secondaryViews;

	/// <summary>
	/// Null until it is assigned or an AlfaDynamicCodeInfo element is read; DynamicCodeSource
	/// guards against null.
	/// </summary>
	[JsonProperty]
	protected AlfaDynamicCodeInfo codeInfo;

	public AlfaWizardDef()
	{
	}

	public AlfaWizardDef(AlfaWizardDef anObj)
	{
		XmlSerializableUtils.Copy(anObj, XMLTAG, this);
	}

	/// <summary>
	/// Casts anObj, so any other type throws InvalidCastException, and a null argument throws when
	/// its name is read. Wizards are ordered by name with string.CompareTo.
	/// </summary>
	public int CompareTo(object anObj)
	{
		var obj = (AlfaWizardDef)anObj;
		return name.CompareTo(obj.name);
	}

	public AlfaWizardType Type
	{
		get => type;
		set => type = value;
	}

	public int Width
	{
		get => width;
		set => width = value;
	}

	public int Height
	{
		get => height;
		set => height = value;
	}

	public IxviDexInfo TechInfo
	{
		get => techInfo;
		set => techInfo = value;
	}

	public string ClassName
	{
		get => className;
		set => className = value;
	}

	public string DecisionTreeName
	{
		get => decisionTreeName;
		set => decisionTreeName = value;
	}

	public string AutomatedHelpIndex
	{
		get => automatedHelpIndex;
		set => automatedHelpIndex = value;
	}

	public string ExitButtonName
	{
		get => exitButtonName;
		set => exitButtonName = value;
	}

	public string AssemblyName
	{
		get => assemblyName;
		set => assemblyName = value;
	}

	public string AssemblyClass
	{
		get => assemblyClass;
		set => assemblyClass = value;
	}

	[JsonIgnore]
	public string DynamicCodeSource
	{
		get => codeInfo != null ? codeInfo.SourceCode : "";
		// When codeInfo is null the value is dropped, so DynamicCode must be set before the source
		// can be stored.
		set
		{
			if (codeInfo != null)
			{
				codeInfo.SourceCode = value;
			}
		}
	}

	[JsonIgnore]
	public AlfaDynamicCodeInfo DynamicCode
	{
		get => codeInfo;
		set => codeInfo = value;
	}

	/// <summary>
	/// Returns iniName unchanged when no secondary view has that name. Otherwise it appends "_" and
	/// the first free number: if "Main" is taken, it tries "Main_1", then "Main_2", and so on. An
	/// empty or null iniName starts from "SV_" plus the wizard name plus "_", so the first
	/// candidate is "SV_&lt;name&gt;_1".
	/// </summary>
	public string GetUniqueSecondaryViewName(string iniName)
	{
		bool Find(SecondaryViewDef a)
		{
			return a.Name == iniName;
		}

		if (!string.IsNullOrEmpty(iniName))
		{
			// The local Find reads iniName when it is called, and this call happens before iniName
			// is changed.
			if (secondaryViews.Find(Find) == null)
			{
				return iniName;
			}
			iniName = iniName + "_";
		}
		else
		{
			iniName = "SV_" + name + "_";
		}
		var z = 1;
		string aName;
		do
		{
			// The post-increment makes the first suffix 1.
			aName = iniName + z++;
		} while (secondaryViews.Find(a => a.Name == aName) != null);
		return aName;
	}

	/// <summary>
	/// Builds the starter source for a handler class with empty OnEnter, OnExit,
	/// OnCheckPrecondition and OnGetStepBaseRef methods. Its OnExitStep returns null and wraps any
	/// exception in a SystemError wizard message.
	/// </summary>
	public string GetDynamicCodeTemplate()
	{
		var sb = new System.Text.StringBuilder();
		sb.AppendLine("using System;");
		sb.AppendLine("using QuanoLix;");
		sb.AppendLine("using AlfaCore;");
		sb.AppendLine("using PrideRen;");
		sb.AppendLine("using BellaTra;");
		sb.AppendLine("");
		sb.AppendLine("[AlfaClassAttribute(\"WizardHandler\")]");
		sb.AppendLine("public class WizardHandler : AlfaExecutable");
		sb.AppendLine("{");
		sb.AppendLine("");
		sb.AppendLine("\t[AlfaMethodAttribute(\"WizardHandler\", \"OnEnter\")]");
		sb.AppendLine("\tpublic void OnEnter(AlfaWizard aWizard)");
		sb.AppendLine("\t{");
		sb.AppendLine("\t}");
		sb.AppendLine("");
		sb.AppendLine("\t[AlfaMethodAttribute(\"WizardHandler\", \"OnExit\")]");
		sb.AppendLine("\tpublic void OnExit(AlfaWizard aWizard, bool bRes)");
		sb.AppendLine("\t{");
		sb.AppendLine("\t}");
		sb.AppendLine("");
		sb.AppendLine("\t[AlfaMethodAttribute(\"WizardHandler\", \"OnCheckPrecondition\")]");
		sb.AppendLine("\tpublic void OnCheckPrecondition(AlfaWizard aWizard, AlfaWizardStep aStep, AlfaWizardCondition aCond)");
		sb.AppendLine("\t{");
		sb.AppendLine("\t}");
		sb.AppendLine("");
		sb.AppendLine("\t[AlfaMethodAttribute(\"WizardHandler\", \"OnGetStepBaseRef\")]");
		sb.AppendLine("\tpublic void OnGetStepBaseRef(AlfaWizard aWizard, AlfaWizardStep aStep)");
		sb.AppendLine("\t{");
		sb.AppendLine("\t}");
		sb.AppendLine("");
		sb.AppendLine("\t[AlfaMethodAttribute(\"WizardHandler\", \"OnExitStep\")]");
		sb.AppendLine("\tpublic AlfaWizardMessage OnExitStep(AlfaWizard aWizard, AlfaWizardStep aStep, AlfaWizardOperation anOper)");
		sb.AppendLine("\t{");
		sb.AppendLine("\t\ttry {");
		sb.AppendLine("\t\t\treturn null;");
		sb.AppendLine("\t\t}");
		sb.AppendLine("\t\tcatch ( Exception ex) {");
		sb.AppendLine("\t\t\treturn new AlfaWizardMessage(ex.Message, AlfaWizardCheckType.SystemError);");
		sb.AppendLine("\t\t}");
		sb.AppendLine("\t}");
		sb.AppendLine("}");
		return sb.ToString();
	}

	// $$$ ---   accessors --------------------------------------------
	public AlfaMethodArray Methods => methods;

	public override string ToString()
	{
		return name;
	}

	public string FormatString
	{
		get => formatStr;
		set => formatStr = value;
	}

	public string Comment
	{
		get => comment;
		set => comment = value;
	}

	public string Group
	{
		get => group;
		set => group = value;
	}

	public string Caption
	{
		get => caption;
		set => caption = value;
	}

	public AlfaWizardStepArray Steps
	{
		get => steps;
		set => steps = value;
	}

	public bool DoCheckOnBack
	{
		get => bDoCheckOnBack;
		set => bDoCheckOnBack = value;
	}

	public bool ShowCommentsPanel
	{
		get => bShowCommentsPanel;
		set => bShowCommentsPanel = value;
	}

	public bool ShowSteps
	{
		get => bShowSteps;
		set => bShowSteps = value;
	}

	public string Guid
	{
		get => guid;
		set => guid = value;
	}

	public bool CheckRights
	{
		get => bCheckRights;
		set => bCheckRights = value;
	}

	public bool HasBackButton
	{
		get => bHasBackButton;
		set => bHasBackButton = value;
	}

	public bool HasResetButton
	{
		get => bHasResetButton;
		set => bHasResetButton = value;
	}

	public void AddStep(AlfaWizardStep aStep)
	{
		aStep.Parent = null;    // this is necessary because object may have been assigned to another wizard prior to addition
		// Adds the step only when IndexOfObject does not already find it, so a step is held at
		// most once. Parent is cleared even when the step is already present.
		if (steps.IndexOfObject(aStep) == -1)
		{
			steps.Add(aStep);
		}
	}

	public void RemoveStep(AlfaWizardStep aStep)
	{
		// Parent is cleared whether or not the step was in the list.
		steps.RemoveObject(aStep);
		aStep.Parent = null;
	}

	/// <summary>
	/// Keeps the order of GetAllSteps and includes only steps whose IsEnabled is true.
	/// </summary>
	public AlfaWizardStepArray GetEnabledSteps()
	{
		var enabledSteps = new AlfaWizardStepArray();
		var allSteps = GetAllSteps();
		for (var i = 0; i < allSteps.Count; i++)
		{
			if (allSteps[i].IsEnabled)
			{
				enabledSteps.Add(allSteps[i]);
			}
		}
		return enabledSteps;
	}

	public void ChangeTechInfo()
	{
		techInfo.ChangeTechInfo();
	}

	public AlfaMethod FindMethodByType(string aMethodType)
	{
		// Returns null when methods is null.
		return methods?.FindByType(aMethodType);
	}

	public override void ReadXml(System.Xml.XmlReader reader)
	{
		// Attributes are matched by exact name, and unknown ones are ignored. Type is parsed
		// without regard to case and throws ArgumentException for names the enum does not define.
		// Width, Height and the boolean flags throw FormatException on malformed text.
		for (var i = 0; i < reader.AttributeCount; i++)
		{
			reader.MoveToAttribute(i);

			if (reader.Name == "Guid")
			{
				guid = reader.Value;
			}
			else if (reader.Name.Equals("Type"))
			{
				type = (AlfaWizardType)Enum.Parse(typeof(AlfaWizardType), reader.Value, true);
			}
			else if (reader.Name == "ClassName")
			{
				className = reader.Value;
			}
			else if (reader.Name == "ExitButtonName")
			{
				exitButtonName = reader.Value;
			}
			else if (reader.Name == "Name")
			{
				name = reader.Value;
			}
			else if (reader.Name == "FormatString")
			{
				formatStr = reader.Value;
			}
			else if (reader.Name == "Caption")
			{
				caption = reader.Value;
			}
			else if (reader.Name == "XmlDef")
			{
				xmlDef = reader.Value;
			}
			else if (reader.Name == "Group")
			{
				group = reader.Value;
			}
			else if (reader.Name == "Comment")
			{
				comment = reader.Value;
			}
			else if (reader.Name == "TechComment")
			{
				techComment = reader.Value;
			}
			else if (reader.Name == "Accessibility")
			{
				accessibility = AccessibilityUtils.Parse(reader.Value);
			}
			else if (reader.Name == "Visibility")
			{
				visibility = VisibilityUtils.Parse(reader.Value);
			}
			else if (reader.Name == "AssemblyName")
			{
				assemblyName = reader.Value;
			}
			else if (reader.Name == "AssemblyClass")
			{
				assemblyClass = reader.Value;
			}
			else if (reader.Name == "Width")
			{
				width = XmlConvert.ToInt32(reader.Value);
			}
			else if (reader.Name == "Height")
			{
				height = XmlConvert.ToInt32(reader.Value);
			}
			else if (reader.Name == "DoCheckOnBack")
			{
				bDoCheckOnBack = XmlConvert.ToBoolean(reader.Value);
			}
			else if (reader.Name == "ShowSteps")
			{
				bShowSteps = XmlConvert.ToBoolean(reader.Value);
			}
			else if (reader.Name == "ShowCommentsPanel")
			{
				bShowCommentsPanel = XmlConvert.ToBoolean(reader.Value);
			}
			else if (reader.Name == "CheckRights")
			{
				bCheckRights = XmlConvert.ToBoolean(reader.Value);
			}
			else if (reader.Name == "HasBackButton")
			{
				bHasBackButton = XmlConvert.ToBoolean(reader.Value);
			}
			else if (reader.Name == "HasResetButton")
			{
				bHasResetButton = XmlConvert.ToBoolean(reader.Value);
			}
			else if (reader.Name == "DecisionTreeName")
			{
				decisionTreeName = reader.Value;
			}
			else if (reader.Name == "AutomatedHelpIndex")
			{
				automatedHelpIndex = reader.Value;
			}
			else if (reader.Name == "DoCheckInTransaction")
			{
				// Unlike the other flags, this goes through XmlSerializableUtils.GetBoolean with
				// false as the default.
				DoCheckInTransaction = XmlSerializableUtils.GetBoolean(reader, "DoCheckInTransaction", false);
			}
		}

		// Enforces a minimum size: a stored width of 800 becomes 825, and 900 stays 900. Smaller
		// stored values are therefore not kept after a read.
		width = Math.Max(825, width);
		height = Math.Max(740, height);

		// Moves back from the last attribute to the element, so IsEmptyElement and Read act on the
		// wizard element itself.
		reader.MoveToElement();

		// Steps, methods and secondary views are cleared only when the element has children. An
		// empty element keeps the existing steps, methods and secondary views.
		if (reader.IsEmptyElement)
		{
			return;
		}
		steps.Clear();
		methods.Clear();
		secondaryViews.Clear();

		if (!reader.IsEmptyElement)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					// Returns at the first end tag of any name, so each child's ReadXml must
					// consume everything through its own end tag.
					case System.Xml.XmlNodeType.EndElement:
						return;
					case System.Xml.XmlNodeType.Element:
						{
							// Methods ?
							if (reader.Name == "AlfaMethod")
							{
								if (methods == null)
								{
									methods = new AlfaMethodArray();
								}
								var meth = new AlfaMethod();
								meth.ReadXml(reader);
								methods.Add(meth);
							}
							else if (reader.Name == "IxviDexInfo")
							{
								// Reads into the existing techInfo rather than replacing it.
								techInfo.ReadXml(reader);
							}
							// view ?
							else if (reader.Name == "AlfaWizardView" ||
								reader.Name == "AlfaWizardStep")
							{
								// Elements named AlfaWizardView and AlfaWizardStep are both read
								// as steps; each step is then written back by its own WriteXml.
								var ws = new AlfaWizardStep();
								ws.ReadXml(reader);
								steps.Add(ws);
							}
							else if (reader.Name.Equals("AlfaDynamicCodeInfo"))
							{
								codeInfo = new AlfaDynamicCodeInfo();
								codeInfo.ReadXml(reader);
							}
							else if (reader.Name == "SecondaryViewDef")
							{
								// Each secondary view gets this wizard as its owner.
								var sv = new SecondaryViewDef(this);
								sv.ReadXml(reader);
								secondaryViews.Add(sv);
							}
							break;
						}
				}
			}
		}
	}

	public override void WriteXml(AlfaXmlWriter xmlWriter)
	{
		// All attributes must be written before the first child element, which is why techInfo,
		// methods, steps, secondary views and code come last, in that order.
		xmlWriter.WriteStartElement(XMLTAG);
		xmlWriter.WriteAttributeString("Type", Enum.GetName(typeof(AlfaWizardType), type));

		if (guid != "")
		{
			xmlWriter.WriteAttributeString("Guid", guid);
		}
		if (assemblyName != "")
		{
			xmlWriter.WriteAttributeString("AssemblyName", assemblyName);
		}
		// AssemblyClass is written whenever it is not null, even when it is empty, while
		// AssemblyName is written only when it is non-empty.
		if (assemblyClass != null)
		{
			xmlWriter.WriteAttributeString("AssemblyClass", assemblyClass);
		}
		xmlWriter.WriteAttributeString("Width", XmlConvert.ToString(width));
		xmlWriter.WriteAttributeString("Height", XmlConvert.ToString(height));
		xmlWriter.WriteAttributeString("DoCheckOnBack", XmlConvert.ToString(bDoCheckOnBack));
		xmlWriter.WriteAttributeString("ShowSteps", XmlConvert.ToString(bShowSteps));
		xmlWriter.WriteAttributeString("ShowCommentsPanel", XmlConvert.ToString(bShowCommentsPanel));
		xmlWriter.WriteAttributeString("CheckRights", XmlConvert.ToString(bCheckRights));
		xmlWriter.WriteAttributeString("HasBackButton", XmlConvert.ToString(bHasBackButton));
		xmlWriter.WriteAttributeString("HasResetButton", XmlConvert.ToString(bHasResetButton));
		xmlWriter.WriteAttributeString("ClassName", className);
		xmlWriter.WriteAttributeString("Name", name);
		xmlWriter.WriteAttributeString("ExitButtonName", exitButtonName);
		xmlWriter.WriteAttributeString("FormatString", formatStr);
		xmlWriter.WriteAttributeString("Caption", caption);
		xmlWriter.WriteAttributeString("Group", group);
		xmlWriter.WriteAttributeString("XmlDef", xmlDef);
		if (comment != "")
		{
			xmlWriter.WriteAttributeString("Comment", comment);
		}
		if (techComment != "")
		{
			xmlWriter.WriteAttributeString("TechComment", techComment);
		}
		if (decisionTreeName != "")
		{
			xmlWriter.WriteAttributeString("DecisionTreeName", decisionTreeName);
		}
		if (automatedHelpIndex != "")
		{
			xmlWriter.WriteAttributeString("AutomatedHelpIndex", automatedHelpIndex);
		}
		xmlWriter.WriteAttributeString("DoCheckInTransaction", XmlConvert.ToString(DoCheckInTransaction));
		xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
		xmlWriter.WriteAttributeString("Visibility", visibility.ToString());

		techInfo.WriteXml(xmlWriter);
		for (var i = 0; i < methods.Count; i++)
		{
			methods[i].WriteXml(xmlWriter);
		}
		// steps
		for (var i = 0; i < steps.Count; i++)
		{
			steps[i].WriteXml(xmlWriter);
		}
		// secondary views
		for (var i = 0; i < secondaryViews.Count; i++)
		{
			secondaryViews[i].WriteXml(xmlWriter);
		}
		// Code info is written only when it has non-empty source, so a codeInfo without source is
		// not kept across a write and a read.
		if (codeInfo is { SourceCode: { } } && !string.IsNullOrEmpty(codeInfo.SourceCode))
		{
			codeInfo.WriteXml(xmlWriter);
		}
		xmlWriter.WriteEndElement();
	}

	public override bool ShouldSerializeName() { return true; }
	public override bool ShouldSerializeTechComment() { return true; }
	public override bool ShouldSerializeAccessibility() { return true; }
	public override bool ShouldSerializeVisibility() { return true; }
	public override bool ShouldSerializeXmlDef() { return true; }
	public override bool ShouldDeserializeName() { return true; }
	public override bool ShouldDeserializeTechComment() { return true; }
	public override bool ShouldDeserializeAccessibility() { return true; }
	public override bool ShouldDeserializeVisibility() { return true; }
	public override bool ShouldDeserializeXmlDef() { return true; }

	/// <summary>
	/// The tag is the name followed directly by the group: name "W" and group "G" give "WG".
	/// CompareTag reports whether that combination is unchanged since SetTag.
	/// </summary>
	public override void SetTag()
	{
		tag = name + group;
	}
	public override bool CompareTag()
	{
		return tag == name + group;
	}

	/// <summary>
	/// Builds a new array on each call by concatenating each top-level step's GetAllChildren result
	/// in step order.
	/// </summary>
	public AlfaWizardStepArray GetAllSteps()
	{
		var result = new AlfaWizardStepArray();
		for (var i = 0; i < steps.Count; i++)
		{
			var cls = steps[i].GetAllChildren();
			for (var j = 0; j < cls.Count; j++)
			{
				result.Add(cls[j]);
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the first flattened step whose name matches exactly, case included, or null.
	/// </summary>
	public AlfaWizardStep FindStepByName(string aName)
	{
		var allSteps = GetAllSteps();
		for (var i = 0; i < allSteps.Count; i++)
		{
			if (allSteps[i].Name == aName)
			{
				return allSteps[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Tries "Step_1" through "Step_100" and returns the first one unused. If all 100 are taken it
	/// returns plain "Step", which is not checked.
	/// </summary>
	public string GetUniqueStepName()
	{
		var allSteps = GetAllSteps();
		const string stepName = "Step";
		for (var i = 0; i < 100; i++)
		{
			var sn = stepName + "_" + (i + 1);
			var s = allSteps.FindByName(sn);
			if (s == null)
			{
				return sn;
			}
		}
		return stepName;
	}

	/// <summary>
	/// Gives top-level steps the level IDs "1", "2" and so on while collecting every step's
	/// children into one list. It then numbers that whole list from zero, so the numbers run on
	/// across top-level steps instead of restarting for each.
	/// </summary>
	public void NumerateSteps()
	{
		var cls = new AlfaWizardStepArray();

		for (var i = 0; i < steps.Count; i++)
		{
			steps[i].GetAllChildren(cls);
			steps[i].SetLevelId((i + 1).ToString());
		}
		for (var i = 0; i < cls.Count; i++)
		{
			cls[i].Number = i;
		}
	}

	/// <summary>
	/// Returns an info node named after the wizard, with one child for each flattened step whose
	/// own scan result is not null or empty.
	/// </summary>
	public QueryInfoObject ScanForQueries()
	{
		var inf = new QueryInfoObject();
		inf.Name = name;
		inf.Caption = caption;
		inf.Owner = this;
		var allSteps = GetAllSteps();
		for (var i = 0; i < allSteps.Count; i++)
		{
			var result = allSteps[i].ScanForQueries();
			if (!QueryInfoObject.IsNullOrEmpty(result))
			{
				inf.AddChildInfo(result);
			}
		}
		return inf;
	}
}

public class AlfaWizardDefArray : System.Collections.Generic.List<AlfaWizardDef>
{
	/// <summary>
	/// The default capacity is 4.
	/// </summary>
	public AlfaWizardDefArray() : base(4) { }
	public AlfaWizardDefArray(int aSize) : base(aSize) { }

	public AlfaWizardDef FindByName(string aName)
	{
		// Name matching here ignores case and uses ordinal comparison, unlike FindStepByName; the
		// first match is returned.
		return base.Find(wiz => wiz.Name.Equals(aName, StringComparison.OrdinalIgnoreCase));
	}

	public AlfaWizardDef FindByReference(AlfaReference aRef)
	{
		// Returns the first wizard whose Reference equals aRef, or null.
		return base.Find(wiz => wiz.Reference.Equals(aRef));
	}
}
