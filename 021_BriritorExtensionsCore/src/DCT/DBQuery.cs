/*
 * Reads data capture templates, their runtime copies, detail rows, status records, role
 * assignments and indicator data through IAlfaContext, and maps each result row onto plain
 * objects. The template loaders share one path: fetch the header row and map it with GetDCTInfo or
 * GetRTDCTInfo, which may compute budget arguments through GetDCTArgs. They then fetch the detail
 * rows, walk them in InstanceId order through GetDCTDetailsInfo or GetRTDCTDetailsInfo, and keep
 * one detail per Name. The GetActiveTr variants read the same shapes from the current transaction
 * instead of running a query. Role lookups come in two styles: a direct query, or one bulk data
 * set from GetAllPersonRole or GetAllOrgaRole that the FromDataSet methods filter in memory
 * without further queries. Filters are built as Where strings, using the prefix form (AND a b ...)
 * when several conditions are combined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using Briritor.Extensions.Helpers;
using System.Data;
using Newtonsoft.Json;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// Stateless static helpers: each method receives the context or data set it works on, so calls
    /// share no fields and need no set-up order.
    /// </summary>
    public class DBQuery
    {

        /// <summary>
        /// Lists the role type settings stored for one class configuration and resolves each role
        /// type's Name into Role.
        /// </summary>
        public static List<RoleTypeConfig> GetRoleTypeConfig(IAlfaContext aCntx, string refClassConfig)
        {
            // Only these six properties are fetched; the row reference comes from the row itself
            // and Role from a separate lookup below.
            AlfaSql sqlm = new AlfaSql("RoleTypeConfig", "ClassConfiguration,RoleType,PersonAvailable,PersonPlurality,OrgaUnitAvailable,OrgaUnitPlurality", "");
            // refClassConfig is compared as text with the ClassConfiguration column, so it must be
            // the string form of a reference, which is the form GetClassConfig returns.
            sqlm.Where = "ClassConfiguration='" + refClassConfig + "'";
            AlfaDataSet ds = aCntx.GetDataSet(sqlm);
            List<RoleTypeConfig> rList = new List<RoleTypeConfig>();
            // An empty result yields an empty list, never null.
            for (int i = 0; i < ds.Count; i++)
            {
                RoleTypeConfig rtconfig = new RoleTypeConfig();
                rtconfig.ClassConfiguration = ds.GetString(i, "ClassConfiguration");
                rtconfig.OrgaUnitAvailable = ds.GetBool(i, "OrgaUnitAvailable");
                rtconfig.OrgaUnitPlurality = ds.GetBool(i, "OrgaUnitPlurality");
                rtconfig.PersonAvailable = ds.GetBool(i, "PersonAvailable");
                rtconfig.PersonPlurality = ds.GetBool(i, "PersonPlurality");
                rtconfig.RoleType = ds.GetString(i, "RoleType");
                rtconfig.RefStr = ds[i].Reference.ToString();
                rtconfig.Reference = ds[i].Reference;
                // The RoleType column is read a second time, here as a reference, and that
                // reference drives a Name lookup; this costs one extra context call per row.
                AlfaReference refrt = ds.GetReference(i, "RoleType");
                rtconfig.RoleTypeRef = refrt;
                string role = aCntx.GetStrValue(refrt, "Name");
                rtconfig.Role = role;
                rList.Add(rtconfig);
            }
            return rList;

        }

        /// <summary>
        /// Returns the string form of the first matching ClassConfiguration reference, or null when
        /// none matches.
        /// </summary>
        public static string GetClassConfig(IAlfaContext aCntx, string className, string stereotype)
        {
            AlfaSql sqlm = new AlfaSql("ClassConfiguration", "ClassName","");
            sqlm.Where = "ClassName='" + className + "'";
            // A non-blank stereotype replaces the clause, not extends it, with the prefix form
            // that requires both ClassName and Stereotype to match; with a blank stereotype,
            // configurations of any stereotype match.
            if (!string.IsNullOrWhiteSpace(stereotype))
            {
                sqlm.Where = "(AND ClassName='" + className + "' Stereotype='" + stereotype + "')";
            }
            AlfaDataSet ds = aCntx.GetDataSet(sqlm);
            // The body returns on its first pass, so only row 0 counts; with zero rows the loop
            // falls through to null.
            for (int i = 0; i < ds.Count; i++)
            {
                return ds[i].Reference.ToString();
            }
            return null;
        }


        /// <summary>
        /// Finds the first free name of the form Name_counter among all templates. Example: for a
        /// template named Sales where Sales_1 exists and Sales_2 does not, the first query returns
        /// one row, counter becomes 2, and Sales_2 is returned.
        /// </summary>
        public static AlfaStrValue GetUniqueDCTName(IAlfaContext aCntx, AlfaReference dct)
        {
            string dctName = aCntx.GetInstance(dct).GetStrValue("Name").Datum;

            int counter = 1;
            // The loop ends only when a candidate matches no row. It issues one query per
            // candidate, and the bare name without a suffix is never offered.
            while (true)
            {
                string name = dctName + "_" + counter.ToString();

                AlfaSql sqlth = new AlfaSql("ALFA_DATACAPTURETEMPLATE", "Name", "");
                sqlth.Where = "Name='" + name + "'";
                if (aCntx.GetDataSet(sqlth).Count == 0)
                {
                    return new AlfaStrValue(name, name);
                }
                counter++;
            }
        }

        /// <summary>
        /// Loads every template that has a Name, maps each with GetDCTInfo, and keeps only those
        /// whose Class resolves to a model class that IsMatchWorkspaces accepts for the current
        /// solution.
        /// </summary>
        public static List<DataCaptureTemplate> GetDCT(IAlfaContext aCntx, bool fillArgs = true)
        {
            List<DataCaptureTemplate> dataCaptureTemplates = new List<DataCaptureTemplate>();

            AlfaClass argClass = aCntx.FindClassByName("ALFA_DATACAPTURETEMPLATE");

            // All global properties are fetched so that every column GetDCTInfo reads is present
            // in the row.
            AlfaSql sqlt = new AlfaSql("ALFA_DATACAPTURETEMPLATE", argClass.GetGlobalPropertiesNames().ToCommaString());

            sqlt.Where = "(AND Name IS NOT NULL)";
            AlfaDataSet ds = aCntx.GetDataSet(sqlt);
            for (int i = 0; i < ds.Count; i++)
            {
                // fillArgs is passed on; false skips GetDCTArgs and leaves DCTARGS unset, which
                // also avoids the bucket and project lookups for Cost and ProjectCost templates.
                DataCaptureTemplate dct = GetDCTInfo(aCntx, ds, i, fillArgs);
                // The class is looked up by the Class string alone, not by FullClassName, so
                // ClassStereotype plays no part in the workspace check.
                var alfaClass = aCntx.ModelSource.FindClassByName(dct.Class);
                var isWSMatch = aCntx.ModelSource.Solution.IsMatchWorkspaces(alfaClass);
                if(isWSMatch)
                {
                    dataCaptureTemplates.Add(dct);
                }
            }

            return dataCaptureTemplates;
        }

        /// <summary>
        /// Loads one template by reference together with its detail rows; returns null when the
        /// reference matches no template row.
        /// </summary>
        public static DataCaptureTemplate GetDCT(IAlfaContext aCntx, AlfaReference dct)
        {
            DataCaptureTemplate dct_o = new DataCaptureTemplate();
            AlfaClass argClass = aCntx.FindClassByName("ALFA_DATACAPTURETEMPLATE");

            // AlfaSelectSql selects by an explicit reference list, here a one-element array,
            // instead of by a Where clause.
            AlfaSelectSql sqlt = new AlfaSelectSql(argClass.Name, new AlfaRefArray(dct), argClass.GetGlobalPropertiesNames().ToCommaString());
            AlfaDataSet ds = aCntx.GetDataSet(sqlt);
            
            if (ds.Count == 0)
                return null;

            AlfaSql sqlm;
            
            // Only the first row is mapped, because break ends the loop after one pass. GetDCTInfo
            // runs with its default fillArgs, so DCTARGS is computed.
            for (int i = 0; i < ds.Count; i++)
            {
                dct_o = GetDCTInfo(aCntx, ds, i);
                break;
            }

            argClass = aCntx.FindClassByName("ALFA_DCT_DETAILS");
            sqlm = new AlfaSql("ALFA_DCT_DETAILS", argClass.GetGlobalPropertiesNames().ToCommaString());
            // Details are linked to their template by the string form of its reference, taken from
            // the RefStr that GetDCTInfo set, so the header must be mapped before this clause is
            // built.
            sqlm.Where = "DataCaptureTemplate='" + dct_o.RefStr + "'";
            ds = aCntx.GetDataSet(sqlm);
            ds.GenerateRowID();

            // Sorting by InstanceId fixes the order of the detail list, and that order decides
            // which row survives the Name de-duplication below.
            foreach (var refv in ds.GetRowsReferences().OrderBy(s => s.InstanceId))
            {
                ds.Rows.FindRowByReference(refv);
                // GetDCTDetailsInfo locates the row for refv by scanning ds itself.
                DataCaptureTemplateDetails dctd = GetDCTDetailsInfo(aCntx, refv, ds);
                dct_o.DataCaptureTemplateDetails.Add(dctd);
            }

            // Keeps one detail per Name. GroupBy yields groups in the order their keys first
            // appear, and First takes the earliest member. Example: rows B (InstanceId 3), A (5),
            // A (9) give B, then A(5); A(9) is dropped.
            dct_o.DataCaptureTemplateDetails = dct_o.DataCaptureTemplateDetails
            .GroupBy(p => p.Name)
            .Select(g => g.First()).ToList();

            return dct_o;
        }


        /// <summary>
        /// Loads several templates by reference. Returns null, not an empty list, when none is
        /// found. Each template gets DCTARGS, because fillArgs is passed as true.
        /// </summary>
        public static List<DataCaptureTemplate> GetDCT(IAlfaContext aCntx, AlfaRefArray dctRefrences, bool inclDetails=false)
        {
            List<DataCaptureTemplate> dataCaptureTemplates = new List<DataCaptureTemplate>();

            AlfaClass argClass = aCntx.FindClassByName("ALFA_DATACAPTURETEMPLATE");

            AlfaSelectSql sqlt = new AlfaSelectSql(argClass.Name, dctRefrences, argClass.GetGlobalPropertiesNames().ToCommaString());
            AlfaDataSet ds = aCntx.GetDataSet(sqlt);
            if (ds.Count == 0)
                return null;

            for (int i = 0; i < ds.Count; i++)
            {
                DataCaptureTemplate dct = GetDCTInfo(aCntx, ds, i, true);
                dataCaptureTemplates.Add(dct);

                // With inclDetails, one extra detail query runs per template, each linked by that
                // template's RefStr; without it, no detail rows are added.
                if (inclDetails)
                {
                    argClass = aCntx.FindClassByName("ALFA_DCT_DETAILS");
                    AlfaSql sqlm1 = new AlfaSql("ALFA_DCT_DETAILS", argClass.GetGlobalPropertiesNames().ToCommaString());
                    sqlm1.Where = "DataCaptureTemplate='" + dct.RefStr + "'";
                    AlfaDataSet ds1 = aCntx.GetDataSet(sqlm1);
                    ds1.GenerateRowID();

                    foreach (var refv in ds1.GetRowsReferences().OrderBy(s => s.InstanceId))
                    {
                        ds1.Rows.FindRowByReference(refv);
                        DataCaptureTemplateDetails dctd = GetDCTDetailsInfo(aCntx, refv, ds1);
                        dct.DataCaptureTemplateDetails.Add(dctd);
                    }

                    // Same Name de-duplication as the single-template overload: the earliest
                    // InstanceId wins for each Name.
                    dct.DataCaptureTemplateDetails = dct.DataCaptureTemplateDetails
                    .GroupBy(p => p.Name)
                    .Select(g => g.First()).ToList();
                }
            }

            return dataCaptureTemplates;
        }

        /// <summary>
        /// Runtime counterpart of GetDCT by reference: reads the ALFA_RUNTIME_DCT header and its
        /// ALFA_RUNTIME_DCT_DETAILS rows, and returns null when the header is missing.
        /// </summary>
        public static RuntimeDataCaptureTemplate GetRTDCT(IAlfaContext aCntx, AlfaReference runtimeDCT)
        {
            RuntimeDataCaptureTemplate rdataCaptureTemplate = new RuntimeDataCaptureTemplate();
            AlfaClass argClass = aCntx.FindClassByName("ALFA_RUNTIME_DCT");
            AlfaSelectSql sqlt = new AlfaSelectSql(argClass.Name, new AlfaRefArray(runtimeDCT), argClass.GetGlobalPropertiesNames().ToCommaString());
            AlfaDataSet ds = aCntx.GetDataSet(sqlt);

            if (ds.Count == 0)
                return null;

            AlfaSql sqlm;

            for (int i = 0; i < ds.Count; i++)
            {
                // GetRTDCTInfo always computes DCTARGS; the runtime path has no fillArgs switch.
                rdataCaptureTemplate = GetRTDCTInfo(aCntx, ds, i);
                break;
            }



            argClass = aCntx.FindClassByName("ALFA_RUNTIME_DCT_DETAILS");
            sqlm = new AlfaSql("ALFA_RUNTIME_DCT_DETAILS", argClass.GetGlobalPropertiesNames().ToCommaString());
            // Runtime details point back through the RuntimeDataCaptureTemplate column, not
            // through DataCaptureTemplate.
            sqlm.Where = "RuntimeDataCaptureTemplate='" + rdataCaptureTemplate.RefStr + "'";
            ds = aCntx.GetDataSet(sqlm);
            ds.GenerateRowID();

            foreach (var refv in ds.GetRowsReferences().OrderBy(s => s.InstanceId))
            {
                ds.Rows.FindRowByReference(refv);
                RuntimeDataCaptureTemplateDetails dctd = GetRTDCTDetailsInfo(aCntx, refv, ds);
                rdataCaptureTemplate.RuntimeDataCaptureTemplateDetails.Add(dctd);
            }
            // One detail per Name, with the earliest InstanceId kept, as for design-time
            // templates.
            rdataCaptureTemplate.RuntimeDataCaptureTemplateDetails = rdataCaptureTemplate.RuntimeDataCaptureTemplateDetails
            .GroupBy(p => p.Name)
            .Select(g => g.First()).ToList();

            return rdataCaptureTemplate;
        }

        /// <summary>
        /// Reads a runtime template and its details through GetTransactionalDataSet. The header
        /// comes from the references in rtDCT.RDCT and the details from rtDCT.RDCTD, rather than
        /// from a query on the link column.
        /// </summary>
        public static RuntimeDataCaptureTemplate GetActiveTrRTDCT(IAlfaContext aCntx, RDCTReference rtDCT)
        {
            RuntimeDataCaptureTemplate rdataCaptureTemplate = new RuntimeDataCaptureTemplate();
            AlfaClass argClass = aCntx.FindClassByName("ALFA_RUNTIME_DCT");

            AlfaDataSet ds = aCntx.GetTransactionalDataSet(rtDCT.RDCT, argClass.GetGlobalPropertiesNames().ToCommaString(),"");
            // Returns null when RDCT yields no header row in the transaction.
            if (ds.Count == 0)
                return null;

            for (int i = 0; i < ds.Count; i++)
            {
                rdataCaptureTemplate = GetRTDCTInfo(aCntx, ds, i);
                break;
            }



            argClass = aCntx.FindClassByName("ALFA_RUNTIME_DCT_DETAILS");

            // The detail rows are exactly those named in RDCTD; nothing here checks their back
            // link against the header read above.
            AlfaDataSet ds1 = aCntx.GetTransactionalDataSet(rtDCT.RDCTD, argClass.GetGlobalPropertiesNames().ToCommaString(), "");
            ds1.GenerateRowID();
            


            foreach (var refv in ds1.GetRowsReferences().OrderBy(s => s.InstanceId))
            {
                ds1.Rows.FindRowByReference(refv);
                RuntimeDataCaptureTemplateDetails dctd = GetRTDCTDetailsInfo(aCntx, refv, ds1);
                rdataCaptureTemplate.RuntimeDataCaptureTemplateDetails.Add(dctd);
            }

            // One detail per Name, with the earliest InstanceId kept.
            rdataCaptureTemplate.RuntimeDataCaptureTemplateDetails = rdataCaptureTemplate.RuntimeDataCaptureTemplateDetails
    .GroupBy(p => p.Name)
    .Select(g => g.First()).ToList();

            return rdataCaptureTemplate;
        }

        /// <summary>
        /// Design-time counterpart of GetActiveTrRTDCT: reads the template dct from the transaction
        /// and takes its details from the instances created in the current memory transaction.
        /// Returns null when dct yields no row.
        /// </summary>
        public static DataCaptureTemplate GetActiveTrDCT(IAlfaContext aCntx, AlfaReference dct)
        {
            DataCaptureTemplate dct_o = new DataCaptureTemplate();
            AlfaClass argClass = aCntx.FindClassByName("ALFA_DATACAPTURETEMPLATE");

            AlfaDataSet ds = aCntx.GetTransactionalDataSet(dct, argClass.GetGlobalPropertiesNames().ToCommaString(), "");
            if (ds.Count == 0)
                return null;

            AlfaRefArray refStats;

            for (int i = 0; i < ds.Count; i++)
            {
                dct_o = GetDCTInfo(aCntx, ds, i);
                break;
            }

            
            argClass = aCntx.FindClassByName("ALFA_DCT_DETAILS");

            // Details are chosen by class alone. Every ALFA_DCT_DETAILS instance created in the
            // current memory transaction is included, and detail instances not created in it are
            // left out.
            AlfaInstArray newInsts = aCntx.ModelSource.MemTransaction.CreatedInstances;
            refStats = new AlfaRefArray();

            foreach (AlfaInstance inst in newInsts)
            {
                if (inst.ClassId == argClass.Id)
                {
                            refStats.Add(inst.Reference);
                }
            }
            AlfaDataSet ds1 = aCntx.GetTransactionalDataSet(refStats, argClass.GetGlobalPropertiesNames().ToCommaString(), "");

            ds1.GenerateRowID();
            // The gathered references are walked in InstanceId order, like the committed detail
            // rows in GetDCT.
            foreach (var refv in ds1.GetRowsReferences().OrderBy(s => s.InstanceId))
            {
                ds1.Rows.FindRowByReference(refv);
                var dctbas = GetDCTDetailsInfo(aCntx, refv, ds1);
                dct_o.DataCaptureTemplateDetails.Add(dctbas);
            }

            // One detail per Name, with the earliest InstanceId kept.
            dct_o.DataCaptureTemplateDetails = dct_o.DataCaptureTemplateDetails
    .GroupBy(p => p.Name)
    .Select(g => g.First()).ToList();

            return dct_o;
        }
        /// <summary>
        /// Tells whether the ClassConfiguration for className that has no Stereotype is linked to
        /// at least one EvaluationTypes relation; returns false when no such configuration exists.
        /// </summary>
        public static bool IsSupportIndicator(IAlfaContext aCntx, string className)
        {
            AlfaSql sqlt = new AlfaSql("ClassConfiguration", "ClassName", "");
            sqlt.Where = "(AND ClassName='" + className + "' Stereotype IS NULL)";

            AlfaDataSet ds = aCntx.GetDataSet(sqlt);
            if (ds.Count == 0)
                return false;

            AlfaReference refv = null;
            // The loop keeps the reference from the last row, so when several configurations
            // match, only the last one returned is checked.
            for (int i = 0; i < ds.Count; i++)
            {
                refv = ds[i].Reference;
            }
            // ds is reused for the relation rows; any row means at least one evaluation type is
            // linked.
            ds = aCntx.GetRelationsDataSet(refv, "EvaluationTypes");
            if (ds.Count > 0)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Builds a two-column reference data set of display strings for all instances of
        /// className, optionally limited to one stereotype. The strings are read under the
        /// requested culture.
        /// </summary>
        public static AlfaDataSet GetImagePropertyDataSet(IAlfaContext aCntx, string className, string stereotype, int culture)
        {

            int selLCID = aCntx.ModelSource.CurrentCulture.LCID;
            string langName = aCntx.ModelSource.CurrentCulture.Name;

            // Created up front; each early return hands back this set, empty, rather than null.
            AlfaDataSet ds = DataSetManager.CreateAlfaReferenceDataSet();

            // The image property list is resolved before the culture is switched below.
            string imageprops = Utility.GetImageProperties(aCntx, className, stereotype);
            AlfaSql sqlm = null;
            // An unknown class is logged as a warning and answered with the empty set instead of
            // an exception.
            if (aCntx.FindClassByName(className) == null)
            {
                FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(string.Format(DCTErrorMsg.InvalidClass, className), AlfaExtensions.CORE), aCntx.LogWriter, AlfaLogEntryType.WARNING);
                return ds;
            }

            // LocalComponent rows get the image of their Owner put in front of their own text.
            bool locComp = className.Equals("LocalComponent");
            sqlm = new AlfaSql(className, imageprops);
            // Without a stereotype there is no Where clause, and every instance of the class is
            // read.
            if (!string.IsNullOrWhiteSpace(stereotype))
                sqlm.Where = "(AND Stereotype='" + stereotype + "')";
            try
            {


                // The switch happens inside the try, so the finally block restores langName on
                // every exit from here on. This includes the early return for zero rows and any
                // exception from the query.
                DCTUtility.ChangeCulture(aCntx, culture);

                AlfaDataSet dst = aCntx.GetDataSet(sqlm);

                if (dst.Count == 0)
                    return ds;

                for (int i = 0; i < dst.Count; i++)
                {
                    // Column 0 holds the reference string and column 1 the display text; Tag
                    // records which properties formed that text.
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row.Reference = dst[i].Reference;
                    row.Values[0].Set(dst[i].Reference.ToString());
                    // imagestr is built from the listed image properties of row i, with a space
                    // passed as the separator.
                    string imagestr = dst.GetCombinedString(i, imageprops, " ");
                    row.Values[1].Set(imagestr);
                    row.Tag = imageprops;

                    // Example: an Owner whose image is Plant A and an imagestr of Pump 01 give
                    // Plant A Pump 01. If GetRefImage yields null, the ?. leaves orgname null and
                    // the text begins with a single space.
                    if (locComp)
                    {
                        AlfaReference orgref = aCntx.GetRefValue(dst[i].Reference, "Owner");
                        if (!AlfaReference.IsNullOrEmpty(orgref))
                        {
                            string orgname = aCntx.ModelSource.GetRefImage(orgref)?.Image;
                            row.Values[1].Set(orgname + " " + imagestr);
                        }
                    }
                }
            }
            finally
            {
                DCTUtility.ChangeCulture(aCntx, langName);
            }
            return ds;
        }

        /// <summary>
        /// Returns the first RoleType whose Name equals Name, or AlfaReference.Empty, not null,
        /// when none does.
        /// </summary>
        public static AlfaReference GetRoleType(IAlfaContext aCntx, string Name)
        {
            AlfaSql sqlt = new AlfaSql("RoleType", "Name", "");
            sqlt.Where = "(AND Name='" + Name + "')";
            AlfaDataSet ds = aCntx.GetDataSet(sqlt);
            if (ds.Count == 0)
                return AlfaReference.Empty;
            return ds[0].Reference;
        }

        public static AlfaDataSet GetAllRoleType(IAlfaContext aCntx)
        {
            AlfaSql sqlt = new AlfaSql("RoleType", "Name", "");
            return aCntx.GetDataSet(sqlt);
        }

        /// <summary>
        /// Lists the indicator types of the given evaluation types. Types with a computation rule
        /// are skipped, and range values are loaded for types with a non-blank Range.
        /// </summary>
        public static List<DCTIndicatorType> GetIndicatorTypes(IAlfaContext aCntx, AlfaRefArray refEvaluations)
        {
            List<DCTIndicatorType> iType = new List<DCTIndicatorType>();

            // Builds a quoted IN list. Example: references r1 and r2 give 'r1','r2'; an empty
            // array gives the single literal ''.
            string refs = "'" + string.Join<AlfaReference>("','", refEvaluations.ToArray()) + "'";

            AlfaSql sqlm = new AlfaSql("IndicatorType", "Name,Range,EvaluationType,HideNumbers", "Name");
            sqlm.Where = "EvaluationType IN (" + refs + ")";
            AlfaDataSet ds = aCntx.GetDataSet(sqlm);

            // One EvaluationManager serves the whole loop.
            EvaluationManager eManager = new EvaluationManager(aCntx);

            for (int i = 0; i < ds.Count; i++)
            {
                DCTIndicatorType indicatorType = new DCTIndicatorType();
                indicatorType.Reference = ds[i].Reference;
                indicatorType.RefStr = ds[i].Reference.ToString();
                // Name holds the string read with GetString and false, and AlfaName holds the raw
                // value of the same column; EvaluationTypeName and AlfaEvaluationTypeName are
                // paired the same way.
                indicatorType.Name = ds.GetString(i, "Name", false);
                indicatorType.AlfaName = ds.GetValue(i, "Name");
                indicatorType.Range = ds.GetString(i, "Range");
                indicatorType.EvaluationType = ds.GetReference(i, "EvaluationType");
                indicatorType.EvaluationTypeName = aCntx.GetStrValue(indicatorType.EvaluationType, "Name", false);
                indicatorType.AlfaEvaluationTypeName = aCntx.GetValue(indicatorType.EvaluationType, "Name");


                // A type whose first ComputationRules row has a non-blank first value is skipped
                // before any further field is set, and it never reaches the list.
                AlfaDataSet ds1 = aCntx.GetRelationsDataSet(ds[i].Reference, "ComputationRules");
                if (ds1.Count > 0 && !string.IsNullOrWhiteSpace(ds1.Rows[0][0].ToString()))
                    continue;

                if (!string.IsNullOrWhiteSpace(indicatorType.Range))
                {
                    // Range values come from the indicator type as held by EvaluationManager, not
                    // from this query; RangeArray is the first column of that range data set.
                    var indType = eManager.GetEvaluationType(indicatorType.EvaluationType)
                        .IndicatorTypes.Find(indicatorType.Reference);

                    indicatorType.RangeDataSet = indType.RangeDataSet;
                    indicatorType.RangeArray = indType.RangeDataSet.GetColumnStrArray(0, false).GetAsArray();
                }
                indicatorType.HideNumbers = ds.GetBool(i, "HideNumbers");
                iType.Add(indicatorType);
            }
            return iType;
        }

        /// <summary>
        /// Returns the references of all instances of className, limited to one stereotype when one
        /// is given; returns an empty array, not null, when none exist.
        /// </summary>
        public static AlfaRefArray GetClassInstRef(IAlfaContext aCntx, string className, string stereotype)
        {
            AlfaRefArray alfaArryay = new AlfaRefArray();

            // No properties are requested; only the row references are used.
            AlfaSql sqlm = new AlfaSql(className, "");
            if (!string.IsNullOrWhiteSpace(stereotype))
            {
                sqlm.Where = "Stereotype = '" + stereotype + "'";
            }

            AlfaDataSet ds = aCntx.GetDataSet(sqlm);
            if (ds.Count == 0)
                return alfaArryay;

            alfaArryay = ds.GetRowsReferences();

            return alfaArryay;
        }


        /// <summary>
        /// Loads every Role that joins to both a RoleType and a Person, with the columns the person
        /// FromDataSet filters read. Load it once and pass it to GetPersonRoleFromDataSet or
        /// GetPersonRoleInfoFromDataSet for many objects, so no further queries are needed.
        /// </summary>
        public static AlfaDataSet GetAllPersonRole(IAlfaContext aCntx)
        {
            AlfaSql sqlt = new AlfaSql("Role", "RoleType.Name,Person.Name,Person.FirstName,Person.USER_NAME,Person.REFSTR,Role.Object,Person.Stereotype");
            // Role.Responsible is joined to Person here; GetAllOrgaRole joins the same column to
            // OrgaUnit. The inner joins drop rows without a match, so each data set holds only
            // roles whose responsible is of its kind.
            sqlt.Join = "INNERJOIN RoleType ON Role.RoleType = RoleType.REFSTR" + "\r\nINNERJOIN Person ON Role.Responsible = Person.REFSTR";
            return aCntx.GetDataSet(sqlt);
        }


        /// <summary>
        /// Filters a GetAllPersonRole data set in memory: first by Role.Object, then by
        /// RoleType.Name, then by Person.Stereotype when stereotype is non-blank. It returns the
        /// Person.REFSTR column. A null ds, or no match at the first two stages, gives an empty
        /// array.
        /// </summary>
        public static AlfaRefArray GetPersonRoleFromDataSet(AlfaDataSet ds, AlfaReference refObject, string role, string stereotype)
        {
            AlfaRefArray refArray = new AlfaRefArray();
            if (ds == null)
                return refArray;
            AlfaDataSetRowArray rows = ds.FindRowsByValue("Role.Object", refObject);
            if (rows.Count == 0)
                return refArray;
            // Each stage copies the surviving rows into an empty copy of ds, so the next
            // FindRowsByValue searches only those rows, with the same columns.
            AlfaDataSet rsN = ds.CreateEmptyCopy(false);
            rsN.Rows.AddRange(rows);
            AlfaDataSetRowArray rowsN = rsN.FindRowsByValue("RoleType.Name", role);
            if (rowsN.Count == 0)
                return refArray;
            AlfaDataSet rsNN = ds.CreateEmptyCopy(false);
            rsNN.Rows.AddRange(rowsN);

            if (string.IsNullOrWhiteSpace(stereotype))
            {
                refArray = rsNN.GetColumnRefArray("Person.REFSTR");
            }
            else
            {
                AlfaDataSetRowArray rowsNNN = rsNN.FindRowsByValue("Person.Stereotype", stereotype);
                AlfaDataSet rsNNN = ds.CreateEmptyCopy(false);
                rsNNN.Rows.AddRange(rowsNNN);
                refArray = rsNNN.GetColumnRefArray("Person.REFSTR");
            }
            return refArray;
        }
        /// <summary>
        /// Same three-stage filter as GetPersonRoleFromDataSet, but each result pairs the Role
        /// row's reference with the person reference read from that row.
        /// </summary>
        public static List<PersonRoleInfo> GetPersonRoleInfoFromDataSet(AlfaDataSet ds, AlfaReference refObject, string role, string stereotype)
        {
            List<PersonRoleInfo> refArray = new List<PersonRoleInfo>();
            if (ds == null)
                return refArray;
            AlfaDataSetRowArray rows = ds.FindRowsByValue("Role.Object", refObject);
            if (rows.Count == 0)
                return refArray;
            AlfaDataSet rsN = ds.CreateEmptyCopy(false);
            rsN.Rows.AddRange(rows);
            AlfaDataSetRowArray rowsN = rsN.FindRowsByValue("RoleType.Name", role);
            if (rowsN.Count == 0)
                return refArray;
            AlfaDataSet rsNN = ds.CreateEmptyCopy(false);
            rsNN.Rows.AddRange(rowsN);

            if (string.IsNullOrWhiteSpace(stereotype))
            {
                foreach (AlfaDataSetRow row in rsNN.Rows)
                {
                    PersonRoleInfo prInfo = new PersonRoleInfo();
                    prInfo.RoleRef = row.Reference;
                    // Column indexes are taken from rsNN. Every filtered copy is made from ds, so
                    // the same index is used for rsNNN rows below.
                    prInfo.PersonRef = row.GetReference(rsNN.GetColIndex("Person.REFSTR"));
                    refArray.Add(prInfo);
                }
            }
            else
            {
                AlfaDataSetRowArray rowsNNN = rsNN.FindRowsByValue("Person.Stereotype", stereotype);
                AlfaDataSet rsNNN = ds.CreateEmptyCopy(false);
                rsNNN.Rows.AddRange(rowsNNN);
                foreach (AlfaDataSetRow row in rsNNN.Rows)
                {
                    PersonRoleInfo prInfo = new PersonRoleInfo();
                    prInfo.RoleRef = row.Reference;
                    prInfo.PersonRef = row.GetReference(rsNN.GetColIndex("Person.REFSTR"));
                    refArray.Add(prInfo);
                }
            }
            return refArray;
        }

        /// <summary>
        /// Queries the org units that hold roleType on refObject directly, without a preloaded data
        /// set. Role.Object is matched with CONTAINS against the reference string.
        /// </summary>
        public static AlfaRefArray GetOrgaRole(IAlfaContext aCntx, AlfaReference refObject, string roleType, string stereotype)
        {
            AlfaRefArray alfaArray = new AlfaRefArray();
            AlfaSql sqlm = new AlfaSql("Role", "RoleType.Name, OrgaUnit.Name,OrgaUnit.REFSTR");
            sqlm.Join = "INNERJOIN RoleType ON Role.RoleType = RoleType.REFSTR"
            + "\r\nINNERJOIN OrgaUnit ON Role.Responsible = OrgaUnit.REFSTR";
            sqlm.Where = "(AND Role.Object CONTAINS '" + refObject.ToString() + "'" + " RoleType.Name='" + roleType + "')";
            // A non-blank stereotype replaces the clause with one that adds OrgaUnit.Stereotype as
            // a third condition.
            if (!string.IsNullOrWhiteSpace(stereotype))
            {
                sqlm.Where = "(AND Role.Object CONTAINS '" + refObject.ToString() + "'" + " RoleType.Name='" + roleType + "'" + " OrgaUnit.Stereotype='" + stereotype + "')";
            }
            AlfaDataSet ds = aCntx.GetDataSet(sqlm);
            if (ds.Count == 0)
                return alfaArray;
            alfaArray = ds.GetColumnRefArray("OrgaUnit.REFSTR");
            return alfaArray;
        }

        /// <summary>
        /// Org-unit counterpart of GetAllPersonRole; pass the result to GetOrgaRoleFromDataSet or
        /// GetOrgaRoleRefFromDataSet.
        /// </summary>
        public static AlfaDataSet GetAllOrgaRole(IAlfaContext aCntx)
        {
            AlfaSql sqlm = new AlfaSql("Role", "RoleType.Name, OrgaUnit.Name,OrgaUnit.REFSTR,Role.Object,RoleType.Name,OrgaUnit.Stereotype");
            sqlm.Join = "INNERJOIN RoleType ON Role.RoleType = RoleType.REFSTR"
            + "\r\nINNERJOIN OrgaUnit ON Role.Responsible = OrgaUnit.REFSTR";
            return aCntx.GetDataSet(sqlm);
        }

        /// <summary>
        /// Same in-memory filter as GetPersonRoleFromDataSet, applied to OrgaUnit columns; returns
        /// the OrgaUnit.REFSTR values.
        /// </summary>
        public static AlfaRefArray GetOrgaRoleFromDataSet(AlfaDataSet ds, AlfaReference refObject, string roleType, string stereotype)
        {
            AlfaRefArray refArray = new AlfaRefArray();
            if (ds == null)
                return refArray;
            AlfaDataSetRowArray rows = ds.FindRowsByValue("Role.Object", refObject);
            if (rows.Count == 0)
                return refArray;
            AlfaDataSet rsN = ds.CreateEmptyCopy(false);
            rsN.Rows.AddRange(rows);
            AlfaDataSetRowArray rowsN = rsN.FindRowsByValue("RoleType.Name", roleType);
            if (rowsN.Count == 0)
                return refArray;
            AlfaDataSet rsNN = ds.CreateEmptyCopy(false);
            rsNN.Rows.AddRange(rowsN);

            if (string.IsNullOrWhiteSpace(stereotype))
            {
                refArray = rsNN.GetColumnRefArray("OrgaUnit.REFSTR");
            }
            else
            {
                AlfaDataSetRowArray rowsNNN = rsNN.FindRowsByValue("OrgaUnit.Stereotype", stereotype);
                AlfaDataSet rsNNN = ds.CreateEmptyCopy(false);
                rsNNN.Rows.AddRange(rowsNNN);
                refArray = rsNNN.GetColumnRefArray("OrgaUnit.REFSTR");
            }
            return refArray;
        }

        /// <summary>
        /// Returns role and org unit pairs instead of bare references. The filter stages and the
        /// empty results on null or no match are as in GetOrgaRoleFromDataSet.
        /// </summary>
        public static List<OrgRoleInfo> GetOrgaRoleRefFromDataSet(AlfaDataSet ds, AlfaReference refObject, string roleType, string stereotype)
        {
            List<OrgRoleInfo> refOrgaRoles = new List<OrgRoleInfo>();
            if (ds == null)
                return refOrgaRoles;
            AlfaDataSetRowArray rows = ds.FindRowsByValue("Role.Object", refObject);
            if (rows.Count == 0)
                return refOrgaRoles;
            AlfaDataSet rsN = ds.CreateEmptyCopy(false);
            rsN.Rows.AddRange(rows);
            AlfaDataSetRowArray rowsN = rsN.FindRowsByValue("RoleType.Name", roleType);
            if (rowsN.Count == 0)
                return refOrgaRoles;
            AlfaDataSet rsNN = ds.CreateEmptyCopy(false);
            rsNN.Rows.AddRange(rowsN);
            if (string.IsNullOrWhiteSpace(stereotype))
            {
                foreach (AlfaDataSetRow row in rsNN.Rows)
                {
                    OrgRoleInfo orgRoleInfo = new OrgRoleInfo();
                    orgRoleInfo.RoleRef = row.Reference;
                    orgRoleInfo.OrgRef = row.GetReference(rsNN.GetColIndex("OrgaUnit.REFSTR"));
                    refOrgaRoles.Add(orgRoleInfo);
                }
            }
            else
            {
                AlfaDataSetRowArray rowsNNN = rsNN.FindRowsByValue("OrgaUnit.Stereotype", stereotype);
                AlfaDataSet rsNNN = ds.CreateEmptyCopy(false);
                rsNNN.Rows.AddRange(rowsNNN);
                foreach (AlfaDataSetRow row in rsNNN.Rows)
                {
                    OrgRoleInfo orgRoleInfo = new OrgRoleInfo();
                    orgRoleInfo.RoleRef = row.Reference;
                    orgRoleInfo.OrgRef = row.GetReference(rsNN.GetColIndex("OrgaUnit.REFSTR"));
                    refOrgaRoles.Add(orgRoleInfo);
                }
            }
            return refOrgaRoles;
        }



        /// <summary>
        /// Reads every Indicator whose Object equals refObject; returns an empty list when there is
        /// none.
        /// </summary>
        public static List<AlfaIndicator> GetIndicatorValues(IAlfaContext aCntx, AlfaReference refObject)
        {
            List<AlfaIndicator> alfaInd = new List<AlfaIndicator>();
            AlfaSql sqlm = new AlfaSql("Indicator", "Name,Value,IndicatorType,EvaluationType,SemanticValue,Object", "");
            sqlm.Where = "Object = '" + refObject.ToString() + "'";
            AlfaDataSet ds = aCntx.GetDataSet(sqlm);

            if (ds.Count == 0)
                return alfaInd;

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaIndicator ind = new AlfaIndicator();
                ind.Value = ds.GetString(i, "Value");
                // IndicatorType is kept as text, while its reference, read next, is used to fill
                // Name.
                ind.IndicatorType = ds.GetString(i, "IndicatorType");
                AlfaReference rfIndTypeRef = ds.GetReference(i, "IndicatorType");
                AlfaReference rfEvalTypeRef = ds.GetReference(i, "EvaluationType");
                ind.EvaluationType = rfEvalTypeRef.ToString();
                ind.EvaluationTypeName = aCntx.GetStrValue(rfEvalTypeRef, "Name");
                // Name is taken from the indicator type's Name, looked up through its reference,
                // and EvaluationTypeName likewise from the evaluation type.
                ind.Name = aCntx.GetStrValue(rfIndTypeRef, "Name");
                ind.SemanticValue = ds.GetString(i, "SemanticValue");
                ind.Object = ds.GetString(i, "Object");
                ind.RefStr = ds[i].Reference.ToString();
                alfaInd.Add(ind);
            }

            return alfaInd;
        }
        /// <summary>
        /// Reads every ALFA_DCT_STATUS record with all global properties. This overload, the
        /// reference overload and GetDCTStatusByDCT map rows identically and differ only in which
        /// rows they select.
        /// </summary>
        public static DCTStatusArray GetDCTStatus(IAlfaContext aCntx)
        {
            DCTStatusArray dctStatusArray = new DCTStatusArray();

            AlfaClass argClass = aCntx.FindClassByName("ALFA_DCT_STATUS");

            AlfaSql sqlm = new AlfaSql("ALFA_DCT_STATUS", argClass.GetGlobalPropertiesNames().ToCommaString(), "CREATION_DATE");

            AlfaDataSet ds = aCntx.GetDataSet(sqlm);

            for (int i = 0; i < ds.Count; i++)
            {
                DCTStatus dctStatus = new DCTStatus();
                dctStatus.Reference = ds[i].Reference;
                dctStatus.RefStr = ds[i].Reference.ToString();
                dctStatus.RUNTIME_DCT = ds.GetReference(i, "RUNTIME_DCT");
                dctStatus.CREATION_DATE = ds.GetDate(i, "CREATION_DATE");
                dctStatus.DCT = ds.GetReference(i, "DCT");
                dctStatus.DISCARDED_RECORDS = ds.GetInt(i, "DISCARDED_RECORDS");
                dctStatus.TOTAL_RECORDS = ds.GetInt(i, "TOTAL_RECORDS");
                dctStatus.UPLOADED_RECORDS = ds.GetInt(i, "UPLOADED_RECORDS");
                // The RefStr fields are the string forms of the references read above, so they
                // must be set after those references.
                dctStatus.RUNTIME_DCT_RefStr = dctStatus.RUNTIME_DCT.ToString();
                dctStatus.DCTRefStr = dctStatus.DCT.ToString();
                dctStatus.IDOC = ds.GetReference(i, "IDOC");
                dctStatusArray.Add(dctStatus);
            }

            return dctStatusArray;
        }
        /// <summary>
        /// Selects status records by their own references instead of by a Where clause.
        /// </summary>
        public static DCTStatusArray GetDCTStatus(IAlfaContext aCntx, AlfaRefArray dctStatusReferences)
        {
            DCTStatusArray dctStatusArray = new DCTStatusArray();

            AlfaClass argClass = aCntx.FindClassByName("ALFA_DCT_STATUS");

            AlfaSelectSql sqlm = new AlfaSelectSql("ALFA_DCT_STATUS", dctStatusReferences, argClass.GetGlobalPropertiesNames().ToCommaString(), "CREATION_DATE");

            AlfaDataSet ds = aCntx.GetDataSet(sqlm);

            for (int i = 0; i < ds.Count; i++)
            {
                DCTStatus dctStatus = new DCTStatus();
                dctStatus.Reference = ds[i].Reference;
                dctStatus.RefStr = ds[i].Reference.ToString();
                dctStatus.RUNTIME_DCT = ds.GetReference(i, "RUNTIME_DCT");
                dctStatus.CREATION_DATE = ds.GetDate(i, "CREATION_DATE");
                dctStatus.DCT = ds.GetReference(i, "DCT");
                dctStatus.DISCARDED_RECORDS = ds.GetInt(i, "DISCARDED_RECORDS");
                dctStatus.TOTAL_RECORDS = ds.GetInt(i, "TOTAL_RECORDS");
                dctStatus.UPLOADED_RECORDS = ds.GetInt(i, "UPLOADED_RECORDS");
                dctStatus.RUNTIME_DCT_RefStr = dctStatus.RUNTIME_DCT.ToString();
                dctStatus.DCTRefStr = dctStatus.DCT.ToString();
                dctStatus.IDOC = ds.GetReference(i, "IDOC");
                dctStatusArray.Add(dctStatus);
            }

            return dctStatusArray;
        }

        /// <summary>
        /// Selects status records whose DCT column is one of the given template references, using
        /// the same quoted IN list as GetIndicatorTypes.
        /// </summary>
        public static DCTStatusArray GetDCTStatusByDCT(IAlfaContext aCntx, AlfaRefArray dctRefrences)
        {
            DCTStatusArray dctStatusArray = new DCTStatusArray();

            AlfaClass argClass = aCntx.FindClassByName("ALFA_DCT_STATUS");

            string refs = "'" + string.Join<AlfaReference>("','", dctRefrences.ToArray()) + "'";

            AlfaSql sqlm = new AlfaSql("ALFA_DCT_STATUS", argClass.GetGlobalPropertiesNames().ToCommaString(), "CREATION_DATE");

            sqlm.Where = "DCT IN (" + refs + ")";

            AlfaDataSet ds = aCntx.GetDataSet(sqlm);

            for (int i = 0; i < ds.Count; i++)
            {
                DCTStatus dctStatus = new DCTStatus();
                dctStatus.Reference = ds[i].Reference;
                dctStatus.RefStr = ds[i].Reference.ToString();
                dctStatus.RUNTIME_DCT = ds.GetReference(i, "RUNTIME_DCT");
                dctStatus.CREATION_DATE = ds.GetDate(i, "CREATION_DATE");
                dctStatus.DCT = ds.GetReference(i, "DCT");
                dctStatus.DISCARDED_RECORDS = ds.GetInt(i, "DISCARDED_RECORDS");
                dctStatus.TOTAL_RECORDS = ds.GetInt(i, "TOTAL_RECORDS");
                dctStatus.UPLOADED_RECORDS = ds.GetInt(i, "UPLOADED_RECORDS");
                dctStatus.RUNTIME_DCT_RefStr = dctStatus.RUNTIME_DCT.ToString();
                dctStatus.DCTRefStr = dctStatus.DCT.ToString();
                dctStatus.IDOC = ds.GetReference(i, "IDOC");
                dctStatusArray.Add(dctStatus);
            }

            return dctStatusArray;
        }

        /// <summary>
        /// Derives budget arguments from a mapped template by its Stereotype. Cost uses the
        /// template's own bucket settings, and ProjectCost computes the range from the projects of
        /// its report. Any other stereotype, including null or empty, matches no case and yields
        /// null.
        /// </summary>
        private static DCTARGS GetDCTArgs(IAlfaContext aCntx, DataCaptureTemplate dataCaptureTemplate)
        {
            DCTARGS dctARGS = null;
            string Stereotype = dataCaptureTemplate.Stereotype;
            switch (Stereotype)
            {
                case "Cost":
                    dctARGS = new DCTARGS();
                    dctARGS.Budget = new Budget();
                    dctARGS.Budget.BucketEnd = dataCaptureTemplate.BucketEnd;
                    dctARGS.Budget.BucketProviderReport = dataCaptureTemplate.BucketProvider;
                    dctARGS.Budget.BucketStart = dataCaptureTemplate.BucketStart;
                    // Currency is copied into a list, or left null when the template has none.
                    dctARGS.Budget.CurrencyList = dataCaptureTemplate.Currency == null ? null : dataCaptureTemplate.Currency.ToList();
                    dctARGS.Budget.MonetaryCodeId = dataCaptureTemplate.MonetaryCodeId;
                    dctARGS.Budget.ExportMonetaryCodeId = dataCaptureTemplate.ExportMonetaryCodeId;
                    // Buckets are computed last, from the start, end and provider set just above.
                    dctARGS.Budget.Buckets = DCTUtility.GetBuckets(aCntx, dctARGS.Budget);
                    break;

                case "ProjectCost":
                    dctARGS = new DCTARGS();
                    dctARGS.Budget = new Budget();
                    AlfaReference projref = dataCaptureTemplate.ProjectReport;
                    // When ProjectReport is empty, or it yields no projects, break returns a
                    // DCTARGS whose Budget is new and otherwise unset, not null.
                    if (AlfaReference.IsNullOrEmpty(projref))
                        break;
                    AlfaRefArray projrefarray = DCTUtility.GetProjects(aCntx, "Report", projref.ToString()).GetRowsReferences();
                    if (projrefarray.Count == 0)
                        break;

                    AlfaStrArray aar = new AlfaStrArray();
                    aar.Add("StartDate");
                    aar.Add("EndDate");
                    // Only StartDate and EndDate of the projects are read;
                    // GetProjectBudgetStartAndEnd reduces them to one range according to
                    // ProjectCostType.
                    AlfaDataSet projDs = aCntx.GetDataSetFromReferences(projrefarray, aar);
                    DateTime budgetStart = new DateTime();
                    DateTime budgetEnd = new DateTime();
                    DCTUtility.GetProjectBudgetStartAndEnd(aCntx, dataCaptureTemplate.ProjectCostType, projDs, out budgetStart, out budgetEnd);
                    dctARGS.Budget.BucketStart = budgetStart;
                    dctARGS.Budget.BucketEnd = budgetEnd;
                    // Buckets come from the start and end just set; unlike in the Cost case,
                    // BucketProviderReport and ExportMonetaryCodeId are not copied.
                    dctARGS.Budget.Buckets = DCTUtility.GetBuckets(aCntx, dctARGS.Budget);
                    dctARGS.Budget.MonetaryCodeId = dataCaptureTemplate.MonetaryCodeId;
                    dctARGS.Budget.CurrencyList = dataCaptureTemplate.Currency == null ? null : dataCaptureTemplate.Currency.ToList();
                    break;

            }
            return dctARGS;
        }

        /// <summary>
        /// Maps one row of a template data set onto a DataCaptureTemplate; colIndex selects the
        /// row. The data set must carry every column read here, and every caller ensures this by
        /// selecting all global properties.
        /// </summary>
        private static DataCaptureTemplate GetDCTInfo(IAlfaContext aCntx, AlfaDataSet ds, int colIndex, bool fillArgs = true)
        {
            DataCaptureTemplate dataCaptureTemplate = new DataCaptureTemplate();

            dataCaptureTemplate.RefStr = ds[colIndex].Reference.ToString();
            dataCaptureTemplate.Reference = ds[colIndex].Reference;
            dataCaptureTemplate.Name = ds.GetString(colIndex, "Name");
            dataCaptureTemplate.Class = ds.GetString(colIndex, "Class");
            dataCaptureTemplate.ClassFilter = ds.GetReference(colIndex, "ClassFilter");
            dataCaptureTemplate.DataLoadingUserAsRespUser = ds.GetBool(colIndex, "DataLoadingUserAsRespUser");
            dataCaptureTemplate.Description = ds.GetString(colIndex, "Description");
            dataCaptureTemplate.FileNameBase = ds.GetString(colIndex, "FileNameBase");
            // Operations is set only when the array has elements; otherwise it keeps whatever the
            // new object starts with.
            if (ds.GetStrArray(colIndex, "Operations").Count > 0)
                dataCaptureTemplate.Operations = ds.GetStrArray(colIndex, "Operations").ToArray();
            dataCaptureTemplate.SampleRecord = ds.GetReference(colIndex, "SampleRecord");
            dataCaptureTemplate.Caption = ds.GetString(colIndex, "Caption");
            dataCaptureTemplate.Stereotype = ds.GetString(colIndex, "Stereotype");
            dataCaptureTemplate.ClassStereotype = ds.GetString(colIndex, "ClassStereotype");
            dataCaptureTemplate.MaxExcelRowCount = ds.GetInt(colIndex, "MaxExcelRowCount");
            dataCaptureTemplate.ClassFilterType = ds.GetString(colIndex, "ClassFilterType");
            dataCaptureTemplate.SampleFilterType = ds.GetString(colIndex, "SampleFilterType");
            dataCaptureTemplate.PrimaryLanguage = ds.GetString(colIndex, "PrimaryLanguage");
            dataCaptureTemplate.SuportedLanguages = ds.GetStrArray(colIndex, "SupportedLanguages").ToArray();
            dataCaptureTemplate.EditHint = ds.GetString(colIndex, "EditHint");
            dataCaptureTemplate.StatusReportScope = ds.GetString(colIndex, "StatusReportScope");
            dataCaptureTemplate.ValidateLevelID = ds.GetBool(colIndex, "ValidateLevelID");
            dataCaptureTemplate.ValidateBSDate = ds.GetBool(colIndex, "ValidateBSDate");
            dataCaptureTemplate.ValidateIFDate = ds.GetBool(colIndex, "ValidateIFDate");
            dataCaptureTemplate.ClassFilterParams = ds.GetString(colIndex, "ClassFilterParams");
            dataCaptureTemplate.IDOC = ds.GetReference(colIndex, "IDOC");
            dataCaptureTemplate.IDocLocation = ds.GetReference(colIndex, "IDocLocation");
            dataCaptureTemplate.Async = ds.GetBool(colIndex, "Async");
            dataCaptureTemplate.BucketProvider = ds.GetReference(colIndex, "BucketProvider");
            dataCaptureTemplate.BucketEnd = ds.GetDate(colIndex, "BucketEnd");
            dataCaptureTemplate.BucketStart = ds.GetDate(colIndex, "BucketStart");
            dataCaptureTemplate.MonetaryCodeId = ds.GetString(colIndex, "MonetaryCodeId");
            dataCaptureTemplate.ExportMonetaryCodeId = ds.GetString(colIndex, "ExportMonetaryCodeId");
            dataCaptureTemplate.Currency = ds.GetRefArray(colIndex, "Currency");
            dataCaptureTemplate.MonetaryType = ds.GetString(colIndex, "MonetaryType");
            dataCaptureTemplate.ProjectCostType = ds.GetString(colIndex, "ProjectCostType");
            dataCaptureTemplate.ProjectReport = ds.GetReference(colIndex, "ProjectReport");
            dataCaptureTemplate.FiscalYear = ds.GetInt(colIndex, "FiscalYear");
            dataCaptureTemplate.CustomerIndicator = ds.GetBool(colIndex, "CustomerIndicator");
            dataCaptureTemplate.CustomerRoleType = ds.GetBool(colIndex, "CustomerRoleType");
            dataCaptureTemplate.ExecuteDQR = ds.GetBool(colIndex, "ExecuteDQR");
            dataCaptureTemplate.CaptureGenericAttribute = ds.GetBool(colIndex, "CaptureGenericAttribute");
            dataCaptureTemplate.CaptureLifeCycle = ds.GetBool(colIndex, "CaptureLifeCycle");
            // Example: Class Risk with ClassStereotype Operational gives Risk:Operational, and a
            // blank ClassStereotype gives just Risk.
            dataCaptureTemplate.FullClassName = string.IsNullOrWhiteSpace(dataCaptureTemplate.ClassStereotype) ? dataCaptureTemplate.Class : string.Format("{0}:{1}", dataCaptureTemplate.Class, dataCaptureTemplate.ClassStereotype);
            // GetDCTArgs reads Stereotype and the bucket, currency and project fields, so it must
            // run after all of them are filled.
            if (fillArgs)
            {
                dataCaptureTemplate.DCTARGS = GetDCTArgs(aCntx, dataCaptureTemplate); ;
            }
            return dataCaptureTemplate;
        }

        /// <summary>
        /// Maps the detail row whose reference equals aRef; returns an empty details object, not
        /// null, when ds has no such row.
        /// </summary>
        private static DataCaptureTemplateDetails GetDCTDetailsInfo(IAlfaContext aCntx, AlfaReference aRef, AlfaDataSet ds)
        {
            DataCaptureTemplateDetails dataCaptureTemplateDetails = new DataCaptureTemplateDetails();
            ds.Rows.FindRowByReference(aRef);
            int index = -1;
            // Linear search for the row index; rows with empty references are passed over.
            // Example: with references r7, r3, r9 and aRef r3, index becomes 1.
            for (int i = 0; ds.Rows != null && i < ds.Rows.Count; i++)
            {
                if (!AlfaReference.IsNullOrEmpty(ds[i].Reference) && ds[i].Reference == aRef)
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                return dataCaptureTemplateDetails;
            }

            dataCaptureTemplateDetails.RefStr = ds[index].Reference.ToString();
            dataCaptureTemplateDetails.Reference = ds[index].Reference;
            dataCaptureTemplateDetails.Name = ds.GetString(index, "Name");
            dataCaptureTemplateDetails.Caption = ds.GetString(index, "Caption");
            dataCaptureTemplateDetails.DataCaptureTemplate = ds.GetReference(index, "DataCaptureTemplate").ToString();
            dataCaptureTemplateDetails.EditHint = ds.GetString(index, "EditHint");
            dataCaptureTemplateDetails.Mandatory = ds.GetBool(index, "Mandatory");
            dataCaptureTemplateDetails.Property = ds.GetString(index, "Property");
            dataCaptureTemplateDetails.PropertyDetails = ds.GetString(index, "PropertyDetails");
            // Enum.Parse throws when PropertyType is not a SupportedPropertyType name. None of the
            // loaders here catches the exception, so it ends the whole template load.
            dataCaptureTemplateDetails.PropertyType = (SupportedPropertyType)Enum.Parse(typeof(SupportedPropertyType), ds.GetString(index, "PropertyType"));
            dataCaptureTemplateDetails.AllowAdhocCreation = ds.GetBool(index, "AllowAdhocCreation");
            dataCaptureTemplateDetails.ReferenceClassFilter = ds.GetReference(index, "ReferenceClassFilter");
            dataCaptureTemplateDetails.ReferenceClassFilterType = ds.GetString(index, "ReferenceClassFilterType");
            dataCaptureTemplateDetails.ReferenceClassStereotype = ds.GetStrArray(index, "ReferenceClassStereotype").ToArray();
            dataCaptureTemplateDetails.ReplaceOnLoad = ds.GetBool(index, "ReplaceOnLoad");
            dataCaptureTemplateDetails.ColumnOrder = ds.GetInt(index, "ColumnOrder");
            dataCaptureTemplateDetails.CustomProperty = ds.GetBool(index, "CustomProperty");
            dataCaptureTemplateDetails.PropertyGroup = ds.GetString(index, "PropertyGroup").ParseEnum<PropertyGroup>();
            return dataCaptureTemplateDetails;
        }

        /// <summary>
        /// Runtime counterpart of GetDCTInfo for an ALFA_RUNTIME_DCT row. It also stores the source
        /// template reference as a string, and it does not set MaxExcelRowCount or FullClassName.
        /// </summary>
        private static RuntimeDataCaptureTemplate GetRTDCTInfo(IAlfaContext aCntx, AlfaDataSet ds, int colIndex)
        {
            RuntimeDataCaptureTemplate dataCaptureTemplate = new RuntimeDataCaptureTemplate();

            dataCaptureTemplate.RefStr = ds[colIndex].Reference.ToString();
            dataCaptureTemplate.Reference = ds[colIndex].Reference;
            dataCaptureTemplate.Name = ds.GetString(colIndex, "Name");
            dataCaptureTemplate.Class = ds.GetString(colIndex, "Class");
            dataCaptureTemplate.ClassFilter = ds.GetReference(colIndex, "ClassFilter");
            dataCaptureTemplate.DataLoadingUserAsRespUser = ds.GetBool(colIndex, "DataLoadingUserAsRespUser");
            dataCaptureTemplate.Description = ds.GetString(colIndex, "Description");
            dataCaptureTemplate.FileNameBase = ds.GetString(colIndex, "FileNameBase");
            if (ds.GetStrArray(colIndex, "Operations").Count > 0)
                dataCaptureTemplate.Operations = ds.GetStrArray(colIndex, "Operations").ToArray();
            dataCaptureTemplate.SampleRecord = ds.GetReference(colIndex, "SampleRecord");
            dataCaptureTemplate.Caption = ds.GetString(colIndex, "Caption");
            dataCaptureTemplate.Stereotype = ds.GetString(colIndex, "Stereotype");
            dataCaptureTemplate.ClassStereotype = ds.GetString(colIndex, "ClassStereotype");
            dataCaptureTemplate.ClassFilterType = ds.GetString(colIndex, "ClassFilterType");
            dataCaptureTemplate.SampleFilterType = ds.GetString(colIndex, "SampleFilterType");
            dataCaptureTemplate.PrimaryLanguage = ds.GetString(colIndex, "PrimaryLanguage");
            dataCaptureTemplate.SuportedLanguages = ds.GetStrArray(colIndex, "SupportedLanguages").ToArray();
            dataCaptureTemplate.DataCaptureTemplate = ds.GetReference(colIndex, "DataCaptureTemplate").ToString();
            dataCaptureTemplate.EditHint = ds.GetString(colIndex, "EditHint");
            dataCaptureTemplate.StatusReportScope = ds.GetString(colIndex, "StatusReportScope");
            dataCaptureTemplate.ValidateLevelID = ds.GetBool(colIndex, "ValidateLevelID");
            dataCaptureTemplate.ValidateBSDate = ds.GetBool(colIndex, "ValidateBSDate");
            dataCaptureTemplate.ValidateIFDate = ds.GetBool(colIndex, "ValidateIFDate");
            dataCaptureTemplate.ClassFilterParams = ds.GetString(colIndex, "ClassFilterParams");
            dataCaptureTemplate.IDOC = ds.GetReference(colIndex, "IDOC");
            dataCaptureTemplate.IDocLocation = ds.GetReference(colIndex, "IDocLocation");
            dataCaptureTemplate.Async = ds.GetBool(colIndex, "Async");
            dataCaptureTemplate.BucketProvider = ds.GetReference(colIndex, "BucketProvider");
            dataCaptureTemplate.BucketEnd = ds.GetDate(colIndex, "BucketEnd");
            dataCaptureTemplate.BucketStart = ds.GetDate(colIndex, "BucketStart");
            dataCaptureTemplate.MonetaryCodeId = ds.GetString(colIndex, "MonetaryCodeId");
            dataCaptureTemplate.ExportMonetaryCodeId = ds.GetString(colIndex, "ExportMonetaryCodeId");
            dataCaptureTemplate.Currency = ds.GetRefArray(colIndex, "Currency");
            dataCaptureTemplate.MonetaryType = ds.GetString(colIndex, "MonetaryType");
            dataCaptureTemplate.ProjectCostType = ds.GetString(colIndex, "ProjectCostType");
            dataCaptureTemplate.ProjectReport = ds.GetReference(colIndex, "ProjectReport");
            dataCaptureTemplate.FiscalYear = ds.GetInt(colIndex, "FiscalYear");
            dataCaptureTemplate.CustomerIndicator = ds.GetBool(colIndex, "CustomerIndicator");
            dataCaptureTemplate.CustomerRoleType = ds.GetBool(colIndex, "CustomerRoleType");
            dataCaptureTemplate.CaptureGenericAttribute = ds.GetBool(colIndex, "CaptureGenericAttribute");
            dataCaptureTemplate.CaptureLifeCycle = ds.GetBool(colIndex, "CaptureLifeCycle");
            dataCaptureTemplate.ExecuteDQR = ds.GetBool(colIndex, "ExecuteDQR");
            // DCTARGS is always computed here, after every field it reads has been set.
            dataCaptureTemplate.DCTARGS = GetDCTArgs(aCntx, dataCaptureTemplate); ;

            return dataCaptureTemplate;
        }

        /// <summary>
        /// Runtime counterpart of GetDCTDetailsInfo: the same row search, the same empty object for
        /// a missing row, and the same Enum.Parse rule for PropertyType.
        /// </summary>
        private static RuntimeDataCaptureTemplateDetails GetRTDCTDetailsInfo(IAlfaContext aCntx, AlfaReference aRef, AlfaDataSet ds)
        {
            RuntimeDataCaptureTemplateDetails dataCaptureTemplateDetails = new RuntimeDataCaptureTemplateDetails();
            ds.Rows.FindRowByReference (aRef);
            int index = -1;
            for (int i = 0; ds.Rows != null && i < ds.Rows.Count; i++)
            {
                if (!AlfaReference.IsNullOrEmpty(ds[i].Reference) && ds[i].Reference == aRef)
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                return dataCaptureTemplateDetails;
            }

            dataCaptureTemplateDetails.RefStr = ds[index].Reference.ToString();
            dataCaptureTemplateDetails.Reference = ds[index].Reference;
            dataCaptureTemplateDetails.Name = ds.GetString(index, "Name");
            dataCaptureTemplateDetails.Caption = ds.GetString(index, "Caption");
            // The back link points to the runtime template and is stored as a string.
            dataCaptureTemplateDetails.RuntimeDataCaptureTemplate = ds.GetReference(index, "RuntimeDataCaptureTemplate").ToString();
            dataCaptureTemplateDetails.EditHint = ds.GetString(index, "EditHint");
            dataCaptureTemplateDetails.Mandatory = ds.GetBool(index, "Mandatory");
            dataCaptureTemplateDetails.Property = ds.GetString(index, "Property");
            dataCaptureTemplateDetails.PropertyDetails = ds.GetString(index, "PropertyDetails");
            dataCaptureTemplateDetails.PropertyType = (SupportedPropertyType)Enum.Parse(typeof(SupportedPropertyType), ds.GetString(index, "PropertyType"));
            dataCaptureTemplateDetails.ReferenceClassFilter = ds.GetReference(index, "ReferenceClassFilter");
            dataCaptureTemplateDetails.ReferenceClassFilterType = ds.GetString(index, "ReferenceClassFilterType");
            dataCaptureTemplateDetails.ReferenceClassStereotype = ds.GetStrArray(index, "ReferenceClassStereotype").ToArray();
            dataCaptureTemplateDetails.ReplaceOnLoad = ds.GetBool(index, "ReplaceOnLoad");
            dataCaptureTemplateDetails.AllowAdhocCreation = ds.GetBool(index, "AllowAdhocCreation");
            dataCaptureTemplateDetails.ColumnOrder = ds.GetInt(index, "ColumnOrder");
            dataCaptureTemplateDetails.CustomProperty = ds.GetBool(index, "CustomProperty");
            dataCaptureTemplateDetails.PropertyGroup = ds.GetString(index, "PropertyGroup").ParseEnum<PropertyGroup>();
            return dataCaptureTemplateDetails;
        }
    }
}
