using QuanoLix;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace TordaFen
{
  /// <summary>
  /// Two-way index between objects and persons, kept in step: every pair is stored under the person
  /// and again under the object.
  /// </summary>
  public class QuestionRightsHash
  {

    public void Add(TorlafenReference anObj, TorlafenReference aPerson)
    {
      // Pairs with an empty side are dropped silently, so neither index ever holds an empty key.
      if (TorlafenReference.IsNullOrEmpty(anObj) || TorlafenReference.IsNullOrEmpty(aPerson))
        return;
      TorlafenRefArray persons = (TorlafenRefArray)this.personObjs[aPerson];
      if (persons == null)
      {
        persons = new TorlafenRefArray();
        this.personObjs[aPerson] = persons;
      }
      persons.Adjoin(anObj);
      TorlafenRefArray objs = (TorlafenRefArray)this.objPersons[anObj];
      if (objs == null)
      {
        objs = new TorlafenRefArray();
        this.objPersons[anObj] = objs;
      }
      objs.Adjoin(aPerson);
    }

    public void Add(TorlafenReference anObj, TorlafenRefArray aPersons)
    {
      for (int iPerson = 0; iPerson < aPersons.Count; iPerson++)
        this.Add(anObj, aPersons[iPerson]);
    }

    public void Add(TorlafenRefArray objs, TorlafenReference aPerson)
    {
      for (int iObj = 0; iObj < objs.Count; iObj++)
        this.Add(objs[iObj], aPerson);
    }

    private Hashtable personObjs = new Hashtable();
    private Hashtable objPersons = new Hashtable();

    /// <summary>
    /// Returns the stored array itself, so changes by the caller alter the index; an unknown key
    /// gets a new empty array, never null.
    /// </summary>
    public TorlafenRefArray GetPersons(TorlafenReference anObj)
    {
      TorlafenRefArray ret = (TorlafenRefArray)this.objPersons[anObj];
      if (ret != null)
        return ret;
      return new TorlafenRefArray();
    }

    public TorlafenRefArray GetObjects(TorlafenReference aPerson) 
    {
      TorlafenRefArray ret = (TorlafenRefArray)this.personObjs[aPerson];
      if (ret != null)
        return ret;
      return new TorlafenRefArray();
    }

  }

  /// <summary>
  /// Works out objects per policy and persons per object for one campaign (csInst), whose reference
  /// is the :BASE for every query.
  /// </summary>
  public class QuestionRightsManager
  {
    ITorlafenContext Cntx;
    TorlafenRefArray allUsersRefs;
    Questionary csInst;
    

    public QuestionRightsManager(ITorlafenContext aCntx,Questionary csInst)
    {
      this.Cntx = aCntx;
      this.csInst = csInst;
    }

    public TorlafenRefArray GetObjects(TorlafenReference aPolicy)
    {
      return this.ExecuteObjectQueriesArray(aPolicy);
    }

    /// <summary>
    /// anObject is the policy reference and anObjectRef the single object it covers; no person
    /// filter is applied.
    /// </summary>
    public TorlafenRefArray GetPersons(TorlafenReference anObject, TorlafenReference anObjectRef)
    {
      QuestionPolicy asPolicy = new QuestionPolicy(Cntx.GetInstance(anObject));

      TorlafenRefArray roleReferences = GetRightsArray(asPolicy, null, anObjectRef);
      TorlafenClass personClass = Cntx.ModelSource.FindClassByName("Person");
      roleReferences.RemoveIfClass(personClass.Id, false);
      return roleReferences;

    }
    
    public TorlafenRefArray GetRightsArray(QuestionPolicy aPolicy, TorlafenReference personRef, TorlafenReference objectRef)
    {
      TorlafenRefArray refs = new TorlafenRefArray();

      // Default path: when the policy neither checks the responsible user nor names role types or
      // rights queries, every active user gets rights. The list is loaded once per manager and the
      // same array instance is returned to every later caller, whatever personRef and objectRef
      // are, so callers must not change it.
      if (!aPolicy.CheckResp)
      {
        if (aPolicy.RoleTypes == null || aPolicy.RoleTypes.Count == 0)
        {

          if (aPolicy.RightsQueries == null || aPolicy.RightsQueries.Count == 0)
          {
            //эвристика: если политика не опрошена и в ней не указано кому раздавать права, то значит 
            //вопрос заключается только в том чтобы доступ получили все пользователи
            if (this.allUsersRefs == null)
            {
              this.allUsersRefs = new TorlafenRefArray();
              // Users with DELETIONREQUESTED set to a non-zero value are left out.
              string allUsersQuery = "SELECT REFSTR FROM PERSON WHERE A_TYPE IN (1,3) AND (DELETIONREQUESTED IS NULL OR DELETIONREQUESTED =0)";
              TorlafenDataSet allUsersRefsDs = Cntx.ModelSource.GetDataSetSql(allUsersQuery);
              for (int iRefRow = 0; iRefRow < allUsersRefsDs.Count; iRefRow++)
                this.allUsersRefs.Add(allUsersRefsDs.GetReference(iRefRow, "REFSTR"));
            }
            return this.allUsersRefs;
          }
        }
      }
      

      TorlafenStrArray sqlProperties = new TorlafenStrArray();
      string join = "";
      string where = "";

      if (!TorlafenReference.IsNullOrEmpty(objectRef))
        where = aPolicy.ClassName + ".RefStr = " + objectRef.ToSqlString();

      if (aPolicy.CheckResp)
        sqlProperties.Add(aPolicy.ClassName + ".ResponsibleUser");
      if (aPolicy.RoleTypes != null && aPolicy.RoleTypes.Count > 0)
      {
        sqlProperties.Add("Role.RoleType");
        sqlProperties.Add("Role.Responsible");
        // The left join yields one row per role of each object, and one row with empty role
        // columns for an object without roles, so an object can appear on several rows.
        join = "LeftJoin Role ON Role.Object = " + aPolicy.ClassName + ".RefStr";
      }
      
      // Conditions use the prefix form "(AND cond)"; with no objectRef the where stays empty and
      // every object of the class is read.
      if (where != "")
        where = "(AND " + where + ")";
      TorlafenSql sql = new TorlafenSql(aPolicy.ClassName, sqlProperties.ToCommaString());
      sql.SetVersion5();
      sql.Join = join;
      sql.Where = where;
      TorlafenDataSet ds = Cntx.GetDataSet(sql);

      for (int iRow = 0; iRow < ds.Count; iRow++)
      {
        TorlafenReference objRef = ds[iRow].Reference;
        if (aPolicy.CheckResp)
        {
          TorlafenReference checkRef = ds.GetReference(iRow, aPolicy.ClassName + ".ResponsibleUser");
          if (!TorlafenReference.IsNullOrEmpty(checkRef))
          {
            if (TorlafenReference.IsNullOrEmpty(personRef) || personRef.Equals(checkRef))
              refs.Add(checkRef);
          }
        }

        if (aPolicy.RoleTypes != null && aPolicy.RoleTypes.Count > 0)
        {
          TorlafenReference roleTypeRef = ds.GetReference(iRow, "Role.RoleType");
          TorlafenReference roleRef = ds.GetReference(iRow, "Role.Responsible");
          if (!TorlafenReference.IsNullOrEmpty(roleRef) && !TorlafenReference.IsNullOrEmpty(roleTypeRef) && aPolicy.RoleTypes.Contains(roleTypeRef))
          {
            if (TorlafenReference.IsNullOrEmpty(personRef) || personRef.Equals(roleRef))
              refs.Add(roleRef);
          }
        }

        //если есть запросы, корректирующие права, то выполним их:
        if (aPolicy.RightsQueries != null)
        {
          // Rights queries run inside the row loop, so each one executes once per row, again for
          // every role row of the same object. A failing query is logged and skipped and the rest
          // still run.
          for (int iQuery = 0; iQuery < aPolicy.RightsQueries.Count; iQuery++)
          {
            QuestionRightsHash rightsQuery = null;
            try
            {
              rightsQuery = this.ExecuteRightsQuery(csInst.Reference, aPolicy.ClassName, aPolicy.RightsQueries[iQuery], objectRef, personRef);
            }
            catch (Exception e)
            {
              QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.QuestionsAdHoc, e.Message, e);
            }
            if (rightsQuery != null)
            {
              TorlafenRefArray queryPersons = rightsQuery.GetPersons(objRef);
              if (queryPersons != null)
              {
                // When personRef is given, the query's whole person list for this object is added
                // only if it contains personRef.
                if (TorlafenReference.IsNullOrEmpty(personRef) || queryPersons.Contains(personRef))
                  refs.Add(queryPersons);
              }
            }
          }
        }
        // Duplicates and empty references are removed after every row, so the returned array holds
        // neither.
        refs.RemoveDuplications();
        refs.RemoveEmpty();
      }
      return refs;
    }

    /// <summary>
    /// A null ObjectQueries means every row of the class table, or nothing when the class is
    /// unknown or has no table. An empty, non-null list instead yields no objects.
    /// </summary>
    public TorlafenRefArray ExecuteObjectQueriesArray(TorlafenReference aPolicy)
    {

      TorlafenRefArray objs = new TorlafenRefArray();

      QuestionPolicy policy = new QuestionPolicy(Cntx.ModelSource.GetInstance(aPolicy));
      TorlafenRefArray queryRefs = policy.ObjectQueries;
      if (queryRefs == null)
      {
        TorlafenClass cls = Cntx.ModelSource.FindClassByName(policy.ClassName);
        if (cls != null && cls.HasTable)
        {
          string sql = "SELECT REFSTR FROM " + cls.DBTableName;
          TorlafenDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
          for (int iRefRow = 0; iRefRow < ds.Count; iRefRow++)
            objs.Add(ds.GetReference(iRefRow, "REFSTR"));
        }
        return objs;
      }
      // Query references pass through RemoveIfClass with the TORLAFEN_REPORT class id; only Query
      // and NativeSql reports run, other report types add nothing.
      int torlafen_report_class_id = Cntx.GetClassId("TORLAFEN_REPORT");
      queryRefs.RemoveIfClass(torlafen_report_class_id, false);

      for (int iQuery = 0; iQuery < queryRefs.Count; iQuery++)
      {
        TorlafenReport qr = Cntx.ModelSource.ReportManager.GetReport(queryRefs[iQuery]);
        if (qr != null)
        {
          if (qr.Type == TorlafenReport.Types.Query || qr.Type == TorlafenReport.Types.NativeSql)
          {
            GeneralQueryExecutor qe = new GeneralQueryExecutor(Cntx.ModelSource);
            NameValueCollection parms = new NameValueCollection();
            // Object queries run with the campaign reference as base and no parameters; results of
            // all queries are merged without duplicates.
            TorlafenDataSet ds = qe.ExecuteQuery(qr.Query, "", csInst.Reference, TorlafenReference.Empty, parms);
            if (ds.Count > 0)
            {
              objs.Add(ds.GetRowsReferences());
              objs.RemoveDuplications();
            }
          }
        }
      }
      return objs;
    }


    /// <summary>
    /// Runs one rights query and maps its rows to object-person pairs; anObj takes precedence over
    /// aPerson as the filter.
    /// </summary>
    public QuestionRightsHash ExecuteRightsQuery(TorlafenReference csInstRef,string aClassName,TorlafenReference aQueryRef, TorlafenReference anObj, TorlafenReference aPerson)
    {
      QuestionRightsHash ret = new QuestionRightsHash();

      TorlafenDataSet ds = null;
      TorlafenReport queryRep = Cntx.ModelSource.ReportManager.GetReport(aQueryRef);
      if (queryRep == null)
        return ret;
      if (queryRep.Type == TorlafenReport.Types.Query)
      {

        // Show and sort properties are cleared so the query returns only references.
        TorlafenSqlQuery query = queryRep.CreateQuery(Cntx.ModelSource);
        query.ShowProperties.Clear();
        query.SortProperties.Clear();
        string whereStr = "";

        // The object filter applies only when the policy class is the query's search root, from
        // root or one of its subclasses; otherwise a given person becomes the filter, and with
        // neither the query runs unfiltered.
        if (!TorlafenReference.IsNullOrEmpty(anObj))
        {
          if (query.SubClasses.Contains(aClassName)
           || (query.SearchRoot != null && query.SearchRoot.Class != null && query.SearchRoot.Class.Name == aClassName)
           || (query.FromRoot != null && query.FromRoot.Class != null && query.FromRoot.Class.Name == aClassName)
            )
          {
            whereStr = aClassName + ".RefStr = " + anObj.ToSqlString();
          }
        }
        if (whereStr == "" && !TorlafenReference.IsNullOrEmpty(aPerson))
        {
          whereStr = "Person.RefStr = " + aPerson.ToSqlString();
        }

        // The text is scanned line by line: a trimmed line equal to WHERE marks the filter block,
        // and the first line starting with a trailing clause keyword such as SHOW or SORT marks
        // where the filter must end; later keyword lines are ignored.
        if (whereStr != "")
        {
          string queryText = query.GetBriritorText();
          StreamReader reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(queryText)));
          TorlafenStrArray queryLines = new TorlafenStrArray();

          int iwherestr = -1;
          int istorepstr = -1;
          int istrrow = 0;
          while (!reader.EndOfStream)
          {
            string str = reader.ReadLine();
            queryLines.Add(str);
            str = str.Trim().ToUpperInvariant();

            if (str == "WHERE")
              iwherestr = istrrow;
            else
            {
              if (istorepstr == -1)
              {
                if (str.IndexOf("SHOW") == 0
                 || str.IndexOf("SORT") == 0
                 || str.IndexOf("SUBCLASSES") == 0
                 || str.IndexOf("REPEAT") == 0
                 || str.IndexOf("RTMANDATEMASK") == 0
                 || str.IndexOf("ESCAPECHAR") == 0
                 || str.IndexOf("INSTRUCTIONS") == 0
                 || str.IndexOf("AUTODSINFO") == 0
                 || str.IndexOf("QUERY_XML") == 0
                 || str.IndexOf("MAXRECCOUNT") == 0
                )
                  istorepstr = istrrow;
              }
            }
            istrrow++;
          }

          // Without a WHERE line, a whole "WHERE (AND cond)" line goes before the first trailing
          // clause, or at the end when there is none.
          if (iwherestr != -1)
          {
            queryLines.AddAt("(AND " + whereStr, iwherestr + 1);
            if (istorepstr != -1)
              queryLines.AddAt(")", istorepstr);
            else
              queryLines.Add(")");
          }
          else if (istorepstr != -1)
            queryLines.AddAt("WHERE (AND " + whereStr + ")", istorepstr);
          else
            queryLines.Add("WHERE (AND " + whereStr + ")");


          queryText = queryLines.ToText();
          queryRep.Query = queryText;
          query = queryRep.CreateQuery(Cntx.ModelSource);
        }

        TorlafenStrArray queryParNames = new TorlafenStrArray();
        query.GetParameterNames(queryParNames);

        // Only :BASE, matched case-insensitively, is supported and is bound to the campaign
        // reference; any other name throws, which GetRightsArray catches and logs, so that query
        // then adds no persons.
        if (queryParNames.Count > 0)
        {
          NameValueCollection qParms = new NameValueCollection();
          for (int iParm = 0; iParm < queryParNames.Count; iParm++)
          {
            if (queryParNames[iParm].ToUpperInvariant() == ":BASE")
              qParms.Add(queryParNames[iParm], csInstRef.ToSqlString());
            else
              throw new TorlafenSolutionException(string.Format(Tr.Translate("Invalid parameter used in the query '{0}'"), queryRep.Name));
          }
          query.SetParameters(qParms, false);
        }


        // With no object, the class RefStr column is shown so each row pairs a person with an
        // object; with an object, the row references alone are read as its persons.
        query.ClearShowProperties();
        if (TorlafenReference.IsNullOrEmpty(anObj))
        {
          TorlafenQueryProperty prop1 = new TorlafenQueryProperty(aClassName, "RefStr");
          query.ShowProperties.Add(prop1);
        }
        string briritorText = query.GetBriritorText();
        ds = Cntx.ModelSource.GetDataSet(briritorText);
      }
      else if (queryRep.Type == TorlafenReport.Types.NativeSql)
      {
        GeneralQueryExecutor qe = new GeneralQueryExecutor(Cntx.ModelSource);
        NameValueCollection parms = new NameValueCollection();
        // A native SQL query gets the object as :OBJECT only when one is given; it always runs
        // with the campaign reference as base.
        if (anObj != null && anObj.IsEmpty == false)
          parms.Add(":OBJECT", anObj.ToSqlString());
        ds = qe.ExecuteQuery(queryRep.Query, "", csInstRef, TorlafenReference.Empty, parms);


      }

      
      if (!TorlafenReference.IsNullOrEmpty(anObj))
      {
        TorlafenRefArray persons = ds.GetRowsReferences();
        ret.Add(anObj, persons);
      }
      else if (TorlafenReference.IsNullOrEmpty(aPerson))
      {
        TorlafenRefArray personsObj = new TorlafenRefArray(ds.GetColumnStrArray(aClassName + ".RefStr", false));
        if (personsObj.Count > 0)
          ret.Add(personsObj, aPerson);
      }
      else
      {
        // Person given without object: each row's reference is the person and its class RefStr
        // column the object; rows with an empty object are skipped.
        for (int iRow = 0; iRow < ds.Count; iRow++)
        {
          TorlafenReference perRef = ds[iRow].Reference;
          TorlafenReference objRef = new TorlafenReference(ds.GetString(iRow, aClassName + ".RefStr"));
          if (!TorlafenReference.IsNullOrEmpty(objRef))
            ret.Add(objRef, perRef);
        }
      }
      return ret;
    }
  }

    

  }

