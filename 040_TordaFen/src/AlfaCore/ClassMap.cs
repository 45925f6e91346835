#nullable disable

using System.Collections.Specialized;

namespace AlfaCore
{
/// <summary>
/// Wraps the relevant information of an AlfaProperty for the relational export
/// </summary>
internal class PropEntry
{
 private AlfaProperty property;
 private string alias ="";
 private int colIndex = -1;

 /// <summary>
 /// Constructs a new prop entry 
 /// </summary>
 /// <param name="aProp">An AlfaProperty</param>
 /// <param name="anAlias">An alias for it's name</param>
 internal PropEntry(AlfaProperty aProp, string anAlias)
 {
  property = aProp;
  alias = anAlias;
 } // of constructor

 /// <summary>
 /// Returns the wrapped AlfaProperty
 /// </summary>
 internal AlfaProperty Property {get {return property;}}

 /// <summary>
 /// Returns the alias of the property name
 /// </summary>
 internal string Alias {get {return alias;}}

 /// <summary>
 /// Returns the property name
 /// </summary>
 internal string Name{get{return this.property.Name;}}

 /// <summary>
 /// Returns the column index of this property 
 /// in the relational export table
 /// </summary>
 internal int ColIndex {get {return colIndex;} set{colIndex = value;}}
} // of class PropEntry

/// <summary>
/// Prop map for every class in the relational export
/// </summary>
internal class ClassMap : NameObjectCollectionBase
{
private AlfaToRel export;
private AlfaClass pClass;
private string alias;

/// <summary>
/// Constructs a new prop map for this class
/// </summary>
/// <param name="anExport">The relational export</param>
/// <param name="aClass">A class</param>
/// <param name="anAlias">An alias for it's name</param>
internal ClassMap(AlfaToRel anExport, AlfaClass aClass, string anAlias): base()
{
export = anExport;
pClass = aClass;
alias = anAlias;
InitMap();
} // of constructor

/// <summary>
/// Returns the class name
/// </summary>
internal string Name{get{return pClass.Name;}}  

/// <summary>
/// Returns the alias of the class name
/// </summary>
internal string Alias {get {return alias;}}

/// <summary>
/// Returns the wrapped AlfaClass
/// </summary>
internal AlfaClass BriritorClass {get {return pClass;}}

/// <summary>
/// Returns a PropEntry by index
/// </summary>
internal PropEntry this[int index]
{
  get { return (PropEntry) BaseGet(index); }
  set { BaseSet(index, value); }
}

/// <summary>
/// Returns a PropEntry by key
/// </summary>
internal PropEntry this[string key]
{
  get { return (PropEntry) BaseGet(key); }
  set { BaseSet(key, value); }
}

/// <summary>
/// Adds a prop entry
/// </summary>
/// <param name="key">Name of the property</param>
/// <param name="aValue">PropEntry</param>
internal void Add(string key, PropEntry aValue)
{
 BaseAdd(key, aValue);
}

/// <summary>
/// Removes a prop entry by key
/// </summary>
/// <param name="key"></param>
internal void Remove(string key)
{
  BaseRemove(key);
}

/// <summary>
/// Removes a prop entry by index
/// </summary>
/// <param name="index"></param>
internal void Remove(int index)
{
 BaseRemoveAt(index);
}

/// <summary>
/// Clears the prop list
/// </summary>
internal void Clear()
{
 BaseClear();
}

/// <summary>
/// Fills the class map with a prop entry for name and alias of each property of the class
/// If we are using a name map we only include the properties 
/// included in it, other wise we include them all
/// </summary>
internal void InitMap()
{
  AlfaPropertyArray propArray = pClass.GlobalProperties;
  for (int i = 0; i < propArray.Count; i++)
  {
    AlfaProperty p = propArray[i];
    // With a map file only properties that have a "Class:Property" entry are exported, under the
    // mapped alias; without one every exportable property is exported with alias "a" + name, e.g.
    // "aOwner".
    if (AlfaToRel.ExportProperty(p))
    {
      if (export.UseMapFile)
      {
        // Properties without an entry in the map file are left out of the export entirely.
        if (!this.CheckExportProperty(p.Name)) continue;
      }
      string propAlias = this.GetPropAlias(p.Name);
      if (!export.UseMapFile)
      {
        propAlias = "a" + p.Name;
      }

      PropEntry entry = new PropEntry(p, propAlias);
      
      this.Add(p.Name,entry);
    } // of if exporting
  } // of for
} // of method InitMap

/// <summary>
/// Checks if we are using a map file and if in so, check if we have a mapping
/// for that class property name path
/// </summary>
/// <param name="propName"></param>
/// <returns></returns>
private bool CheckExportProperty(string propName)
{
 string cName = this.Name + ":" + propName;
 // Map keys have the form "ClassName:PropertyName".
 string value = export.NamesMap[cName];
 return (value != null);
} // of CheckExportProperty

/// <summary>
/// Gets the alias of the name of a property from either the map file or the same name
/// </summary>
/// <param name="propName"></param>
/// <returns></returns>
private string GetPropAlias(string propName)
{
 string result = propName;
 string cName = this.Name + ":" + propName;
 string value = export.NamesMap[cName];
 // if we have aliases
 if (value != null) result = value;
 return result;
} // of GetPropAlias

/// <summary>
/// Writes the aliases of class and props
/// </summary>
/// <param name="ww"></param>
internal void WriteAliases(AlfaDbWriter ww)
{
 // Pending changes of the writer are applied before any alias records are added.
 ww.ApplyChanges();
 // Write the class name property names and aliases
 for (int i = 0; i < this.Count; i++)
 {
 	PropEntry propE = this[i];
 	ww.AddRecord();
 	// Each record is class name, property name, alias, in columns 0, 1 and 2.
 	ww.PutStringField(0, this.pClass.Name);
 	ww.PutStringField(1, propE.Name);
  ww.PutStringField(2, propE.Alias);
 }
} // of WriteAliases

} // of class ClassMap

/// <summary>
/// A table wit the relations between instances
/// </summary>
internal class RelTable
{
 public RelTable(){}

 /// <summary>
 /// The column indexes below must match the column order of the relations table.
 /// </summary>
 internal static string Name="Alfa_Relations";
 internal static int FromClassIndex=0;
 internal static string FromClassName="FromClass";
 internal static int FromInstanceIndex=1;
 internal static string FromInstanceName="FromInstance";
 internal static int PropertyIndex=2;
 internal static string PropertyName="Property";
 internal static int ToClassIndex=3;
 internal static string ToClassName="ToClass";
 internal static int ToInstanceIndex=4;
 internal static string ToInstanceName="ToInstance";
} // of class RelTable

} // of namespace
