using System;
using System.Drawing;
using System.Xml;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	/// <summary>
	/// The rules of one combo box of the primary diagram report: the user picks one of them, and
	/// the view applies the picked rule of every group to the diagram. The group is stored as XML
	/// in the combo box's control definition (XmlDef), which also holds its name and caption.
	/// </summary>
	public class QueryRuleGroup : INameable, IAlfaXmlSerializable
	{
		public const string XMLTAG = "QueryRuleGroup";

		public string XmlElementTag { get { return XMLTAG; } }

		/// <summary>
		/// The colours SetDefColor gives, in turn, to the colour rules that have none.
		/// </summary>
		private static readonly Color[] defColors = new Color[] { Color.LightGreen, Color.LightSkyBlue, Color.Khaki, Color.Plum, Color.LightCoral, Color.PaleTurquoise, Color.Wheat, Color.Silver };

		private string name = "";
		private string caption = "";
		private QueryRuleArray rules = new QueryRuleArray();

		public QueryRuleGroup()
		{
		}

		public string Name
		{
			set { name = value; }
			get { return name; }
		}

		public string Caption
		{
			set { caption = value; }
			get { return caption; }
		}

		public QueryRuleArray Rules
		{
			get { return rules; }
		}

		/// <summary>
		/// Gives every colour rule without colours one of the default colours, the n-th colour
		/// rule of the group the n-th colour, so that the rules stay apart in diagram and legend.
		/// </summary>
		public void SetDefColor()
		{
			int n = 0;
			for (int i = 0; i < rules.Count; i++)
			{
				QueryRule rule = rules[i];
				if (rule.Type != QueryRuleType.Color)
				{
					continue;
				}
				if (rule.Target.Trim() == "")
				{
					rule.Target = ColorTranslator.ToHtml(defColors[n % defColors.Length]);
				}
				n++;
			}
		}

		/// <summary>
		/// The combo box's data: one row per rule, its name as the value and its translated name
		/// shown; with bAddEmpty an empty first row, which leaves the group unselected.
		/// </summary>
		public AlfaDataSet CreateDataSet(IAlfaContext aCntx, bool bAddEmpty)
		{
			AlfaDataSet ds = aCntx.CreateDataSet("", "");
			ds.AddColumn("Name", AlfaValueType.String);
			if (bAddEmpty)
			{
				ds.AddRow("");
			}
			for (int i = 0; i < rules.Count; i++)
			{
				ds.AddRow(rules[i].Name)[0].TranslatedDatum = Tr.TranslateMM(rules[i].Name);
			}
			return ds;
		}

		public string ToXmlString()
		{
			return XmlSerializableUtils.WriteXml(this);
		}

		public override string ToString()
		{
			if (caption != "")
			{
				return caption;
			}
			return name;
		}

		#region XML serialization

		/// <summary>
		/// Reads the QueryRule children in document order and stops on the group's end tag.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			rules.Clear();
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return;
			}
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == QueryRule.XMLTAG)
						{
							QueryRule rule = new QueryRule();
							rule.ReadXml(reader);
							rules.Add(rule);
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			((XmlWriter)xmlWriter).WriteStartElement(XMLTAG);
			for (int i = 0; i < rules.Count; i++)
			{
				rules[i].WriteXml(xmlWriter);
			}
			((XmlWriter)xmlWriter).WriteEndElement();
		}

		#endregion

		/// <summary>
		/// A combo box of the report's view as the designers edit it: its control definition and
		/// the rule group read from it.
		/// </summary>
		public class QueryGroupControl
		{
			private AlfaControlDef controlDef;
			private QueryRuleGroup ruleGroup = new QueryRuleGroup();

			public QueryGroupControl(AlfaControlDef aControlDef)
			{
				controlDef = aControlDef;
			}

			public AlfaControlDef ControlDef
			{
				get { return controlDef; }
			}

			public QueryRuleGroup RuleGroup
			{
				get { return ruleGroup; }
			}

			public string Name
			{
				set { ruleGroup.Name = value; }
				get { return ruleGroup.Name; }
			}

			public string Caption
			{
				set { ruleGroup.Caption = value; }
				get { return ruleGroup.Caption; }
			}

			public QueryRuleArray Rules
			{
				get { return ruleGroup.Rules; }
			}

			/// <summary>
			/// Reads the group from the control definition: its rules from XmlDef, its name and
			/// caption from the control.
			/// </summary>
			public void Read()
			{
				ruleGroup = new QueryRuleGroup();
				ruleGroup.ReadXml(controlDef.XmlDef);
				ruleGroup.Name = controlDef.Name;
				ruleGroup.Caption = controlDef.Caption;
			}

			public override string ToString()
			{
				return ruleGroup.ToString();
			}
		}
	}
}
