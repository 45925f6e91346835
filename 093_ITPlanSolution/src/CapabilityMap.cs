using System;
using System.Xml;
using QuanoLix;

namespace ITPlanSolution
{
	#region Capability
	/// <summary>
	/// Holds an undefined count of presence of indicator types and their values by capability.
	/// </summary>
	public class MSCapIndicator
	{
		private string name				= "";
		private string		 value			= "";
		private string comments			= "";

		/// <summary>Reference to this Indicator.</summary>
		private QuanoLix.AlfaReference reference = QuanoLix.AlfaReference.Empty;
		/// <summary>Sets or gets the Reference to thie MSCapIndicator.</summary>
		public QuanoLix.AlfaReference Reference
		{
			get { return reference; }
			set { reference = value; }
		}

		/// <summary>Sets or gets the name of the indicator type.</summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Value
		{
			get { return value; }
			set { this.value = value; }
		}

		public string Comments
		{
			get { return comments; }
			set { comments = value; }
		}

		public void	ReadXml(XmlTextReader reader)
		{
			for (int n = 0 ; n < reader.AttributeCount ; n++)
			{
				reader.MoveToAttribute(n);
				switch (reader.Name)
				{
					case "Type":
						name = reader.Value;
						break;

					case "Value":
						value = reader.Value;
						break;

					case "Comments":
						comments = reader.Value;
						break;
				};
			}

			// The reader must be back on the element before IsEmptyElement is read. Reading stops
			// at the first end tag, which is this element's own only when it has no child
			// elements.
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.EndElement:
						return;
				}
			}
		}
	}
	
	/// <summary>
	/// Array of MSCapIndicator objects.
	/// </summary>
	public class MSCapIndicatorArray : QuanoLix.AlfaObjectArray
	{
		public MSCapIndicatorArray() : base(4) {}
		public MSCapIndicatorArray(int aSize) : base(aSize) {}

		public new MSCapIndicator this[int index]	
		{
			// new hides the base indexer. The cast throws if the slot holds another type.
			get { return ((MSCapIndicator)((AlfaObjectArray)this)[index]); }
			set { ((AlfaObjectArray)this)[index] = value; }
		}
	}

	/// <summary>
	/// Holds the name of a capability
	/// </summary>
	public class MSCapability
	{
		private bool bHasChildren		= false;
		private string uniqueName		= "";
		private string name				= "";
		private string number			= "";
		private string comments			= "";
		private string parentName		= "";

		/// <summary>
		/// Holds multiple MSCapIndicator objects.
		/// </summary>
		private MSCapIndicatorArray indicators = new MSCapIndicatorArray();

		/// <summary>Reference to a database Capability table record</summary>
		private QuanoLix.AlfaReference reference = QuanoLix.AlfaReference.Empty;
		/// <summary>Sets or gets the Reference to thie MSCapability.</summary>
		public QuanoLix.AlfaReference Reference
		{
			get { return reference; }
			set { reference = value; }
		}

		/// <summary>Sets or gets the name of the capability.</summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>Sets or gets the unique name of the capability.</summary>
		public string UniqueName
		{
			get { return uniqueName; }
			set { uniqueName = value; }
		}

		/// <summary>Sets or gets comments on the capability.</summary>
		public string Comments
		{
			get { return comments; }
			set { comments = value; }
		}

		/// <summary>Sets or gets the number of the capability.</summary>
		public string Number
		{
			get { return number; }
			set { number = value; }
		}

		/// <summary>Sets or gets the parent capability.</summary>
		public string ParentName
		{
			get { return parentName; }
			set { parentName = value; }
		}

		/// <summary>Sets or gets if the capability has child capabilities.</summary>
		public bool HasChildren
		{
			get { return bHasChildren; }
			set { bHasChildren = value; }
		}

		/// <summary>
		/// Gets MSCapIndicatorArray object that holds array of MSCapIndicator objects.
		/// </summary>
		public MSCapIndicatorArray Indicators
		{
			get { return indicators; }
		}

		public void	ReadXml(XmlTextReader reader)
		{
			// Only indicators are reset. Other fields keep earlier values when their attribute is
			// absent.
			indicators.Clear();

			for (int n = 0 ; n < reader.AttributeCount ; n++)
			{
				reader.MoveToAttribute(n);

				switch (reader.Name)
				{
					case "Name":
						name = reader.Value;
						// Number is taken from the text before the first space in Name, e.g. "1.2
						// Planning" gives "1.2". A Name with no space, or one starting with a
						// space, leaves Number unchanged. A Number attribute wins only if it comes
						// after Name.
						int i = name.IndexOf(" ");
						if (i > 0)
							number = name.Substring(0, i);
						break;

					case "Number":
						number = reader.Value;
						break;

					case "Comments":
						comments = reader.Value;
						break;

					case "Parent":
						parentName = reader.Value;
						break;
				};
			}

			// After the attribute loop the reader sits on an attribute, where IsEmptyElement is
			// false. Returning to the element makes the check see the element itself.
			reader.MoveToElement();
			// A self-closing element has no end tag, so reading on would consume the parent's end
			// tag.
			if (reader.IsEmptyElement)
				return;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						// Each nested ReadXml consumes its own end tag, so the EndElement case
						// below meets this capability's end. A child element other than Indicator
						// is not skipped, and its end tag ends this loop.
						if (reader.Name == "Indicator")
						{
							MSCapIndicator mind = new MSCapIndicator();
							mind.ReadXml(reader);
							indicators.Add(mind);
						}
						break;

					case XmlNodeType.EndElement:
						return;
				}
			}
		}
	}

	/// <summary>
	/// Array of MSCapability objects.
	/// </summary>
	public class MSCapabilityArray : QuanoLix.AlfaObjectArray
	{
		public MSCapabilityArray() : base(4) {}
		public MSCapabilityArray(int aSize) : base(aSize) {}

		public new MSCapability this[int index]	
		{
			get { return ((MSCapability)((AlfaObjectArray)this)[index]); }
			set { ((AlfaObjectArray)this)[index] = value; }
		}
	}
	#endregion
	#region Evaluation
	/// <summary>
	/// This class holds the nominal value of the rank or pertinence of a given indicator type.
	/// </summary>
	public class MSCapIndType
	{
		private MSCapEvaluation evType = null;

		private string name				= "";
		private string range			= "";
		private string comments			= "";

		/// <summary>Reference to this MSCapIndType.</summary>
		QuanoLix.AlfaReference reference = QuanoLix.AlfaReference.Empty;

		/// <summary>Sets or gets the Reference to thie MSCapIndType.</summary>
		public QuanoLix.AlfaReference Reference
		{
			get { return reference; }
			set { reference = value; }
		}

		/// <summary>Sets or gets the name of the indicator type.</summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>Sets or gets comments on the indicator type.</summary>
		public string Comments
		{
			get { return comments; }
			set { comments = value; }
		}

		/// <summary>Sets or gets the range of possible indicator values (value1, value2, value3,..valleN).</summary>
		public string Range
		{
			get { return range; }
			set { range = value; }
		}

		/// <summary>Sets or gets the MSCapEvaluation object this indicator type belongs to.</summary>
		public MSCapEvaluation EvaluationType
		{
			get { return evType; }
			set { evType = value; }
		}

		public void	ReadXml(XmlTextReader reader)
		{
			for (int n = 0 ; n < reader.AttributeCount ; n++)
			{
				reader.MoveToAttribute(n);

				switch (reader.Name)
				{
					case "Name":
						name = reader.Value;
						break;

					case "Range":
						range = reader.Value;
						break;

					case "Comments":
						comments = reader.Value;
						break;
				};
			}

			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		/// <summary>
		/// Maps a number to its labelled range entry. Range holds entries separated by ';', each
		/// "number-label". With Range "1-Low;2-Medium;3-High", 2 gives "2-Medium" and 5 gives "5".
		/// An empty Range returns the number as text.
		/// </summary>
		public string GetSemanticValue(double aVal)
		{
			if (range == "")
				return aVal.ToString();

			QuanoLix.AlfaStrArray range_list = new QuanoLix.AlfaStrArray(range, ';');

			for (int i=0 ; i < range_list.Count ; i++)
			{
				int j = range_list[i].IndexOf("-");
				// Entries with no '-' or with '-' first are skipped, so an entry for a negative
				// number can never match.
				if (j < 1)
					continue;
				double val = double.MinValue;
				// double.Parse follows the current culture. An unparsable prefix leaves val at
				// double.MinValue, so that entry matches only that value.
				try{val = double.Parse(range_list[i].Substring(0, j));}catch{}
				// The match is by exact equality, so a computed value such as 2.0000001 finds no
				// entry.
				if (val == aVal)
					return range_list[i];
			}
			return aVal.ToString();
		}
	}
/// <summary>
/// Array of MSCapIndType objects.
/// </summary>
	public class MSCapIndTypeArray : QuanoLix.AlfaObjectArray
	{
		public MSCapIndTypeArray() : base(4) {}
		public MSCapIndTypeArray(int aSize) : base(aSize) {}

		public new MSCapIndType this[int index]	
		{
			get { return ((MSCapIndType)((AlfaObjectArray)this)[index]); }
			set { ((AlfaObjectArray)this)[index] = value; }
		}
	}

	/// <summary>
	/// This class holds an evaluation class. Evaluation classes are for example
	/// Legibility, Audibility, etc.
	/// </summary>
	public class MSCapEvaluation
	{
		private string name				= "";
		private string comments			= "";

		/// <summary>Reference to this MSCapEvaluation.</summary>
		private QuanoLix.AlfaReference reference = QuanoLix.AlfaReference.Empty;

		/// <summary>Holds an array of indicator types (MSCapIndType objects)</summary>
		private MSCapIndTypeArray indTypes = new MSCapIndTypeArray();

		/// <summary>Sets or gets the Reference to thie MSCapEvaluation.</summary>
		public QuanoLix.AlfaReference Reference
		{
			get { return reference; }
			set { reference = value; }
		}

		/// <summary>Sets or gets the name of the evaluation class.</summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>Sets or gets comments on the evaluation class.</summary>
		public string Comments
		{
			get { return comments; }
			set { comments = value; }
		}

		/// <summary>
		/// Gets array of indicator types.
		/// </summary>
		public MSCapIndTypeArray IndTypes
		{
			get { return indTypes; }
		}

		public void	ReadXml(XmlTextReader reader)
		{
			indTypes.Clear();

			for (int n = 0 ; n < reader.AttributeCount ; n++)
			{
				reader.MoveToAttribute(n);

				switch (reader.Name)
				{
					case "Name":
						name = reader.Value;
						break;

					case "Comments":
						comments = reader.Value;
						break;
				};
			}

			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "IndicatorType")
						{
							MSCapIndType mcit = new MSCapIndType();
							mcit.ReadXml(reader);
							// The back-reference is set after reading, so it is in place only once
							// the indicator type is in the array.
							mcit.EvaluationType = this;
							indTypes.Add(mcit);
						}
						break;

					case XmlNodeType.EndElement:
						return;
				}
			}
		}
	}

	/// <summary>
	/// Array of MSCapEvaluation objects.
	/// </summary>
	public class MSCapEvaluationArray : QuanoLix.AlfaObjectArray
	{
		public MSCapEvaluationArray() : base(4) {}
		public MSCapEvaluationArray(int aSize) : base(aSize) {}

		public new MSCapEvaluation this[int index]	
		{
			get { return ((MSCapEvaluation)((AlfaObjectArray)this)[index]); }
			set { ((AlfaObjectArray)this)[index] = value; }
		}
	}
	#endregion
	public class MSCapabilityMap
	{	
		private MSCapabilityArray		caps	= new MSCapabilityArray();
		private MSCapEvaluationArray	evals	= new MSCapEvaluationArray();

		public MSCapabilityMap()
		{
		}

		public MSCapabilityArray Capabilities
		{
			get { return caps; }
		}

		public MSCapEvaluationArray Evaluations
		{
			get { return evals; }
		}

		public void	ReadXml(XmlTextReader reader)
		{
			// Only capabilities are cleared. Evaluations from an earlier read remain and new ones
			// are appended.
			caps.Clear();

			// With the reader before or on the root, this returns at the root's end tag. Any other
			// element's end tag met at this level also ends the read.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "Capability")
						{
							MSCapability pf = new MSCapability();
							pf.ReadXml(reader);
							caps.Add(pf);
						}
						else if (reader.Name == "Evaluation")
						{
							MSCapEvaluation ec = new MSCapEvaluation();
							ec.ReadXml(reader);
							evals.Add(ec);
						}
						break;

					case XmlNodeType.EndElement:
						return;
				}
			}
		}
	}
}
