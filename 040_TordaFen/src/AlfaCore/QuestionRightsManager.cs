/*
 * Decides which objects a questionary policy covers and which persons get rights on them. A policy
 * names a class and can grant rights to the object's responsible user, to holders of chosen role
 * types and to persons returned by rights queries. QuestionRightsManager turns these into SQL or
 * stored report queries, runs them against the model source and merges the person references.
 * ExecuteRightsQuery returns its object-person pairs in a QuestionRightsHash, from which
 * GetRightsArray picks the persons of each object row. QuestionPolicy, Questionary and
 * QuestionPolicies are plain holders filled from a model instance or a data set row.
 */
using QuanoLix;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace AlfaCore
{
  /// <summary>
  /// Two-way index between objects and persons: each Add records the pair in both tables, so
  /// GetPersons and GetObjects answer from either side without a scan.
  /// </summary>
  public class QuestionRightsHash
  {

    public void Add(AlfaReference anObj, AlfaReference aPerson)
    {
      // Pairs with a null or empty side are dropped silently, so the bulk overloads can be given
      // arrays that contain empty references.
      if (AlfaReference.IsNullOrEmpty(anObj) || AlfaReference.IsNullOrEmpty(aPerson))
        return;
      AlfaRefArray persons = (AlfaRefArray)this.personObjs[aPerson];
      if (persons == null)
      {
        persons = new AlfaRefArray();
        this.personObjs[aPerson] = persons;
      }
      persons.Adjoin(anObj);
      AlfaRefArray objs = (AlfaRefArray)this.objPersons[anObj];
      if (objs == null)
      {
        objs = new AlfaRefArray();
        this.objPersons[anObj] = objs;
      }
      objs.Adjoin(aPerson);
    }

    public void Add(AlfaReference anObj, AlfaRefArray aPersons)
    {
      for (int iPerson = 0; iPerson < aPersons.Count; iPerson++)
        this.Add(anObj, aPersons[iPerson]);
    }

    public void Add(AlfaRefArray objs, AlfaReference aPerson)
    {
      for (int iObj = 0; iObj < objs.Count; iObj++)
        this.Add(objs[iObj], aPerson);
    }

    private Hashtable personObjs = new Hashtable();
    private Hashtable objPersons = new Hashtable();

    /// <summary>
    /// Both lookups return a new empty array when nothing was recorded for the key, so callers
    /// never receive null.
    /// </summary>
    public AlfaRefArray GetPersons(AlfaReference anObj)
    {
      AlfaRefArray ret = (AlfaRefArray)this.objPersons[anObj];
      if (ret != null)
        return ret;
      return new AlfaRefArray();
    }

    public AlfaRefArray GetObjects(AlfaReference aPerson) 
    {
      AlfaRefArray ret = (AlfaRefArray)this.personObjs[aPerson];
      if (ret != null)
        return ret;
      return new AlfaRefArray();
    }

  }

  public class QuestionRightsManager
  {
    IAlfaContext Cntx;
    /// <summary>
    /// Filled on the first call that needs it and then reused for the lifetime of this manager;
    /// nothing here resets it.
    /// </summary>
    AlfaRefArray allUsersRefs;
    /// <summary>
    /// Its Reference is passed as the base instance to every query run by this manager.
    /// </summary>
    Questionary csInst;
    

    public QuestionRightsManager(IAlfaContext aCntx,Questionary csInst)
    {
      this.Cntx = aCntx;
      this.csInst = csInst;
    }

    public AlfaRefArray GetObjects(AlfaReference aPolicy)
    {
      return this.ExecuteObjectQueriesArray(aPolicy);
    }

    /// <summary>
    /// anObject is the policy instance and anObjectRef the object whose persons are wanted; no
    /// person filter is passed, so all matching persons are collected and then passed through
    /// RemoveIfClass with the Person class id. A class named Person must exist in the model.
    /// </summary>
    public AlfaRefArray GetPersons(AlfaReference anObject, AlfaReference anObjectRef)
    {
      QuestionPolicy asPolicy = new QuestionPolicy(Cntx.GetInstance(anObject));

      AlfaRefArray roleReferences = GetRightsArray(asPolicy, null, anObjectRef);
      AlfaClass personClass = Cntx.ModelSource.FindClassByName("Person");
      roleReferences.RemoveIfClass(personClass.Id, false);
      return roleReferences;

    }
    
    /// <summary>
    /// Collects the persons a policy grants rights to, optionally limited to one object (objectRef)
    /// and one person (personRef); an empty personRef means no person filter. Sources are merged
    /// into one array: the responsible user when CheckResp is set, role holders whose type is in
    /// RoleTypes, and the results of each rights query.
    /// </summary>
    public AlfaRefArray GetRightsArray(QuestionPolicy aPolicy, AlfaReference personRef, AlfaReference objectRef)
    {
      AlfaRefArray refs = new AlfaRefArray();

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
              this.allUsersRefs = new AlfaRefArray();
              // Persons with DELETIONREQUESTED set to a non-zero value are left out.
              string allUsersQuery = "SELECT REFSTR FROM PERSON WHERE A_TYPE IN (1,3) AND (DELETIONREQUESTED IS NULL OR DELETIONREQUESTED =0)";
              AlfaDataSet allUsersRefsDs = Cntx.ModelSource.GetDataSetSql(allUsersQuery);
              for (int iRefRow = 0; iRefRow < allUsersRefsDs.Count; iRefRow++)
                this.allUsersRefs.Add(allUsersRefsDs.GetReference(iRefRow, "REFSTR"));
            }
            // This path returns the shared cached array itself and ignores personRef and
            // objectRef.
            return this.allUsersRefs;
          }
        }
      }
      

      AlfaStrArray sqlProperties = new AlfaStrArray();
      string join = "";
      string where = "";

      // With objectRef set the query is narrowed to that one object, e.g. for class Task the
      // filter reads Task.RefStr = plus the reference's SQL string, then wrapped as (AND ...).
      if (!AlfaReference.IsNullOrEmpty(objectRef))
        where = aPolicy.ClassName + ".RefStr = " + objectRef.ToSqlString();

      if (aPolicy.CheckResp)
        sqlProperties.Add(aPolicy.ClassName + ".ResponsibleUser");
      if (aPolicy.RoleTypes != null && aPolicy.RoleTypes.Count > 0)
      {
        sqlProperties.Add("Role.RoleType");
        sqlProperties.Add("Role.Responsible");
        // The left join keeps objects that have no roles and gives one row per role otherwise, so
        // the loop below can meet the same object several times.
        join = "LeftJoin Role ON Role.Object = " + aPolicy.ClassName + ".RefStr";
      }
      
      if (where != "")
        where = "(AND " + where + ")";
      AlfaSql sql = new AlfaSql(aPolicy.ClassName, sqlProperties.ToCommaString());
      sql.SetVersion5();
      sql.Join = join;
      sql.Where = where;
      AlfaDataSet ds = Cntx.GetDataSet(sql);

      for (int iRow = 0; iRow < ds.Count; iRow++)
      {
        // The row's object reference is the key used below to look up rights-query persons.
        AlfaReference objRef = ds[iRow].Reference;
        if (aPolicy.CheckResp)
        {
          AlfaReference checkRef = ds.GetReference(iRow, aPolicy.ClassName + ".ResponsibleUser");
          if (!AlfaReference.IsNullOrEmpty(checkRef))
          {
            // With a person filter only that exact person is added; without one, every non-empty
            // responsible user is.
            if (AlfaReference.IsNullOrEmpty(personRef) || personRef.Equals(checkRef))
              refs.Add(checkRef);
          }
        }

        if (aPolicy.RoleTypes != null && aPolicy.RoleTypes.Count > 0)
        {
          AlfaReference roleTypeRef = ds.GetReference(iRow, "Role.RoleType");
          AlfaReference roleRef = ds.GetReference(iRow, "Role.Responsible");
          // A role holder counts only when both role fields are filled and the role type is one of
          // the policy's RoleTypes.
          if (!AlfaReference.IsNullOrEmpty(roleRef) && !AlfaReference.IsNullOrEmpty(roleTypeRef) && aPolicy.RoleTypes.Contains(roleTypeRef))
          {
            if (AlfaReference.IsNullOrEmpty(personRef) || personRef.Equals(roleRef))
              refs.Add(roleRef);
          }
        }

        //если есть запросы, корректирующие права, то выполним их:
        if (aPolicy.RightsQueries != null)
        {
          // Each rights query is executed again for every data set row with the same objectRef and
          // personRef; only the objRef lookup into its result differs per row.
          for (int iQuery = 0; iQuery < aPolicy.RightsQueries.Count; iQuery++)
          {
            QuestionRightsHash rightsQuery = null;
            // A failing rights query, including one rejected for an unsupported parameter, is
            // logged at debug level and adds no persons; the other queries and rows still run.
            try
            {
              rightsQuery = this.ExecuteRightsQuery(csInst.Reference, aPolicy.ClassName, aPolicy.RightsQueries[iQuery], objectRef, personRef);
            }
            catch (Exception e)
            {
              QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Query, e.Message, e);
            }
            if (rightsQuery != null)
            {
              AlfaRefArray queryPersons = rightsQuery.GetPersons(objRef);
              if (queryPersons != null)
              {
                // When personRef is in the query result the whole result is added: for persons [A,
                // P] and personRef P, both A and P go into refs.
                if (AlfaReference.IsNullOrEmpty(personRef) || queryPersons.Contains(personRef))
                  refs.Add(queryPersons);
              }
            }
          }
        }
        // Cleanup runs after every row, so the array is free of duplicates and empties once the
        // last row is done; with no rows the result is an empty array.
        refs.RemoveDuplications();
        refs.RemoveEmpty();
      }
      return refs;
    }

    /// <summary>
    /// Returns the objects a policy covers. A null ObjectQueries means every object of the policy's
    /// class, read from its table, or none if the class is unknown or has no table; a non-null
    /// empty list yields no objects, since the loop below then does nothing.
    /// </summary>
    public AlfaRefArray ExecuteObjectQueriesArray(AlfaReference aPolicy)
    {

      AlfaRefArray objs = new AlfaRefArray();

      QuestionPolicy policy = new QuestionPolicy(Cntx.ModelSource.GetInstance(aPolicy));
      AlfaRefArray queryRefs = policy.ObjectQueries;
      if (queryRefs == null)
      {
        AlfaClass cls = Cntx.ModelSource.FindClassByName(policy.ClassName);
        if (cls != null && cls.HasTable)
        {
          string sql = "SELECT REFSTR FROM " + cls.DBTableName;
          AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
          for (int iRefRow = 0; iRefRow < ds.Count; iRefRow++)
            objs.Add(ds.GetReference(iRefRow, "REFSTR"));
        }
        return objs;
      }
      // Query references pass through RemoveIfClass with the TORLAFEN_REPORT class id; only Query
      // and NativeSql reports run, other report types add nothing.
      int alfa_report_class_id = Cntx.GetClassId("ALFA_REPORT");
      queryRefs.RemoveIfClass(alfa_report_class_id, false);

      for (int iQuery = 0; iQuery < queryRefs.Count; iQuery++)
      {
        // References the report manager cannot resolve are skipped; the remaining reports run with
        // csInst as base instance and an empty parameter set, and their row references are merged
        // without duplicates.
        AlfaReport qr = Cntx.ModelSource.ReportManager.GetReport(queryRefs[iQuery]);
        if (qr != null)
        {
          if (qr.Type == AlfaReport.Types.Query || qr.Type == AlfaReport.Types.NativeSql)
          {
            GeneralQueryExecutor qe = new GeneralQueryExecutor(Cntx.ModelSource);
            NameValueCollection parms = new NameValueCollection();
            AlfaDataSet ds = qe.ExecuteQuery(qr.Query, "", csInst.Reference, AlfaReference.Empty, parms);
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
    /// Runs one rights query and returns the object-person pairs it yields, narrowed to anObj or
    /// else to aPerson. A reference that resolves to no report gives an empty hash. Query reports
    /// get the filter by rewriting their text; NativeSql reports receive the object as the :OBJECT
    /// parameter instead.
    /// </summary>
    public QuestionRightsHash ExecuteRightsQuery(AlfaReference csInstRef,string aClassName,AlfaReference aQueryRef, AlfaReference anObj, AlfaReference aPerson)
    {
      QuestionRightsHash ret = new QuestionRightsHash();

      AlfaDataSet ds = null;
      AlfaReport queryRep = Cntx.ModelSource.ReportManager.GetReport(aQueryRef);
      if (queryRep == null)
        return ret;
      if (queryRep.Type == AlfaReport.Types.Query)
      {

        AlfaSqlQuery query = queryRep.CreateQuery(Cntx.ModelSource);
        // Cleared before the text is generated, so the rewritten query carries none of the
        // report's own output columns or ordering.
        query.ShowProperties.Clear();
        query.SortProperties.Clear();
        string whereStr = "";

        if (!AlfaReference.IsNullOrEmpty(anObj))
        {
          // The object filter applies only when the policy class appears as a subclass, search
          // root or from root of the query; otherwise Person.RefStr is used when aPerson is set,
          // and with neither the query runs unfiltered.
          if (query.SubClasses.Contains(aClassName)
           || (query.SearchRoot != null && query.SearchRoot.Class != null && query.SearchRoot.Class.Name == aClassName)
           || (query.FromRoot != null && query.FromRoot.Class != null && query.FromRoot.Class.Name == aClassName)
            )
          {
            whereStr = aClassName + ".RefStr = " + anObj.ToSqlString();
          }
        }
        if (whereStr == "" && !AlfaReference.IsNullOrEmpty(aPerson))
        {
          whereStr = "Person.RefStr = " + aPerson.ToSqlString();
        }

        if (whereStr != "")
        {
          // The filter is spliced in line by line: iwherestr records a line that is exactly WHERE
          // after trimming and upper-casing, and istorepstr the first other line that starts with
          // one of the listed keywords.
          string queryText = query.GetBriritorText();
          StreamReader reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(queryText)));
          AlfaStrArray queryLines = new AlfaStrArray();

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

          // With a WHERE line the filter opens right after it and its closing bracket goes at the
          // recorded keyword line or the end; without one, a complete WHERE (AND filter) clause is
          // placed at the keyword line or appended.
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
          // The rewritten text is stored back into the report object and the query rebuilt from
          // it, so every step after this works on the filtered query.
          queryRep.Query = queryText;
          query = queryRep.CreateQuery(Cntx.ModelSource);
        }

        AlfaStrArray queryParNames = new AlfaStrArray();
        query.GetParameterNames(queryParNames);

        if (queryParNames.Count > 0)
        {
          NameValueCollection qParms = new NameValueCollection();
          for (int iParm = 0; iParm < queryParNames.Count; iParm++)
          {
            // Only :BASE (in any letter case) is supported and is bound to csInstRef; any other
            // parameter name throws AlfaSolutionException naming the report.
            if (queryParNames[iParm].ToUpperInvariant() == ":BASE")
              qParms.Add(queryParNames[iParm], csInstRef.ToSqlString());
            else
              throw new AlfaSolutionException(string.Format(Tr.Translate("Invalid parameter used in the query '{0}'"), queryRep.Name));
          }
          query.SetParameters(qParms, false);
        }


        query.ClearShowProperties();
        // Without an object filter the rows must carry the policy-class reference, which is read
        // back below from the column aClassName + ".RefStr".
        if (AlfaReference.IsNullOrEmpty(anObj))
        {
          AlfaQueryProperty prop1 = new AlfaQueryProperty(aClassName, "RefStr");
          query.ShowProperties.Add(prop1);
        }
        string briritorText = query.GetBriritorText();
        ds = Cntx.ModelSource.GetDataSet(briritorText);
      }
      else if (queryRep.Type == AlfaReport.Types.NativeSql)
      {
        GeneralQueryExecutor qe = new GeneralQueryExecutor(Cntx.ModelSource);
        NameValueCollection parms = new NameValueCollection();
        if (anObj != null && anObj.IsEmpty == false)
          parms.Add(":OBJECT", anObj.ToSqlString());
        ds = qe.ExecuteQuery(queryRep.Query, "", csInstRef, AlfaReference.Empty, parms);


      }

      
      // With anObj set, every row reference is taken as a person of anObj. With only aPerson set,
      // each row pairs its own reference as the person with the object read from the RefStr
      // column, skipping rows without an object.
      if (!AlfaReference.IsNullOrEmpty(anObj))
      {
        AlfaRefArray persons = ds.GetRowsReferences();
        ret.Add(anObj, persons);
      }
      else if (AlfaReference.IsNullOrEmpty(aPerson))
      {
        AlfaRefArray personsObj = new AlfaRefArray(ds.GetColumnStrArray(aClassName + ".RefStr", false));
        if (personsObj.Count > 0)
          ret.Add(personsObj, aPerson);
      }
      else
      {
        for (int iRow = 0; iRow < ds.Count; iRow++)
        {
          AlfaReference perRef = ds[iRow].Reference;
          AlfaReference objRef = new AlfaReference(ds.GetString(iRow, aClassName + ".RefStr"));
          if (!AlfaReference.IsNullOrEmpty(objRef))
            ret.Add(objRef, perRef);
        }
      }
      return ret;
    }
  }

    

  }