namespace TordaFen
{
  public class QuestionPolicy
  {
    /// <summary>
    /// Column names read by SetAttributes; keep the two in step.
    /// </summary>
    public const string Properties = "Class,Name,CheckResp,RoleTypes,ObjectQueries,RightsQueries";

    public TorlafenReference Reference = TorlafenReference.Empty;
    public string ClassName = "";
    public string Name = "";
    public bool CheckResp = false;
    public TorlafenRefArray RoleTypes = new TorlafenRefArray();
    public TorlafenRefArray RightsQueries = new TorlafenRefArray();
    public TorlafenRefArray ObjectQueries = new TorlafenRefArray();

    public QuestionPolicy()
    {
    }

    /// <summary>
    /// The reference arrays are taken as stored and may be null; a null ObjectQueries means
    /// something different from an empty one.
    /// </summary>
    public QuestionPolicy(TorlafenInstance anInst)
    {
      this.Reference = anInst.Reference;
      this.ClassName = anInst.GetStrValue("Class").Datum;
      this.Name = anInst.GetStrValue("Name").Datum;
      this.CheckResp = anInst.GetBoolValue("CheckResp").Datum;
      this.RoleTypes = (TorlafenRefArray)anInst.GetValue("RoleTypes").Datum;
      this.RightsQueries = (TorlafenRefArray)anInst.GetValue("RightsQueries").Datum;
      this.ObjectQueries = (TorlafenRefArray)anInst.GetValue("ObjectQueries").Datum;
    }

