/*
 * Loads a state monitor template and fetches the rows that the monitor shows. The template is
 * either given directly as definitions or resolved from a stored monitor instance. Init must run
 * first: it fills the object and context class names and their qualified image and show property
 * lists, which GetData, GetMonitorObjects and the where and id helpers then read. When an item
 * definition is set, GetData hands the work to that item's OnGetData handler method through the
 * code executor; otherwise it runs a query on the object class itself. Setup problems throw
 * AlfaSolutionException, while query and handler failures are recorded in ErrorState instead.
 */
using System;
using System.Collections;
using AlfaCore;
using QuanoLix;
namespace ITPlanSolution
{
  public class StateMonitor : AlfaCodeHandler
  {
    /// <summary>
    /// Template for the monitored objects. It is either passed to the first constructor or resolved
    /// during Init from the monitor instance's MonitorDef value.
    /// </summary>
    protected AlfaStateMonitorDef objectDef = null;
    /// <summary>
    /// Template for the context side. It equals objectDef unless the item names a different context
    /// monitor.
    /// </summary>
    protected AlfaStateMonitorDef contextDef = null;
    /// <summary>
    /// Optional item of objectDef. When it is non-null, GetData routes through the item's OnGetData
    /// handler and InitFromDefs demands a context monitor.
    /// </summary>
    protected AlfaStateMonitorItemDef itemDef = null;
    protected AlfaModelSource ms = null;
    /// <summary>
    /// Stays AlfaReference.Empty for the definitions constructor, and that is what makes
    /// InitMonitorInfo skip the instance lookup.
    /// </summary>
    protected AlfaReference monitorRef = AlfaReference.Empty;
    protected AlfaInstance monitorInst = null;
    protected string objectClassName = "";
    protected string contextClassName = "";
    /// <summary>
    /// Image lists hold class-qualified property names such as Class.Name. The show lists extend
    /// them with RefStr and, where the class defines it, ID.
    /// </summary>
    protected AlfaStrArray objectImageProps = new AlfaStrArray();
    protected AlfaStrArray objectShowProps = new AlfaStrArray();
    protected AlfaStrArray contextImageProps = new AlfaStrArray();
    protected AlfaStrArray contextShowProps = new AlfaStrArray();
    /// <summary>
    /// Shared by GetData, GetMonitorObjects and OnGetData. Each of them clears it on entry, so it
    /// reflects only the latest call.
    /// </summary>
    protected ErrorState errorState = new ErrorState();

    /// <summary>
    /// Definitions path: monitorRef stays empty, so Init builds everything from these definitions
    /// without reading a stored instance.
    /// </summary>
    public StateMonitor(AlfaModelSource aMS, AlfaStateMonitorDef anObjectDef, AlfaStateMonitorItemDef anItemDef)
    {
      ms = aMS;
      objectDef = anObjectDef;
      itemDef = anItemDef;
    }

    /// <summary>
    /// Reference path: Init loads the instance, then resolves the template and item from its
    /// MonitorDef and Item values.
    /// </summary>
    public StateMonitor(AlfaModelSource aMS, AlfaReference aMonitorRef)
    {
      ms = aMS;
      monitorRef = aMonitorRef;
    }

    public AlfaReference Reference
    {
      get { return monitorRef; }
    }

    public AlfaInstance Instance
    {
      get { return monitorInst; }
    }

    public AlfaStateMonitorDef ObjectDef
    {
      get { return objectDef; }
    }

    public AlfaStateMonitorDef ContextDef
    {
      get { return contextDef; }
    }

    public string ObjectClassName
    {
      get { return objectClassName; }
    }

    public string ContextClassName
    {
      get { return contextClassName; }
    }

    public AlfaStrArray ObjectImageProps
    {
      get { return objectImageProps; }
    }

    public AlfaStrArray ObjectShowProps
    {
      get { return objectShowProps; }
    }

    public AlfaStrArray ContextImageProps
    {
      get { return contextImageProps; }
    }

    public AlfaStrArray ContextShowProps
    {
      get { return contextShowProps; }
    }

    /// <summary>
    /// Setting this after Init changes how GetData routes, but leaves contextDef and the context
    /// lists as Init built them from the earlier value.
    /// </summary>
    public AlfaStateMonitorItemDef ItemDef
    {
      get { return itemDef; }
      set { itemDef = value; }
    }

