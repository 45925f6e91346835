/*
 * Models a questionnaire evaluation report as a tree that can be saved to and loaded from XML. The
 * definition holds display and scoring flags, integer limits that use -1 for "unset", and a list
 * of items. Each item holds a name, a query, a list of property names and nested items of its own
 * type. Loading starts from a string, finds the definition element, reads its attributes and then
 * reads item elements recursively; WriteXml mirrors that layout. Template classes link
 * property-grid labels to member names, and the descriptors back the grid, including the
 * collection editor for an item's property list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	//***************************Questionnaire Evaluation Report Definition
	public class QuestionnaireEvaluationReportDef: IAlfaXmlSerializable
	{
		/// <summary>
		/// Element name that ReadXml(string) looks for; its closing tag is what ends
		/// ReadXml(XmlReader).
		/// </summary>
		public const string XMLTAG = "QuestionnaireEvaluationReport";
		public string XmlElementTag{get{ return XMLTAG;}}

		/// <summary>
		/// Empty by default, which makes ToDesignString show "Report"; WriteXml writes no attribute
		/// for it.
		/// </summary>
		private string name = "";
		
		private IAlfaContext cntx = null;

		//report properties
		private bool bReadOnly = true;
		private bool bCompute = true;
		//limit for report rows, number of rows for output report
		private int rowsLimit = -1;
		//number of freeze header columns in the editor
		private int numberOfFreezeHeaderColumnsMultiEditor = -1;
		//number of freeze header columns in the questionnaire
		private int numberOfFreezeHeaderColumnsQuestionnaire = -1;
		//compute all scores
		private bool bComputeAllScores = true;
		//show questionnaires grouped by sets
		private bool bGroupByQuestionSet = false;

		//rows
		private QuanoLix.NameableObjectArray items = new QuanoLix.NameableObjectArray();

		public QuestionnaireEvaluationReportDef()
		{			
		}

		public QuestionnaireEvaluationReportDef(IAlfaContext aCntx)
		{
			cntx = aCntx;
		}

		#region ---Properties

		public int NumberOfFreezeHeaderColumnsMultiEditor
		{
			get { return numberOfFreezeHeaderColumnsMultiEditor; } 
			set { numberOfFreezeHeaderColumnsMultiEditor = value; }
		}

		public int NumberOfFreezeHeaderColumnsQuestionnaire
		{
			get { return numberOfFreezeHeaderColumnsQuestionnaire; } 
			set { numberOfFreezeHeaderColumnsQuestionnaire = value; }
		}

		/// <summary>
		/// A value of -1 means no limit is set: WriteXml then omits the attribute and
		/// RowsLimitDesign shows an empty string.
		/// </summary>
		public int RowsLimit
		{
			get{ return rowsLimit; }
			set{ rowsLimit = value; }
		}
		
		/// <summary>
		/// The returned array is the live list, and ReadXml appends to it without clearing, so
		/// reading twice into one instance keeps the items from both reads.
		/// </summary>
		public QuanoLix.NameableObjectArray Items
		{
			get{ return items;}
		}

		public bool ReadOnly
		{
			get{ return bReadOnly; }
			set{ bReadOnly = value; }
		}

		public bool ComputeScores
		{
			get{ return bCompute; }
			set{ bCompute = value; }
		}

		public bool ComputeAllScores
		{
			get{ return bComputeAllScores; }
			set{ bComputeAllScores = value; }
		}

		public bool GroupByQuestionSet
		{
			get{ return bGroupByQuestionSet; }
			set{ bGroupByQuestionSet = value; }
		}
		#endregion

		public void ReadXml(string anXml)
		{
			// An empty string leaves every field at its current value.
			if (anXml == "")  return;
			Stream mem = null;
			XmlTextReader reader = null;
			try
			{
				// The text is written into a memory stream, flushed so the buffered characters
				// reach the stream, and rewound to position 0 so the reader starts at the first
				// character.
				mem = new MemoryStream();
				StreamWriter sw = new StreamWriter(mem);
				sw.Write (anXml);
				sw.Flush();
				mem.Position = 0;
				reader = new XmlTextReader(mem);
				// With no resolver, external DTDs and entities referenced by the text are not
				// fetched.
				reader.XmlResolver = null;
				// Any end tag met by this loop stops the scan, so the definition element must come
				// before the first closing tag in the text. The nested ReadXml call consumes the
				// definition up to and including its own end tag.
				while (reader.Read())
				{
					switch(reader.NodeType)
					{
						case XmlNodeType.Element:
							if (reader.Name == QuestionnaireEvaluationReportDef.XMLTAG)
							{
								ReadXml(reader);
							}
							break;
						case System.Xml.XmlNodeType.EndElement: 
							return;
					}

					
				}
			}
			finally
			{
				// Runs even when parsing throws, so the stream is closed on both paths.
				if(mem !=null) mem.Close();
			}	
		}

		//XML	read node
		public void ReadXml(XmlReader reader)
		{
			// Attributes are matched by exact name and unknown names are ignored. A value that
			// fails to parse is swallowed and the field keeps its previous value; for example,
			// RowsLimit="abc" leaves -1.
			for(int i = 0; i < reader.AttributeCount; i++)
			{
				reader. MoveToAttribute(i);
				switch (reader.Name)
				{
					case "NumberOfFreezeHeaderColumnsMultiEditor":
						try
						{
							numberOfFreezeHeaderColumnsMultiEditor = XmlConvert.ToInt32(reader.Value);
						}
						catch
						{
						}
						break;
					case "NumberOfFreezeHeaderColumnsQuestionnaire":
						try
						{
							numberOfFreezeHeaderColumnsQuestionnaire = XmlConvert.ToInt32(reader.Value);
						}
						catch
						{
						}
						break;
					case "RowsLimit":
						try
						{
							rowsLimit = XmlConvert.ToInt32(reader.Value);
						}
						catch
						{
						}
						break;
					case "ReadOnly":
						try
						{
							// XmlConvert accepts only "true", "false", "1" and "0", so a value
							// such as "True" throws here and the flag keeps its old value.
							bReadOnly = XmlConvert.ToBoolean(reader.Value);
						}
						catch
						{
						}
						break;
					case "ComputeScores":
						try
						{
							bCompute = XmlConvert.ToBoolean(reader.Value);
						}
						catch
						{
						}
						break;
					case "ComputeAllScores":
						try
						{
							bComputeAllScores = XmlConvert.ToBoolean(reader.Value);
						}
						catch
						{
						}
						break;
					case "GroupByQuestionSet":
						try
						{
							bGroupByQuestionSet = XmlConvert.ToBoolean(reader.Value);
						}
						catch
						{
						}
						break;
				}
			}
			// This moves back from the last attribute to the element node, so IsEmptyElement
			// reports on the definition itself; a self-closing definition has no items to read.
			reader.MoveToElement();
			if(reader.IsEmptyElement) return;
			
			// Elements named Item become items. Other elements are skipped, but their contents are
			// still walked, so an Item inside an unknown wrapper element is added here too.
			while (reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name.Equals(QuestionnaireEvaluationReportItem.XMLTAG))
						{
							QuestionnaireEvaluationReportItem e = new QuestionnaireEvaluationReportItem();
							e.ReadXml(reader);
							items.Add(e);
						}
						break;
					case XmlNodeType.EndElement:
						// Matching the name ensures that end tags of unknown children do not end
						// the read early.
						if (reader.Name == QuestionnaireEvaluationReportDef.XMLTAG )
						{
							return;
						}
						break;
				}
			}
		}
		
		/// <summary>
		/// The four flags are always written, while the three integers are written only when they
		/// are not -1, so reading this output restores the same values. Each entry in items must be
		/// a QuestionnaireEvaluationReportItem, or the cast throws.
		/// </summary>
		public void WriteXml(QuanoLix.AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);
			writer.WriteAttributeString("ReadOnly", XmlConvert.ToString(bReadOnly));
			writer.WriteAttributeString("ComputeScores", XmlConvert.ToString(bCompute));
			writer.WriteAttributeString("ComputeAllScores", XmlConvert.ToString(bComputeAllScores));
			writer.WriteAttributeString("GroupByQuestionSet", XmlConvert.ToString(bGroupByQuestionSet));
			if(rowsLimit != -1) writer.WriteAttributeString("RowsLimit", XmlConvert.ToString(rowsLimit));
			if(NumberOfFreezeHeaderColumnsMultiEditor != -1) writer.WriteAttributeString("NumberOfFreezeHeaderColumnsMultiEditor", XmlConvert.ToString(numberOfFreezeHeaderColumnsMultiEditor));
			if(NumberOfFreezeHeaderColumnsQuestionnaire != -1) writer.WriteAttributeString("NumberOfFreezeHeaderColumnsQuestionnaire", XmlConvert.ToString(numberOfFreezeHeaderColumnsQuestionnaire));
			
			int i;
			for(i = 0; i < items.Count; i++)
				((QuestionnaireEvaluationReportItem)items[i]).WriteXml(writer);
			
			writer.WriteEndElement();
		}

		public string ToDesignString()
		{
			string str = name;
			if(str == "") str = "Report";
			return str;		
		}
		
		//------------------------------IReportDef implementation
		public string Name
		{
			get{return name;}
			set{name = value;}
		}
		//--------------------------------------------------

		public string RowsLimitDesign
		{
			// Maps -1 to an empty string for the grid. Empty or whitespace input maps back to -1;
			// other input goes through int.Parse, which throws on text such as "x" and leaves the
			// field unchanged. For example, "12" gives 12, "0" gives 0 (and is written to XML),
			// and " " gives -1.
			get { if(rowsLimit == -1) return ""; else return rowsLimit.ToString(); }
			set 
			{
				if(string.IsNullOrWhiteSpace(value))
				{
					rowsLimit = -1;
					return;
				}
				rowsLimit = int.Parse(value); 
			}
		}

		public string NumberOfFreezeHeaderColumnsQuestionnaireDesign
		{
			// Same mapping between -1 and an empty string as RowsLimitDesign.
			get { if(numberOfFreezeHeaderColumnsQuestionnaire == -1) return ""; else return numberOfFreezeHeaderColumnsQuestionnaire.ToString(); }
			set 
			{
				if(string.IsNullOrWhiteSpace(value))
				{
					numberOfFreezeHeaderColumnsQuestionnaire = -1;
					return;
				}
				numberOfFreezeHeaderColumnsQuestionnaire = int.Parse(value); 
			}
		}

		public string NumberOfFreezeHeaderColumnsMultiEditorDesign
		{
			// Same mapping between -1 and an empty string as RowsLimitDesign.
			get { if(numberOfFreezeHeaderColumnsMultiEditor == -1) return ""; else return numberOfFreezeHeaderColumnsMultiEditor.ToString(); }
			set 
			{
				if(string.IsNullOrWhiteSpace(value))
				{
					numberOfFreezeHeaderColumnsMultiEditor = -1;
					return;
				}
				numberOfFreezeHeaderColumnsMultiEditor = int.Parse(value); 
			}
		}
	}

	//***************************QuestionnaireEvaluationReportItem Report Item
	public class QuestionnaireEvaluationReportItem :  IAlfaXmlSerializable, INameable, IReportQuery
	{
		/// <summary>
		/// Nested items use the same tag, so end-tag matching in ReadXml depends on each child
		/// consuming its own closing tag.
		/// </summary>
		public const string XMLTAG = "Item";
		public string XmlElementTag{get{return XMLTAG;}}

		string name = "";

		private string itemsQuery = "";

		/// <summary>
		/// ReadXml replaces this list by splitting the attribute on commas, and WriteXml writes it
		/// back with ToCommaString only when it has entries.
		/// </summary>
		QuanoLix.AlfaStrArray showPropertiesList = new QuanoLix.AlfaStrArray();
		private QuanoLix.NameableObjectArray items = new QuanoLix.NameableObjectArray();

		public QuestionnaireEvaluationReportItem()
		{	
		}

		public string ItemsQuery
		{
			get{return itemsQuery;}
			set{itemsQuery = value;}
		}

		public QuanoLix.AlfaStrArray ShowPropertiesList
		{
			get{return showPropertiesList;}
			set{showPropertiesList = value;}
		}

		public QuanoLix.NameableObjectArray Items
		{
			get{ return items;}
		}

		//XML	read node
		public void ReadXml(XmlReader reader)
		{
			// Unlike the definition, these attributes are plain strings and need no conversion.
			// ItemsQuery is stored as read, without trimming.
			for(int i = 0; i < reader.AttributeCount; i++)
			{
				reader. MoveToAttribute(i);

				switch (reader.Name)
				{
					case "Name":
						name = reader.Value;
						break;
					case "ItemsQuery":
						itemsQuery = reader.Value;
						break;
					case "ShowPropertiesList":
						ShowPropertiesList = new QuanoLix.AlfaStrArray(reader.Value, ',');
						break;
				}
			}
			reader.MoveToElement();
			if(reader.IsEmptyElement) return;

			// Each child Item is read by a recursive call that returns on its own closing tag. For
			// <Item><Item/><Item></Item></Item>, the first child returns at IsEmptyElement, the
			// second returns at its </Item>, and the outer loop then meets the outer </Item> and
			// returns.
			while (reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name.Equals(XMLTAG))
						{
							QuestionnaireEvaluationReportItem e = new QuestionnaireEvaluationReportItem();
							e.ReadXml(reader);
							items.Add(e);
						}
						break;
					case XmlNodeType.EndElement:
						if (reader.Name == XMLTAG)
						{
							return;
						}
						break;
				}
			}	
		}
		public void WriteXml(QuanoLix.AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);
			// Empty values are omitted here, so reading this output back leaves the defaults: an
			// empty name, an empty query and an empty list.
			if (!String.IsNullOrEmpty(this.name))
				writer.WriteAttributeString ("Name", this.name);
			if (!String.IsNullOrEmpty(itemsQuery))
				writer.WriteAttributeString ("ItemsQuery", this.itemsQuery);
			if(ShowPropertiesList.Count>0)
				writer.WriteAttributeString ("ShowPropertiesList", this.showPropertiesList.ToCommaString());
			
			int i;
			for(i = 0; i < items.Count; i++)
				((QuestionnaireEvaluationReportItem)items[i]).WriteXml(writer);
			
			writer.WriteEndElement();
		}
		/// <summary>
		/// Builds a grid label of at most 35 characters. If the name is empty, the query is used
		/// with line breaks and tabs replaced by spaces. When AlfaSqlParser.IsAQL accepts it, only
		/// the text after the first "FIND " (matched in any case) is kept. For example, "FIND
		/// Employees\r\nWHERE x" becomes "Employees  WHERE x". Longer text is cut to 32 characters
		/// plus "...".
		/// </summary>
		public string ToDesignString()
		{
			string str = name;
			if(str == "" && this.Query != "")
			{
				str = Query;
				str = str.Replace('\r', ' ');
				str = str.Replace('\n', ' ');
				str = str.Replace('\t', ' ');
				if(AlfaSqlParser.IsAQL(str) == true)
				{
					int pos=str.IndexOf("FIND ", StringComparison.InvariantCultureIgnoreCase);
					if(pos != -1)
						str = str.Substring(pos+5);
				}
			}
			if(str == "") str = XMLTAG;
			if(str.Length > 35) str = str.Substring(0,32)+"...";
			return str;		
		}
		
		//------------------------------INameable implementation
		public string Name
		{
			get{return name;}
			set{name = value;}
		}
		//--------------------------------------------------

		#region IReportQuery Members
		public string Query	//required
		{
			// Query, NativeSqlEditor and AQLEditor all share the single itemsQuery field, so a
			// change made through one is seen by the others. Their setters trim the value, so "
			// FIND X \n" is stored as "FIND X".
			get{return this.ItemsQuery;}
			set{this.ItemsQuery = value.Trim();}
		}

		public string NativeSqlEditor	//required
		{
			get{return itemsQuery;}
			set{itemsQuery = value.Trim();}
		}

		public string AQLEditor	//required
		{
			get{return itemsQuery;}
			set{itemsQuery = value.Trim();}
		}
		#endregion
	}

	/// <summary>
	/// The fields only carry AlfaDMember attributes, which link grid labels to
	/// QuestionnaireEvaluationReportDef members by name. The descriptor refers to this class by the
	/// string "ITPlanSolution.QuestionnaireEvaluationReportTemplate,ITPlan", so that string must
	/// change if the class is renamed.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class QuestionnaireEvaluationReportTemplate
	{
		[AlfaDMember("Read-Only", "ReadOnly", Group="Common")]
		public int ReadOnly;
		[AlfaDMember("Compute Scores", "ComputeScores", Group="Common")]
		public bool bCompute;
		[AlfaDMember("Compute All Scores", "ComputeAllScores", Group="Common")]
		public bool bComputeAll;
		[AlfaDMember("Group by Question Set", "GroupByQuestionSet", Group="Common")]
		public bool bGroupByQuestionSet;
		[AlfaDMember("Report Rows Limit", "RowsLimitDesign", Group="Common")]
		public bool RowsLimit;
		[AlfaDMember("Number of Freeze Header Columns in Editor", "NumberOfFreezeHeaderColumnsMultiEditorDesign", Group="Common")]
		public bool NumberOfFreezeHeaderColumnsMultiEditor;
		[AlfaDMember("Number of Freeze Header Columns", "NumberOfFreezeHeaderColumnsQuestionnaireDesign", Group="Common")]
		public bool NumberOfFreezeHeaderColumnsQuestionnaire;
	}

	//***************************Questionnaire Evaluation Report Descriptor
	public class QuestionnaireEvaluationReportDescriptor: AlfaObjDescriptor
	{
		/// <summary>
		/// Binds the definition to the grid through the template named in the string; all overrides
		/// below defer to the base class.
		/// </summary>
		public QuestionnaireEvaluationReportDescriptor( IAlfaPropertyGrid aGrid, QuestionnaireEvaluationReportDef anObject)
			: base(aGrid, anObject, "Report Description", "ITPlanSolution.QuestionnaireEvaluationReportTemplate,ITPlan")
		{
			
		}
		
		#region -----Over-rides
		
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			return base.ChangeMember(md, aVal);
		}

		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			return base.HasMemberCollection(md);
		}

		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			return base.IsMemberCollectionExclusive(md);
		}
		
		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			IAlfaDesignSource source = AlfaRunTimeEnv.ModelSource;
			return base.GetMemberCollection(md);
		}
		#endregion
	}

	//***************************QuestionnaireEvaluationReportItem Report Item Template
	[AlfaClass("AlfaDesignTemplate")]
	public class QuestionnaireEvaluationReportItemTemplate : ReportQueryBaseTemplate
	{
		/// <summary>
		/// Not editable inline; the grid edits it through the string-array editor, which
		/// GetObjectsForCollectionEditor and SetObjectsFromCollectionEditor supply.
		/// </summary>
		[AlfaDMember("Show Properties", "ShowPropertiesList", Group="Common", IsEditable=false, DesignEditorType= AlfaPropGridEditorTypes.AlfaStrArray)]
		public int ShowPropertiesList;

		public QuestionnaireEvaluationReportItemTemplate()
		{
			
		}
	} 
	//***************************QuestionnaireEvaluationReportItem Report Item Descriptor
	public class QuestionnaireEvaluationReportItemDescriptor: ReportQueryBaseDescriptor
	{
		/// <summary>
		/// Candidate property names passed in by the creator. GetObjectsForCollectionEditor
		/// reorders this same array in place, so the caller's array changes too.
		/// </summary>
		private QuanoLix.AlfaStrArray evShowPropertiesList;

		public QuestionnaireEvaluationReportItemDescriptor( IAlfaPropertyGrid aGrid, QuestionnaireEvaluationReportItem anObject, QuanoLix.AlfaStrArray aShowPropsList)
			: base(aGrid, (IReportQuery)anObject, "Report Item Description", "ITPlanSolution.QuestionnaireEvaluationReportItemTemplate,ITPlan")
		{
			evShowPropertiesList = aShowPropsList;
		}

		
		#region -----Over-rides
		
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			if(base.ChangeMember(md, aVal)==false) return false;
			
			return true;
		}

		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if(base.HasMemberCollection(md)==true) return true;
			return false;
		}

		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			return base.IsMemberCollectionExclusive(md);
		}
		
		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			IAlfaDesignSource source = AlfaRunTimeEnv.ModelSource;
			return base.GetMemberCollection(md);
		}

		/// <summary>
		/// Appends the item's selected names to attrArray, then moves them to the front of the
		/// candidate list in selection order. For candidates [A,B,C,D] and selection [C,A], removal
		/// leaves [B,D], and inserting A and then C at index 0 gives [C,A,B,D]. A selected name
		/// that is missing from the candidates is still inserted.
		/// </summary>
		public override System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{	//for string lists only
			if(pd.Name == "ShowPropertiesList")
			{
				attrArray.AddRange(((QuestionnaireEvaluationReportItem)this.baseObject).ShowPropertiesList);
				for(int i =0; i < attrArray.Count; i++)
				{
					evShowPropertiesList.Remove(attrArray[i] as string);
				}
				for(int i=attrArray.Count-1; i >= 0; i--)
					evShowPropertiesList.AddAt((string)attrArray[i], 0);
				return evShowPropertiesList;
			}
			// Any other property gets an empty list.
			return new QuanoLix.AlfaStrArray();
		}

		//returns resulting array of basic datatypes to assign to string lists
		public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
			// Copies the editor's result into a new AlfaStrArray that is assigned to the item.
			// Other properties return null.
			if(pd.Name == "ShowPropertiesList")
			{
				AlfaStrArray ar = new AlfaStrArray();
				ar.AddRange(resArray);
				return ar;
			}
			return null;
		}
		#endregion
	}
}