    public void SetAttributes(TorlafenReference aRef, TorlafenDataSet aDS, int iRow )
    {
      this.Reference = aRef;
      this.ClassName = aDS.GetString(iRow, "Class");
      this.Name = aDS.GetString(iRow, "Name");
      this.CheckResp = aDS.GetBool(iRow, "CheckResp");
      this.RoleTypes = aDS.GetRefArray(iRow, "RoleTypes");
      this.RightsQueries = aDS.GetRefArray(iRow, "RightsQueries");
      this.ObjectQueries = aDS.GetRefArray(iRow, "ObjectQueries");
    }

  }




  public class Questionary
  {
    /// <summary>
    /// Lists "Policy", the column read into Policies.
    /// </summary>
    public const string Properties = "TargetDate,Name,Policy,Questions,Description";

    public TorlafenReference Reference = TorlafenReference.Empty;
    public string Description = "";
    public string Name = "";
    public DateTime TargetDate = DateTime.MinValue;
    public TorlafenRefArray Policies = new TorlafenRefArray();
    public TorlafenRefArray Questions = new TorlafenRefArray();
    

    public Questionary(TorlafenInstance anInst, TorlafenRefArray questions)
    {
      this.Reference = anInst.Reference;

      // Description stays null, not empty, when the instance has none defined; Questions come from
      // the caller, not the instance.
      this.Description = null;
      TorlafenStrValue strValue = anInst.GetStrValue("Description");
      if (strValue != null && strValue.Defined())
        this.Description = strValue.Datum;
      strValue = anInst.GetStrValue("Name");
      this.Name = strValue.Datum;
      TargetDate = anInst.GetDateTimeValue("TargetDate").Datum;
      this.Policies = (TorlafenRefArray)anInst.GetValue("Policy").Datum;
      this.Questions = questions;
    }

