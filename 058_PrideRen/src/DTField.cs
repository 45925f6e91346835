/*
 * Describes one pivot-table field: the source column it binds to, whether it sits on rows, columns
 * or data, and how it is captioned, aligned, aggregated, sorted and filtered. DataTableDef keeps
 * these fields in three lists and reads or writes them as DTField elements. WriteXml writes the
 * settings as attributes and adds child elements for the content filter and each filter item.
 * ReadXml restores the attributes and then reads those children until the field's end tag. The
 * static helpers look fields up in a list and produce the filter-operation and aggregation names
 * shown to the user.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{	
  public class DTField
  {
    public const string XMLTAG = "DTField";

		private DTFieldType fieldType;
		private DTFieldSubType fieldSubType;
		/// <summary>
		/// Identity used by FindFieldByGuid. Each constructor assigns a fresh value, but WriteXml
		/// does not store it, so a field read back from XML gets a new guid.
		/// </summary>
		private string guid = "";
    private string columnName = "";
    private string caption = "";
		/// <summary>
		/// Both column indices stay at -1 until a caller assigns them.
		/// </summary>
		private int dsColIndex = -1;
		private int pivotColIndex = -1;
		private AlfaValueType valueType = AlfaValueType.String;
		private DTAggregationFun aggregationFun = DTAggregationFun.None;
    private SqlSortOrder sortOrder;
    private List<DTFilterItem> filterItems = new List<DTFilterItem>();
    private DTContentFilter contentFilter = new DTContentFilter();
    private bool bDummy = false;
    private HorizontalAlignment alignment = HorizontalAlignment.Auto;

    public DTField()
		{
      guid = AlfaGuid.New();
		}
		
    public DTField(string aColName, DTFieldType aType)
    {
      guid = AlfaGuid.New();
      columnName = aColName;
      fieldType = aType;
    }

    public string ColName
    {
      get
      {
        return columnName;
      }
      set
      {
        columnName = value;
      }
    }

    public string Caption
    {
      get
      {
        // An empty or null caption falls back to the column name. For example, a field on column
        // "Amount" with no caption displays "Amount".
        if( !string.IsNullOrEmpty(caption) )
          return caption;
        return columnName;
      }
      set
      {
        caption = value;
      }
    }

		public int DSColIndex
		{
			get
			{
				return dsColIndex;
			}
			set
			{
				dsColIndex = value;
			}
		}
		
    public int PivotColIndex
		{
			get
			{
				return pivotColIndex;
			}
			set
			{
				pivotColIndex = value;
			}
		}
		
		public DTFieldType FieldType
		{
			get
			{
				return fieldType;
			}
			set
			{
				fieldType = value;
			}
		}
		
    public DTFieldSubType FieldSubType
		{
			get 
			{
				return fieldSubType;
			}
			set 
			{
				fieldSubType = value;
			}
		}
		
		public string Guid
    {
      get
      {
        return guid;
      }
      set
      {
        guid = value;
      }
    }
		
		public List<DTFilterItem> FilterItems
    {
      get
      {
        return filterItems;
      }
      set
      {
        filterItems = value;
      }
    }
    
    public DTContentFilter ContentFilter
    {
      get
      {
        return contentFilter;
      }
      set
      {
        contentFilter = value;
      }
    }
    
		public bool IsDummy
    {
      get
      {
        return bDummy;
      }
      set
      {
        bDummy = value;
      }
    }
		
    public HorizontalAlignment Alignment
    {
      get
      {
        return alignment;
      }
      set
      {
        alignment = value;
      }
    }
		
		public AlfaValueType ValueType
		{
			get
			{
				return valueType;
			}
			set
			{
				valueType = value;
			}
		}
		
    public DTAggregationFun AggregationFun
    {
      get 
      {
        return aggregationFun;
      }
      set 
      {
        aggregationFun = value;
      }
    }

    public SqlSortOrder SortOrder
    {
      get
      {
        return sortOrder;
      }
      set
      {
        sortOrder = value;
      }
    }
		
    /// <summary>
    /// Linear scan that returns the first field whose guid matches with an ordinal, case-sensitive
    /// comparison, or null when there is none. FindFieldByName works the same way on the column
    /// name.
    /// </summary>
    public static DTField FindFieldByGuid(List<DTField> aList, string aGuid)
    {
      for (int i = 0; i < aList.Count; i++)
      {
        if (aList[i].guid == aGuid)
          return aList[i];
      }
      return null;
    }

    public static DTField FindFieldByName(List<DTField> aList, string aName)
    {
      for (int i = 0; i < aList.Count; i++)
      {
        if (aList[i].columnName == aName)
          return aList[i];
      }
      return null;
    }
		
		public void WriteXml(AlfaXmlWriter xmlWriter)
    {
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("field-type", fieldType.ToString());
			xmlWriter.WriteAttributeString("field-subtype", fieldSubType.ToString());
      xmlWriter.WriteAttributeString("name", columnName);
      // Writes the raw caption field and not the Caption property, so an empty caption stays empty
      // after a round trip and the column-name fallback still applies.
      xmlWriter.WriteAttributeString("caption", caption);
      xmlWriter.WriteAttributeString("alignment", alignment.ToString());
      xmlWriter.WriteAttributeString("aggregation", AggregationFun.ToString());
      xmlWriter.WriteAttributeString("sort-order", sortOrder.ToString());
      // An empty content filter is omitted, and ReadXml then leaves the freshly constructed
      // default filter in place.
      if (contentFilter.Items.Count > 0)
        contentFilter.WriteXml(xmlWriter);
      for (int i = 0; i < filterItems.Count; i++)
        filterItems[i].WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
    }
		
		public void ReadXml(XmlReader reader)
    {
      for (int i = 0; i < reader.AttributeCount; i++)
      {
        reader.MoveToAttribute(i);
        switch (reader.Name)
        {
					case "field-type" :
						try
            {
							// Parse failures in this try block are swallowed, and the previous
							// value is kept.
							fieldType = (DTFieldType)Enum.Parse(typeof(DTFieldType), reader.Value, true );
            }
						catch 
            {}
						break;
					
          case "field-subtype":
						try
            {
              fieldSubType = (DTFieldSubType)Enum.Parse(typeof(DTFieldSubType), reader.Value, true);
            }
						catch 
            {}
						break;
					
          case "name" :
            columnName = reader.Value;
            break;
					
          case "caption" :
            caption = reader.Value;
            break;
					
          case "alignment":
            // This case and the aggregation case below have no try/catch. An unknown name makes
            // Enum.Parse throw ArgumentException, and that exception propagates out of ReadXml.
            alignment = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), reader.Value, true);
            break;

          case "aggregation" :
            AggregationFun = (DTAggregationFun)Enum.Parse(typeof(DTAggregationFun), reader.Value, true);
            break;
					
					case "sort-order":
						try
            {
              sortOrder = (SqlSortOrder)Enum.Parse(typeof(SqlSortOrder), reader.Value, true);
            }
						catch 
            {}
						break;
        }
      }
      // A self-closed DTField element has no children, and reading on from it would consume the
      // parent's content.
      reader.MoveToElement();
      if (reader.IsEmptyElement)
        return;
      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            switch (reader.Name)
            {
              case "DTContentFilter":
                // A DTContentFilter child replaces the whole filter object, while FilterItem
                // children are appended to the existing list, which is not cleared first.
                contentFilter = new DTContentFilter();
                contentFilter.ReadXml(reader);
                break;

              case "FilterItem":
                DTFilterItem item = new DTFilterItem();
                item.ReadXml(reader);
                filterItems.Add(item);
                break;
            }
            break;
          // Returns on the first end tag this loop reaches. That tag is this field's closing tag
          // only if the nested ReadXml calls consumed their own end tags.
          case XmlNodeType.EndElement:
            return;
        }
      }
    }
    
    /// <summary>
    /// Each entry has the form "OperationName/print name", e.g. "EqualTo/" followed by the print
    /// name of EqualTo, so the part before the slash matches the AlfaDsFilterOperation member name.
    /// The five value types listed below all get the same 13 operations.
    /// </summary>
    public AlfaStrArray GetFieldFilterOperations()
    {
      AlfaStrArray list = new AlfaStrArray();
      switch (valueType)
      {
        case AlfaValueType.Integer:
        case AlfaValueType.String:
        case AlfaValueType.Real:
        case AlfaValueType.Currency:
        case AlfaValueType.Text:
          list.Add("EqualTo/" + DTFilterItem.OperationPrintName(AlfaDsFilterOperation.EqualTo));
          list.Add("NotEqualTo/" + DTFilterItem.OperationPrintName(AlfaDsFilterOperation.NotEqualTo));
          list.Add("GreaterThan/" + DTFilterItem.OperationPrintName(AlfaDsFilterOperation.GreaterThan));
          list.Add("GreaterThanOrEqualTo/" + DTFilterItem.OperationPrintName(AlfaDsFilterOperation.GreaterThanOrEqualTo));
          list.Add("LessThan/" + DTFilterItem.OperationPrintName(AlfaDsFilterOperation.LessThan));
          list.Add("LessThanOrEqualTo/" + DTFilterItem.OperationPrintName(AlfaDsFilterOperation.LessThanOrEqualTo));
          list.Add("Between/" + DTFilterItem.OperationPrintName(AlfaDsFilterOperation.Between));
          list.Add("IsNull/" + DTFilterItem.OperationPrintName(AlfaDsFilterOperation.IsNull));
          list.Add("IsNotNull/" + DTFilterItem.OperationPrintName(AlfaDsFilterOperation.IsNotNull));
          list.Add("StartsWith/" + DTFilterItem.OperationPrintName(AlfaDsFilterOperation.StartsWith));
          list.Add("EndsWith/" + DTFilterItem.OperationPrintName(AlfaDsFilterOperation.EndsWith));
          list.Add("Contains/" + DTFilterItem.OperationPrintName(AlfaDsFilterOperation.Contains));
          list.Add("DoesNotContain/" + DTFilterItem.OperationPrintName(AlfaDsFilterOperation.DoesNotContain));
          break;

        // Booleans get only equality and null checks. Any value type not listed in this switch
        // produces an empty list.
        case AlfaValueType.Boolean:
          list.Add("EqualTo/" + DTFilterItem.OperationPrintName(AlfaDsFilterOperation.EqualTo));
          list.Add("NotEqualTo/" + DTFilterItem.OperationPrintName(AlfaDsFilterOperation.NotEqualTo));
          list.Add("IsNull/" + DTFilterItem.OperationPrintName(AlfaDsFilterOperation.IsNull));
          list.Add("IsNotNull/" + DTFilterItem.OperationPrintName(AlfaDsFilterOperation.IsNotNull));
          break;
      }
      return list;
    }

    /// <summary>
    /// The five listed aggregations map to translated words. Any other value, including None, falls
    /// back to the enum member name.
    /// </summary>
    public static string AggregationFunPrintName(DTAggregationFun aFun)
    {
      switch (aFun)
      {
        case DTAggregationFun.Count:
          return Tr.Translate("count");
        
        case DTAggregationFun.Min:
          return Tr.Translate("minimum");

        case DTAggregationFun.Max:
          return Tr.Translate("maximum");

        case DTAggregationFun.Average:
          return Tr.Translate("average");

        case DTAggregationFun.Sum:
          return Tr.Translate("sum");

        default:
          return aFun.ToString();
      }
    }
	}
}