namespace AlfaCore
{
  /// <summary>
  /// Policy record: target class, whether the responsible user gets rights, accepted role types,
  /// and report references for selecting objects (ObjectQueries) and granting rights
  /// (RightsQueries).
  /// </summary>
  public class QuestionPolicy
  {
    /// <summary>
    /// Column list requested by QuestionPolicies.Read; SetAttributes reads the same names back per
    /// row.
    /// </summary>
    public const string Properties = "Class,Name,CheckResp,RoleTypes,ObjectQueries,RightsQueries";

    public AlfaReference Reference = AlfaReference.Empty;
    public string ClassName = "";
    public string Name = "";
    public bool CheckResp = false;
    public AlfaRefArray RoleTypes = new AlfaRefArray();
    public AlfaRefArray RightsQueries = new AlfaRefArray();
    public AlfaRefArray ObjectQueries = new AlfaRefArray();

    public QuestionPolicy()
    {
    }

    /// <summary>
    /// Array fields take the instance values as they are, so a null Datum leaves the field null
    /// instead of the empty default; ExecuteObjectQueriesArray treats a null ObjectQueries as all
    /// objects of the class.
    /// </summary>
    public QuestionPolicy(AlfaInstance anInst)
    {
      this.Reference = anInst.Reference;
      this.ClassName = anInst.GetStrValue("Class").Datum;
      this.Name = anInst.GetStrValue("Name").Datum;
      this.CheckResp = anInst.GetBoolValue("CheckResp").Datum;
      this.RoleTypes = (AlfaRefArray)anInst.GetValue("RoleTypes").Datum;
      this.RightsQueries = (AlfaRefArray)anInst.GetValue("RightsQueries").Datum;
      this.ObjectQueries = (AlfaRefArray)anInst.GetValue("ObjectQueries").Datum;
    }

