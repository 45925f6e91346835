/*
 * Lists the generic attributes of the base object together with the ones defined on its class
 * configuration object. OnGetData queries the attributes owned by the object and records which
 * configuration attributes they were created from (the Base column). It then appends configuration
 * attributes not yet copied as grey rows with empty references. AddClassAttributes creates object
 * copies of those missing configuration attributes, and CopyAttributes copies attributes by name
 * from another chosen object. Both actions rely on baseClassName and baseAttrs from the last
 * OnGetData.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Drawing;

namespace ITPlanSolution
{
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class ObjectGenericAttributes : ObjectRelationDataSet
    {
        private ClassConfigurationManager? ccm;
        private AlfaReference confRef = AlfaReference.Empty;
        /// <summary>
        /// Class and stereotype name of the base object, set by OnGetData and read by
        /// OnExecuteAction and UpdateButtons.
        /// </summary>
        private string baseClassName = "";
        /// <summary>
        /// Base references of the object's own attributes. These identify configuration attributes
        /// already copied to the object.
        /// </summary>
        private AlfaRefArray baseAttrs = new AlfaRefArray();

        public ObjectGenericAttributes()
            : base()
        {
        }

        /// Metodo usato per ottenere i dati associati all'oggetto da visualizzare
        /// Può restituire un oggetto o un dataset
        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Reset before anything can throw, so a failed load does not leave values from an
                // earlier object.
                baseClassName = "";
                baseAttrs = new AlfaRefArray();
                anObject.DataSet = new AlfaDataSet();

                ReadDefinition(anObject);

                string className = "GenericAttribute";
                AlfaClass? attrClass = Cntx.ModelSource.FindClassByName(className);
                if (attrClass == null)
                {
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("The dataset definition is not correct. The class {0} does not exist."), className));
                }

                baseClassName = Cntx.GetClassAndStereotypeName(anObject.BaseReference);
                ccm = new ClassConfigurationManager(Cntx);
                confRef = ccm.GetConfigurationObject(baseClassName);
                AlfaStrArray properties = new AlfaStrArray(GetClassShowProperties(attrClass), ',');
                // Base is added to the requested columns so the copied-from references can be
                // collected, and it is then hidden through baseToHide.
                properties.Adjoin("Base");
                string sortProperties = GetClassSortProperties(attrClass);

                AlfaStrArray baseToHide = new AlfaStrArray("Base", ',');
                AlfaSql sql = new AlfaSql(className, properties.ToCommaString(), sortProperties);
                sql.Where = "Owner = " + anObject.BaseReference.ToSqlString();
                AlfaDataSet objectAttrDs = Cntx.GetDataSet(sql);

                if (!AlfaDataSet.IsNullOrEmpty(objectAttrDs))
                {
                    baseAttrs = objectAttrDs.GetColumnRefArray("Base");
                    vx.CreateDataSetInfo(objectAttrDs, baseToHide);
                    GenericAttribute.TransformAttributeDataSet(objectAttrDs, "Type", "Value");
                    anObject.DataSet = objectAttrDs;
                }

                if (!confRef.IsEmpty)
                {
                    sql = new AlfaSql(className, properties.ToCommaString(), sortProperties);
                    sql.Where = "Owner = " + confRef.ToSqlString();
                    AlfaDataSet confAttrDs = Cntx.GetDataSet(sql);

                    if (!AlfaDataSet.IsNullOrEmpty(confAttrDs))
                    {
                        AlfaDataSetRowInfo greyInfo = new AlfaDataSetRowInfo(Color.LightGray);
                        // The loop runs backwards so that RemoveAt does not shift rows not yet
                        // visited. Example: with 3 rows, removing row 2 leaves rows 0 and 1 at
                        // their indexes.
                        for (int r = confAttrDs.Count - 1; r >= 0; r--)
                        {
                            // A configuration attribute the object already has a copy of is
                            // dropped, so it does not appear twice.
                            if (baseAttrs.Contains(confAttrDs[r].Reference))
                            {
                                confAttrDs.Rows.RemoveAt(r);
                                continue;
                            }
                            confAttrDs[r].RowInfo = greyInfo;
                            // Grey colour and an empty reference mark rows that belong to the
                            // configuration, not to the object.
                            confAttrDs[r].Reference = AlfaReference.Empty;
                        }
                        GenericAttribute.TransformAttributeDataSet(confAttrDs, "Type", "Value");

                        // Configuration rows are appended to the object's rows, or become the
                        // whole dataset when the object has none.
                        if (!AlfaDataSet.IsNullOrEmpty(objectAttrDs))
                        {
                            objectAttrDs.AddDataSet(confAttrDs, false);
                        }
                        else
                        {
                            vx.CreateDataSetInfo(confAttrDs, baseToHide);
                            anObject.DataSet = confAttrDs;
                        }
                    }
                }

                // Group names are translated only when the dataset has a PropertyGroup column.
                if (anObject.DataSet != null && anObject.DataSet.Columns.IndexOf("PropertyGroup") != -1)
                {
                    anObject.DataSet.TranslateGenericAttributeGroup("PropertyGroup");
                }

                anObject.DataSet?.Sort();

                UpdateButtons(anObject);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// Evento eseguito al termine dell'inserimento di nuove istanze
        [AlfaMethodAttribute("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                GenericAttributeManager attrMgr = new GenericAttributeManager(Cntx);
                // anInfo.Reference is the object picked through the button's selector. Attributes
                // are matched by name. Example: the source has Cost and Owner, the base has Cost,
                // so only Owner is copied.
                if (anInfo.Name == "CopyAttributes")
                {
                    AlfaStrArray objectAttrs = attrMgr.GetAttributeNativeNames(anObject.BaseReference);
                    AlfaSql sql = new AlfaSql("GenericAttribute", "Name");
                    sql.Where = "Owner Contains " + anInfo.Reference.ToSqlString();
                    var ds = Cntx.GetDataSet(sql);
                    AlfaRefArray newAttrs = new AlfaRefArray();

                    for (int i = 0; i < ds.Count; i++)
                    {
                        string name = ds.GetString(i, "Name");
                        if (!objectAttrs.Contains(name))
                        {
                            newAttrs.Add(ds[i].Reference);
                        }
                    }

                    if (newAttrs.Count == 0)
                    {
                        // Nothing to copy: the view still refreshes and shows a message.
                        anInfo.NextOperation = ButtonOperation.Refresh;
                        anInfo.Message = SolTr.Translate("No new generic attributes have been found.");
                        return;
                    }

                    AlfaInstRefArray attrs = new AlfaInstRefArray(newAttrs);
                    Cntx.ModelSource.GetInstances(attrs);
                    for (int i = 0; i < attrs.Count; i++)
                    {
                        var attrInstRef = attrs[i];
                        if (attrInstRef.Instance != null)
                        {
                            AlfaInstance newInst = Cntx.CreateInstance("GenericAttribute");
                            // Only Name, Type, Value and Group are copied, and Owner is set to the
                            // base object. No Base link is written, unlike AddClassAttributes.
                            Cntx.ModelSource.CopyInstance(attrInstRef.Instance, newInst, "Name,Type,Value,Group");
                            newInst.PutValue("Owner", anObject.BaseReference);
                        }
                    }
                    anInfo.NextOperation = ButtonOperation.Refresh;
                    anInfo.Message = string.Format(SolTr.Translate("{0} generic attribute(s) created."), attrs.Count);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// Metodo per eseguire azioni
        /// anInfo.Name identifica la azione in base all'attributo Target della riga dell'analisi funzionale sorgente
        /// se sono presenti dei parametri sono disponibili nella proprietà anInfo.Parameters
        [AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                GenericAttributeManager attrMgr = new GenericAttributeManager(Cntx);
                if (anInfo.Name == "AddClassAttributes")
                {
                    // The configuration is looked up from the baseClassName stored by the last
                    // OnGetData.
                    AlfaReference attrConfRef = new ClassConfigurationManager(Cntx).GetConfigurationObject(baseClassName);
                    GenericAttributeDictionary attrs = attrMgr.GetAttributes(attrConfRef);
                    int newAdded = 0;

                    foreach (string key in attrs.Keys)
                    {
                        GenericAttribute attr = attrs[key];
                        // Configuration attributes already linked through Base are skipped, so
                        // repeating the action adds nothing new.
                        if (!baseAttrs.Contains(attr.Reference))
                        {
                            AlfaInstance newInst = Cntx.CreateInstance("GenericAttribute");
                            attrMgr.SetInstanceValues(newInst, attr);
                            newInst.PutValue("Base", attr.Reference);
                            newInst.PutValue("Owner", anObject.BaseReference);
                            // newAdded counts only the created instances, and the message is
                            // chosen from this count.
                            newAdded += 1;
                        }
                    }

                    anInfo.NextOperation = ButtonOperation.Refresh;
                    if (newAdded == 0)
                    {
                        anInfo.Message = SolTr.Translate("No new generic attributes have been found.");
                    }
                    else
                    {
                        anInfo.Message = string.Format(SolTr.Translate("{0} generic attribute(s) created."), newAdded);
                    }
                }
                else
                {
                    // Every other action is handled by ObjectRelationDataSet.
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// Set state of buttons depending on attribute definitions and if effectively there are attributes too
        private void UpdateButtons(AlfaPresentationDataSet anObject)
        {
            AlfaButton groupButton = anObject.FindButtonByName("GroupEdit");
            if (groupButton != null)
            {
                // Group editing is enabled only when the dataset has rows.
                groupButton.Enabled = !AlfaDataSet.IsNullOrEmpty(anObject.DataSet);
            }

            AlfaButton button = anObject.FindButtonByName("CopyAttributes");
            if (button != null)
            {
                string objectSelector = Cntx.ModelSource.Solution.GetClassSelector(baseClassName);
                // With an empty selector there is no way to pick a source object, so the button is
                // disabled.
                if (objectSelector != "")
                {
                    button.ObjectSelector = objectSelector;
                    button.ClassName = baseClassName;
                }
                else
                {
                    button.Enabled = false;
                }
            }
        }
    }
}