    public ErrorState ErrorState
    {
      get { return errorState; }
    }

    /// <summary>
    /// Collects the template's own methods, then every item's methods, in definition order. The
    /// inner itemDef is a loop local that hides the field, so the field is neither read nor changed
    /// here. Requires objectDef to be non-null.
    /// </summary>
    public override AlfaMethodArray GetExecutableMethods()
    {
      AlfaMethodArray methods = new AlfaMethodArray();
      int i;

      for (i = 0; i < objectDef.Methods.Count; i++)
      {
        methods.Add(objectDef.Methods[i]);
      }

      for (i = 0; i < objectDef.Items.Count; i++)
      {
        AlfaStateMonitorItemDef itemDef = objectDef.Items[i];

        for (int j = 0; j < itemDef.Methods.Count; j++)
        {
          methods.Add(itemDef.Methods[j]);
        }
      }

      return methods;
    }

    /// <summary>
    /// Must run before any data call. The order matters: InitMonitorInfo may first have to resolve
    /// objectDef from the instance, and only then can the assembly name and class be read from it.
    /// The code executor is set up here only when both values are non-empty.
    /// </summary>
    public void Init()
    {
      InitMonitorInfo();

      assemblyName = objectDef.AssemblyName;
      assemblyClass = objectDef.AssemblyClass;

      if (assemblyName != "" && assemblyClass != "")
      {
        AlfaAssemblyManager am = ms.AssemblyManager;
        InitCodeExecutor(am);
      }
    }

    /// <summary>
    /// Chooses the path by whether a monitor reference was given. Both paths end in InitFromDefs.
    /// </summary>
    protected void InitMonitorInfo()
    {
      if (!monitorRef.IsEmpty)
      {
        InitFromMonitorRef();
      }
      else
      {
        InitFromDefs();
      }
    }

    public IAlfaContext Cntx
    {
      get { return ms.Context; }
    }

    /// <summary>
    /// Fills only the object side: it resolves objectDef from the instance when none was given,
    /// then builds the object class name and property lists. It leaves itemDef, contextDef and the
    /// context lists untouched and does not set up the code executor.
    /// </summary>
    public void InitObjectInfo()
    {
      AlfaClass cla;

      // The instance is looked up only when no definition was supplied. A supplied objectDef is
      // used as is.
      if (objectDef == null && !monitorRef.IsEmpty)
      {
        monitorInst = Cntx.GetInstance(monitorRef);

        if (monitorInst == null)
        {
          throw new AlfaSolutionException(SolTr.Translate("The monitor instance has not been found."));
        }

        string name = Cntx.GetStrValue(monitorInst, "MonitorDef");
        objectDef = Cntx.ModelSource.ViewManager.GetMonitorDef(name);

        if (objectDef == null)
        {
          throw new AlfaSolutionException(String.Format(SolTr.Translate("The monitor template {0} has not been found."), name));
        }
      }

      if (objectDef == null)
      {
        throw new AlfaSolutionException(SolTr.Translate("Monitor template not defined"));
      }

      objectClassName = objectDef.ClassName;
      objectImageProps = GetMonitorImageProperties(objectDef);
      objectImageProps = GetQualifiedArray(objectClassName, objectImageProps);

      // Show columns are the image columns, then RefStr, which GetObjectsWhere filters on, then ID
      // when the class defines it, which GetObjectId reads back.
      objectShowProps = new AlfaStrArray(ObjectImageProps);
      objectShowProps.Adjoin(GetObjectQualifiedProperty("RefStr"));
      cla = ms.FindClassByName(objectClassName);

      if (cla != null && cla.GlobalProperties.Find("ID") != null)
      {
        objectShowProps.Adjoin(GetObjectQualifiedProperty("ID"));
      }
    }

    protected void InitFromMonitorRef()
    {
      monitorInst = Cntx.GetInstance(monitorRef);

      if (monitorInst == null)
      {
        throw new AlfaSolutionException(SolTr.Translate("The monitor instance has not been found."));
      }

      string monitorDef = Cntx.GetStrValue(monitorInst, "MonitorDef");
      objectDef = Cntx.ModelSource.ViewManager.GetMonitorDef(monitorDef);

      if (objectDef == null)
      {
        throw new AlfaSolutionException(String.Format(SolTr.Translate("The monitor template {0} has not been found."), monitorDef));
      }

      // An empty Item, or one equal to the template's own name, means the monitor shows the
      // template itself, and itemDef stays null. Any other value must name one of the template's
      // items, otherwise Init throws.
      string item = Cntx.GetStrValue(monitorInst, "Item");

      if (item != "" && item != objectDef.Name)
      {
        itemDef = objectDef.Items.FindByName(item);

        if (itemDef == null)
        {
          throw new AlfaSolutionException(String.Format(SolTr.Translate("The item {0} for the monitor template {1} has not been found."), item, monitorDef));
        }
      }

      InitFromDefs();
    }