    public void SetAttributes(AlfaReference aRef, AlfaDataSet aDS, int iRow )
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




  /// <summary>
  /// Questionary record whose Reference QuestionRightsManager passes as the base instance to its
  /// queries.
  /// </summary>
  public class Questionary
  {
    public const string Properties = "TargetDate,Name,Policy,Questions,Description";

    public AlfaReference Reference = AlfaReference.Empty;
    public string Description = "";
    public string Name = "";
    public DateTime TargetDate = DateTime.MinValue;
    public AlfaRefArray Policies = new AlfaRefArray();
    public AlfaRefArray Questions = new AlfaRefArray();
    

    /// <summary>
    /// Description stays null unless the instance has it defined, while Name is read without that
    /// check; questions come from the caller rather than from the instance.
    /// </summary>
    public Questionary(AlfaInstance anInst, AlfaRefArray questions)
    {
      this.Reference = anInst.Reference;

      this.Description = null;
      AlfaStrValue strValue = anInst.GetStrValue("Description");
      if (strValue != null && strValue.Defined())
        this.Description = strValue.Datum;
      strValue = anInst.GetStrValue("Name");
      this.Name = strValue.Datum;
      TargetDate = anInst.GetDateTimeValue("TargetDate").Datum;
      this.Policies = (AlfaRefArray)anInst.GetValue("Policy").Datum;
      this.Questions = questions;
    }

