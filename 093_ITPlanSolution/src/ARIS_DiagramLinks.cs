/*
 * Shows the ARIS diagram links owned by the base object, lets the user attach more, and refreshes
 * existing links against their ARIS databases. OnGetData loads the ARIS configuration once it
 * becomes available. It then queries the ArisDiagramLink rows whose OWNER is the base object,
 * joined to their database connection name, fills in missing type names and builds the column
 * headers. AddDiagram points each picked link's OWNER at the base object. RefreshLinks takes the
 * references of the rows currently shown, groups them by database connection, refreshes each group
 * through ArisApiManager and then reconciles automated translations for the ArisDiagramLink class.
 */
using Syncfusion.XlsIO;
using System.Data;

using System.Drawing;
using System.Drawing.Text;
using System;
using Syncfusion.XlsIO.Implementation;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using Lucene.Net.Search;
using Lucene.Net.Index;
using ObdaLix;

namespace ITPlanSolution
{
[AlfaClass("PresentationObjectHandler")]
public class ARIS_DiagramLinks : ObjectRelationDataSet
{
    /// <summary>
    /// Cached ARIS configuration. The lookup and button setup in OnGetData run only while this is
    /// still null, so a missing configuration is looked up again on every refresh.
    /// </summary>
    private ArisApiConfig arisConfig = null;

    public ARIS_DiagramLinks()
    {
        bAllowConfig = false;
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
        try
        {
            AlfaInstance instance = Cntx.GetInstance(anObject.BaseReference);
            if(instance == null)
            {
                return;
            }

            if (arisConfig == null)
            {
                arisConfig = ArisApiConfig.GetConfig(Cntx);
                if (arisConfig != null)
                {
                    string className = instance.ClassAndStereotypeName;
                    // The class and stereotype name is published in Globals under ArisClassMapping
                    // only when a configuration exists; otherwise any earlier entry is removed.
                    anObject.Globals["ArisClassMapping"] = className;
                }
                else
                {
                    anObject.Globals.Remove("ArisClassMapping");
                }
                EnableButtons(anObject);
            }

            ((PageableDataSetBasedPO)anObject).DataSet = null;

            ReadDefinition(anObject);

            // Takes the visible properties of ArisDiagramLink, adds ARIS_TYPE (and ISSOURCE for
            // business process models), and prefixes them all for the join. Example:
            // NAME,DESCRIPTION becomes
            // ArisDiagramLink.NAME,ArisDiagramLink.DESCRIPTION,ArisDiagramLink.ARIS_TYPE,ARIS_DBConnection.Name.
            string fields = vx.GetClassShowProps("ArisDiagramLink");
            AlfaStrArray aFields = new AlfaStrArray(fields, ',');
            aFields.Adjoin("ARIS_TYPE");
            if(instance.Class.Name == "BusinessProcessModel")
            {
                aFields.Adjoin("ISSOURCE");
            }
            aFields.AddPrefix("ArisDiagramLink.");
            aFields.Add("ARIS_DBConnection.Name");
            fields = aFields.ToCommaString();
            AlfaSql sqlSpec = new AlfaSql("ArisDiagramLink", fields, fields);
            // A left join keeps links that have no database connection; their connection name is
            // simply empty.
            sqlSpec.Join = "LEFTJOIN ARIS_DBConnection ON ArisDiagramLink.ARIS_DBCONNECTION = ARIS_DBConnection.REFSTR";
            sqlSpec.Where = $"ArisDiagramLink.OWNER = '{anObject.BaseReference}'";
            sqlSpec.AutoDSInfo = true;
            AlfaDataSet aDiags = Cntx.GetDataSet(sqlSpec);
            // Stripping the prefix lets the code below address NAME, ARIS_TYPE and the other
            // columns directly. The joined column keeps its ARIS_DBConnection. prefix.
            aDiags.Columns.RemovePrefix("ArisDiagramLink.");
            int typeNameIndex = aDiags.GetColIndex("ARIS_TYPE_NAME");
            // This runs only when the type name column is present. Rows with an empty type name
            // get one derived from their ARIS_TYPE code and then translated.
            if (typeNameIndex >= 0)
            {
                int typeIndex = aDiags.GetColIndex("ARIS_TYPE");
                for (int i = 0; i < aDiags.Count; i++)
                {
                    string typeName = aDiags[i].GetString(typeNameIndex, true);
                    if (string.IsNullOrEmpty(typeName))
                    {
                        typeName = Tr.TranslateMM(ArisHelper.GetTypeName(aDiags[i].GetString(typeIndex, false)));
                        aDiags[i][typeNameIndex].Set(typeName);
                    }
                }
            }

            if(instance.Class.Name == "BusinessProcessModel")
            {
                for (int i = 0; i < aDiags.Count; i++)
                {
                    // Links marked as source are shown in dark red.
                    if(aDiags.GetBool(i, "ISSOURCE"))
                    {
                        aDiags[i].RowInfo = new AlfaDataSetRowInfo(Color.DarkRed);
                    }
                }
            }

            aDiags.Info = new AlfaDataSetInfo();
            aDiags.Info.FixedColCount = vx.NumberOfFixedColumns;
            // Headers are created only for columns the query actually returned, because the shown
            // properties come from configuration.
            if (aDiags.GetColIndex("NAME") >= 0)
            {
                aDiags.Info.CreateColInfo(SolTr.Translate("ARIS Diagram Name"), aDiags.GetColIndex("NAME"));
            }
            if (aDiags.GetColIndex("DESCRIPTION") >= 0)
            {
                aDiags.Info.CreateColInfo(SolTr.Translate("ARIS Diagram Description"), aDiags.GetColIndex("DESCRIPTION"));
            }
            if (aDiags.GetColIndex("ARIS_TYPE_NAME") >= 0)
            {
                aDiags.Info.CreateColInfo(SolTr.Translate("ARIS Diagram Type"), aDiags.GetColIndex("ARIS_TYPE_NAME"));
            }
            if (aDiags.GetColIndex("ISSOURCE") >= 0)
            {
                aDiags.Info.CreateColInfo(SolTr.Translate("Is Source"), aDiags.GetColIndex("ISSOURCE"));
            }
            if (aDiags.GetColIndex("ARIS_DBConnection.Name") >= 0)
            {
                aDiags.Info.CreateColInfo(SolTr.Translate("ARIS DB Connection"), aDiags.GetColIndex("ARIS_DBConnection.Name"));
            }

            ((PageableDataSetBasedPO)anObject).DataSet = aDiags;
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Ok);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
        try
        {
            if (anInfo.Name == "AddDiagram")
            {
                // Each picked link gets its OWNER relation set to the base object, which is what
                // the OnGetData query filters on. Any other action name does nothing.
                for (int i = 0; i < anInfo.RefBlock.Count; i++)
                {
                    Cntx.AddRelation(anInfo.RefBlock[i], "OWNER", anObject.BaseReference);
                }
            }
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Ok);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
        try
        {
            if (anInfo.Name == "RefreshLinks")
            {
                AlfaPresentationDataSet dataSetObj = anObject as AlfaPresentationDataSet;
                if (!AlfaDataSet.IsNullOrEmpty(dataSetObj.DataSet))
                {
                    // Only the rows currently in the grid are refreshed.
                    AlfaRefArray aLinks = dataSetObj.DataSet.GetRowsReferences();
                    if (aLinks.Count > 0)
                    {
                        RefreshArisDiagramLinkObjects(aLinks);
                    }
                }
            }
            else
            {
                base.OnExecuteAction(anObject, anInfo);
            }
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Ok);
        }
    }