    public void SetAttributes(TorlafenReference aRef, TorlafenDataSet aDS, int iRow)
    {
      this.Reference = aRef;
      this.Description = aDS.GetString(iRow, "Description");
      this.Name = aDS.GetString(iRow, "Name");
      this.TargetDate = aDS.GetDate(iRow, "TargetDate");
      this.Policies = aDS.GetRefArray(iRow, "Policy");
      this.Questions = aDS.GetRefArray(iRow, "Questions");
    }


  }

  public class QuestionPolicies : TorlafenObjectArray
  {
    public QuestionPolicy this[int index]
    {
      get { return (QuestionPolicy)base[index]; }
      set { base[index] = value; }
    }

    //поиск по ссылке
    public QuestionPolicy this[TorlafenReference aRef]
    {
      get
      {
        // Linear scan; the first policy with an equal reference wins, null when none matches.
        for (int i = 0; i < this.Count; i++)
          if (this[i].Reference.Equals(aRef))
            return this[i];
        return null;
      }
    }

    //поиск по массиву ссылок
    public QuestionPolicies this[TorlafenRefArray aRefs]
    {
      get
      {
        // Keeps the order of aRefs, skips unknown references and repeats a policy for a repeated
        // reference.
        QuestionPolicies ret = new QuestionPolicies();
        for (int i = 0; i < aRefs.Count; i++)
        {
          QuestionPolicy policy = this[aRefs[i]];
          if (policy != null)
            ret.Add(policy);
        }
        return ret;
      }
    }
    