    /// <summary>
    /// The context side starts out equal to the object side, so without an item both sides share
    /// one class and one set of property lists.
    /// </summary>
    protected void InitFromDefs()
    {
      AlfaClass cla;

      if (objectDef == null)
      {
        throw new AlfaSolutionException(SolTr.Translate("The monitor definition has not been found."));
      }

      contextDef = objectDef;
      objectClassName = objectDef.ClassName;
      contextClassName = contextDef.ClassName;
      objectImageProps = GetMonitorImageProperties(objectDef);
      objectImageProps = GetQualifiedArray(objectClassName, objectImageProps);

      objectShowProps = new AlfaStrArray(ObjectImageProps);
      objectShowProps.Adjoin(GetObjectQualifiedProperty("RefStr"));
      cla = ms.FindClassByName(objectClassName);

      if (cla != null && cla.GlobalProperties.Find("ID") != null)
      {
        objectShowProps.Adjoin(GetObjectQualifiedProperty("ID"));
      }

      contextClassName = contextDef.ClassName;
      contextImageProps = new AlfaStrArray(objectImageProps);
      contextShowProps = new AlfaStrArray(objectShowProps);

      // With an item, a context monitor is mandatory. Its lists are rebuilt only when it resolves
      // to a definition object other than objectDef; if it resolves to objectDef itself, the
      // object lists are kept.
      if (itemDef != null)
      {
        if (itemDef.ContextMonitor == "")
        {
          throw new AlfaSolutionException(String.Format(SolTr.Translate("The item {0} for the monitor template {1} does not contain a context monitor."), itemDef.Name, objectDef.Name));
        }

        contextDef = Cntx.ModelSource.ViewManager.GetMonitorDef(itemDef.ContextMonitor);
        if (contextDef == null)
        {
          throw new AlfaSolutionException(String.Format(SolTr.Translate("The item {0} for the monitor template {1}: The context monitor {2} has not been found."), itemDef.Name, objectDef.Name, itemDef.ContextMonitor));
        }

        if (contextDef != objectDef)
        {
          contextClassName = contextDef.ClassName;
          contextImageProps = GetMonitorImageProperties(contextDef);
          contextImageProps = GetQualifiedArray(contextClassName, contextImageProps);

          contextShowProps = new AlfaStrArray(contextImageProps);
          // Uses the context qualifier, so these columns come out as contextClassName plus .RefStr
          // or .ID.
          contextShowProps.Adjoin(GetContextQualifiedProperty("RefStr"));
          cla = ms.FindClassByName(contextClassName);

          if (cla != null && cla.GlobalProperties.Find("ID") != null)
          {
            contextShowProps.Adjoin(GetContextQualifiedProperty("ID"));
          }
        }
      }
    }

    /// <summary>
    /// Without an item, this queries objectClassName for anInfo's joint show columns, using
    /// anInfo's Where and AuditTime, and stores the result in anInfo.DataSet. If the query throws,
    /// DataSet is left unchanged and the exception goes to errorState. With an item, filling anInfo
    /// is left to the handler.
    /// </summary>
    public void GetData(StateMonitorDataInfo anInfo)
    {
      errorState.Clear();

      if (ItemDef != null)
      {
        OnGetData(anInfo);
      }
      else
      {
        try
        {
          AlfaSql sql = new AlfaSql(objectClassName, anInfo.GetJointShowProperties(), "");
          sql.SetVersion5();
          sql.Where = anInfo.Where;
          sql.AuditTime = anInfo.AuditTime;
          anInfo.DataSet = Cntx.GetDataSet(sql);
        }
        catch (Exception exc)
        {
          errorState.Set(exc, AppError.Error);
        }
      }
    }

