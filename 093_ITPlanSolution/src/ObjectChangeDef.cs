/*
 * Loads object-change configuration from XML definitions held by the model's view manager and
 * exposes it as properties with built-in defaults. ReadXml(string) reads the shared admin
 * definition first and then a class-specific one, each through the protected
 * ReadXml(AlfaXmlObject), which sends elements to the attribute readers or to exclusion-rule
 * parsing. Both definitions write into the same fields, so a value set in the second overrides the
 * first, and a value absent from both keeps its initializer. After parsing, the configured default
 * responsible name is resolved to a Person reference by a name query. Exclusion rules accumulate
 * in one array that is queried per class.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
  /// <summary>
  /// Holds one property name and the values excluded for it, filled from a single XML element's
  /// attributes by ReadAttrXml.
  /// </summary>
  public class ObjectChangeExclusionRuleDetail
  {
    protected string propertyName = "";
    /// <summary>
    /// Starts as an empty array so ExcludedValues is non-null before any XML is read; ReadAttrXml
    /// replaces it rather than appending to it.
    /// </summary>
    protected AlfaStrArray excludedValues = new AlfaStrArray();

    public string PropertyName
    {
      get
      {
        return propertyName;
      }

      set
      {
        propertyName = value;
      }
    }

    public AlfaStrArray ExcludedValues
    {
      get
      {
        return excludedValues;
      }

      set
      {
        excludedValues = value;
      }
    }

    /// <summary>
    /// Walks every attribute of the current element by index. Unrecognised attribute names are
    /// ignored, and an attribute missing from the element leaves the previous value. ExcludedValues
    /// is built from the attribute text with ',' as the separator.
    /// </summary>
    public void ReadAttrXml( XmlTextReader reader )
    {
      for (int i = 0; i < reader.AttributeCount; i++)
      {
        reader.MoveToAttribute(i);
        if (reader.Name == "PropertyName")
        {
          PropertyName = reader.Value;
        }
        else if (reader.Name == "ExcludedValues")
        {
          excludedValues = new AlfaStrArray(reader.Value, ',');
        }
      }
      // Moves the reader from the last attribute back to the element node so the caller's next
      // Read continues after this element.
      reader.MoveToElement();
    }
  }

  //----------- ObjectChangeDef CLASS -------------
  public class ObjectChangeDef
  {
    /// <summary>
    /// Labels for change types and subtypes; these defaults apply unless the admin definition
    /// supplies replacements through ReadAdminAttrXml.
    /// </summary>
    protected string typeVanishing = "Vanishing";
    protected string typeNew = "New";
    protected string typeChanging = "Changing";

    protected string subTypeMerger = "Merger";
    protected string subTypeMerged = "Merged";
    protected string subTypeDeletion = "Deletion";
    protected string subTypeNewCreation = "New Creation";
    protected string subTypeSpinOff = "Spin-off";
    protected string subTypeParentChanged = "Change-Parent";

    /// <summary>
    /// Name looked up in Person at the end of ReadXml(string); an empty string skips the lookup.
    /// </summary>
    protected string defaultRespName = "BRIRITOR";

    protected bool bSendEmails = true;
    protected int defaultTargetSpanInDays = 30;
    /// <summary>
    /// Stays Empty until the name lookup finds at least one Person.
    /// </summary>
    protected AlfaReference defaultResponsible = AlfaReference.Empty;

    protected bool bAllowObjChangesOnUI = true;
    protected bool bProcessExtChanges = true;

    protected string changeClassName = "";
    protected string statusReadyForDelete = "Ready for Delete";
    protected string statusCompleted = "Completed";
    /// <summary>
    /// Receives every ExclusionRule element from each definition read; rules are only added here,
    /// never removed.
    /// </summary>
    protected ObjectChangeExclusionRuleArray rules = new ObjectChangeExclusionRuleArray();

    /// <summary>
    /// Context that supplies the view manager and the data access used by ReadXml(string).
    /// </summary>
    protected IAlfaContext cntx;
    protected string profile = "Viewer";
    
    /// <summary>
    /// Stores the context only; all values stay at their defaults until ReadXml(string) is called.
    /// </summary>
    public ObjectChangeDef( IAlfaContext aCntx )
    {
      cntx = aCntx;
    }

    public string StatusReadyForDelete { get => statusReadyForDelete; set => statusReadyForDelete = value; }
    public string StatusCompleted { get => statusCompleted; set => statusCompleted = value; }
    public bool SendEmails { get => bSendEmails; set => bSendEmails = value; }
    public bool AllowObjectChangeOnUI { get => bAllowObjChangesOnUI; set => bAllowObjChangesOnUI = value; }
    public bool ProcessExternalChanges { get => bProcessExtChanges; set => bProcessExtChanges = value; }
    public string TypeVanishing { get => typeVanishing; set => typeVanishing = value; }
    public string TypeNew { get => typeNew; set => typeNew = value; }
    public string TypeChanging { get => typeChanging; set => typeChanging = value; }
    public string SubTypeParentChanged { get => subTypeParentChanged; set => subTypeParentChanged = value; }
    public string SubTypeMerger { get => subTypeMerger; set => subTypeMerger = value; }
    public string SubTypeMerged { get => subTypeMerged; set => subTypeMerged = value; }
    public string SubTypeDeletion { get => subTypeDeletion; set => subTypeDeletion = value; }
    public string SubTypeNewCreation { get => subTypeNewCreation; set => subTypeNewCreation = value; }
    public string SubTypeSpinOff { get => subTypeSpinOff; set => subTypeSpinOff = value; }
    public AlfaReference DefaultResponsible { get => defaultResponsible; set => defaultResponsible = value; }
    public string DefaultResponsibleName { get => defaultRespName; set => defaultRespName = value; }
    public int DefaultTargetSpanInDays { get => defaultTargetSpanInDays; set => defaultTargetSpanInDays = value; }
    public string Profile { get => profile; set => profile = value; }

    /// <summary>
    /// Copies the definition text into a memory stream so XmlTextReader can parse it, then handles
    /// start elements one by one.
    /// </summary>
    protected void ReadXml( AlfaXmlObject anObj )
    {
      MemoryStream stream = null;
      StreamWriter writer = null;
      XmlTextReader reader = null;
      try
      {
        stream = new MemoryStream();
        writer = new StreamWriter(stream);
        // Flush is needed so the buffered text reaches the stream before it is rewound to position
        // 0 for reading.
        writer.Write(anObj.XmlDef); writer.Flush();
        stream.Position = 0;

        reader = new XmlTextReader(stream);
        // With no resolver, external entities or DTDs referenced by the XML are not fetched.
        reader.XmlResolver = null;

        while (reader.Read())
        {
          switch (reader.NodeType)
          {
            case XmlNodeType.Element:

              if (reader.Name == "ObjectChangesDef")
              {
                ReadAttrXml(reader);
              }
              else if (reader.Name == "ObjectChangesAdminDef")
              {
                ReadAdminAttrXml(reader);
              }
              else if (reader.Name == "ExclusionRule")
              {
                // Each ExclusionRule element becomes a new rule object that parses its own content
                // from the current reader position before it is added.
                ObjectChangeExclusionRule detail = new ObjectChangeExclusionRule();
                detail.ReadXml(reader);
                rules.Add(detail);
              }
              break;

            case XmlNodeType.EndElement:
              // Parsing stops at the first end tag met, so elements after it in the definition are
              // not read.
              return;
          }
        }
      }
      finally
      {
        // Each object is closed only if it was created, so an exception part-way through setup
        // still releases whatever exists.
        if (stream != null) stream.Close();
        if (writer != null) writer.Close();
        if (reader != null) reader.Close();
      }
    }

    /// <summary>
    /// Without a view manager nothing is read and all defaults stay in place.
    /// </summary>
    public void ReadXml( string aChangeClassName )
    {
      if (cntx.ModelSource.ViewManager == null)
      {
        return;
      }
      // read Admin part
      AlfaXmlObject obj = cntx.ModelSource.ViewManager.GetXmlObjectDef("ObjectChangesAdmin");
      if (obj != null)
      {
        ReadXml(obj);
      }
      // read configuration details from objects related to Object Change class
      // this Solution or other Solution may have added files to this XML object definition
      switch (aChangeClassName)
      {
        // Only these two class names select a class-specific definition.
        case "OrganizationalChange": obj = cntx.ModelSource.ViewManager.GetXmlObjectDef("OrganizationalChanges"); break;
        case "BusinessProcessChange": obj = cntx.ModelSource.ViewManager.GetXmlObjectDef("BusinessProcessChanges"); break;
      }

      if (obj != null)
      {
        // Read after the admin definition, so its attributes override the same ones set there and
        // its exclusion rules join the same array.
        ReadXml(obj);
      }

      if (defaultRespName != "")
      {
        AlfaSql sql = new AlfaSql("Person", "Name");
        // Single quotes are doubled, so a name such as A'B is written as 'A''B' in the filter.
        sql.Where = " Name like '" + defaultRespName.Replace("'", "''") + "'";
        AlfaDataSet ds = cntx.GetDataSet(sql);
        if (ds != null)
        {
          if (ds.Count > 0)
          {

            // The first row is taken when several persons match; with no match defaultResponsible
            // keeps its prior value.
            defaultResponsible = ds[0].Reference;
          }
        }
      }
    }

    /// <summary>
    /// Handles the ObjectChangesDef element: the same settings as ReadAdminAttrXml except the type
    /// and subtype labels.
    /// </summary>
    protected void ReadAttrXml( XmlTextReader reader )
    {
      for (int i = 0; i < reader.AttributeCount; i++)
      {
        reader.MoveToAttribute(i);
        if (reader.Name == "DefaultResponsible")
        {
          defaultRespName = reader.Value;
        }
        else if (reader.Name == "DefaultTargetSpanInDays")
        {
          // XmlConvert.ToInt32 throws on non-numeric text such as "30d", which aborts the whole
          // read.
          defaultTargetSpanInDays = XmlConvert.ToInt32(reader.Value);
        }
        else if (reader.Name == "SendEmails")
        {
          // XmlConvert.ToBoolean accepts "true", "false", "1" and "0"; any other text throws.
          bSendEmails = XmlConvert.ToBoolean(reader.Value);
        }
        else if (reader.Name == "AllowObjectChangeOnUI")
        {
          bAllowObjChangesOnUI = XmlConvert.ToBoolean(reader.Value);
        }
        else if (reader.Name == "ProcessExternalChanges")
        {
          bProcessExtChanges = XmlConvert.ToBoolean(reader.Value);
        }
        else if (reader.Name == "Profile")
        {
          profile = reader.Value;
        }
      }
      reader.MoveToElement();
    }

    /// <summary>
    /// Handles the ObjectChangesAdminDef element, which may set both the type and subtype labels
    /// and the general settings.
    /// </summary>
    protected void ReadAdminAttrXml( XmlTextReader reader )
    {
      for (int i = 0; i < reader.AttributeCount; i++)
      {
        reader.MoveToAttribute(i);
        if (reader.Name == "TypeVanishing")
        {
          typeVanishing = reader.Value;
        }
        else if (reader.Name == "TypeNew")
        {
          typeNew = reader.Value;
        }
        else if (reader.Name == "TypeChanging")
        {
          typeChanging = reader.Value;
        }
        else if (reader.Name == "SubTypeMerger")
        {
          subTypeMerger = reader.Value;
        }
        else if (reader.Name == "SubTypeMerged")
        {
          subTypeMerged = reader.Value;
        }
        else if (reader.Name == "SubTypeDeletion")
        {
          subTypeDeletion = reader.Value;
        }
        else if (reader.Name == "SubTypeNewCreation")
        {
          subTypeNewCreation = reader.Value;
        }
        else if (reader.Name == "SubTypeSpinOff")
        {
          subTypeSpinOff = reader.Value;
        }
        else if (reader.Name == "SubTypeParentChanged")
        {
          subTypeParentChanged = reader.Value;
        }
        else if (reader.Name == "DefaultResponsible")
        {
          defaultRespName = reader.Value;
        }
        else if (reader.Name == "DefaultTargetSpanInDays")
        {
          defaultTargetSpanInDays = XmlConvert.ToInt32(reader.Value);
        }
        else if (reader.Name == "SendEmails")
        {
          bSendEmails = XmlConvert.ToBoolean(reader.Value);
        }
        else if (reader.Name == "AllowObjectChangeOnUI")
        {
          bAllowObjChangesOnUI = XmlConvert.ToBoolean(reader.Value);
        }
        else if (reader.Name == "ProcessExternalChanges")
        {
          bProcessExtChanges = XmlConvert.ToBoolean(reader.Value);
        }
        else if (reader.Name == "Profile")
        {
          profile = reader.Value;
        }
      }
      reader.MoveToElement();
    }

    /// <summary>
    /// Delegates filtering by class name to the rule array.
    /// </summary>
    public ObjectChangeExclusionRuleDetailArray GetAllClassRuleDetails(string aClassName)
    {
      return rules.GetAllClassRuleDetails(aClassName);
    }
  }
}
