/*
 * Runs an editor view where the user assigns colors to a list of objects. On entering the view it
 * takes the global object dataset, fills empty names from reference images and sorts the rows by
 * name. Each data request rebuilds an attribute box with one color attribute per object row, and a
 * grid dataset from it, after first pushing earlier grid edits back into the object rows. The
 * CopyColors and DeleteColors actions edit the grid directly and stop the next rebuild. On a
 * confirmed exit, changed colors are written to each object by SQL and their cached color entries
 * are dropped.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    [AlfaClass("EditorHandler")]
    public class ObjectColorGroupEditorHandler : AlfaExecutable
    {
        #region Private fields
        /// <summary>
        /// Created in OnEnterView; every method that saves or builds attributes needs that call to
        /// have run first.
        /// </summary>
        private AttributeManager am;
        /// <summary>
        /// Object rows with Name, Color and AssignedColor columns. Row i here matches attribute i
        /// in attrBox and row i in dsAttributes, because all three are built in this order.
        /// </summary>
        private AlfaDataSet dsObjects;
        /// <summary>
        /// Grid shown to the user. It is null until the first data request.
        /// </summary>
        private AlfaDataSet dsAttributes;
        private AttributeBox attrBox = new AttributeBox();
        /// <summary>
        /// True means the next data request saves and rebuilds the grid. The actions set it to
        /// false so that their direct grid edits survive one refresh, and every request sets it
        /// back to true.
        /// </summary>
        private bool bGetObjectData = true;
        #endregion

        #region Public
        public ObjectColorGroupEditorHandler()
        {
        }
        #endregion

        #region Torlafen EditorHandler methods
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                am = new AttributeManager(Cntx);
                dsObjects = (AlfaDataSet)aView.Globals["ObjectColorDataSet"];
                if (dsObjects == null)
                {
                    // The exception is caught below and reported. dsObjects then stays null, so
                    // the other handlers return early or build nothing.
                    throw new PrideRenException(Tr.Translate("Cannot find the global variable ObjectColorDataSet.'"));
                }
                this.PrepareObjects();
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Info);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetObjectColors(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (bGetObjectData)
                {
                    // On the first request there is no grid yet. Later requests save the current
                    // grid into attrBox.Values, then copy those values into the object rows, so
                    // edits are not lost when the grid is rebuilt.
                    if (dsAttributes != null)
                    {
                        am.SaveChanges(AlfaReference.Empty, dsAttributes, attrBox.Values, false);
                        UpdateDSObjects();
                    }
                    CreateAttrValues();
                    CreateAttributeDataSet();
                }
                bGetObjectData = true;
                // If dsObjects was never set, the rebuild steps return early and this assigns
                // null.
                anObject.DataSet = dsAttributes;
                AlfaButton btn = null;
                // Export and the render-mode toggle are hidden when the view offers them, because
                // this grid is an editor and not a report.
                btn = anObject.FindButtonByName("Export");
                if (btn != null)
                {
                    btn.Visible = false;
                }
                btn = anObject.FindButtonByName("DS_RenderMode");
                if (btn != null)
                {
                    btn.Visible = false;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Info);
                // The error message is also shown in the caption bar so the user sees it.
                anObject.CaptionBarString = e.Message;
            }
        }

        [AlfaMethod("EditorHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaAttributeDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (dsObjects == null)
                {
                    return;
                }
                switch (anInfo.Name)
                {
                    // For each selected row, copies the assigned color into the editable color
                    // cell. The change stays only in the grid until the next save.
                    case "CopyColors":
                        {
                            for (int i = 0; i < dsAttributes.Count; i++)
                            {
                                AlfaDataSetRow row = dsAttributes[i];
                                if (row.IsSelected)
                                {
                                    string val = dsAttributes.GetString(i, "AssignedColor");
                                    dsAttributes.SetValue(row, "ValueImage", val);
                                    bGetObjectData = false;
                                }
                            }
                            break;
                        }
                    case "DeleteColors":
                        {
                            for (int i = 0; i < dsAttributes.Count; i++)
                            {
                                AlfaDataSetRow row = dsAttributes[i];
                                if (row.IsSelected)
                                {
                                    // The cell is written only when it is non-empty. The rebuild
                                    // flag is cleared for every selected row, either way.
                                    if (dsAttributes.GetString(i, "ValueImage") != "")
                                    {
                                        dsAttributes.SetValue(row, "ValueImage", "");
                                    }
                                    bGetObjectData = false;
                                }
                            }
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Info);
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnClickCopyColors(IAlfaView aView, IAlfaControl aBtn)
        {
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            // A cancelled exit writes nothing.
            if (!bRes)
            {
                return;
            }
            try
            {
                if (dsObjects == null)
                {
                    return;
                }
                am.SaveChanges(AlfaReference.Empty, dsAttributes, attrBox.Values, false);
                UpdateDSObjects();
                for (int row = 0; row < dsObjects.Count; row++)
                {
                    // Only rows that UpdateDSObjects marked Changed are written to the database.
                    if (dsObjects[row].Changed)
                    {
                        AlfaReference refer = dsObjects[row].Reference;
                        string className = Cntx.GetClassName(refer);
                        if (className != "")
                        {
                            string colorString = dsObjects.GetString(row, "Color");
                            AlfaUpdateSql sql = new AlfaObjectUpdateSql(className, refer);
                            // Null becomes an empty string, and single quotes are doubled for the
                            // SQL literal. For example, a'b becomes Color = 'a''b'.
                            sql.Update = " Color = '" + (colorString ?? "").Replace("'", "''") + "'";
                            Cntx.ModelSource.ExecuteCommandSql(sql);
                            // The cached color for the object is removed so that later lookups do
                            // not return the old color.
                            Cntx.ModelSource.Solution.ObjectColorMap.RemoveObjectColor(refer);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Info);
            }
        }
        #endregion

        #region Private methods
        private void PrepareObjects()
        {
            if (dsObjects == null)
            {
                return;
            }
            // Maps each reference to its image text, which serves as a fallback name.
            AlfaRefArray refList = dsObjects.GetRowsReferences();
            AlfaRefImageArray refImages = am.GetRefImages(refList, false);
            Hashtable hashTable = new Hashtable();
            for (int i = 0; i < refImages.Count; i++)
            {
                AlfaRefImage rImg = refImages[i];
                hashTable[rImg.Reference] = rImg.Image;
            }
            for (int i = 0; i < dsObjects.Count; i++)
            {
                AlfaReference objReference = dsObjects[i].Reference;
                string caption = dsObjects.GetString(i, "Name");
                // Only rows whose Name is empty get a name, and only when the map holds a
                // non-empty name for the reference.
                if (caption == "")
                {
                    string name = (string)hashTable[objReference];
                    if (!string.IsNullOrEmpty(name))
                    {
                        dsObjects.SetValue(i, "Name", name);
                    }
                }
            }
            // Sorting here fixes the row order that the index-based methods below rely on. The
            // sort columns are cleared afterwards.
            dsObjects.SortColumns.Add("Name");
            dsObjects.Sort();
            dsObjects.SortColumns.Clear();
        }

        private void CreateAttrValues()
        {
            // Both lists are cleared so that repeated rebuilds do not add duplicate attributes.
            attrBox.Defs.Clear();
            attrBox.Values.Clear();
            if (dsObjects == null)
            {
                return;
            }
            for (int i = 0; i < dsObjects.Count; i++)
            {
                AlfaReference refer = dsObjects[i].Reference;
                string caption = dsObjects.GetString(i, "Name");
                string color = dsObjects.GetString(i, "Color");
                string assignedColor = dsObjects.GetString(i, "AssignedColor");
                // Each attribute is named by the object's reference string and holds its current
                // Color as the text value.
                AttributeDef attrDef = new AttributeDef(refer.ToRefString(), AttributeType.Color);
                attrDef.SetTrCaption(caption);
                attrDef.DefValue = "";
                attrBox.Defs.Add(attrDef);
                AttributeValue attrVal = new AttributeValue(attrDef);
                attrVal.TextValue = color;
                attrBox.Values.Add(attrVal);
            }
        }

        private void UpdateDSObjects()
        {
            if (dsObjects == null)
            {
                return;
            }
            // Compares by position. Attribute i is assumed to be object row i, as CreateAttrValues
            // built them.
            for (int i = 0; i < attrBox.Values.Count; i++)
            {
                string valNew = attrBox.Values[i].TextValue;
                string valOld = dsObjects.GetString(i, "Color");
                // Only real differences set Changed, so OnExitView writes only objects whose color
                // was edited.
                if (valNew != valOld)
                {
                    dsObjects.SetValue(i, "Color", valNew);
                    dsObjects[i].Changed = true;
                }
            }
        }

        private void CreateAttributeDataSet()
        {
            if (dsObjects == null)
            {
                return;
            }
            // AssignedColor is added as an extra grid column and copied row by row from the object
            // rows.
            dsAttributes = am.CreateAttributesDataSet(attrBox.Values, false);
            dsAttributes.AddColumn("AssignedColor", AlfaValueType.String, false);
            int colImg = dsAttributes.GetColIndex("ValueImage");
            for (int i = 0; i < dsObjects.Count; i++)
            {
                string assignedColor = dsObjects.GetString(i, "AssignedColor");
                dsAttributes.SetValue(i, "AssignedColor", assignedColor);
                AlfaReference refer = dsObjects[i].Reference;
                // The color cell becomes read-only when the object's class cannot store a color.
                if (!ObjectEditable(refer))
                {
                    AlfaDataSetCellInfo cellInfo = dsAttributes.GetCellInfo(i, colImg);
                    if (cellInfo != null)
                    {
                        cellInfo.ReadOnly = true;
                    }
                }
            }
            // Three columns are shown: Name at width 50, Color at 30 and Assigned Color at 20. The
            // last is drawn as a color, and the list is flat rather than a tree.
            AlfaDataSetInfo dsInfo = new AlfaDataSetInfo();
            dsInfo.CreateColInfo(Tr.Translate("Name"), dsAttributes.GetColIndex("Caption"), 50);
            dsInfo.CreateColInfo(Tr.Translate("Color"), dsAttributes.GetColIndex("ValueImage"), 30);
            AlfaDataSetColInfo asColInfo = dsInfo.CreateColInfo(Tr.Translate("Assigned Color"), dsAttributes.GetColIndex("AssignedColor"), 20);
            asColInfo.SubType = AlfaDataSetColSubType.Color;
            dsAttributes.Info = dsInfo;
            dsAttributes.IsTree = false;
        }

        private bool ObjectEditable(AlfaReference aRef)
        {
            bool isEditable = false;
            AlfaClass cls = Cntx.ModelSource.FindClassById(aRef.ClassId);
            if (cls != null)
            {
                AlfaProperty color = cls.GetProperty("Color");
                // An object is editable only when its class is found and has a string-typed Color
                // property, which matches the string value the exit SQL writes.
                isEditable = (color != null && color.Type == AlfaValueType.String);
            }
            return isEditable;
        }
        #endregion
    }
}