    /// <summary>
    /// Row-based counterpart of the constructor that also reads Questions from the data set; the
    /// Policy column fills Policies.
    /// </summary>
    public void SetAttributes(AlfaReference aRef, AlfaDataSet aDS, int iRow)
    {
      this.Reference = aRef;
      this.Description = aDS.GetString(iRow, "Description");
      this.Name = aDS.GetString(iRow, "Name");
      this.TargetDate = aDS.GetDate(iRow, "TargetDate");
      this.Policies = aDS.GetRefArray(iRow, "Policy");
      this.Questions = aDS.GetRefArray(iRow, "Questions");
    }


  }

  /// <summary>
  /// Typed list of policies; every lookup below scans the list linearly.
  /// </summary>
  public class QuestionPolicies : AlfaObjectArray
  {
    public QuestionPolicy this[int index]
    {
      get { return (QuestionPolicy)base[index]; }
      set { base[index] = value; }
    }

    //поиск по ссылке
    public QuestionPolicy this[AlfaReference aRef]
    {
      get
      {
        // Returns the first policy whose Reference equals aRef, or null when none does.
        for (int i = 0; i < this.Count; i++)
          if (this[i].Reference.Equals(aRef))
            return this[i];
        return null;
      }
    }

    //поиск по массиву ссылок
    public QuestionPolicies this[AlfaRefArray aRefs]
    {
      get
      {
        QuestionPolicies ret = new QuestionPolicies();
        // The result follows the order of aRefs, and references with no matching policy are
        // skipped, so it can be shorter than aRefs.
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
        for(int i=0; i<this.Count; i++)
          if (this[i].ClassName.Equals(aClassName))
            ret.Add(this[i]);
        return ret;
      }
    }