    /// <summary>
    /// Fetches the object show columns for the given references only. If the query throws, it
    /// returns null and records the error. An empty array gives an empty Where.
    /// </summary>
    public AlfaDataSet GetMonitorObjects(AlfaRefArray objRefs)
    {
      errorState.Clear();
      AlfaDataSet ds = null;

      try
      {
        AlfaSql sql = new AlfaSql(objectClassName, objectShowProps.ToCommaString(), "");
        sql.SetVersion5();
        sql.Where = GetObjectsWhere(objRefs);
        ds = Cntx.GetDataSet(sql);
      }
      catch (Exception exc)
      {
        errorState.Set(exc, AppError.Error);
      }

      return ds;
    }

    /// <summary>
    /// Runs the item's method of type OnGetData, passing this monitor and anInfo so the handler can
    /// use the qualified-name helpers and GetHandlerDataSet. It returns quietly when there is no
    /// item, no code executor, or no such method with a MethodInfo. Exceptions from the handler are
    /// stored in errorState.
    /// </summary>
    public void OnGetData(StateMonitorDataInfo anInfo) // handler code
    {
      errorState.Clear();

      if (itemDef == null)
      {
        return;
      }

      AlfaMethod method = itemDef.Methods.FindByType("OnGetData");

      if (codeExecutor != null && method != null && method.MethodInfo != null)
      {
        object[] args = { this, anInfo };

        try
        {
          codeExecutor.Execute(ms.Context, method.MethodInfo, args, null);
        }
        catch (Exception exc)
        {
          errorState.Set(exc, AppError.Error);
        }
      }
    }

    /// <summary>
    /// Takes the template's ImageProperties or, when that is empty, the view manager's defaults for
    /// the class, and keeps only names the class defines. If nothing or only ID remains, it falls
    /// back to Name. Example: ImageProperties "ID" on a class with Name gives [Name]; on a class
    /// without Name it gives an empty list.
    /// </summary>
    protected AlfaStrArray GetMonitorImageProperties(AlfaStateMonitorDef aMonDef)
    {
      if (aMonDef == null)
      {
        return new AlfaStrArray();
      }

      string props = "";

      if (aMonDef.ImageProperties != "")
      {
        props = aMonDef.ImageProperties;
      }

      if (props == "")
      {
        props = Cntx.ModelSource.ViewManager.GetDefaultImageProperties(aMonDef.ClassName);
      }

      AlfaStrArray p = CheckValidProperties(Cntx, aMonDef.ClassName,props);

      if (p.Count == 0 || (p.Count == 1 && p[0] == "ID"))
      {
        p.Clear();
        AlfaClass cla = Cntx.ModelSource.FindClassByName(aMonDef.ClassName);

        if (cla != null && cla.GlobalProperties.Find("Name") != null)
        {
          p.Add("Name");
        }
      }

      return p;
    }

    public string GetQualifiedName(string aClassName, string aPropName)
    {
      return aClassName + "." + aPropName;
    }

    public string GetObjectQualifiedProperty(string aPropName)
    {
      return objectClassName + "." + aPropName;
    }

    public string GetContextQualifiedProperty(string aPropName)
    {
      return contextClassName + "." + aPropName;
    }

    public string GetQualifiedNames(string aClassName, string aPropNames)
    {
      return GetQualifiedArray(aClassName, aPropNames).ToCommaString();
    }

    /// <summary>
    /// Splits a comma list and prefixes each entry with the class name. Example: class Server with
    /// "Name,Code" gives Server.Name and Server.Code.
    /// </summary>
    public AlfaStrArray GetQualifiedArray(string aClassName, string aPropNames)
    {
      AlfaStrArray q = new AlfaStrArray(aPropNames, ',');

      for (int i = 0; i < q.Count; i++)
      {
        q[i] = aClassName + "." + q[i];
      }
      
      return q;
    }
    /// <summary>
    /// Same prefixing, starting from an existing array instead of a comma string.
    /// </summary>
    public AlfaStrArray GetQualifiedArray(string aClassName, AlfaStrArray aPropNames)
    {
      AlfaStrArray q = new AlfaStrArray(aPropNames);

      for (int i = 0; i < q.Count; i++)
      {
        q[i] = aClassName + "." + q[i];
      }
      
      return q;
    }