    private void EnableButtons(AlfaPresentationObject anObject)
    {
        string objClass = Cntx.GetClassName(anObject.BaseReference);

        AlfaButton addDiagramButton = anObject.FindButtonByName("AddDiagram");
        if(addDiagramButton != null)
        {
            // The AddDiagram button is visible only when an ARIS configuration exists and is
            // active.
            addDiagramButton.Visible = arisConfig != null && arisConfig.IsActive;
        }
    }

    private void RefreshArisDiagramLinkObjects(AlfaRefArray arisLinks)
    {
        AlfaDataSet linksDs = Cntx.GetDataSet(arisLinks, "ARIS_DBCONNECTION", "");
        if (AlfaDataSet.IsNullOrEmpty(linksDs))
        {
            return;
        }

        // Groups the links by connection: each key is a connection reference and each value holds
        // the row indexes of the links that use it. Example: five links spread over two
        // connections give two entries, so each connection is opened once.
        Hashtable h = linksDs.CreateHashTableForColumn("ARIS_DBCONNECTION");
        IDictionaryEnumerator enumerator = h.GetEnumerator();
        while (enumerator.MoveNext())
        {
            AlfaReference dbRef = enumerator.Key as AlfaReference;
            AlfaIntArray intArray = enumerator.Value as AlfaIntArray;
            // Links without a connection are skipped.
            if (dbRef.IsEmpty)
            {
                continue;
            }
            AlfaRefArray aArisLinks = new AlfaRefArray();
            for (int i = 0; i < intArray.Count; i++)
            {
                aArisLinks.Adjoin(linksDs[intArray[i]].Reference);
            }
            ArisApiManager mngr = new ArisApiManager(Cntx);
            mngr.InitConnection(dbRef);
            try
            {
                mngr.RefreshArisDiagramLinkObjects(aArisLinks);
            }
            finally
            {
                // The connection is released even if the refresh throws.
                mngr.ReleaseConnection();
            }

            string className = "ArisDiagramLink";
            AlfaClass aClass = Cntx.ModelSource.FindClassByName(className); 
            if (aArisLinks.Count > 0 && aClass != null)
            {
                bool success = false;
                Cntx.StartTransaction();
                try
                {
                    AlfaReference refParam = AlfaReference.Empty;
                    // A single link is passed on by its reference. For several links, Empty is
                    // passed instead.
                    if (aArisLinks.Count == 1)
                    {
                        refParam = aArisLinks[0];
                    }
                    AlfaTranslationManager.ReconcileAutomatedTranslationsForClass(Cntx.ModelSource.DB, aClass, refParam);

                    success = true;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // The transaction reports success only if reconciliation finished. Otherwise
                    // it ends with success false and the exception propagates.
                    Cntx.EndTransaction(success);
                }

                // A second, separate transaction registers the GetAutomatedTranslations_For_Class
                // event, with the class name as its @ClassName parameter. A failure there is only
                // logged, so it does not stop the remaining connections.
                if (AlfaTranslationServiceInfo.GenerateAutoTranslateClassEvent(Cntx.ModelSource, className, null))
                {
                    const string classNameParam = "@ClassName";
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict.Add(classNameParam, className);
                    success = false;
                    Cntx.StartTransaction();
                    try
                    {
                        Cntx.ModelSource.EventManager.RegisterEvent("GetAutomatedTranslations_For_Class",
                                                                            AlfaReference.Empty, AlfaReference.Empty,
                                                                            AlfaReference.Empty, dict, "", default(DateTime), 0);

                        success = true;
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
                    }
                    finally
                    {
                        Cntx.EndTransaction(success);
                    }
                }

            }
        }        
    }
}
}
