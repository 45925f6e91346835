/*
 * Holds two presentation handlers for tables shown on an object. ObjectDeputies lists the Deputy
 * records linked to the object, joined with the chosen Person's show properties. While a model
 * transaction is open, it queries only once and keeps the rows in dsDep; later calls refresh those
 * rows from live instances, and the add and delete handlers edit the cached rows directly.
 * ObjectDiagramsDataSet lists diagrams in one of two ways: through the base object's Diagrams
 * relation, optionally filtered by class names in Parameters, or by a MASTEROBJECT query. It links
 * created or duplicated diagrams back the same way, so both listing paths find them.
 */
using System;

using ClassInfo = AlfaCore.AlfaClass;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectDeputies : ObjectRelationDataSet
    {
        /// <summary>
        /// Recomputed at the start of every OnGetData; OnDeleteInstance and AfterEditInstance only
        /// change the cached rows while this is true.
        /// </summary>
        private bool bInTransaction;
        /// <summary>
        /// Rows from the last query; inside a transaction they are reused and refreshed in place
        /// instead of being queried again.
        /// </summary>
        private AlfaDataSet dsDep;
        /// <summary>
        /// Makes the first OnGetData query even inside a transaction, because at that point there
        /// are no cached rows to refresh.
        /// </summary>
        private bool bInit = true;
        public ObjectDeputies() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                bInTransaction = Cntx.ModelSource.GetActiveTransaction() != null;
                if (bInTransaction)
                {
                    AlfaSolutionPresentationObject.SetToolsButtonsVisibility(anObject, false);
                }
                ReadDefinition(anObject);
                AlfaStrArray sProps = new AlfaStrArray(vx.GetClassShowProps("Person"), ',');
                AlfaStrArray dProps = new AlfaStrArray(vx.GetClassShowProps("Deputy"), ',');
                // The Deputy property itself is added so that every row carries the chosen
                // person's reference in column Deputy.Deputy; OnAddInstance checks for duplicates
                // against that column.
                dProps.Add("Deputy");
                if (bInit || !bInTransaction)
                {
                    bInit = false;
                    // The prefixes produce column names of the form Class.Property; the loops
                    // below split them on '.' to find the class and the property again.
                    sProps.AddPrefix("Person.");
                    dProps.AddPrefix("Deputy.");
                    AlfaStrArray totalProps = new AlfaStrArray(sProps);
                    totalProps.Add(dProps);
                    AlfaSql sqlDep = new AlfaSql("Deputy", totalProps.ToCommaString(), "");
                    // Deputy rows with no Person whose REFSTR matches their Deputy value drop out
                    // of the inner join.
                    sqlDep.Join = "INNERJOIN Person ON Deputy.Deputy = Person.REFSTR";
                    sqlDep.Where = "Deputy.Object CONTAINS '" + anObject.BaseReference + "'";
                    AlfaDataSet dataset = Cntx.GetDataSet(sqlDep);
                    // The sort columns are set to every column in selection order (Person
                    // properties, then Deputy properties); the refresh path re-sorts with these
                    // same columns.
                    dataset.SortColumns.Set(dataset.Columns);
                    dataset.Sort();
                    dataset.Info = new AlfaDataSetInfo();
                    dataset.Info.FixedColCount = vx.NumberOfFixedColumns;
                    for (int i = 0; i < dataset.Columns.Count; i++)
                    {
                        // The reference column gets no column info, so it has no caption or width.
                        // Passing i keeps every other column's info tied to its real position.
                        if (dataset.Columns[i] != "Deputy.Deputy")
                        {
                            AlfaStrArray info = new AlfaStrArray(dataset.Columns[i], '.');
                            ClassInfo aClass = Cntx.ModelSource.FindClassByName(info[0]);
                            AlfaProperty aProperty = aClass.GetProperty(info[1]);
                            dataset.Info.CreateColInfo(Cntx.GetPropertyCaption(aClass, aProperty, true), i, ObjectDataSetDef.GetDataSetColDefaultWidth(aProperty));
                        }
                    }
                    dsDep = dataset;
                    anObject.DataSet = dataset;
                }
                else
                {
                    // dsDep can be null here only if the first query threw after bInit was
                    // cleared; the table then stays empty until no transaction is open.
                    anObject.DataSet = dsDep;
                    if (anObject.DataSet == null)
                    {
                        return;
                    }
                    AlfaDataSet dep = anObject.DataSet;
                    // Each cached row is re-read from its Deputy instance and that instance's
                    // person, so edits made inside the transaction show without a new query. Rows
                    // whose instance or person cannot be found keep their old values. Rows added
                    // empty by AfterEditInstance get filled here.
                    for (int j = 0; j < dep.Count; j++)
                    {
                        AlfaInstance instDep = Cntx.GetInstance(dep[j].Reference);
                        if (instDep != null)
                        {
                            AlfaReference deputyRef = Cntx.GetRefValue(instDep, "Deputy");
                            AlfaInstance person = Cntx.GetInstance(deputyRef);
                            if (person != null)
                            {
                                int n;
                                for (n = 0; n < dep.Columns.Count; n++)
                                {
                                    AlfaStrArray info = new AlfaStrArray(dep.Columns[n], '.');
                                    if (info[0] == "Person")
                                    {
                                        dep.PutValue(j, dep.Columns[n], person.GetValue(info[1]));
                                    }
                                }
                                for (n = 0; n < dep.Columns.Count; n++)
                                {
                                    if (dep.Columns[n] == "Deputy.Deputy")
                                    {
                                        // The reference column takes the value already fetched, so
                                        // the Deputy property is not read through GetValue again.
                                        dep.PutValue(j, dep.Columns[n], deputyRef);
                                    }
                                    else
                                    {
                                        AlfaStrArray info = new AlfaStrArray(dep.Columns[n], '.');
                                        if (info[0] == "Deputy")
                                        {
                                            dep.PutValue(j, dep.Columns[n], instDep.GetValue(info[1]));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    dep.Sort();
                }
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only these two actions build a Deputy; for any other action anInfo.Instance is
                // left as it is.
                if ((anInfo.Name == "SetDeputy") || (anInfo.Name == "SetDeputyWOEdit"))
                {
                    AlfaInstance instDeputy = Cntx.GetInstance(anInfo.Reference);
                    if (instDeputy == null)
                        throw new AlfaSolutionException(SolTr.Translate("Person has not been found."));

                    // The duplicate check covers only the rows currently loaded in the table, read
                    // from the Deputy.Deputy column.
                    if (((AlfaPresentationDataSet)anObject).DataSet.GetColumnRefArray("Deputy.Deputy").Contains(instDeputy.Reference))
                        throw new AlfaSolutionException(SolTr.Translate("Deputy is already defined."));

                    // The new Deputy links the base object to the chosen person and records the
                    // current user as Creator. It is passed back through anInfo.Instance and is
                    // not stored here.
                    AlfaInstance dep = Cntx.CreateInstance("Deputy");
                    dep.PutValue("Object", anObject.BaseReference);
                    dep.PutValue("Deputy", anInfo.Reference);
                    dep.PutValue("Creator", Cntx.GetCurrentUser().Reference);
                    anInfo.Instance = dep;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Inside a transaction OnGetData will not query again, so the deleted row is taken out
            // of the cached set here and the selection is cleared. Outside a transaction, the next
            // query simply omits the row.
            if (bInTransaction)
            {
                ((AlfaPresentationDataSet)anObject).DataSet.RemoveRow(anInfo.Reference);
                ((AlfaPresentationDataSet)anObject).SelectedRow = -1;
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
        public void AfterEditInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            try
            {
                // Only a successful SetDeputy edit inside a transaction adds a row. The row holds
                // just the reference; the refresh loop in OnGetData fills in its values.
                if ((anInfo.Name == "SetDeputy") && bRes)
                {
                    if (!bInTransaction)
                        return;

                    ((AlfaPresentationDataSet)anObject).DataSet.AddEmptyRow().Reference = anInfo.Reference;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }

    /// <summary>
    /// PO handler for table of diagrams.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectDiagramsDataSet : AlfaExecutable
    {
        public ObjectDiagramsDataSet()
            : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                AlfaReference baseRef = anObject.BaseReference;
                ClassInfo classInfo = Cntx.ModelSource.FindClassById(baseRef.ClassId);
                // An unknown class still takes the relation path. Only a known class that lacks a
                // Diagrams property switches to the MASTEROBJECT query.
                bool bCreateRel = true;
                if (classInfo != null)
                {
                    if (!classInfo.HasProperty("Diagrams"))
                    {
                        bCreateRel = false;
                    }
                }
                AlfaDataSet diagDataSet = null;
                if (bCreateRel)
                {
                    AlfaRefArray globalRefs = Cntx.GetRefArrayValue(baseRef, "Diagrams");
                    AlfaRefArray partialRefs;
                    // Parameters is read as comma-separated class names, and the union of diagrams
                    // of those classes is kept. For example, "A,B" keeps the Diagrams references
                    // of class A together with those of class B. Names that resolve to -1 are
                    // skipped.
                    if (anObject.Parameters != "")
                    {
                        partialRefs = new AlfaRefArray(globalRefs.Count);
                        AlfaStrArray classLst = new AlfaStrArray(anObject.Parameters, ',');
                        for (int i = 0; i < classLst.Count; i++)
                        {
                            int classId = Cntx.GetClassId(classLst[i]);
                            if (classId != -1)
                            {
                                partialRefs = partialRefs.Union(globalRefs.GetArrayIfClass(classId, true));
                            }
                        }
                    }
                    else
                    {
                        partialRefs = globalRefs;
                    }
                    diagDataSet = this.GetObjects(partialRefs, "NAME,DESCRIPTION", "NAME");
                }
                else
                {
                    if (anObject.Parameters != "")
                    {
                        // On this path Parameters is used directly as the class to query, and
                        // diagrams are matched by equality of MASTEROBJECT with the base
                        // reference.
                        AlfaSql sql = new AlfaSql(anObject.Parameters, "NAME,DESCRIPTION", "NAME");
                        sql.Where = "MASTEROBJECT = " + baseRef.ToSqlString();
                        diagDataSet = Cntx.GetDataSet(sql);
                    }
                    else
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Diagram class not defined"));
                    }
                }
                // GetObjects returns null for an empty reference list. An empty set with the same
                // two columns is made so that captions can still be attached.
                if (diagDataSet == null)
                {
                    diagDataSet = Cntx.CreateDataSet("NAME,DESCRIPTION", "NAME");
                }
                diagDataSet.Info = new AlfaDataSetInfo();
                // Captions are assigned by position, because both query paths select NAME and
                // DESCRIPTION in that order.
                diagDataSet.Info.CreateColInfo(SolTr.Translate("Name"), 0, 40);
                diagDataSet.Info.CreateColInfo(SolTr.Translate("Description"), 1, 80);
                anObject.DataSet = diagDataSet;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public virtual void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference baseRef = anObject.BaseReference;
                ClassInfo classInfo = Cntx.ModelSource.FindClassById(baseRef.ClassId);
                bool bCreateRel = true;
                if (classInfo != null)
                {
                    if (!classInfo.HasProperty("Diagrams"))
                    {
                        bCreateRel = false;
                    }
                }
                // The Diagrams link is added only when the base class has that property, but
                // MASTEROBJECT is always set, so either OnGetData path finds the new diagram.
                if (bCreateRel)
                {
                    Cntx.AddRelation(baseRef, "Diagrams", anInfo.Reference);
                }
                Cntx.AddRelation(anInfo.Reference, "MASTEROBJECT", baseRef);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Does nothing here; being virtual, it can be overridden by a derived handler.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public virtual void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public virtual void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                AlfaReference baseRef = anObject.BaseReference;
                ClassInfo classInfo = Cntx.ModelSource.FindClassById(baseRef.ClassId);
                bool bCreateRel = true;
                if (classInfo != null)
                {
                    if (!classInfo.HasProperty("Diagrams"))
                    {
                        bCreateRel = false;
                    }
                }
                AlfaReference dstRef = anInfo.Instance.Reference;
                // The source diagram is copied into the new instance first, and then its copied
                // name is prefixed: "Plan" becomes "Copy of Plan", with the prefix translated.
                DiagramManager.CreateDiagramCopy(Cntx, aSrcRef, anInfo.Instance);
                string name = Cntx.GetStrValue(dstRef, "NAME");
                name = SolTr.Translate("Copy of") + " " + name;
                Cntx.PutValue(dstRef, "NAME", name);
                if (bCreateRel)
                {
                    // The links match OnCreateInstance, so the copy is listed next to the
                    // original.
                    Cntx.AddRelation(anObject.BaseReference, "Diagrams", dstRef);
                }
                Cntx.AddRelation(dstRef, "MASTEROBJECT", anObject.BaseReference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Works on a copy of refs so the caller's array is unchanged. Each pass takes out every
        /// reference of one class, runs one select for that class, and appends the result. Every
        /// pass removes at least one reference, so the loop ends. The output is per-class blocks in
        /// order of first appearance, each sorted by aSortProps inside its own query.
        /// </summary>
        protected AlfaDataSet GetObjects(AlfaRefArray refs, string aShowProps, string aSortProps)
        {
            AlfaRefArray references = new AlfaRefArray(refs);
            AlfaDataSet outDS = null;
            while (references.Count > 0)
            {
                AlfaRefArray arrSort = new AlfaRefArray();
                int classId = SortReferencesByClass(references, arrSort);
                // References of class id 0 or of a class that cannot be found are already removed
                // from the working array, so skipping them still lets the loop advance.
                if (classId != 0)
                {
                    ClassInfo classInfo = this.Cntx.ModelSource.FindClassById(classId);
                    if (classInfo == null)
                    {
                        continue;
                    }
                    AlfaSql sql = new AlfaSelectSql(classInfo.Name, arrSort, aShowProps, aSortProps);
                    AlfaDataSet resultDS = this.Cntx.GetDataSet(sql);
                    if (outDS == null)
                    {
                        outDS = resultDS;
                    }
                    else
                    {
                        outDS.AddDataSet(resultDS, true);
                    }
                }
            }
            return outDS;
        }

        /// <summary>
        /// Moves every reference sharing the first element's class id into pool and returns that
        /// id. The scan runs backwards so that RemoveAt does not shift indices not yet visited,
        /// which leaves pool in reverse order. For example, [A1,B1,A2] returns A's id with pool
        /// [A2,A1] and references [B1]. An empty input returns 0 and leaves pool untouched.
        /// </summary>
        public int SortReferencesByClass(AlfaRefArray references, AlfaRefArray pool)
        {
            int num = references.Count;
            int result = 0;
            if (num == 0)
            {
                return result;
            }
            result = references[0].ClassId;
            pool.Clear();
            for (int i = num - 1; i >= 0; i--)
            {
                if (result == references[i].ClassId)
                {
                    pool.Add(references[i]);
                    references.RemoveAt(i);
                }
            }
            return result;
        }

        protected AlfaDataSet GetOtherDiagramsDataSet(string aClassName, AlfaReference aBaseRef)
        {
            AlfaSql sql = new AlfaSql(aClassName, "NAME,DESCRIPTION", "NAME");
            // The filter is written in prefix form: MASTEROBJECT contains the base reference AND
            // (PRIMARY is null OR PRIMARY = 0).
            sql.Where = "(AND MASTEROBJECT Contains " + aBaseRef.ToSqlString() + " (OR PRIMARY IS NULL PRIMARY = 0))";
            AlfaDataSet outDS = Cntx.GetDataSet(sql);
            outDS.Info = new AlfaDataSetInfo();
            outDS.Info.CreateColInfo(SolTr.Translate("Name"), 0, 40);
            outDS.Info.CreateColInfo(SolTr.Translate("Description"), 1, 55);
            return outDS;
        }
    }
}
