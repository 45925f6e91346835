/*
 * Describes how records of one model class are synchronised: the update mode, two lifecycle phase
 * names, software and hardware stereotype names, the merge property list and the attribute
 * mappings. ReadXml fills it from a ClassMapping element and its AttributeMapping children. The
 * Find methods then look up a mapping by either side's name.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    /// <summary>
	/// Summary description for TechnopediaClassMapping.
	/// </summary>
	public class TechnopediaClassMapping
	{
		/// <summary>
		/// Values accepted in the update_mode attribute; a new mapping defaults to Create.
		/// </summary>
		public enum UpdateMode : byte
		{
			None = 0,
			Create = 1,
			Merge = 2,
			CreateOrMerge = 3
		}
		;
		UpdateMode mode = UpdateMode.Create;
		string className = "";
		string lcPhase1 = "";
		string lcPhase2 = "";
		string sw_stereotype = "";
		string hw_stereotype = "";
		string mergeProperties = "";
		List<TechnopediaAttributeMapping> attributes = new List<TechnopediaAttributeMapping>();

		public TechnopediaClassMapping()
		{
		}
		public UpdateMode Mode
		{
			get { return mode;}
			set { mode=value;}
		}
		public string ClassName
		{
			get { return className;}
			set { className=value;}
		}
		public string LCPhase1
		{
			get { return lcPhase1;}
			set { lcPhase1=value;}
		}
		public string LCPhase2
		{
			get { return lcPhase2;}
			set { lcPhase2=value;}
		}
		public string SW_Stereotype
		{
			get { return sw_stereotype;}
			set { sw_stereotype=value;}
		}
		public string HW_Stereotype
		{
			get { return hw_stereotype;}
			set { hw_stereotype=value;}
		}
		public string MergeProperties
        {
			get { return mergeProperties; }
			set { mergeProperties = value; }
		}
		public List<TechnopediaAttributeMapping> Attributes
        {
			get { return attributes; }
        }

		internal void ReadXml(XmlTextReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				string strName = reader.Name;
				switch (strName)
				{
					case "class":
						className = reader.Value;
						break;
					case "lc_phase1":
						lcPhase1 = reader.Value;
						break;
					case "lc_phase2":
						lcPhase2 = reader.Value;
						break;
					case "sw_stereotype":
						sw_stereotype = reader.Value;
						break;
					case "hw_stereotype":
						hw_stereotype = reader.Value;
						break;
					case "update_mode":
						// Enum.TryParse accepts a case-sensitive member name such as "Merge", or a
						// number. Text it cannot parse leaves the previous mode in place.
						if (Enum.TryParse<UpdateMode>(reader.Value,out UpdateMode tmpUpdMode))
							mode = tmpUpdMode;
						break;
					case "merge_props":
						mergeProperties = reader.Value;
						break;
				}

			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
			// browse along all elements in this tag
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					// Each AttributeMapping child reads its own attributes and is appended in
					// document order. Other child element names are ignored, and the loop returns
					// at the first end element.
					case XmlNodeType.Element:
						if ("AttributeMapping" == reader.Name)
						{
							TechnopediaAttributeMapping mapping = new TechnopediaAttributeMapping();
							mapping.ReadXml(reader);
							attributes.Add(mapping);
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}
		/// <summary>
		/// Returns the first mapping whose TpAttr equals aName ignoring case, or null if none does.
		/// </summary>
		public TechnopediaAttributeMapping FindAttributeMappingByTPName(string aName)
        {
			for (int i=0; i< attributes.Count;i++)
            {
				if (attributes[i].TpAttr.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
					return attributes[i];
            }
			return null;
        }
		/// <summary>
		/// Same search as above, but on AlfaAttr.
		/// </summary>
		public TechnopediaAttributeMapping FindAttributeMappingByBriritorName(string aName)
		{
			for (int i = 0; i < attributes.Count; i++)
			{
				if (attributes[i].AlfaAttr.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
					return attributes[i];
			}
			return null;
		}
	}
}
