/*
 * Shows the audit history of an object and handles navigation from it. OnGetData loads the audit
 * data set for the base object and marks the cells that changed between consecutive "Changed"
 * rows. When the data set has no column info, it creates default info and renames the columns with
 * captions taken from the object's class properties and the model's data cultures. OnExecuteAction
 * opens the referenced object if it still exists. If it does not, it explains why: the class is
 * unknown, the class has no audit, no deleted record exists, or the object was deleted, in which
 * case the message shows its name and id.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class Object_Audit_ViewHandler : AlfaExecutable
    {
        public Object_Audit_ViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaDataSet data = DBAuditManager.GetObjectAuditDataSet(Cntx.ModelSource, anObject.BaseReference, 3000);

                if (!AlfaDataSet.IsNullOrEmpty(data))
                {
                    // Compares only the columns after "REL TO"; if that column is absent,
                    // GetColIndex gives -1 and the loop starts at column 0.
                    for (int i = data.GetColIndex("REL TO") + 1; i < data.Columns.Count; i++)
                    {
                        int iLast = -1;
                        // Scans from the bottom up, and iLast holds the nearest "Changed" row
                        // below the current one. With "Changed" rows 5, 3 and 1, row 3 is compared
                        // with row 5, and row 1 with row 3. A differing cell in the upper row is
                        // shown black on yellow. Rows with other tags are skipped and do not move
                        // iLast.
                        for (int j = data.Count - 1; j >= 0; j--)
                        {
                            if (data[j].Tag is string && ((string)data[j].Tag).Equals("Changed"))
                            {
                                if (iLast == -1)
                                    iLast = j;
                                else
                                {
                                    AlfaValue value0 = data[iLast][i];
                                    AlfaValue value1 = data[j][i];
                                    if (!value0.Equals(value1))
                                        data[j].CreateCellInfo(i, Color.Black, Color.Yellow);
                                    iLast = j;
                                }
                            }
                        }
                    }
                }

                // Captions are built only when the loaded data set has no info; CreateDefaultInfo
                // supplies the column infos that are renamed below.
                if (data.Info == null)
                {
                    data.CreateDefaultInfo();
                    AlfaClass objClass = Cntx.ModelSource.FindClassById(anObject.BaseReference.ClassId);
                    // Lookups below use the upper-cased show name, so a key matches only if it is
                    // written in upper case.
                    var translations = new Hashtable();
                    // Fixed audit and relation columns; short and long relation headers map to the
                    // same caption.
                    translations["AUDIT EVENT"] = Tr.Translate(AlfaUIControlTexts.AuditEventColCaption);
                    translations["AUDIT TIME"] = Tr.Translate(AlfaUIControlTexts.AuditTimeColCaption);
                    translations["AUDIT USER"] = Tr.Translate(AlfaUIControlTexts.AuditUserColCaption);
                    translations["REL FROM"] = Tr.Translate(AlfaUIControlTexts.RelationFromColCaption);
                    translations["RELATION FROM"] = Tr.Translate(AlfaUIControlTexts.RelationFromColCaption);
                    translations["RELATION"] = Tr.Translate(AlfaUIControlTexts.RelationColCaption);
                    translations["REL TO"] = Tr.Translate(AlfaUIControlTexts.RelationToColCaption);
                    translations["RELATION TO"] = Tr.Translate(AlfaUIControlTexts.RelationToColCaption);
                    translations["MANDATE MASK"] = Tr.Translate(AlfaUIControlTexts.MandateMaskCaption);
                    for (int i = 0; i < objClass.GlobalProperties.Count; i++)
                    {
                        AlfaProperty prop = objClass.GlobalProperties[i];
                        // The property's tech name, name and caption all map to the same
                        // translated caption.
                        string caption = Tr.TranslateMM(objClass.GetPropertyCaption(prop, true));
                        translations[Tr.TranslateMM(prop.TechName)] = caption;
                        translations[Tr.TranslateMM(prop.Name).ToUpper()] = caption;
                        if (!String.IsNullOrEmpty(prop.Caption))
                            translations[Tr.TranslateMM(prop.Caption).ToUpper()] = caption;
                        if (prop.Type == AlfaValueType.Unknown || prop.Type == AlfaValueType.Unknown)
                        {
                            // The "_RT" keys label the relation-to column of a property.
                            translations[prop.TechName + "_RT"] = caption + " "+ Tr.Translate(AlfaUIControlTexts.RelationToColCaption);
                            if (!String.IsNullOrEmpty(prop.Caption))
                                translations[prop.Caption.ToUpper() + "_RT"] = caption + " " + Tr.Translate(AlfaUIControlTexts.RelationToColCaption);
                            // For each data culture id N, keys ending in "_N" and "_RT_N" label
                            // the per-culture columns. They add the two-letter language name, or
                            // the full culture name for relation-to columns.
                            for (int j = 0; j < Cntx.ModelSource.MultiCultureManager.DataCultures.Count; j++)
                            {
                                int cultId = Cntx.ModelSource.MultiCultureManager.DataCultures[j];
                                // GetCultureInfo throws for an id it does not know, and the outer
                                // catch reports that.
                                CultureInfo culture = CultureInfo.GetCultureInfo(cultId);
                                translations[Tr.TranslateMM(prop.TechName) + "_" + cultId] = caption + " " + culture.TwoLetterISOLanguageName;
                                translations[Tr.TranslateMM(prop.TechName) + "_RT_" + cultId] = caption + " " + Tr.Translate(AlfaUIControlTexts.RelationToColCaption) + " "  + culture.Name;
                                translations[Tr.TranslateMM(prop.Name).ToUpper() + "_" + cultId] = caption + " " + culture.TwoLetterISOLanguageName;
                                translations[Tr.TranslateMM(prop.Name).ToUpper() + "_RT_" + cultId] = caption + " " + Tr.Translate(AlfaUIControlTexts.RelationToColCaption) + " " + culture.Name;
                                if (!String.IsNullOrEmpty(prop.Caption))
                                {
                                    translations[Tr.TranslateMM(prop.Caption).ToUpper() + "_" + cultId] = caption + " " + culture.TwoLetterISOLanguageName;
                                    translations[Tr.TranslateMM(prop.Caption).ToUpper() + "_RT_" + cultId] = caption + " "+ Tr.Translate(AlfaUIControlTexts.RelationToColCaption) + " " + culture.Name;
                                }
                            }
                        }
                    }

                    for (int i = 0; i < data.Info.Columns.Count; i++)
                    {
                        AlfaDataSetColInfo colInfo = data.Info.GetColInfo(i);
                        // The Hashtable returns null for a missing key, so columns with no entry
                        // keep their default caption.
                        string translation = (string)translations[colInfo.ShowName.ToUpper()];
                        if (!String.IsNullOrEmpty(translation))
                            colInfo.ShowName = translation;
                    }
                }

                anObject.DataSet = data;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // An object that still exists is opened directly, and no message is shown.
                AlfaReference objRef = anInfo.Reference;
                AlfaInstance instance = Cntx.GetInstance(objRef);
                if (instance != null)
                {
                    anInfo.Instance = instance;
                    anInfo.NextOperation = ButtonOperation.Navigate;
                    return;
                }

                AlfaClass objClass = Cntx.FindClassById(objRef.ClassId);
                if (objClass == null)
                {
                    anInfo.NextOperation = ButtonOperation.Message;
                    anInfo.Message = SolTr.Translate("The referenced object class does not exist.");
                    return;
                }

                // Without auditing there is no deleted record to look up.
                if (!objClass.Audit)
                {
                    anInfo.NextOperation = ButtonOperation.Message;
                    anInfo.Message = SolTr.Translate("The referenced object does not exist. There is no audit information available.");
                    return;
                }

                string strAudittableName = objClass.AuditTableName;
                // Looks for the deleted record in the class's audit table: REFSTR matches and
                // DELETE_USER is set. The table name comes from the class definition, and quotes
                // in the reference are doubled.
                String sql = @"SELECT * FROM {0} WHERE REFSTR = '{1}' AND DELETE_USER IS NOT NULL";
                sql = String.Format(sql, strAudittableName, Convert.ToString(objRef).Replace("'", "''"));
                AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    anInfo.NextOperation = ButtonOperation.Message;
                    anInfo.Message = SolTr.Translate("The referenced object cannot be found in the audit table.");
                    return;
                }

                // The message starts with the class caption, then the NAME and ID of the first
                // matching row, each only if that column exists.
                string strMsg = Tr.TranslateMM(objClass.Caption);
                int iIndex = ds.GetColIndex("NAME");
                if (iIndex != -1)
                    strMsg = strMsg + "\r\n" + ds[0][iIndex];
                    
                iIndex = ds.GetColIndex("ID");
                if (iIndex != -1)
                    strMsg = strMsg + "\r\n" + ds[0][iIndex];

                anInfo.NextOperation = ButtonOperation.Message;
                anInfo.Message = SolTr.Translate("The referenced object has been deleted.") + "\r\n" +
                        SolTr.Translate("The audit history for the deleted object is displayed below.") + "\r\n" + strMsg;
            }
            catch (Exception exc)
            {
                // Errors go to the data set presentation's error state.
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
    }
}