    /// <summary>
    /// Returns "" when the data set has no qualified ID column, as happens when the object class
    /// has no ID property.
    /// </summary>
    public string GetObjectId(AlfaDataSet ds, int index)
    {
      string colName = GetObjectQualifiedProperty("ID");

      if (ds.Columns.IndexOf(colName) != -1)
      {
        return ds.GetString(index, colName);
      }

      return "";
    }

    /// <summary>
    /// Same as GetObjectId but for the context class's ID column.
    /// </summary>
    public string GetContextId(AlfaDataSet ds, int index)
    {
      string colName = GetContextQualifiedProperty("ID");

      if (ds.Columns.IndexOf(colName) != -1)
      {
        return ds.GetString(index, colName);
      }

      return "";
    }

    #region Properties
    public static AlfaStrArray CheckDateProperties(IAlfaContext aCntx, string aClassName, string aPropNames)
    {
      AlfaStrArray pr = new AlfaStrArray(aPropNames, ',');
      return CheckDateProperties(aCntx, aClassName, pr);
    }

    /// <summary>
    /// Keeps only the requested names that are DateTime properties of the class and returns the
    /// class's property names in request order. Repeated requests are kept, and an unknown class
    /// gives an empty list.
    /// </summary>
    public static AlfaStrArray CheckDateProperties(IAlfaContext aCntx, string aClassName, AlfaStrArray aPropNames)
    {
      AlfaStrArray validProps = new AlfaStrArray();
      AlfaClass cla = aCntx.ModelSource.FindClassByName(aClassName);

      if (cla != null)
      {
        AlfaPropertyArray classProperties = cla.GlobalProperties;

        for (int i = 0; i < aPropNames.Count; i++)
        {
          AlfaProperty property = classProperties.Find(aPropNames[i]);

          if (property != null && property.Type == AlfaValueType.DateTime)
          {
            validProps.Add(property.Name);
          }
        }
      }

      return validProps;
    }
    /// <summary>
    /// Same filter as CheckDateProperties, routed through the AlfaPropertyArray overload and turned
    /// back into names.
    /// </summary>
    public static AlfaStrArray GetMonitoredDateProperties(IAlfaContext aCntx, string aClassName, string aPropNames)
    {
      AlfaStrArray properties = new AlfaStrArray(aPropNames, ',');
      AlfaPropertyArray props = new AlfaPropertyArray();
      GetMonitoredDateProperties(aCntx, aClassName, properties, props);
      AlfaStrArray strProps = new AlfaStrArray();

      for (int i = 0; i < props.Count; i++)
      {
        AlfaProperty prop = props[i];
        strProps.Add(prop.Name);
      }

      return strProps;
    }
    public static void GetMonitoredDateProperties(IAlfaContext aCntx, string aClassName, string aPropNames, AlfaPropertyArray props)
    {
      AlfaStrArray properties = new AlfaStrArray(aPropNames, ',');
      GetMonitoredDateProperties(aCntx, aClassName, properties, props);
    }
    /// <summary>
    /// Appends to the caller's props without clearing it, so repeated calls accumulate results.
    /// </summary>
    public static void GetMonitoredDateProperties(IAlfaContext aCntx, string aClassName, AlfaStrArray aPropNames, AlfaPropertyArray props)
    {
      AlfaClass cla = aCntx.ModelSource.FindClassByName(aClassName);

      if (cla != null)
      {
        AlfaPropertyArray classProperties = cla.GlobalProperties;

        for (int i = 0; i < aPropNames.Count; i++)
        {
          AlfaProperty property = classProperties.Find(aPropNames[i]);

          if (property != null && property.Type == AlfaValueType.DateTime)
          {
            props.Add(property);
          }
        }
      }
    }
    /// <summary>
    /// Like CheckDateProperties but without the type check. Unknown names are dropped, order and
    /// repeats are kept, and an unknown class yields an empty list.
    /// </summary>
    public static AlfaStrArray CheckValidProperties(IAlfaContext aCntx, string aClassName, string aPropNames)
    {
      AlfaStrArray properties = new AlfaStrArray(aPropNames, ',');
      AlfaStrArray validProps = new AlfaStrArray();
      AlfaClass cla = aCntx.ModelSource.FindClassByName(aClassName);

      if (cla != null)
      {
        AlfaPropertyArray classProperties = cla.GlobalProperties;

        for (int i = 0; i < properties.Count; i++)
        {
          AlfaProperty property = classProperties.Find(properties[i]);

          if (property != null)
          {
            validProps.Add(property.Name);
          }
        }
      }

      return validProps;
    }

