/*
 * Records which model classes and properties a report's or database view's queries use, together
 * with special value lists, manual additions and column-alias mappings, and stores the result as
 * XML. An update first snapshots the manual entries with ManualUsagePropertiesKeeper, then clears
 * the instance. QueryPropertiesUsageCollector then feeds AQL and native SQL results into two
 * UsageAccumulator maps. FillAccumulatedUsageData merges the native map into the AQL map and
 * copies it, plus the column aliases, into the target. The snapshot is re-added last, so it must
 * be taken before Clear. Reading picks the versioned or the legacy XML layout by whether the
 * version attribute is present.
 */
using System;
using System.Xml;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using QuanoLix;
using System.Collections;
using QuanoLix.Exceptions;
using QuanoLix.Utilities;
using AlfaCore.QuerySemanticAnalysis;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace AlfaCore {
	/// <summary>
	/// Holds three pieces of state: UsageData keyed by class name, the HasUsageInNativeQueries
	/// flag, and the column-alias mappings. Clear and the two Update overloads rebuild all three
	/// together.
	/// </summary>
	public class AlfaReportClassPropertiesUsageInfo : IAlfaXmlSerializable {

    /// <summary>
    /// The next three constants are read only by the legacy reader, where a ClassInfo element names
    /// its class in a Name attribute and lists properties in CDATA.
    /// </summary>
    private const string ClassElementName = "ClassInfo";
    private const string ClassNameAtributeName = "Name";
    /// <summary>
    /// Each CDATA line describes one property as tab-separated parts, for example
    /// "ID\tAqlOrNative\ttrue", which ParseLegacyPropertyUsageInfo splits.
    /// </summary>
    private const string ClassPropertiesDelimiter = "\n";
    private const string PropertyPartDelimiter = "\t";
    public const string XMLTAG = "AlfaReportClassPropertiesUsageInfo";
    /// <summary>
    /// Written as an attribute by WriteXml. On read only its presence matters: any non-empty value
    /// selects the versioned reader, whatever the number.
    /// </summary>
    [JsonProperty]
    private const string XmlSerializationVersion = "2";

		/// <summary>
		/// Each access builds a new filter instance, so callers never share filter state.
		/// </summary>
		public static AlfaPropPickerFilter PropertiesFilter { get { return new PropertiesForUsageInfoFilter(); } }

		#region Internal types
    
    /// <summary>
    /// AqlOrNative marks a property seen in at least one AQL query. NativeOnly covers properties
    /// seen only in native SQL and also manual additions made by AddProperty.
    /// </summary>
    internal enum UsedInQueryOfType { AqlOrNative = 0, NativeOnly = 1 }
    public class ReportPropertyUsageInfo: IAlfaXmlSerializable {
	    internal const string ReportPropertyUsageInfo_XMLTAG = "ReportPropertyUsageInfo";
      /// <summary>
      /// Defaults to NativeOnly. A merge in UsageAccumulator promotes the entry to AqlOrNative when
      /// either side is AqlOrNative. IsReadOnly is derived from it, and RemoveProperty and
      /// RemoveClass refuse read-only entries.
      /// </summary>
      [JsonProperty]
      internal UsedInQueryOfType _usage { get; set; } = UsedInQueryOfType.NativeOnly; // AQL or NativeOnly
      private const string PropertyValuesSeparator = "\t";
      public string PropertyName {get;set;}
      internal bool IsManual {get;set;}

      public  SpecialUsagePropertyType SpecialPropertyType { get; set; }
      /// <summary>
      /// May be null. ReportClassUsageInfo.ReadXml replaces null with an empty list when a special
      /// type is set, so the set operations in ConcatUsageInfo and GetUsedPropertyValues get a
      /// list.
      /// </summary>
      public  List<string>             UsedPropertyValues  { get; set; }
      public  bool                     UsedAsExceptOf      { get; set; }

      // Do not use round-trip serialization. It will be readonly if serialized.
      [JsonIgnore]
      public bool IsReadOnly { get { return _usage == UsedInQueryOfType.AqlOrNative;  }  }

      public override string ToString() {
        return $"{PropertyName}: {_usage}: {SpecialPropertyType}";
      }

      /// <summary>
      /// Equality compares only PropertyName, ignoring case. GetHashCode lower-cases with the
      /// invariant culture to stay consistent with it, and so needs a non-null PropertyName.
      /// </summary>
      public override bool Equals(Object obj) { // for IXmlSerializable support
        return string.Equals((obj as ReportPropertyUsageInfo)?.PropertyName, this.PropertyName, StringComparison.InvariantCultureIgnoreCase);
      }

      public override int GetHashCode()  {  // for IXmlSerializable support
        return this.PropertyName.ToLowerInvariant().GetHashCode();
      }

      #region ITorlafenXmlSerializable

      /// <summary>
      /// The element name checked by ReadXml to find its own end tag and written by WriteXml.
      /// </summary>
      [JsonIgnore]
      public virtual string XmlElementTag => ReportPropertyUsageInfo_XMLTAG;

      /// <summary>
      /// Older documents may carry these special-type names. The reader maps any of them to
      /// ObjectName instead of parsing them as enum values.
      /// </summary>
      private readonly string[] _legacySpecialUsageTypes = new[]{"EvaluationType", "IndicatorType", "RoleType"};

      /// <summary>
      /// Applies one attribute to the object. Unknown names are ignored. A value that does not
      /// parse keeps the current value, so a bad "_usage" attribute leaves the NativeOnly default
      /// in place.
      /// </summary>
      protected void ReadReportPropertyUsageInfoAttributeValue(string anAttributeName, string anAttributeValue) {
	      switch(anAttributeName) {
		      case "PropertyName": {
			      this.PropertyName = anAttributeValue;
			      break;
		      }
		      // nameof yields the literal attribute name "_usage", which must match what WriteXml
		      // writes.
		      case nameof(_usage): {
			      if(Enum.TryParse<UsedInQueryOfType>(anAttributeValue, out var value)) {
				      _usage = value;
			      }
			      break;
		      }
		      case nameof(IsManual): {
			      bool mv;
			      if(bool.TryParse(anAttributeValue, out mv)) {
				      this.IsManual = mv;
			      }
			      break;
		      }
		      // Legacy names are checked before enum parsing. For example, "RoleType" becomes
		      // ObjectName, while "Stereotype" parses directly.
		      case nameof(SpecialPropertyType): {
			      if(_legacySpecialUsageTypes.Contains(anAttributeValue)) {
				      this.SpecialPropertyType = SpecialUsagePropertyType.ObjectName;
			      }
			      else if(Enum.TryParse<SpecialUsagePropertyType>(anAttributeValue, out var type)) {
				      this.SpecialPropertyType = type;
			      }
			      break;
		      }
		      // XmlConvert.ToBoolean accepts only "true", "false", "1" or "0". Anything else
		      // throws, the exception is logged and swallowed, and the flag keeps its value.
		      case nameof(UsedAsExceptOf): {
				    try {
				      this.UsedAsExceptOf = XmlConvert.ToBoolean(anAttributeValue);
				    }
				    catch(Exception e) {
					    LogHelper.WriteDebug(LogSubjects.All, Tr.Translate("Error in conversion:") + e.Message, e);
					    //ignore conversion errors, assume default value - false
				    }
			      break;
		      }
	      }
      }

			/// <summary>
			/// Reads all attributes first, then, unless the element is self-closing, scans child
			/// nodes until its own end tag. This leaves the reader on that end tag, so the caller's
			/// loop resumes after this element.
			/// </summary>
			public virtual void ReadXml(XmlReader reader) {
				if (reader.MoveToFirstAttribute()) {
					do {
						this.ReadReportPropertyUsageInfoAttributeValue(reader.Name, reader.Value);
					}
					while (reader.MoveToNextAttribute());
				}
				// The reader is still positioned on an attribute. It must go back to the element
				// before IsEmptyElement can be tested.
				reader.MoveToElement();
				if (reader.IsEmptyElement) {
					return;
				}
				while (reader.Read()) {
					switch (reader.NodeType) {
						case XmlNodeType.CDATA: {
							// Splits on the first character of the separator (a tab), so CDATA
							// "A\tB" becomes the list ["A","B"]. A later CDATA node would replace
							// the list rather than extend it.
							this.UsedPropertyValues = reader.Value.Split(PropertyValuesSeparator[0]).ToList();
							break;
						}
						case XmlNodeType.EndElement: {
							// The end tag is matched by name, so nodes before the closing tag of
							// this element are consumed without effect.
							if (reader.Name == ReportPropertyUsageInfo_XMLTAG) {
								return;
							}
							break;
						}
					}
				}
			}

	    /// <summary>
	    /// PropertyName, _usage and IsManual are always written. SpecialPropertyType,
	    /// UsedAsExceptOf and the values are written only when they differ from their defaults, and
	    /// ReadXml restores those defaults when they are absent.
	    /// </summary>
	    public virtual void WriteXml(AlfaXmlWriter xmlWriter) {
		    xmlWriter.WriteStartElement(ReportPropertyUsageInfo_XMLTAG);
		    xmlWriter.WriteAttributeString("PropertyName", this.PropertyName);
		    xmlWriter.WriteAttributeString(nameof(_usage), _usage.ToString());
		    xmlWriter.WriteAttributeString(nameof(IsManual), XmlConvert.ToString(this.IsManual));
		    if(this.SpecialPropertyType != SpecialUsagePropertyType.None) {
			    xmlWriter.WriteAttributeString(nameof(SpecialPropertyType), this.SpecialPropertyType.ToString());
		    }
		    if(this.UsedAsExceptOf) {
			    xmlWriter.WriteAttributeString(nameof(UsedAsExceptOf), XmlConvert.ToString(this.UsedAsExceptOf));
		    }
		    // A null or empty list produces no CDATA, so it reads back as null and is normalised
		    // to an empty list only when a special type is present.
		    if(this.UsedPropertyValues != null && this.UsedPropertyValues.Count > 0) {
			    xmlWriter.WriteCData(string.Join(PropertyValuesSeparator, this.UsedPropertyValues));
		    }
		    xmlWriter.WriteEndElement();
	    }
	    #endregion
    }
   

    /// <summary>
    /// Groups the property usage entries of one class under the class name.
    /// </summary>
    public class ReportClassUsageInfo: IAlfaXmlSerializable {
      internal const string ReportClassUsageInfo_XMLTAG = "ReportClassUsageInfo";
      public string ClassName {get;set;}
      /// <summary>
      /// Keys ignore case, so "Name" and "NAME" share one entry. The setter is internal because
      /// FillAccumulatedUsageData and the legacy reader install ready-made dictionaries.
      /// </summary>
      public IDictionary<string, ReportPropertyUsageInfo> PropertiesInfo {get;internal set;} = new Dictionary<string, ReportPropertyUsageInfo>(StringComparer.OrdinalIgnoreCase);

      public override string ToString () {
        return $"{ClassName} - {PropertiesInfo.Count}";
      }

      public override bool Equals(Object obj) { // for IXmlSerializable support
        return string.Equals((obj as ReportClassUsageInfo)?.ClassName, this.ClassName, StringComparison.InvariantCultureIgnoreCase);
      }

      public override int GetHashCode()  {  // for IXmlSerializable support
        return this.ClassName.ToLowerInvariant().GetHashCode();
      }

      #region ITorlafenXmlSerializable

	    [JsonIgnore]
	    public string XmlElementTag => ReportClassUsageInfo_XMLTAG;

      /// <summary>
      /// Only property elements are read. A later element with the same PropertyName overwrites the
      /// earlier one in the dictionary.
      /// </summary>
      private void ReadXmlPropertyUsageInfo(XmlReader xmlReader) {
				if (xmlReader.Name == ReportPropertyUsageInfo.ReportPropertyUsageInfo_XMLTAG) {
					var propertyInfo = new ReportPropertyUsageInfo();
					propertyInfo.ReadXml(xmlReader);
					// Normalises a missing value list for special-typed properties. For example, a
					// Stereotype entry written without CDATA comes back with an empty list instead
					// of null.
					if(propertyInfo.SpecialPropertyType != SpecialUsagePropertyType.None && propertyInfo.UsedPropertyValues == null) {
						propertyInfo.UsedPropertyValues = new();
					}
					this.PropertiesInfo[propertyInfo.PropertyName] = propertyInfo;
				}
			}

	    /// <summary>
	    /// Takes the ClassName attribute and stops scanning attributes at it. PropertiesInfo is
	    /// cleared before children are read, so reading into a reused object does not mix old and
	    /// new properties.
	    /// </summary>
	    public void ReadXml(XmlReader xmlReader) {
		    if (xmlReader.MoveToFirstAttribute()) {
			    do {
				    if (xmlReader.Name == "ClassName") {
					    ClassName = xmlReader.Value;
					    break;
				    }
			    } while (xmlReader.MoveToNextAttribute());
		    }

		    this.PropertiesInfo.Clear();
		    xmlReader.MoveToElement();
		    if (xmlReader.IsEmptyElement) {
			    return;
		    }
		    while (xmlReader.Read()) {
			    switch (xmlReader.NodeType) {
				    case XmlNodeType.Element: {
					    this.ReadXmlPropertyUsageInfo(xmlReader);
					    break;
				    }
				    case XmlNodeType.EndElement: {
					    // Property end tags are consumed by ReportPropertyUsageInfo.ReadXml, so
					    // the next matching end tag closes this class element.
					    if (xmlReader.Name == this.XmlElementTag) {
						    return;
					    }
					    break;
				    }
			    }
		    }
    	}

	    public void WriteXml(AlfaXmlWriter xmlWriter) {
		    xmlWriter.WriteStartElement(ReportClassUsageInfo_XMLTAG);
		    xmlWriter.WriteAttributeString("ClassName", ClassName);
		    foreach (var p in PropertiesInfo.Values) {
			    p.WriteXml(xmlWriter);
		    }
		    xmlWriter.WriteEndElement();
	    }

	    #endregion
    }

    /// <summary>
    /// One class.property pair attached to a column alias.
    /// </summary>
    public class ColumnAliasClassPropertyUsageInfo: IAlfaXmlSerializable {
      public string ClassName {get;internal set;}
      public string PropertyName {get;internal set;}
      public bool IsManual {get;internal set;}
      /// <summary>
      /// A pair with either name null or empty counts as empty.
      /// ColumnAliasPropertiesUsageInfo.WriteXml skips such pairs, so they are not persisted.
      /// </summary>
      [JsonIgnore]
      internal bool IsEmpty => (ClassName.IsEmptyOrNull()|| PropertyName.IsEmptyOrNull());

      public override string ToString() => ClassName + "." + PropertyName;

      #region ITorlafenXmlSerializable

			[JsonIgnore]
			public string XmlElementTag => "ColumnAliasClassPropertyUsageInfo";

			public void ReadXml(XmlReader xmlReader) {
				if (xmlReader.MoveToFirstAttribute()) {
					do {
						switch (xmlReader.Name) {
							case "ClassName": {
								this.ClassName = xmlReader.Value;
								break;
							}
							case "PropertyName": {
								this.PropertyName = xmlReader.Value;
								break;
							}
							// The flag is set by the attribute's presence, whatever its value.
							// WriteXml writes "*" as a marker.
							case "IsManual": {
								this.IsManual = true;
								break;
							}
						}
					} while (xmlReader.MoveToNextAttribute());
				}
				xmlReader.MoveToElement();
				if (xmlReader.IsEmptyElement) {
					return;
				}
				// The element has no meaningful children. This loop only advances the reader to
				// the closing tag.
				while (xmlReader.Read()) {
					if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name == this.XmlElementTag) {
						return;
					}
				}
			}

			public void WriteXml(AlfaXmlWriter xmlWriter) {
				xmlWriter.WriteStartElement(this.XmlElementTag);
				xmlWriter.WriteAttributeString("ClassName", this.ClassName);
				xmlWriter.WriteAttributeString("PropertyName", this.PropertyName);
				if (this.IsManual) {
					xmlWriter.WriteAttributeString("IsManual", "*");
				}
				xmlWriter.WriteEndElement();
			}

			#endregion
    }

    /// <summary>
    /// Maps a column alias to the class properties that the alias column draws from.
    /// </summary>
    public class ColumnAliasPropertiesUsageInfo: IAlfaXmlSerializable {
      public string ColumnAlias {get;set;}
      private List<ColumnAliasClassPropertyUsageInfo> _containedProperties = new List<ColumnAliasClassPropertyUsageInfo>();
      /// <summary>
      /// Exposes a read-only wrapper, so callers add pairs through Add and remove them through
      /// RemoveContainedProperty.
      /// </summary>
      public ICollection<ColumnAliasClassPropertyUsageInfo> ContainedProperties { get { return _containedProperties.AsReadOnly(); } }
      public bool IsManual {get;internal set;}
      /// <summary>
      /// True when the alias is blank, when it has no pairs, or when every pair is empty. For
      /// example, alias "Total" with one pair lacking a PropertyName counts as empty and is dropped
      /// by the outer WriteXml.
      /// </summary>
      [JsonIgnore]
      internal bool IsEmpty => !ColumnAlias.IsEmptyOrNull() && _containedProperties.Count > 0 ? _containedProperties.All(p => p.IsEmpty) : true;

      public void RemoveContainedProperty(ColumnAliasClassPropertyUsageInfo aProp) {
        _containedProperties.Remove(aProp);
      }

      public override string ToString() {
        // For example, alias "Total" with the single pair Order.Amount prints "Total -
        // Order.Amount". With zero or several pairs only the alias is shown.
        return this._containedProperties.Count == 1 ? ColumnAlias + " - " + _containedProperties[0].ToString() : ColumnAlias;
      }

      /// <summary>
      /// Returns false when the same class and property pair is already present. The comparison is
      /// ordinal and case-sensitive, unlike the case-insensitive alias lookup in
      /// AddColumnAliasPropertyUsage.
      /// </summary>
      public bool Add(string aClassName, string aPropertyName, bool bManuallyCreated) {
        var p = this._containedProperties.Find(prop => string.Equals(prop.ClassName, aClassName) && string.Equals(prop.PropertyName, aPropertyName));
        if(p == null) {
          _containedProperties.Add(new ColumnAliasClassPropertyUsageInfo() {ClassName = aClassName, PropertyName = aPropertyName, IsManual = bManuallyCreated });
          return true;
        }
        return false;
      }

      #region ITorlafenXmlSerializable
      [JsonIgnore]
      public string XmlElementTag => "ColumnAliasPropertiesUsageInfo";

	    /// <summary>
	    /// Reads ColumnAlias and the IsManual marker, then loads pairs from the ContainedProperties
	    /// wrapper element. Other child elements are ignored.
	    /// </summary>
	    public void ReadXml(XmlReader xmlReader) {
		    if (xmlReader.MoveToFirstAttribute()) {
			    do {
				    switch (xmlReader.Name) {
					    case "ColumnAlias": {
						    this.ColumnAlias = xmlReader.Value;
						    break;
					    }
					    case "IsManual": {
						    this.IsManual = true;
						    break;
					    }
				    }
			    } while (xmlReader.MoveToNextAttribute());
		    }
		    xmlReader.MoveToElement();
		    if (xmlReader.IsEmptyElement) {
			    return;
		    }
		    while (xmlReader.Read()) {
			    switch (xmlReader.NodeType) {
				    case XmlNodeType.Element: {
					    if (xmlReader.Name == "ContainedProperties") {
						    ReadXmlContainedProperties(xmlReader);
					    }
					    break;
				    }
				    case XmlNodeType.EndElement: {
					    if (xmlReader.Name == this.XmlElementTag) {
						    return;
					    }
					    break;
				    }
			    }
		    }
	    }

	    /// <summary>
	    /// Appends each pair element found inside the wrapper and returns at the wrapper's end tag.
	    /// Pairs are appended without the duplicate check that Add performs.
	    /// </summary>
	    private void ReadXmlContainedProperties(XmlReader xmlReader) {
		    while (xmlReader.Read()) {
			    switch (xmlReader.NodeType) {
				    case XmlNodeType.Element: {
					    if (xmlReader.Name == "ColumnAliasClassPropertyUsageInfo") {
						    var pi = new ColumnAliasClassPropertyUsageInfo();
						    pi.ReadXml(xmlReader);
						    _containedProperties.Add(pi);
					    }
					    break;
				    }
				    case XmlNodeType.EndElement: {
					    if (xmlReader.Name == "ContainedProperties") {
						    return;
					    }
					    break;
				    }
			    }
		    }
	    }

	    public void WriteXml(AlfaXmlWriter xmlWriter) {
		    xmlWriter.WriteStartElement(this.XmlElementTag);
		    xmlWriter.WriteAttributeString("ColumnAlias", this.ColumnAlias);
		    if (this.IsManual) {
			    xmlWriter.WriteAttributeString("IsManual", "*");
		    }
		    // The wrapper element is always written, even when every pair is skipped as empty.
		    xmlWriter.WriteStartElement("ContainedProperties");
		    foreach (var pi in _containedProperties.Where(p => !p.IsEmpty)) pi.WriteXml(xmlWriter);
		    xmlWriter.WriteEndElement();
		    xmlWriter.WriteEndElement();
	    }
	    #endregion
    }

    public class ColumnAliasPropertiesUsageCollection: List<ColumnAliasPropertiesUsageInfo> {
      /// <summary>
      /// An empty collection, or one whose aliases are all empty, counts as empty.
      /// </summary>
      [JsonIgnore]
      internal bool IsEmpty {get { return this.Count > 0 ? this.All(pui => pui.IsEmpty) : true; }}
    }

    /// <summary>
    /// Compares entries by exact, case-sensitive PropertyName, unlike
    /// ReportPropertyUsageInfo.Equals, which ignores case.
    /// </summary>
    private class PropertyUsageInfoComparerByName : IEqualityComparer<ReportPropertyUsageInfo> {
      public bool Equals(ReportPropertyUsageInfo x, ReportPropertyUsageInfo y) {
        return string.Equals(x.PropertyName, y.PropertyName);
      }
      public int GetHashCode(ReportPropertyUsageInfo obj) {
        return obj.PropertyName.GetHashCode();
      }
    }
    
    /// <summary>
    /// Collects usage as class name to property name to entry, with both levels ignoring case. A
    /// repeated property is merged into one entry instead of being stored twice.
    /// </summary>
    private class UsageAccumulator {
      private Dictionary<string, IDictionary<string, ReportPropertyUsageInfo>> _accumulator = new Dictionary<string, IDictionary<string, ReportPropertyUsageInfo>>(StringComparer.OrdinalIgnoreCase);
      internal IDictionary<string, IDictionary<string, ReportPropertyUsageInfo>> AccumulatedData => this._accumulator;

      /// <summary>
      /// Copies the visitor's values into a new list, or keeps null when none were reported, and
      /// tags the entry with the query kind.
      /// </summary>
      internal void AddPropertyUsageInfo(QueryPropertyUsedActionArgs args, UsedInQueryOfType aUsedInQueryType) {
        var propertyInfo = new ReportPropertyUsageInfo(){PropertyName = args.PropertyName, SpecialPropertyType = args.UsageType, 
            UsedAsExceptOf = args.UsedAsExceptOf, UsedPropertyValues = args.UsedValues != null ? args.UsedValues.ToList() : null,
            _usage = aUsedInQueryType};
        AddPropertyUsageInfo(args.ClassName, propertyInfo);
      }

      /// <summary>
      /// The first sighting of a property is stored as given. A repeat is merged through
      /// ConcatUsageInfo, which may change and return either object. For example, a NativeOnly
      /// entry merged with an AqlOrNative one ends as AqlOrNative.
      /// </summary>
      internal void AddPropertyUsageInfo(string aClassName, ReportPropertyUsageInfo aNewUsageInfo) {
        //Add the class own propInfos
        IDictionary<string, ReportPropertyUsageInfo> classProperties;
        if(!this._accumulator.TryGetValue(aClassName, out classProperties)) {
          classProperties = new Dictionary<string, ReportPropertyUsageInfo>(StringComparer.OrdinalIgnoreCase);
          this._accumulator.Add(aClassName, classProperties);
        }

        var propName = aNewUsageInfo.PropertyName;
        ReportPropertyUsageInfo existingUsage;
        if(!classProperties.TryGetValue(propName, out existingUsage)) {
          classProperties.Add(propName, aNewUsageInfo);
          return;
        }

        //concat with newUsage
        var concatenated = ConcatUsageInfo(existingUsage, aNewUsageInfo);
        //set usage
        if(existingUsage._usage == UsedInQueryOfType.AqlOrNative || aNewUsageInfo._usage == UsedInQueryOfType.AqlOrNative) {
          concatenated._usage = UsedInQueryOfType.AqlOrNative;
        }
        classProperties[propName] = concatenated;
      }
    }

    /// <summary>
    /// Intended use: construct it once per update, call the Add methods for each query, then call
    /// FillAccumulatedUsageData once to publish the result.
    /// </summary>
    public class QueryPropertiesUsageCollector {
      private readonly AlfaModelSource _ms;
      private readonly UsageAccumulator _aqlUsage;
      private readonly UsageAccumulator _nativeUsage;
      private readonly string _baseClassName;
      /// <summary>
      /// Column aliases reported by the DB view AQL traversal, or by native parsing when alias
      /// scanning is requested.
      /// </summary>
      private readonly List<ColumnAliasFoundActionArgs> _propsInAliaces;

      public QueryPropertiesUsageCollector(AlfaModelSource aMs, string aBaseClassName) {
        this._ms = aMs;
        this._baseClassName = aBaseClassName;
        this._aqlUsage = new UsageAccumulator();
        this._nativeUsage = new UsageAccumulator();
        this._propsInAliaces = new List<ColumnAliasFoundActionArgs>();
      }

      /// <summary>
      /// Parses the text and returns early when there is no search root. Properties are visited
      /// only after PrepareSearchRoot has been given the root class. Only properties that the model
      /// source can resolve are recorded, all as AqlOrNative.
      /// </summary>
      public void AddFromAql(string aQueryText) {
        var parser = AlfaSqlParser.GetParser(aQueryText, _ms);
        var query = parser.CreateQuery(aQueryText);
        var root = query.SearchRoot;
        if(root == null) {
          return;
        }
        var searchClassName = root.Name;
        // In a non-standard query the root name is an alias, so the real class name is looked up
        // in ClassAliasList before resolving the class.
        if(!query.IsStandardQuery) {
          //update search root class, if aliased
          searchClassName = (string)query.ClassAliasList[searchClassName];
        }
        var qClass = _ms.FindClassByName(searchClassName);
        query.PrepareSearchRoot(qClass);

        query.VisitAllQueryProperties(p => {
          if(_ms.FindPropertyByName(p.ClassName, p.PropertyName) != null) {
            this._aqlUsage.AddPropertyUsageInfo(p, UsedInQueryOfType.AqlOrNative);
          }
        });
      }

      /// <summary>
      /// Marks the query as a DB view query before the root check. The view's filter and exclude
      /// options are passed through to the traversal. Every reported alias is kept, and only
      /// model-resolvable properties are recorded.
      /// </summary>
      public void AddFromDbViewAql(string aQueryText, AlfaDbView aDbView) {
        AlfaSqlQuery query = AlfaSqlParser.GetParser(aQueryText, _ms).CreateQuery(aQueryText);
        query.ForDbView = true;
        if(query.SearchRoot == null) {
          return;
        }

        query.TraverseDatabaseViewSemanticInformation(p => {
          if(_ms.FindPropertyByName(p.ClassName, p.PropertyName) != null) {
            this._aqlUsage.AddPropertyUsageInfo(p, UsedInQueryOfType.AqlOrNative);
          }
        }, arg => this._propsInAliaces.Add(arg), aDbView.FilterShowProperties,
          aDbView.ExcludeReferenceProperties, aDbView.ExcludeBooleanProperties, aDbView.ExcludeColorProperties, aDbView.ExcludeIcons, aDbView.ExcludeLastUpdate);
      }

      /// <summary>
      /// Strips the instructions from the text and parses only the statement. Unlike the AQL paths,
      /// every visited property is recorded, without a model lookup, as NativeOnly.
      /// </summary>
      public void AddFromNativeSql(string aQueryText, bool bScanForAliaces) {
        var aSql = new AlfaNativeSql(AlfaNativeSql.DeconstructStatementAndInstructions(aQueryText).statement);
        var parser = new NativeSqlParser(_ms);
        parser.Parse(aSql.Statement);

        // A null action means aliases are not collected. UpdateImpl passes false for reports,
        // while the native DB view path passes true.
        Action<ColumnAliasFoundActionArgs> columnAliasAction = null;
        if(bScanForAliaces) {
          columnAliasAction = arg => this._propsInAliaces.Add(arg);
        }
        parser.VisitAllQueryProperties(this._baseClassName, p => {
          this._nativeUsage.AddPropertyUsageInfo(p, UsedInQueryOfType.NativeOnly);
        }, columnAliasAction);
      }

      //fill a TorlafenReportClassPropertiesUsageInfo from the accumulators and the found column aliases
      public void FillAccumulatedUsageData(AlfaReportClassPropertiesUsageInfo aUsageInfo) {
        //merge nativeaccumulator into the aql accumulator
        foreach(var kvp in this._nativeUsage.AccumulatedData) {
          // Merging native entries into the AQL accumulator promotes any property seen in both
          // kinds to AqlOrNative. The merged maps then replace UsageData wholesale, and the class
          // entries share the accumulator's dictionaries.
          foreach(var item in kvp.Value.Values) {
            this._aqlUsage.AddPropertyUsageInfo(kvp.Key, item);
          }
        }

        //save aqlAccumulator into output UsageInfo
        aUsageInfo.UsageData = this._aqlUsage.AccumulatedData.Select(classData => new ReportClassUsageInfo() {ClassName = classData.Key, PropertiesInfo = classData.Value}).ToDictionary(c => c.ClassName);
        //Add column aliases to classes usage declared directly in query
        if(this._propsInAliaces.Any()) {
          // Only aliases from the first statement (index 0) are recorded, all as non-manual.
          // AddColumnAliasPropertyUsage merges repeated aliases and pairs.
          foreach(var pia in this._propsInAliaces.Where(pia => pia.StatementIndex == 0)) {
            //Add to usage info
            var columnAlias = pia.ColumnAlias;
            foreach(var prop in pia.Properties) {
              aUsageInfo.AddColumnAliasPropertyUsage(columnAlias, prop.ClassName, prop.Name, false);
            }
          }
        }
      }
    }

    /// <summary>
    /// Snapshots the manual entries before an update clears the target, and re-adds them after the
    /// scan.
    /// </summary>
    private class ManualUsagePropertiesKeeper {
      private readonly Dictionary<string, ReportPropertyUsageInfo[]> _manuallyCreatedProperties;
      private readonly List<ColumnAliasPropertiesUsageInfo> _manuallyCreatedAliases;
      internal ManualUsagePropertiesKeeper(AlfaReportClassPropertiesUsageInfo usageInfo) {
        // Keeps, per class, the entries flagged IsManual and drops classes that have none. For
        // example, a class with properties A (manual) and B (scanned) is kept with only A.
        this._manuallyCreatedProperties = usageInfo.UsageData.Values.Select(c => new {
          ClassName = c.ClassName,
          PropertiesInfo = c.PropertiesInfo.Values.Where(v => v.IsManual).ToArray()
        }).Where(e => e.PropertiesInfo.Length > 0).ToDictionary(e => e.ClassName, e => e.PropertiesInfo);

        // ToList copies the matching alias objects into a separate list, so clearing the target's
        // collection later does not lose them.
        this._manuallyCreatedAliases = usageInfo.PropertiesUsageInColumnAliases.Where(pui => pui.IsManual).ToList();
      }

      /// <summary>
      /// Re-adds manual properties through AddProperty. A property that the new scan already found
      /// is not replaced, so the scanned entry stays. The result is true when the snapshot held
      /// anything, even if nothing new was added.
      /// </summary>
      internal bool RestoreManualUsageProperties(AlfaReportClassPropertiesUsageInfo usageInfo, AlfaModelSource aMs) {
        foreach(var cls in this._manuallyCreatedProperties) {
          var qClass = aMs.FindClassByName(cls.Key);
          foreach(var prop in cls.Value.Select(e => e.PropertyName)) {
            usageInfo.AddProperty(qClass, prop);
          }
        }
 
        foreach(var aliasInfo in this._manuallyCreatedAliases) {
          foreach(var prop in aliasInfo.ContainedProperties) {
            // A pair is restored as manual when either its alias or the pair itself was manual.
            usageInfo.AddColumnAliasPropertyUsage(aliasInfo.ColumnAlias, prop.ClassName, prop.PropertyName, aliasInfo.IsManual || prop.IsManual);
          }
        }

        return this._manuallyCreatedProperties.Count > 0 || this._manuallyCreatedAliases.Count > 0;
      }
    }

    /// <summary>
    /// Lets the picker show every class and property and select properties, but never a whole
    /// class.
    /// </summary>
    private class PropertiesForUsageInfoFilter : AlfaPropPickerFilter {
      public override bool CanShow(AlfaModelSource aMS, AlfaQueryProperty qp) {
        return true;
      }

      public override bool CanShow(AlfaClass aClass) {
        return true;
      }

      public override bool CanSelect(AlfaModelSource aMS, AlfaQueryProperty qp) {
        return true;
      }

      public override bool CanSelect(AlfaClass aClass) {
        return false;
      }

      public override bool CanProvideProperetiesList => true;

      /// <summary>
      /// Offers the persistent public or protected global properties. MANDATEMASK is added when the
      /// class has mandates and passes the same check. REFSTR is appended after the filter, so it
      /// is offered regardless of the check. Keys are property names.
      /// </summary>
      public override SortedList<string, AlfaQueryProperty> GetEligibleClassProperties(AlfaModelSource aMS, AlfaClass aClass, string aClassAlias) {
        var className = aClass.Name;
        var properties = aClass.GlobalProperties.Cast<AlfaProperty>()
          .Concat(aClass.HasMandates ? aClass.GetProperty("MANDATEMASK").ToEnumerable() : Enumerable.Empty<AlfaProperty>())
          .Where(IsEligibleProperty)
          .Append(aClass.GetProperty("REFSTR"));
        var retval = new SortedList<string, AlfaQueryProperty>();
        foreach(var p in properties) {
          retval.Add(p.Name, new AlfaQueryProperty(className, p.Name));
        }
        return retval;
      }
    }
    #endregion Internal types

    #region Public
    /// <summary>
    /// Created with the default comparer, so top-level class names are matched case-sensitively,
    /// while property names inside each class ignore case.
    /// </summary>
    public IDictionary<string, ReportClassUsageInfo> UsageData { get; private set; } = new Dictionary<string, ReportClassUsageInfo>();
    /// <summary>
    /// Set by the update methods. UpdateImpl also sets it when manual entries were restored.
    /// </summary>
    public bool HasUsageInNativeQueries { get; private set; }
    public ColumnAliasPropertiesUsageCollection PropertiesUsageInColumnAliases { get; private set; } = new ColumnAliasPropertiesUsageCollection();

		/// <summary>
		/// Looks only at UsageData. Column-alias mappings alone do not count as content.
		/// </summary>
		public bool HasContent() {
			return UsageData.Any(); 
		}

		/// <summary>
		/// Rules: a side with no special type yields the other side, and two different special
		/// types throw. Otherwise the value lists are combined by the include/except logic below.
		/// The returned object is one of the inputs, with its value list replaced.
		/// </summary>
		private static ReportPropertyUsageInfo ConcatUsageInfo(ReportPropertyUsageInfo existingUsage, ReportPropertyUsageInfo newUsage) {
			if(newUsage.SpecialPropertyType == SpecialUsagePropertyType.None) {
				return existingUsage;
			}
			if(existingUsage.SpecialPropertyType == SpecialUsagePropertyType.None) {
				return newUsage;
			}
			if(existingUsage.SpecialPropertyType != newUsage.SpecialPropertyType) {
				throw new AlfaSolutionException(Tr.Translate("The semantic report analyzer has detected a conflict in the use of the property:") + existingUsage.PropertyName + "[" + existingUsage.SpecialPropertyType + ", " + newUsage.SpecialPropertyType + "]");
			}
			// When both sides are include lists the result is a union without duplicates, e.g.
			// include {A,B} with include {B,C} gives include {A,B,C}; two except lists keep only
			// their common values, e.g. except {A,B} with except {B,C} gives except {B}.
			if(existingUsage.UsedAsExceptOf && newUsage.UsedAsExceptOf || !existingUsage.UsedAsExceptOf && !newUsage.UsedAsExceptOf) {
				//both values are "except" or "in" OR
				//both values are "in"
				existingUsage.UsedPropertyValues = existingUsage.UsedAsExceptOf
					? existingUsage.UsedPropertyValues.Intersect(newUsage.UsedPropertyValues).ToList()
					: existingUsage.UsedPropertyValues.Concat(newUsage.UsedPropertyValues).Distinct().ToList();
				// Returns the existing entry with its list replaced, for example except {A,B} and
				// except {B,C} giving except {B}.
				return existingUsage;
			}
			// An existing include list met by a new except list yields an except list without the
			// included values. For example, include {A,B} with except {B,C} gives except {C}.
			if(!existingUsage.UsedAsExceptOf && newUsage.UsedAsExceptOf) {
				newUsage.UsedPropertyValues = newUsage.UsedPropertyValues.Except(existingUsage.UsedPropertyValues).ToList();
				return newUsage;
			}
			// The remaining case is an existing except list met by a new include list. For
			// example, except {A,B} with include {B,C} gives except {A}.
			existingUsage.UsedPropertyValues = existingUsage.UsedPropertyValues.Except(newUsage.UsedPropertyValues).ToList();
			return existingUsage;
		}

		/// <summary>
		/// Resets all three parts of the state. Callers capture manual entries before calling it.
		/// </summary>
		private void Clear() {
			this.UsageData.Clear();
			this.HasUsageInNativeQueries = false;
			this.PropertiesUsageInColumnAliases.Clear();
		}

    //Update all
    public static void Update(AlfaReport aReport, AlfaModelSource aMs) {
      // Any failure is wrapped in TorlafenSemanticAnalysisException, including a special-type
      // conflict from ConcatUsageInfo.
      try {
        // Collects the report's query tree and rebuilds its usage info, using the report's
        // ApplyToClass as the base class for native parsing. Any exception, including a
        // special-type conflict, is rethrown wrapped in AlfaSemanticAnalysisException.
        QueryInfoObject queryInfo = aReport.ScanForQueries(aMs);
        UpdateImpl(aReport.ClassPropertiesUsageInfo, queryInfo, aReport.ApplyToClass, aMs);
      }
      catch(Exception e) {
        throw new AlfaSemanticAnalysisException(e);
      }
    }
    /// <summary>
    /// Rebuilds a DB view's usage info from either its native SQL or its AQL text, depending on the
    /// view type, then re-adds the manual entries. Exceptions are wrapped in the same way as in the
    /// report overload.
    /// </summary>
    public static void Update(AlfaDbView aView, AlfaModelSource aMs) {
      try {
        // The view's instance is changed in place. The keeper must be built before Clear runs, or
        // there would be no manual entries left to restore.
        var usageInfo = aView.ClassPropertiesUsageInfo;
        //remember manually created properies
        var manualUsageKeeper = new ManualUsagePropertiesKeeper(usageInfo);
        //clear ClassPropertiesUsageInfo
        usageInfo.Clear();
        //do the scan
        if(aView.Type == AlfaDbView.Types.NativeSql) {
          // Native views are scanned with an empty base class and with alias scanning on, so their
          // column aliases are recorded.
          var queryText = aView.Query;
          if(queryText.IsEmptyOrNull()) {
            return;
          }
          var queryParser = new QueryPropertiesUsageCollector(aMs, String.Empty);
          queryParser.AddFromNativeSql(queryText, true);
          queryParser.FillAccumulatedUsageData(usageInfo);
          usageInfo.HasUsageInNativeQueries = true;
        }
        else {
          // AQL views go through AddFromDbViewAql, which uses the view's filter settings and
          // collects aliases from the traversal.
          var aqlText = aView.AQLQuery;
          if(aqlText.IsEmptyOrNull()) {
            return;
          }
          var queryParser = new QueryPropertiesUsageCollector(aMs, String.Empty);
          queryParser.AddFromDbViewAql(aqlText, aView);
          queryParser.FillAccumulatedUsageData(usageInfo);
          usageInfo.HasUsageInNativeQueries = false;
        }

        //manually created remain in usage info
        manualUsageKeeper.RestoreManualUsageProperties(usageInfo, aMs);
      }
      catch(Exception e) {
        throw new AlfaSemanticAnalysisException(e);
      }
    }

    /// <summary>
    /// Rebuilds a report's usage info from its query tree. Order: snapshot the manual entries,
    /// clear, scan every query text, publish the accumulated data, then restore the manual entries.
    /// </summary>
    private static void UpdateImpl(AlfaReportClassPropertiesUsageInfo usageInfo, QueryInfoObject qinfo, string baseClassName, AlfaModelSource aMs) {
      //remember manually created properies
      var manualUsageKeeper = new ManualUsagePropertiesKeeper(usageInfo);
      //clear ClassPropertiesUsageInfo
      usageInfo.Clear();

      if(qinfo == null) {
        return;
      }

      // Yields query texts depth-first: a node's own text comes before its children's. Empty texts
      // and the word "default" (in any case) are skipped.
      IEnumerable<string> extractQueries(QueryInfo q) {
          var queryText = q?.Query;
          if (queryText.HasContent() && !string.Equals("default", queryText, StringComparison.OrdinalIgnoreCase)) {
            queryText = queryText.TrimStart();
            // Text starting with an ObjectDataSetDef element is treated as a dataset definition
            // and contributes its selector SQL and dataset SQL, each only when present.
            if (queryText.StartsWith("<ObjectDataSetDef")) {
              string selectorSql = null, dataSetSql = null;
              // A definition that fails to read contributes no texts. Its exception is swallowed,
              // so one bad definition does not stop the scan of the others.
              try {
                var dsd = new ObjectDataSetDef(aMs.Context);
                dsd.ReadXml(queryText);
                selectorSql = dsd.SelectorSql;
                dataSetSql = dsd.DataSetSql;
              }
              catch (Exception) { }
              if (selectorSql.HasContent()) {
                yield return selectorSql;
              }
              if (dataSetSql.HasContent()) {
                yield return dataSetSql;
              }
            }
            else {
              yield return queryText;
            }
          }
          // Only QueryInfoObject nodes have children. Each child is expanded recursively by the
          // same function.
          var parentQ = q as QueryInfoObject;
          if (parentQ != null) {
            foreach (var text in parentQ.QueryInfos.Cast<QueryInfo>().SelectMany(qi => extractQueries(qi))) {
              yield return text;
            }
          }
          yield break;
      }

      // The sequence is lazy. Extraction and parsing are interleaved in the loop below, which
      // enumerates it once.
      var queriesList = extractQueries(qinfo);
      var nativeSqlParser = new QueryPropertiesUsageCollector(aMs, baseClassName);
      var hasNativeQueries = false;
      foreach(string str in queriesList) {
        // Each text is routed by IsAQL. Native texts are parsed without alias scanning and mark
        // the report as having native queries.
        if(AlfaSqlParser.IsAQL(str)) {
          nativeSqlParser.AddFromAql(str);
          continue;
        }
        nativeSqlParser.AddFromNativeSql(str, bScanForAliaces: false);
        hasNativeQueries = true;
      }//process each query

      // Every query must be added before this call, because the merged data replaces UsageData in
      // one step.
      nativeSqlParser.FillAccumulatedUsageData(usageInfo);

      //manually created remain in usage info
      hasNativeQueries |= manualUsageKeeper.RestoreManualUsageProperties(usageInfo, aMs);

      // For example, a report with only AQL queries but one restored manual property still reports
      // native usage.
      usageInfo.HasUsageInNativeQueries = hasNativeQueries;
    }

    /// <summary>
    /// Calls the action once per class, ordered by class name. The class name is passed as the
    /// caption.
    /// </summary>
    public void VisitClassUsageInfo(AlfaModelSource aMs, Action<string,ReportClassUsageInfo> anActionOnClassUsageInfo) {
      foreach(var item in this.UsageData.Values.Select(classUsageInfo => new {className = classUsageInfo.ClassName, classUsageInfo}).Select(c => new { c, qClass = aMs.FindClassByName(c.className) }).Select(c => new { caption = c.c.className, c.c.classUsageInfo }).OrderBy(c => c.caption)) {
        anActionOnClassUsageInfo(item.caption, item.classUsageInfo);
      }
    }

    /// <summary>
    /// Calls the action once per property of the given class, ordered by property name. The
    /// property name is passed as the caption.
    /// </summary>
    public static void VisitPropertiesUsageInfo(AlfaModelSource aMs, ReportClassUsageInfo classUsageInfo, Action<string, ReportPropertyUsageInfo> anActionOnPropUsageInfo) {
      foreach(var item in classUsageInfo.PropertiesInfo.Values.Select(propUsageInfo => new { propName = propUsageInfo.PropertyName, propUsageInfo}).Select(a => new { a, qProperty = aMs.FindPropertyByName(classUsageInfo.ClassName, a.propName)}).Select(c => new { caption = c.a.propName, c.a.propUsageInfo }).OrderBy(c => c.caption)) {
        anActionOnPropUsageInfo(item.caption, item.propUsageInfo);
      }
    }

    /// <summary>
    /// Stereotype and Enumeration types filter the model's actual values. For example, stereotypes
    /// {S1,S2,S3} with include {S2,S9} give {S2}, and with except {S2} give {S1,S3}. Other special
    /// types return the stored values, prefixed with Tr.Translate("not") and a space when
    /// UsedAsExceptOf is set.
    /// </summary>
    public static IEnumerable<string> GetUsedPropertyValues(AlfaModelSource aMs, ReportPropertyUsageInfo propUsageInfo, ReportClassUsageInfo classUsageInfo) {
      if(propUsageInfo.SpecialPropertyType == SpecialUsagePropertyType.None) {
        return Enumerable.Empty<string>();
      }

      if(propUsageInfo.SpecialPropertyType == SpecialUsagePropertyType.Stereotype) {
        var propClass = aMs.FindClassByName(classUsageInfo.ClassName);
        if(propClass == null) {
          return Enumerable.Empty<string>();
        }
        var stereoNames = propClass.Stereotypes.Cast<AlfaStereotype>().Select(st => st.Name);
        if(propUsageInfo.UsedAsExceptOf) {
          return stereoNames.Except(propUsageInfo.UsedPropertyValues);
        }
        return stereoNames.Intersect(propUsageInfo.UsedPropertyValues);
      }

      // Resolves the property's enum and compares the stored values with its items' NativeValue. A
      // missing class, enum name or enum definition yields no values.
      if(propUsageInfo.SpecialPropertyType == SpecialUsagePropertyType.Enumeration) {
        var propClass = aMs.FindClassByName(classUsageInfo.ClassName);
        if(propClass == null) {
          return Enumerable.Empty<string>();
        }
        var enumName = propClass.GetProperty(propUsageInfo.PropertyName)?.EnumInfo;
        if(enumName.IsEmptyOrNull()) {
          return Enumerable.Empty<string>();
        }

        var enumDef = aMs.EnumManager.FindEnum(enumName);
        if(enumDef == null) {
          return Enumerable.Empty<string>();
        }
        var enumNativeNames = enumDef.Items.Cast<AlfaEnumItem>().Select(e => e.NativeValue);
        if(propUsageInfo.UsedAsExceptOf) {
          return enumNativeNames.Except(propUsageInfo.UsedPropertyValues);
        }
        return enumNativeNames.Intersect(propUsageInfo.UsedPropertyValues);
      }

      if(propUsageInfo.UsedPropertyValues == null) {
        return Enumerable.Empty<string>();
      }

      if(propUsageInfo.UsedAsExceptOf) {
        var notValue = Tr.Translate("not");
        return propUsageInfo.UsedPropertyValues.Select(v => notValue + " " + v);
      }
      return propUsageInfo.UsedPropertyValues.AsEnumerable();
    }

    /// <summary>
    /// True only when both the class entry and the property entry exist. The class lookup uses
    /// UsageData's comparer, and the property lookup ignores case.
    /// </summary>
    public bool IsPropertyUsed(string aClassName, string aPropertyName) {
      ReportClassUsageInfo classInfo; ReportPropertyUsageInfo propInfo;
      return this.UsageData.TryGetValue(aClassName, out classInfo) && classInfo.PropertiesInfo.TryGetValue(aPropertyName, out propInfo);
    }

    public override string ToString() {
       return $"{this.UsageData.Count} classes";
    }

    private bool PropertyIsInAql(string aClassName, string aPropertyName) => this.UsageData[aClassName].PropertiesInfo[aPropertyName].IsReadOnly;

    /// <summary>
    /// Adds a manual NativeOnly entry, creating the class entry when needed. Returns false when the
    /// property is already listed, whatever its usage kind.
    /// </summary>
    public bool AddProperty(AlfaClass aClass, string aPropertyName) {
      Func<ReportPropertyUsageInfo> create = () => new ReportPropertyUsageInfo() { PropertyName = aPropertyName, _usage = UsedInQueryOfType.NativeOnly, IsManual = true };
      var clsName = aClass.Name;
      ReportClassUsageInfo clsUsage;
      if(this.UsageData.TryGetValue(clsName, out clsUsage)) {
        if(clsUsage.PropertiesInfo.ContainsKey(aPropertyName)) {
          return false;
        }
        clsUsage.PropertiesInfo.Add(aPropertyName, create());
        return true;
      }
      //else
      clsUsage = new ReportClassUsageInfo() { ClassName = clsName };
      clsUsage.PropertiesInfo.Add(aPropertyName, create());
      UsageData.Add(clsName, clsUsage);
      return true;
    }

    /// <summary>
    /// Looks up the alias ignoring case and creates it when missing. The alias's IsManual is set
    /// only at creation. Returns true when either the alias or a new pair was added. Blank class or
    /// property names add only the alias.
    /// </summary>
    public bool AddColumnAliasPropertyUsage(string aColumnAlias, string aClassName, string aPropertyName, bool bIsManual) {
      var existingColumnUsage = this.PropertiesUsageInColumnAliases.FirstOrDefault(al => string.Equals(al.ColumnAlias, aColumnAlias, StringComparison.InvariantCultureIgnoreCase));
      var wasAdded = false;
      if(existingColumnUsage == null) {
        existingColumnUsage = new ColumnAliasPropertiesUsageInfo() {ColumnAlias = aColumnAlias, IsManual = bIsManual};
        PropertiesUsageInColumnAliases.Add(existingColumnUsage);
        wasAdded = true;
      }
      if(aClassName.HasContent() && aPropertyName.HasContent()) {
        wasAdded |= existingColumnUsage.Add(aClassName, aPropertyName, bIsManual);
      }
      return wasAdded;
    }

    /// <summary>
    /// Refuses unknown entries and read-only (AQL) entries. The class entry stays even when its
    /// last property is removed.
    /// </summary>
    public bool RemoveProperty(string aClassName, string aPropertyName) {
      ReportClassUsageInfo clsData;
      if(!this.UsageData.TryGetValue(aClassName, out clsData)) {
        return false;
      }

      var propColl = clsData.PropertiesInfo;
      ReportPropertyUsageInfo usageData;
      if(!propColl.TryGetValue(aPropertyName, out usageData) || usageData.IsReadOnly) {
        return false;
      }
      propColl.Remove(aPropertyName);
      return true;
    }

    /// <summary>
    /// Refuses when any property of the class is read-only, so a class referenced by AQL cannot be
    /// removed as a whole.
    /// </summary>
    public bool RemoveClass(string aClassName) {
      ReportClassUsageInfo clsData;
      if(!this.UsageData.TryGetValue(aClassName, out clsData)) {
        return false;
      }
      bool hasReadOnlyData = clsData.PropertiesInfo.Values.Any(p => p.IsReadOnly);
      if(hasReadOnlyData) {
        return false;
      }

      this.UsageData.Remove(aClassName);
      return true;
    }
    #endregion Public

    /// <summary>
    /// Produces the XML that FromSerializedForm reads back.
    /// </summary>
    public string ToSerializedForm() {
      return XmlSerializableUtils.WriteXml(this);
    }

    /// <summary>
    /// Empty or missing text yields a new empty instance.
    /// </summary>
    public static AlfaReportClassPropertiesUsageInfo FromSerializedForm(string aSerializedForm) {
      var retval = new AlfaReportClassPropertiesUsageInfo();
      if(aSerializedForm.HasContent()) {
        XmlSerializableUtils.ReadXml(retval, aSerializedForm);
      }
      return retval;
    }

    public static SortedList GetAvailableClassesListWithCaptions(AlfaModelSource ms) {
      return (SortedList)GetAvailableClassesListWithCaptions(ms.Classes.Cast<AlfaClass>());
    }

    /// <summary>
    /// Keys are class names, and values are the class objects chosen by the Ex variant.
    /// </summary>
    public static SortedList GetAvailableClassesListWithCaptions(IEnumerable<AlfaClass> aClasses) {
      var retval = new SortedList();
      foreach(var c in GetAvailableClassesListWithCaptionsEx(aClasses)) {
        retval.Add(c.Key, c.Value);
      }
      return retval;
    }

    /// <summary>
    /// A property qualifies when it is persistent and public or protected.
    /// </summary>
    private static bool IsEligibleProperty(AlfaProperty p) {
      return p.IsPersistent && (p.IsPublic || p.IsProtected);
    }
    /// <summary>
    /// Offers classes that have a table and at least one eligible property, keyed by class name.
    /// </summary>
    public static SortedList<string, AlfaClass> GetAvailableClassesListWithCaptionsEx(IEnumerable<AlfaClass> aClasses) {
      var retval = new SortedList<string, AlfaClass>();
      //persistentni || tahle verze byla jen pro report, ale ted je to genericke pro report i dbview
      var eligibleClasses = aClasses.Where(c => c.HasTable && c.GlobalProperties.Cast<AlfaProperty>().Any(IsEligibleProperty));

      // Grouping by caption and keeping the first class of each group guarantees unique keys for
      // SortedList.Add, which would throw on a repeated key.
      foreach(var c in eligibleClasses.Select(c => new {caption = c.Name, cls = c}).GroupBy(c => c.caption).OrderBy(g => g.Key).Select(g => g.OrderBy(c => c.cls.Name).First())) {
        retval.Add(c.caption, c.cls);
      }
      return retval;

    }

    #region ITorlafenXmlSerializable

    [JsonIgnore]
    public string XmlElementTag => XMLTAG;

    /// <summary>
    /// Always writes the native flag and the version attribute, so documents written here are read
    /// back by the versioned reader. The alias section is written only when at least one alias is
    /// non-empty, and empty aliases are dropped.
    /// </summary>
    public void WriteXml(AlfaXmlWriter xmlWriter) {
      xmlWriter.WriteStartElement(XMLTAG);
      xmlWriter.WriteAttributeString(nameof(HasUsageInNativeQueries), XmlConvert.ToString(this.HasUsageInNativeQueries));
      xmlWriter.WriteAttributeString(nameof(XmlSerializationVersion), XmlSerializationVersion);
      foreach(var classUsage in this.UsageData.Values) {
        classUsage.WriteXml(xmlWriter);
      }
      var aliasesUsage = this.PropertiesUsageInColumnAliases.Where(pui => !pui.IsEmpty).ToArray();
      if(aliasesUsage.Any()) {
        xmlWriter.WriteStartElement(nameof(PropertiesUsageInColumnAliases));
        foreach(var aliasUsage in aliasesUsage) {
          aliasUsage.WriteXml(xmlWriter);
        }
        xmlWriter.WriteEndElement();
      }
      xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Reads the unversioned layout: ClassInfo elements whose CDATA holds one property per line.
    /// ReportClassUsageInfo objects are built directly from the lines.
    /// </summary>
    private void ReadXmlBeforePLAN29404(XmlReader reader) {
      void readClassElement() {
        string className = null;
        if(reader.MoveToFirstAttribute()) {
          do {
            if(reader.Name == ClassNameAtributeName) {
              className = reader.Value;
              break;
            }
          } while(reader.MoveToNextAttribute());
        }
        reader.MoveToElement();
        while(reader.Read()) {
          switch(reader.NodeType) {
            case XmlNodeType.CDATA: {
              // A ClassInfo without a Name attribute is skipped. A repeated class name makes
              // Dictionary.Add throw, and so does a repeated property name within one CDATA.
              if(className != null) {
                this.UsageData.Add(className, new ReportClassUsageInfo() {
                  ClassName = className,
                  PropertiesInfo = reader.Value.Split(ClassPropertiesDelimiter[0]).Select(s => ParseLegacyPropertyUsageInfo(s)).ToDictionary(e => e.PropertyName)
                });
              }
              break;
            }
            case XmlNodeType.EndElement: {
              if(reader.Name == ClassElementName) {
                return;
              }
              break;
            }
          }
        }
      }

      while(reader.Read()) {
        switch(reader.NodeType) {
          case XmlNodeType.Element: {
            if(reader.Name == ClassElementName) {
              readClassElement();
            }
            break;
          }
          case XmlNodeType.EndElement: {
            if(reader.Name == XMLTAG) {
              return;
            }
            break;
          }
        }
      }
    }

    /// <summary>
    /// Reads the alias section until its end tag, adding every ColumnAliasPropertiesUsageInfo
    /// element found.
    /// </summary>
    private void ReadXmlPropertiesUsageInColumnAliases(XmlReader reader) {
      while(reader.Read()) {
        switch(reader.NodeType) {
          case XmlNodeType.Element: {
            if(reader.Name == "ColumnAliasPropertiesUsageInfo") {
              var aliasUsage = new ColumnAliasPropertiesUsageInfo();
              aliasUsage.ReadXml(reader);
              this.PropertiesUsageInColumnAliases.Add(aliasUsage);
            }
            break;
          }
          case XmlNodeType.EndElement: {
            if(reader.Name == nameof(PropertiesUsageInColumnAliases)) {
              return;
            }
            break;
          }
        }
      }
    }

    /// <summary>
    /// Any element other than the alias section is read as a class usage entry. A repeated class
    /// name makes Dictionary.Add throw.
    /// </summary>
    private void ReadXmlForPLAN29404AndAfter(XmlReader reader) {
      while(reader.Read()) {
        switch(reader.NodeType) {
          case XmlNodeType.Element: {
            if(reader.Name == nameof(PropertiesUsageInColumnAliases)) {
              ReadXmlPropertiesUsageInColumnAliases(reader);
            }
            else {
              var classUsage = new ReportClassUsageInfo();
              classUsage.ReadXml(reader);
              this.UsageData.Add(classUsage.ClassName, classUsage);
            }
            break;
          }
          case XmlNodeType.EndElement: {
            if(reader.Name == XMLTAG) {
              return;
            }
            break;
          }
        }
      }
    }

    /// <summary>
    /// Clears UsageData, reads the native flag and the version attribute, then dispatches to one of
    /// the two readers. A self-closing root yields no classes.
    /// </summary>
    public void ReadXml(XmlReader reader) {
      this.UsageData.Clear();
      string serializationVersion = null;
      if(reader.MoveToFirstAttribute()) {
        do {
          switch(reader.Name) {
            case nameof(HasUsageInNativeQueries): {
              // XmlConvert.ToBoolean throws on a value other than "true", "false", "1" or "0", and
              // that exception leaves ReadXml.
              this.HasUsageInNativeQueries = XmlConvert.ToBoolean(reader.Value);
              break;
            }
            case nameof(XmlSerializationVersion): {
              serializationVersion = reader.Value;
              break;
            }
          }
        } while(reader.MoveToNextAttribute());
      }
      reader.MoveToElement();
      if(reader.IsEmptyElement) {
        return;
      }
      // Any non-empty version value selects the versioned reader. A document without the attribute
      // is treated as legacy.
      if(serializationVersion.HasContent()) {
        ReadXmlForPLAN29404AndAfter(reader);
        return;
      }
      ReadXmlBeforePLAN29404(reader);
    }

    /// <summary>
    /// Expects at least three tab-separated parts: name, usage and manual flag. For example,
    /// "ID\tNativeOnly\tfalse" gives PropertyName "ID", _usage NativeOnly and IsManual false. Fewer
    /// parts or unparseable values throw.
    /// </summary>
    internal static ReportPropertyUsageInfo ParseLegacyPropertyUsageInfo(string aValue) {
      var parts = aValue.Split(PropertyPartDelimiter[0]);
      return new ReportPropertyUsageInfo() {
        PropertyName = parts[0],
        _usage = (UsedInQueryOfType)Enum.Parse(typeof(UsedInQueryOfType), parts[1]),
        IsManual = XmlConvert.ToBoolean(parts[2])
      };
    }

    #endregion

	}
}
