/*
 * Backs a view that lists the business objects an ICT object uses, with one row per
 * BusinessDataUsage joined to its BusinessObject, and handles the actions on that list. OnGetData
 * builds the rows, folds the five usage flags into one CRUDP text column and stores the ICT
 * object's Domain in domainRef. OnGetSelector reads domainRef later to offer only domain business
 * objects that are not yet linked. OnDuplicateInstance fills a new usage with the ICT object and
 * the chosen business object. The edit, details and navigation handlers redirect from a usage row
 * to the business object it points at.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ICTO_BusinessObjects : AlfaExecutable
    {
        /// <summary>
        /// Holds the Domain of the shown ICT object and is set by OnGetData. It stays Empty until
        /// OnGetData has run on this instance, and while it is Empty OnGetSelector offers nothing
        /// for AddFromDomain.
        /// </summary>
        AlfaReference domainRef = AlfaReference.Empty;

        public ICTO_BusinessObjects()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first so that an exception further down leaves the view without data
                // rather than with the previous result.
                anObject.DataSet = null;
                domainRef = Cntx.GetRefValue(anObject.BaseReference, "Domain");
                // Builds the column list from the eight usage properties prefixed with
                // "BusinessDataUsage.", with "BusinessObject.Name" in front, nine columns in all.
                // The same list is passed as the sort order, so rows sort by business object name
                // first.
                AlfaStrArray colCaptions = new AlfaStrArray("Create,Read,Update,Delete,Processing,IsInput,IsOutput,Description", ',');
                colCaptions.AddPrefix("BusinessDataUsage.");
                colCaptions.Insert(0, "BusinessObject.Name");
                AlfaSql sql;

                sql = new AlfaSql("BusinessDataUsage", colCaptions.ToCommaString(), colCaptions.ToCommaString());
                // Matches each usage's Data reference against the business object's REFSTR, so
                // only usages whose business object is found come through.
                sql.Join = "INNERJOIN BusinessObject ON BusinessDataUsage.Data = BusinessObject.REFSTR";
                // Restricts the rows to usages whose Object is the ICT object shown.
                sql.Where = "Object = '" + anObject.BaseReference + "'";

                AlfaDataSet ds = Cntx.GetDataSet(sql);

                ds.AddColumn("CRUDP", AlfaValueType.String, true);
                AlfaClass cls;
                AlfaProperty prop;
                string caption;

                // Letters are appended in the fixed order C, R, U, D, P. For example, Create and
                // Update set gives "CU", and a row with no flag set gets an empty string.
                for (int i = 0; i < ds.Count; i++)
                {
                    string crudp = "";

                    if (ds.GetBool(i, "BusinessDataUsage.Create")) crudp += "C";
                    if (ds.GetBool(i, "BusinessDataUsage.Read")) crudp += "R";
                    if (ds.GetBool(i, "BusinessDataUsage.Update")) crudp += "U";
                    if (ds.GetBool(i, "BusinessDataUsage.Delete")) crudp += "D";
                    if (ds.GetBool(i, "BusinessDataUsage.Processing")) crudp += "P";

                    ds.PutValue(i, "CRUDP", crudp);
                }

                // Column info is created for five columns only: the business object name, CRUDP,
                // IsInput, IsOutput and Description. The five flag columns stay in the data set
                // but get none.
                ds.Info = new AlfaDataSetInfo();
                cls = Cntx.FindClassByName("BusinessObject");
                prop = cls.GetProperty("Name");
                // The name column caption joins the class caption and the property caption with a
                // dot.
                caption = Cntx.GetPropertyCaption(cls, prop, true);
                caption = Tr.TranslateMM(cls.Caption) + "." + caption;
                ds.Info.CreateColInfo(caption, ds.GetColIndex("BusinessObject.Name"), 50);
                ds.Info.CreateColInfo("CRUDP", ds.GetColIndex("CRUDP"), 10);
                ds.Info.CreateColInfo(SolTr.Translate("Is Input"), ds.GetColIndex("BusinessDataUsage.IsInput"), 10);
                ds.Info.CreateColInfo(SolTr.Translate("Is Output"), ds.GetColIndex("BusinessDataUsage.IsOutput"), 10);
                ds.Info.CreateColInfo(SolTr.Translate("Description"), ds.GetColIndex("BusinessDataUsage.Description"), 50);
                anObject.DataSet = ds;

                // With no rows there is nothing to group-edit, and with no domain there is nothing
                // to add from it, so the matching buttons are disabled.
                if (ds.Count == 0)
                {
                    anObject.EnableButton("DataUsageGroupEdit", false);
                }
                if (domainRef.IsEmpty)
                {
                    anObject.EnableButton("AddFromDomain", false);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }


        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Only the two named actions fill the new instance; any other action name leaves
                // it untouched.
                switch (anInfo.Name)
                {
                    case "AddBusinessObject":
                        // Runs before any value is written, so if it throws, the instance stays
                        // empty and the exception ends up in ErrorState.
                        BusinessObjectManager.CheckExistingDataUsage(Cntx, anObject.BaseReference, aSrcRef);
                        anInfo.Instance.PutValue("Object", anObject.BaseReference);
                        anInfo.Instance.PutValue("Data", aSrcRef);

                        string name = Cntx.GetStrValue(aSrcRef, "Name");
                        break;

                    // There is no duplicate check here because the AddFromDomain selector already
                    // excludes business objects linked to this ICT object.
                    case "AddFromDomain":
                        anInfo.Instance.PutValue("Object", anObject.BaseReference);
                        anInfo.Instance.PutValue("Data", aSrcRef);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Deletes the instance behind the row outright rather than only removing a link.
                Cntx.DeleteInstance(anInfo.Reference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    // Copies the linked business object's name into the usage's NameTmp property
                    // so that the edit has it at hand.
                    case "EditDataUsage":
                        AlfaReference dataRef = Cntx.GetRefValue(anInfo.Reference, "Data");
                        string dataName = Cntx.GetStrValue(dataRef, "Name");
                        Cntx.PutValue(anInfo.Reference, "NameTmp", dataName);
                        break;

                    case "DataUsageGroupEdit":
                        // Falls back to every row of the list when nothing is selected, then hands
                        // the references to the group edit through the Globals entry.
                        AlfaRefArray refs = anObject.GetSelection();

                        if (refs.Count == 0)
                        {
                            refs = anObject.DataSet.GetRowsReferences();
                        }
                        anObject.Globals["BusinessDataUsageArray"] = refs;
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "AddFromDomain")
                {
                    // Returning here leaves SelectorInfo unset.
                    if (domainRef.IsEmpty)
                    {
                        return;
                    }
                    // Collects the business objects already linked to this ICT object by reading
                    // the BUSINESSDATAUSAGE table directly.
                    string sql = string.Format("SELECT DATA FROM BUSINESSDATAUSAGE WHERE OBJECT = '{0}'", anObject.BaseReference);
                    AlfaDataSet dsExists = Cntx.ModelSource.GetDataSetSql(sql);
                    AlfaRefArray refs = dsExists.GetColumnRefArray("DATA");
                    AlfaSql s1 = new AlfaSql("BusinessObject", "BusinessObject.Name,BusinessObject.Version", "BusinessObject.Name,BusinessObject.Version");
                    s1.SetVersion5();

                    // The NOT IN filter is added only when at least one object is linked;
                    // otherwise the plain domain filter is used.
                    if (refs.Count == 0)
                    {
                        s1.Where = string.Format("BusinessObject.Domain = '{0}'", domainRef);
                    }
                    else
                    {
                        s1.Where = string.Format("(AND BusinessObject.Domain = '{0}' BusinessObject.REFSTR NOT IN {1})", domainRef, refs.ToString_AQL());
                    }
                    AlfaDataSet ds = Cntx.GetDataSet(s1);
                    if (AlfaDataSet.IsNullOrEmpty(ds))
                    {
                        // An empty result means the domain has no business objects or all of them
                        // are already linked, and it is reported as an exception.
                        throw new AlfaSolutionException(SolTr.Translate("Either no business object is assigned to the primary domain, or all business objects have already been assigned to the ICT object."));
                    }
                    ds.Info = new AlfaDataSetInfo();
                    // Column indexes 0 and 1 follow the Name, Version order of the select list
                    // above.
                    ds.Info.CreateColInfo(SolTr.Translate("Name"), 0);
                    ds.Info.CreateColInfo(SolTr.Translate("Version"), 1);
                    anInfo.SelectorInfo.SelectableClasses.Add("BusinessObject");
                    anInfo.SelectorInfo.DataSet = ds;
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                    anInfo.SelectorInfo.Caption = SolTr.Translate("Select Business Object.");
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }


        [AlfaMethod("PresentationObjectHandler", "OnGetDetailsHtml")]
        public void OnGetDetailsHtml(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // For a usage row, the details are shown for the business object it refers to.
                if (Cntx.GetClassName(anInfo.Reference).Equals("BusinessDataUsage"))
                {
                    anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "Data");
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Redirects navigation from the usage row to its business object.
                if (anInfo.Name == "NavigateToBusinessData")
                {
                    AlfaReference refs = Cntx.GetRefValue(anInfo.Reference, "Data");
                    anInfo.Reference = refs;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
