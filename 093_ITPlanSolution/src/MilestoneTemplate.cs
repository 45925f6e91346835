/*
 * Describes milestone templates loaded from XML. A template carries a list of milestone
 * definitions and a list of color definitions. Its ReadXml reads the template's own attributes,
 * then hands each MilestoneDef or MilestoneColorDef child element to that class's ReadXml.
 * FindColor picks the first color definition whose completion flag and inclusive day range fit a
 * given day difference. The list classes add Adjoin, which appends only names not already present,
 * and the comparer orders Gantt items by the Priority of the MilestoneDef stored in their Tag.
 */
using System;
using System.Drawing;
using System.Xml;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	public class MilestoneTemplate
	{
		private string name = "";
		private string caption = "";
		private string description = "";
		private MilestoneDurationType durationType = MilestoneDurationType.Days;
		private MilestoneDefArray milestones = new MilestoneDefArray();
		private MilestoneColorDefArray colorDefs = new MilestoneColorDefArray();
		
		/// <summary>
		/// Defaults to true and keeps that value when the AllowAdHocExtension attribute is missing
		/// or is not a valid xs:boolean.
		/// </summary>
		private bool allowAdHocExtension = true;
		public bool AllowAdHocExtension { get { return allowAdHocExtension; } set { allowAdHocExtension = value; } }


		public MilestoneTemplate()
		{
		}
		public MilestoneTemplate(string aName)
		{
			name = aName;
		}
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		/// <summary>
		/// An empty caption falls back to Name, so a template named "Design" with no Caption
		/// attribute shows "Design"; setting Caption back to an empty string restores the fallback.
		/// </summary>
		public string Caption
		{
			get 
			{
				if(caption != "")
					return caption;
				return name;
			}
			set 
			{ 
				caption = value; 
			}
		}
		public string Description
		{
			get { return description; }
			set { description = value; }
		}
		public MilestoneDurationType DurationType
		{
			get { return durationType; }
			set { durationType = value; }
		}
		public MilestoneDefArray Milestones 
		{
			get { return milestones; }
		}
		public MilestoneColorDefArray ColorDefs
		{
			get { return colorDefs; }
		}
		/// <summary>
		/// Linear, case-sensitive scan that returns the first definition with the given name, or
		/// null when none matches.
		/// </summary>
		public MilestoneDef FindMilestone(string aName)
		{
			for(int i=0; i<milestones.Count; i++)
			{
				MilestoneDef def = milestones[i];
				if(def.Name == aName)
					return def;
			}
			return null;
		}
		/// <summary>
		/// List order breaks ties. The first definition whose Completed equals bCompleted and whose
		/// range contains the difference wins, so with open-milestone ranges [-5,0] and then
		/// [0,10], a difference of 0 picks the first. Returns null if no definition fits.
		/// </summary>
		public MilestoneColorDef FindColor(int aDaysDifference, bool bCompleted)
		{
			for(int i=0; i<colorDefs.Count; i++)
			{
				MilestoneColorDef def = colorDefs[i];
				if(def.Completed == bCompleted && def.Contains(aDaysDifference))
					return def;
			}
			return null;
		}
		/// <summary>
		/// Expects the reader on the template's start element. Attributes are read by index,
		/// unknown names are ignored, and a value that fails to parse leaves the field's previous
		/// value in place.
		/// </summary>
		public void ReadXml(XmlTextReader reader)
		{
			for(int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if(reader.Name == "Name") name = reader.Value;
				else if(reader.Name == "Caption") caption = reader.Value; 
				else if(reader.Name == "Description") description = reader.Value;
				else if(reader.Name == "DurationType")
				{
					try
					{
                        // Enum.Parse here is case-sensitive and also accepts numeric strings; an
                        // exception is swallowed, so durationType keeps its prior value.
                        durationType = (MilestoneDurationType)Enum.Parse(typeof(MilestoneDurationType), reader.Value);

                    }
					catch
					{
					}
				}
				else if (reader.Name == "AllowAdHocExtension")
				{
					try
					{
						AllowAdHocExtension = XmlConvert.ToBoolean(reader.Value);
					}
					catch
					{
					}
				}
			}
			
			// Returns from the attribute list to the element so IsEmptyElement reports on the
			// element itself. An empty element has no end tag, so reading on would consume nodes
			// that follow it.
			reader.MoveToElement();
			if (reader.IsEmptyElement) 
				return;
			// Each child's ReadXml consumes that child up to its own end tag, so the first
			// EndElement seen here ends the loop and leaves the reader on it.
			while (reader.Read()) 
			{
				switch (reader.NodeType) 
				{
					case XmlNodeType.Element:
					{
						if(reader.Name == "MilestoneDef")
						{
							MilestoneDef def = new MilestoneDef();
							def.ReadXml(reader);
							milestones.Add(def);
						}
						else if(reader.Name == "MilestoneColorDef")
						{
							MilestoneColorDef def = new MilestoneColorDef();
							def.ReadXml(reader);
							colorDefs.Add(def);
						}
						break;
					}
					case XmlNodeType.EndElement: 
					{
						return;
					}
				}
			}
		}
	}
	public class MilestoneTemplateArray : System.Collections.Generic.List<MilestoneTemplate>
	{
		public MilestoneTemplateArray() : base() {}
		public MilestoneTemplateArray(int aSize) : base(aSize){ }
		/// <summary>
		/// Keeps the first template with a given Name. A later template with the same Name is
		/// dropped without error, and names are compared ordinally and case-sensitively.
		/// </summary>
		public void Adjoin(MilestoneTemplate aTemplate)
		{
			bool bFound = false;
			for(int i=0; i<Count; i++)
			{
				if(aTemplate.Name == this[i].Name)
				{
					bFound = true;
					break;
				}
			}
			if(!bFound)
				Add(aTemplate);
		}
	}
	public class MilestoneColorDefArray : System.Collections.Generic.List<MilestoneColorDef>
	{
		public MilestoneColorDefArray() : base() {}
		public MilestoneColorDefArray(int aSize) : base(aSize){ }
	}
	public class MilestoneDefArray : System.Collections.Generic.List<MilestoneDef>
	{
		public MilestoneDefArray() : base(2) {}
		public MilestoneDefArray(int aSize) : base(aSize){ }
		/// <summary>
		/// Same rule as the template list: a definition whose Name already occurs is ignored, and
		/// the scan is linear in Count.
		/// </summary>
		public void Adjoin(MilestoneDef aDef)
		{
			bool bFound = false;
			for(int i=0; i<Count; i++)
			{
				if(aDef.Name == this[i].Name)
				{
					bFound = true;
					break;
				}
			}
			if(!bFound)
				Add(aDef);
		}
	}
	public class MilestoneDef
	{
		private string name = "";
		private string caption = "";
		private string shortName = "";
		private string description = "";
		/// <summary>
		/// Priority and duration both default to 1 and keep that value when the Priority or
		/// Duration attribute is absent or is not a valid xs:int.
		/// </summary>
		private int priority = 1;
		private int duration = 1;
		public MilestoneDef()
		{
		}
		public MilestoneDef(string aName)
		{
			name = aName;
		}
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		public string Caption
		{
			get 
			{
				if(caption != "")
					return caption;
				return name;
			}
			set 
			{ 
				caption = value; 
			}
		}
		public string ShortName
		{
			get { return shortName; }
			set { shortName = value; }
		}
		public string Description
		{
			get { return description; }
			set { description = value; }
		}
		public int Priority
		{
			get { return priority; }
			set { priority = value; }
		}
		public int Duration
		{
			get { return duration; }
			set { duration = value; }
		}
		/// <summary>
		/// Follows the same attribute-then-skip pattern as the template. Child content is not
		/// interpreted, and reading stops at the first end tag after the start element.
		/// </summary>
		public void ReadXml(XmlTextReader reader)
		{
			for(int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if(reader.Name == "Name") name = reader.Value;
				else if(reader.Name == "Caption") caption = reader.Value; 
				else if(reader.Name == "ShortName") shortName = reader.Value; 
				else if(reader.Name == "Description") description = reader.Value;
				else if(reader.Name == "Priority")
				{
					try
					{
						priority = XmlConvert.ToInt32(reader.Value);
					}
					catch
					{
					}
				}
				else if (reader.Name == "Duration")
				{
					try
					{
						duration = XmlConvert.ToInt32(reader.Value);
					}
					catch
					{
					}
				}
			}
			
			reader.MoveToElement();
			if (reader.IsEmptyElement) 
				return;
			while (reader.Read()) 
			{
				switch (reader.NodeType) 
				{
					case XmlNodeType.EndElement: 
					{
						return;
					}
				}
			}
		}
	}

	public class MilestoneColorDef
	{
		private bool bCompleted = false;
		private string caption = "";
		private Color backColor = Color.White;
		private Color foreColor = Color.Gray;
		private Color textColor = Color.Black;
		/// <summary>
		/// The default range covers every int, so a color definition without FromDays or ToDays
		/// matches any difference for its Completed state.
		/// </summary>
		private int fromDays = Int32.MinValue;
		private int toDays = Int32.MaxValue;

		public MilestoneColorDef()
		{
		}
		public string Caption
		{
			get { return caption; }
			set { caption = value; }
		}
		public Color BackColor
		{
			get { return backColor; }
			set { backColor = value; }
		}
		public Color ForeColor
		{
			get { return foreColor; }
			set { foreColor = value; }
		}
		public Color TextColor
		{
			get { return textColor; }
			set { textColor = value; }
		}
		public bool Completed
		{
			get { return bCompleted; }
			set { bCompleted = value; }
		}
		public int FromDays
		{
			get { return fromDays; }
			set { fromDays = value; }
		}
		public int ToDays
		{
			get { return toDays; }
			set { toDays = value; }
		}
		/// <summary>
		/// Both bounds are inclusive: with FromDays 1 and ToDays 5, differences 1 and 5 match but 0
		/// and 6 do not.
		/// </summary>
		public bool Contains(int aDayDifference)
		{
			if(aDayDifference >= fromDays && aDayDifference <= ToDays)
				return true;
			return false;
		}
		public void ReadXml(XmlTextReader reader)
		{
			for(int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if(reader.Name == "Caption") caption = reader.Value; 
				else if(reader.Name == "BackColor") 
				{
					try
					{
						// An exception from FromHtml is caught, leaving the previous color; the
						// same holds for ForeColor and TextColor below.
						backColor = ColorTranslator.FromHtml(reader.Value);
					}
					catch
					{
					}
				}
				else if(reader.Name == "ForeColor")
				{
					try
					{
						foreColor = ColorTranslator.FromHtml(reader.Value);
					}
					catch
					{
					}
				}
				else if(reader.Name == "TextColor") 
				{
					try
					{
						textColor = ColorTranslator.FromHtml(reader.Value);
					}
					catch
					{
					}
				}
				else if(reader.Name == "Completed")
				{
					try
					{
						bCompleted = XmlConvert.ToBoolean(reader.Value);
					}
					catch
					{
					}
				}
				else if (reader.Name == "FromDays")
				{
					try
					{
						fromDays = XmlConvert.ToInt32(reader.Value);
					}
					catch
					{
					}
				}
				else if (reader.Name == "ToDays")
				{
					try
					{
						toDays = XmlConvert.ToInt32(reader.Value);
					}
					catch
					{
					}
				}

			}
			
			reader.MoveToElement();
			if (reader.IsEmptyElement) 
				return;
			while (reader.Read()) 
			{
				switch (reader.NodeType) 
				{
					case XmlNodeType.EndElement: 
					{
						return;
					}
				}
			}
		}
	}
	public class MilestonePriorityComparer : System.Collections.Generic.IComparer<AlfaGanttItem>
	{
		public MilestonePriorityComparer()
		{
		}
		/// <summary>
		/// Items that are null or have no Tag sort before tagged ones and compare equal to each
		/// other. Tagged items order by ascending Priority, so priority 1 comes before 3. A Tag
		/// that is not a MilestoneDef makes the cast throw InvalidCastException.
		/// </summary>
		public int Compare(AlfaGanttItem anItem1, AlfaGanttItem anItem2)
		{
			if(anItem1 == anItem2)
				return 0;
			if(anItem1 == null || anItem1.Tag == null)
				return (anItem2 == null || anItem2.Tag == null) ? 0 : -1;
			if(anItem2 == null || anItem2.Tag == null)
				return 1;
			MilestoneDef def1 = (MilestoneDef) anItem1.Tag;
			MilestoneDef def2 = (MilestoneDef) anItem2.Tag;
			if(def1.Priority < def2.Priority)
				return -1;
			if(def1.Priority > def2.Priority)
				return 1;
			return 0;
		}
	}
}