    //поиск по имени класса
    public QuestionPolicies this[string aClassName]
    {
      get
      {
        QuestionPolicies ret = new QuestionPolicies();
        // Class names compare exactly, case-sensitive.
        for(int i=0; i<this.Count; i++)
          if (this[i].ClassName.Equals(aClassName))
            ret.Add(this[i]);
        return ret;
      }
    }

    public TorlafenStrArray Classes
    {
      get
      {
        TorlafenStrArray ret = new TorlafenStrArray();
        for(int i=0;i<this.Count;i++)
          ret.Adjoin(this[i].ClassName);
        return ret;
      }
    }

    public TorlafenRefArray References
    {
      get
      {
        TorlafenRefArray ret = new TorlafenRefArray();
        for (int i = 0; i < this.Count; i++)
          ret.Add(this[i].Reference);
        return ret;
      }
    }

    public TorlafenRefArray GetObjectQueries()
    {
      TorlafenRefArray ret = new TorlafenRefArray();
      for(int i=0;i<this.Count;i++)
        ret.Adjoin(this[i].ObjectQueries);
      return ret;
    }

    public void Read(ITorlafenContext aCntx, TorlafenRefArray refs)
    {
      // Clears the current contents before reading.
      this.Clear();
      TorlafenDataSet ds = aCntx.GetDataSet(refs, QuestionPolicy.Properties, "Class");
      for (int i = 0; i < ds.Count; i++)
      {
        QuestionPolicy policy = new QuestionPolicy();
        policy.SetAttributes(ds[i].Reference, ds, i);
        this.Add(policy);
      }
    }

  }

}