    public AlfaStrArray Classes
    {
      get
      {
        AlfaStrArray ret = new AlfaStrArray();
        for(int i=0;i<this.Count;i++)
          ret.Adjoin(this[i].ClassName);
        return ret;
      }
    }

    public AlfaRefArray References
    {
      get
      {
        AlfaRefArray ret = new AlfaRefArray();
        for (int i = 0; i < this.Count; i++)
          ret.Add(this[i].Reference);
        return ret;
      }
    }

    public AlfaRefArray GetObjectQueries()
    {
      AlfaRefArray ret = new AlfaRefArray();
      for(int i=0;i<this.Count;i++)
        ret.Adjoin(this[i].ObjectQueries);
      return ret;
    }

    /// <summary>
    /// Replaces the current content with the policies for refs, loaded in one data set request over
    /// QuestionPolicy.Properties and filled row by row.
    /// </summary>
    public void Read(IAlfaContext aCntx, AlfaRefArray refs)
    {
      this.Clear();
      AlfaDataSet ds = aCntx.GetDataSet(refs, QuestionPolicy.Properties, "Class");
      for (int i = 0; i < ds.Count; i++)
      {
        QuestionPolicy policy = new QuestionPolicy();
        policy.SetAttributes(ds[i].Reference, ds, i);
        this.Add(policy);
      }
    }

  }

}