    public static AlfaStrArray GetMonitoredProperties(IAlfaContext aCntx, string aClassName, string aPropNames)
    {
      AlfaStrArray properties = new AlfaStrArray(aPropNames, ',');
      AlfaPropertyArray props = new AlfaPropertyArray();
      GetMonitoredProperties(aCntx, aClassName, properties, props);
      AlfaStrArray strProps = new AlfaStrArray();

      for (int i = 0; i < props.Count; i++)
      {
        AlfaProperty prop = props[i];
        strProps.Add(prop.Name);
      }

      return strProps;
    }

    public static void GetMonitoredProperties(IAlfaContext aCntx, string aClassName, string aPropNames, AlfaPropertyArray props)
    {
      AlfaStrArray properties = new AlfaStrArray(aPropNames, ',');
      GetMonitoredProperties(aCntx, aClassName, properties, props);
    }

    /// <summary>
    /// Unlike the date variant, this skips repeated requested names through the hashtable. Example:
    /// "Name,Code,Name" adds Name and Code once each. The check is on the name as requested, before
    /// lookup, and results are appended to props.
    /// </summary>
    public static void GetMonitoredProperties(IAlfaContext aCntx, string aClassName, AlfaStrArray propNames, AlfaPropertyArray props)
    {
      AlfaClass cla = aCntx.ModelSource.FindClassByName(aClassName);

      if (cla != null)
      {
        Hashtable hash = new Hashtable();
        AlfaPropertyArray classProperties = cla.GlobalProperties;

        for (int i = 0; i < propNames.Count; i++)
        {
          string propName = propNames[i];

          if (hash[propName] == null)
          {
            hash.Add(propName, propName);
            AlfaProperty property = classProperties.Find(propName);

            if (property != null)
            {
              props.Add(property);
            }
          }
        }
      }
    }

    /// <summary>
    /// False both for an unknown class and for an unknown property.
    /// </summary>
    public static bool IsValidProperty(IAlfaContext aCntx, string aClassName, string aPropName)
    {
      bool valid = false;
      AlfaClass cla = aCntx.ModelSource.FindClassByName(aClassName);

      if (cla != null)
      {
        valid = cla.GlobalProperties.Find(aPropName) != null;
      }

      return valid;
    }

    /// <summary>
    /// Splits both comma lists and returns AlfaStrArray.Intersection of them as a comma string.
    /// </summary>
    public static string GetPropertiesIntersection(string aProps1, string aProps2)
    {
      AlfaStrArray p1 = new AlfaStrArray(aProps1, ',');
      AlfaStrArray p2 = new AlfaStrArray(aProps2, ',');
      return p1.Intersection(p2).ToCommaString();
    }

    /// <summary>
    /// Builds one equality term per reference on the qualified RefStr column, and wraps two or more
    /// terms in an OR group. Example with two references on class C: "(OR  C.RefStr = r1 C.RefStr =
    /// r2)", where r1 and r2 are their ToSqlString values. One reference gives " C.RefStr = r1"
    /// without the group; none gives "".
    /// </summary>
    public string GetObjectsWhere(AlfaRefArray objRefs)
    {
      string dataWhere = "";
      string objectField = GetObjectQualifiedProperty("RefStr");

      for (int i = 0; i < objRefs.Count; i ++)
      {
        dataWhere += " " + objectField + " = " + objRefs[i].ToSqlString();
      }

      if (objRefs.Count > 1)
      {
        dataWhere = "(OR " + dataWhere + ")";
      }

      return dataWhere;
    }

    /// <summary>
    /// Single-reference form of GetObjectsWhere, producing the same term with no OR group.
    /// </summary>
    public string GetObjectWhere(AlfaReference anObjRef)
    {
      string objectField = GetObjectQualifiedProperty("RefStr");
      string dataWhere = " " + objectField + " = " + anObjRef.ToSqlString();

      return dataWhere;
    }

    /// <summary>
    /// For handler code: it copies the caller's AuditTime onto sql, so handler queries use the same
    /// time as the default query in GetData.
    /// </summary>
    public AlfaDataSet GetHandlerDataSet(AlfaSql sql, StateMonitorDataInfo anInfo)
    {
      sql.AuditTime = anInfo.AuditTime;
      return Cntx.GetDataSet(sql);
    }
    #endregion
  }
}
