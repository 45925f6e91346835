/*
 * Shows the generic attributes related to an object, adjusts them for display, and copies
 * attributes in from another owner. OnGetData loads rows through the base class, sets the
 * GroupEdit button and reshapes the table by Type and Value. It then replaces Range values with
 * their translation for the data culture and turns date values into fixed-format strings.
 * OnAddInstance handles the CopyAttributes action by copying those attributes of another owner
 * whose names the base object lacks; every other action goes to the base class. OnGetSelector
 * offers class configurations to pick from.
 */
using System;
using System.Globalization;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class SettingsGenericAttributes : ObjectRelationDataSet
    {
        public SettingsGenericAttributes()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            base.OnGetData(anObject);
            try
            {
                // The button state is set before the null check, so it is also updated when no
                // data was loaded.
                UpdateButtons(anObject);

                if (((PageableDataSetBasedPO)anObject).DataSet == null)
                    return;

                // The Range and date handling below works on the table as this transformation
                // leaves it, looking up the Value and Type columns by name.
                GenericAttribute.TransformAttributeDataSet(((PageableDataSetBasedPO)anObject).DataSet, "Type", "Value");

                if (((PageableDataSetBasedPO)anObject).DataSet != null && ((PageableDataSetBasedPO)anObject).DataSet.GetColIndex("Value") > -1)
                {
                    AlfaInstRefArray instRefs = new AlfaInstRefArray(((PageableDataSetBasedPO)anObject).DataSet.GetRowsReferences());
                    // Requests the instances of all rows in one call before the loop reads each
                    // row's Range value.
                    Cntx.ModelSource.GetInstances(instRefs);

                    // Set Range Values to language of datatable
                    for (int i = 0; i < ((PageableDataSetBasedPO)anObject).DataSet.Count; i++)
                    {
                        string valueString = ((PageableDataSetBasedPO)anObject).DataSet.GetString(i, "Value");
                        if (!string.IsNullOrEmpty(valueString))
                        {
                            // Without a Type column no row can be identified as a Range attribute,
                            // so the whole scan stops.
                            if (((PageableDataSetBasedPO)anObject).DataSet.GetColIndex("Type") < 0)
                            {
                                break;
                            }
                            else
                            {
                                if (((PageableDataSetBasedPO)anObject).DataSet.GetString(i, "Type") == AttributeType.Range.ToString())
                                {
                                    AlfaTextValue range = Cntx.ModelSource.GetValue(((PageableDataSetBasedPO)anObject).DataSet[i].Reference, "Range") as AlfaTextValue;
                                    if (range != null && range.Defined() && range.TranslationDefined())
                                    {
                                        // Range text lists one allowed value per line; CRLF is
                                        // used as the separator when present, otherwise LF. The
                                        // translation's separator is detected separately.
                                        string lineString = "\n";
                                        if (range.Datum.Contains("\r\n"))
                                            lineString = "\r\n";

                                        // The value's position among the original lines selects
                                        // the translated line at the same position. Example: Range
                                        // lines Low and High, with translated lines Niedrig and
                                        // Hoch, turn the value High into Hoch.
                                        int index = new AlfaStrArray(range.Datum, lineString).IndexOf(valueString);
                                        if (index > -1)
                                        {
                                            AlfaTrValue exchangeValue = range.GetTranslation(Cntx.ModelSource.DataCulture);
                                            if (exchangeValue != null)
                                            {
                                                lineString = "\n";
                                                if (exchangeValue.Datum.Contains("\r\n"))
                                                    lineString = "\r\n";

                                                AlfaStrArray values = new AlfaStrArray(exchangeValue.Datum, lineString);
                                                // A translation with too few lines, or an empty line
                                                // at that position, leaves the original value.
                                                if (values.Count > index)
                                                {
                                                    string newValue = values[index];
                                                    if (!string.IsNullOrEmpty(newValue))
                                                    {
                                                        ((PageableDataSetBasedPO)anObject).DataSet.PutValue(i, "Value", newValue);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                {
                    // Runs whether or not the Range block ran; any Value cell holding a date-time
                    // value is replaced by a string value.
                    int index = ((PageableDataSetBasedPO)anObject).DataSet.GetColIndex("Value");
                    if (index > -1)
                    {
                        for (int i = 0; i < ((PageableDataSetBasedPO)anObject).DataSet.Count; i++)
                        {
                            AlfaDateTimeValue dtVal = ((PageableDataSetBasedPO)anObject).DataSet[i][index] as AlfaDateTimeValue;
                            if (dtVal != null)
                            {
                                if (dtVal != null && dtVal.Defined())
                                {
                                    // The format gives a two-digit day and month and a four-digit
                                    // year separated by dots; the invariant culture keeps the
                                    // output independent of the current culture settings.
                                    string format = "dd.MM.yyyy";
                                    string newValue = dtVal.Datum.ToString(format, CultureInfo.InvariantCulture);

                                    ((PageableDataSetBasedPO)anObject).DataSet[i][index] = new AlfaStrValue { Datum = newValue };
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            if (anInfo.Name == "CopyAttributes")
            {
                try
                {
                    // These are the names already present on the base object. Attributes with
                    // these names are not copied, so repeating the copy from the same owner adds
                    // nothing new.
                    AlfaStrArray attrNames = new GenericAttributeManager(Cntx).GetAttributeNativeNames(anObject.BaseReference);

                    AlfaSql sql = new AlfaSql("GenericAttribute", "Name", "");
                    // Selects the attributes whose Owner contains the chosen source reference.
                    sql.Where = "Owner Contains " + anInfo.Reference.ToSqlString();
                    AlfaDataSet res = Cntx.GetDataSet(sql);
                    AlfaRefArray newRefs = new AlfaRefArray();
                    for (int i=0; i< res.Count; i++)
                    {
                        string name = res.GetString(i, "Name", false);
                        if (!attrNames.Contains(name))
                        {
                            newRefs.Add(res[i].Reference);
                        }
                    }

                    // When every source name already exists, the view refreshes with a message and
                    // nothing is created.
                    if (newRefs.Count==0)
                    {
                        anInfo.NextOperation = ButtonOperation.Refresh;
                        anInfo.Message = SolTr.Translate("No new generic attributes have been found.");
                        return;
                    }

                    AlfaInstRefArray instRefs = new AlfaInstRefArray(newRefs);
                    Cntx.ModelSource.GetInstances(instRefs);
                    for (int i=0; i< instRefs.Count; i++)
                    {
                        AlfaInstRef instRef = instRefs[i];
                        // References whose instance could not be fetched are skipped. Each other
                        // one becomes a new GenericAttribute with the five listed properties
                        // copied and Owner set to the base object.
                        if (instRef.Instance != null)
                        {
                            AlfaInstance newInst = Cntx.CreateInstance("GenericAttribute");
                            Cntx.ModelSource.CopyInstance(instRef.Instance, newInst, "Name,Type,Value,Group,Range");
                            newInst.PutValue("Owner", anObject.BaseReference);
                        }
                    }
                    if (instRefs != null && instRefs.Count > 0)
                    {
                        // When the base object is a ClassConfiguration, the generic attribute
                        // configuration for its class and stereotype is reset after copying.
                        AlfaClass configClass = Cntx.ModelSource.FindClassByName("ClassConfiguration");
                        if (configClass != null)
                        {
                            AlfaReference instRef = anObject.BaseReference;
                            if (!AlfaReference.IsNullOrEmpty(instRef) && instRef.ClassId == configClass.Id)
                            {
                                AlfaClass curClass = Cntx.FindClassByName(Cntx.GetStrValue(instRef, "ClassName"));
                                string stereotype = Cntx.GetStrValue(instRef, "Stereotype");
                                AlfaCore.DataWorkbench.GenericAttributeClassConfigurationManager.Reset(curClass, stereotype);
                            }
                        }
                    }

                    anInfo.NextOperation = ButtonOperation.Refresh;
                    // The reported count is instRefs.Count, the number of references selected for
                    // copying.
                    anInfo.Message = string.Format(SolTr.Translate("{0} generic attribute(s) created."), instRefs.Count);
                }
                catch (Exception e)
                {
                    anObject.ErrorState.Set(e, AppError.Error);
                }
            }
            else
                base.OnAddInstance(anObject, anInfo);
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaDataSet res = ClassConfigurationManager.GetClassConfigurationDataSet(Cntx);
                // A single ClassConfiguration can be picked, from the data set built by
                // ClassConfigurationManager.
                anInfo.SelectorInfo.MultiSelect = false;
                anInfo.SelectorInfo.Caption = "Select Class Configuration";
                anInfo.SelectorInfo.DataSet = res;
                anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                anInfo.SelectorInfo.SelectableClasses.Add("ClassConfiguration");
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        private void UpdateButtons(AlfaPresentationDataSet anObject)
        {
            AlfaButton btn = anObject.FindButtonByName("GroupEdit");
            // GroupEdit is enabled only when AlfaDataSet.IsNullOrEmpty returns false for the
            // current data set.
            if (btn != null)
                btn.Enabled = !AlfaDataSet.IsNullOrEmpty(((PageableDataSetBasedPO)anObject).DataSet);
        }
    }
}
