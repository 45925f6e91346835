/*
 * Loads the style attribute values of one theme as an editable grid and writes edited values back
 * to the theme. OnGetData queries each value together with its attribute, style and style group.
 * Each row is keyed by its value record, and each cell is set up by its attribute type: color,
 * image, integer or string. OnMasterPropertyValueChanged takes the first changed cell. Inside a
 * transaction, UpdateThemeValue writes the cell's text to that record's VALUE, or registers an
 * uploaded image as an icon and writes the icon's name. Themes are then notified of the change.
 * The Edit action opens a separate editor, and OnAfterEdit reloads the icons and notifies themes.
 */
using System;
using System.Linq;
using System.Text;
using AlfaCore;
using ZendeLin;
using QuanoLix;
using PrideRen;
using Lucene.Net;
using ObdaLix;
using System.Data;
using System.IO.Compression;
using System.IO;
using System.Drawing;

namespace ITPlanSolution
{
    /// <summary>
    /// DataSet handler for AUT_StyleGroups
    /// </summary>
    ///
    [AlfaClass("PresentationObjectHandler")]
    public class AUT_StyleGroups : AlfaExecutable
    {
        
        private bool bOnExitFailed = false;

        public AUT_StyleGroups() : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationDataSet anObject)
        {
            // The icon collection is read once, before the row loop, so each image row is resolved
            // against it without a further lookup. This call and the next sit outside the try, so
            // an exception from either leaves this method instead of going to ErrorState.
            var icons = Cntx.ModelSource.IconManager.GetAllIcons();
            
            bool isCustomerConfigurable = Cntx.GetBoolValue(anObject.BaseReference, "ISCUSTOMERCONFIGURABLE"); ;

            try
            {
                // The query returns one row per style attribute value of the theme. Each row is
                // joined upward to its attribute, its style and its style group. Column aliases
                // are prefixed SAV, SA, S and SG by source table.
                string itPlanSql = "SELECT SAV.REFSTR AS SAV_REF, SAV.A_VALUE AS SAV_VALUE, \r\n";
                itPlanSql += "S.REFSTR AS S_REF, S.NAME S_NAME,ISNULL(S.CAPTION, S.NAME) S_CAPTION, SA.REFSTR AS SA_REF, SA.NAME AS SA_NAME,SA.CAPTION AS SA_CAPTION,SA.DESCRIPTION AS SA_DESCRIPTION, \r\n";
                itPlanSql += " SA.A_TYPE AS SA_TYPE, SG.REFSTR SG_REF, SG.NAME AS SG_NAME,ISNULL(SG.CAPTION, SG.NAME) SG_CAPTION, SG.A_TYPE AS SG_TYPE \r\n";
                itPlanSql += " FROM ALFA_UI_THEME T, ALFA_UI_STYLEATTRIBUTEVALUE SAV, ALFA_UI_STYLE S, ALFA_UI_STYLEATTRIBUTE SA, ALFA_UI_STYLEGROUP SG \r\n";
                itPlanSql += " WHERE SAV.THEME = T.REFSTR \r\n";
                itPlanSql += " AND SAV.STYLEATTRIBUTE = SA.REFSTR \r\n";
                itPlanSql += " AND SA.STYLE = S.REFSTR \r\n";
                itPlanSql += " AND S.STYLEGROUP = SG.REFSTR \r\n";
                // Single quotes in the reference are doubled so the value stays one SQL literal,
                // e.g. a'b becomes 'a''b'.
                itPlanSql += " AND T.REFSTR = '" + anObject.BaseReference.ToString().Replace("'", "''") + "' \r\n";
                // Only a visible theme matches, so a theme with any other visibility yields an
                // empty data set.
                itPlanSql += $" AND T.VISIBILITY = '{Visibility.Visible}' ";
                itPlanSql += " ORDER BY SG.NAME, S.NAME, SA.NAME ";

                AlfaDataSet dsStyleGroups = Cntx.ModelSource.GetDataSetSql(itPlanSql);
                // The row reference becomes the attribute value record. UpdateThemeValue later
                // writes to that record through cellUpdateInfo.Row.Reference.
                dsStyleGroups.SetRowReferenceFromColumn("SAV_REF");
                // The value column is typed as string whatever the attribute type. Image rows have
                // their value replaced further down.
                dsStyleGroups.ValueTypes[dsStyleGroups.GetColIndex("SAV_VALUE")] = AlfaValueType.String;
                dsStyleGroups.Info = new AlfaDataSetInfo();

                // Only these seven columns get column info and translated headings. The REF and
                // NAME columns get none.
                dsStyleGroups.Info.CreateColInfo(SolTr.Translate("Style Group"), dsStyleGroups.GetColIndex("SG_CAPTION"));
                dsStyleGroups.Info.CreateColInfo(SolTr.Translate("Style Group Type"), dsStyleGroups.GetColIndex("SG_TYPE"));
                dsStyleGroups.Info.CreateColInfo(SolTr.Translate("Style"), dsStyleGroups.GetColIndex("S_CAPTION"));
                dsStyleGroups.Info.CreateColInfo(SolTr.Translate("Style Attribute"), dsStyleGroups.GetColIndex("SA_CAPTION"));
                dsStyleGroups.Info.CreateColInfo(SolTr.Translate("Style Attribute Description"), dsStyleGroups.GetColIndex("SA_DESCRIPTION"));
                dsStyleGroups.Info.CreateColInfo(SolTr.Translate("Value Type"), dsStyleGroups.GetColIndex("SA_TYPE"));
                dsStyleGroups.Info.CreateColInfo(SolTr.Translate("Value"), dsStyleGroups.GetColIndex("SAV_VALUE"));
                
                for (var i = 0; i < dsStyleGroups.Count; i++)
                {
                    string styleAttributeType = dsStyleGroups.GetString(i, "SA_TYPE");
                    string styleAttributeValueValue = dsStyleGroups.GetString(i, "SAV_VALUE");

                    // An attribute without a caption shows its name instead.
                    if (string.IsNullOrWhiteSpace(dsStyleGroups.GetString(i,"SA_CAPTION")))
                    {
                        dsStyleGroups.SetValue(i, "SA_CAPTION", dsStyleGroups.GetString(i, "SA_NAME"));
                    }

                    if(isCustomerConfigurable)
                    {
                        dsStyleGroups[i].AddCategory("Custom");
                    }

                    // A row with an empty attribute type gets no cell info and keeps its plain
                    // string value.
                    if (!string.IsNullOrEmpty(styleAttributeType))
                    {
                        // An existing cell info is reused, and a new one is created only when the
                        // cell has none.
                        var cellInfo = dsStyleGroups.GetCellInfo(i, dsStyleGroups.GetColIndex("SAV_VALUE"));

                        if (cellInfo == null)
                        {
                            cellInfo = dsStyleGroups.CreateCellInfo(i, dsStyleGroups.GetColIndex("SAV_VALUE"), true);
                        }

                        // Types are matched by exact, case-sensitive comparison. A type outside
                        // these four strings gets a cell info with none of these settings.
                        if(styleAttributeType == "Color")
                        {
                            cellInfo.ValueChangeBehaviour = AlfaCore.DsInfoBase.ValueChangeAction.SubmitDataSet;
                            cellInfo.ReadOnly = false;
                            cellInfo.SubType = AlfaDataSetColSubType.Color;

                            // An empty value skips parsing, so the cell gets no background color.
                            if (!string.IsNullOrEmpty(styleAttributeValueValue))
                            {
                                try
                                {
                                    // A value that FromHtml rejects leaves the background unset,
                                    // and the rest of the row still loads.
                                    cellInfo.BgColor = AlfaColorTranslator.FromHtml(styleAttributeValueValue);
                                }
                                catch { }
                            }
                        }
                        else if (styleAttributeType == "Image")
                        {
                            cellInfo.ValueChangeBehaviour = AlfaCore.DsInfoBase.ValueChangeAction.SubmitDataSet;
                            cellInfo.ReadOnly = false;
                            cellInfo.SubType = AlfaDataSetColSubType.Picture;

                            if (!string.IsNullOrEmpty(styleAttributeValueValue))
                            {
                                var icon = icons.FindByName(styleAttributeValueValue);

                                // The Data prefix is the icon's type when the name is found, or
                                // "Icon" otherwise. For example, a value "logo" that matches no
                                // icon gives "Icon:logo".
                                cellInfo.Data = icon == null ? $"Icon:{styleAttributeValueValue}" : $"{icon.IconType}:{styleAttributeValueValue}";
                            }

                            // The cell value is replaced by a Picture value holding an AlfaImage
                            // that carries only the stored name. An image uploaded in this cell
                            // then arrives as an AlfaImage, which UpdateThemeValue detects.
                            var alfaImage = new AlfaImage();
                            alfaImage.Name = styleAttributeValueValue;

                            var value = AlfaValue.MakeValue(AlfaValueType.Picture);
                            value.Set(alfaImage);

                            dsStyleGroups.Rows[i].Values[dsStyleGroups.GetColIndex("SAV_VALUE")] = value;
                        }
                        else if (styleAttributeType == "Int")
                        {
                            // Int and String cells only get submit behaviour. ReadOnly and SubType
                            // are not set for them here.
                            cellInfo.ValueChangeBehaviour = AlfaCore.DsInfoBase.ValueChangeAction.SubmitDataSet;
                        }
                        else if (styleAttributeType == "String")
                        {
                            cellInfo.ValueChangeBehaviour = AlfaCore.DsInfoBase.ValueChangeAction.SubmitDataSet;
                        }
                    }
                }
                

                anObject.DataSet = dsStyleGroups;

            }
            catch (Exception Ex)
            {
                // On failure anObject.DataSet is not assigned here.
                anObject.ErrorState.Set(Ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only the action named Edit is handled. Any other name leaves anInfo unchanged.
                if (anInfo.Name == "Edit")
                {
                    anInfo.NextOperation = ButtonOperation.Modeless; 
                    anInfo.View = "StyleAttributeValue_Editor";
                    // The editor opens on the instance behind the selected row's reference.
                    anInfo.Instance = Cntx.GetInstance(anInfo.Reference);
                    return;
                }
            }
            catch (Exception Ex)
            {
                anObject.ErrorState.Set(Ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            // This runs whatever the value of bRes. Re-reading the icons from the database lets
            // icons added in the editor appear in the next GetAllIcons call.
            Cntx.ModelSource.IconManager.Initialize(Cntx.ModelSource);
            Cntx.ModelSource.IconManager.ReadFromDatabase();

            Cntx.ModelSource.ThemeManager.NotifyThemesChanged(Cntx.ModelSource);
        }


        [AlfaMethod("PresentationObjectHandler", "OnMasterPropertyValueChanged")]
        public virtual void OnMasterPropertyValueChanged(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            var cellUpdateInfo = anObject.LatestUpdateInfo;

            // A null or empty update list returns before any transaction starts and without
            // requesting a rescan.
            if(cellUpdateInfo == null || cellUpdateInfo.Any() == false)
            {
                return;
            }

            bool bRes = false;

            Cntx.StartTransaction();

            try
            {
                // Only the first entry of LatestUpdateInfo is written.
                UpdateThemeValue(cellUpdateInfo.First());

                // bRes is set before the notification. If NotifyThemesChanged throws, the
                // transaction still commits while the error is recorded.
                bRes = true;

                Cntx.ModelSource.ThemeManager.NotifyThemesChanged(Cntx.ModelSource);
            }
            catch (Exception Ex)
            {
                anObject.ErrorState.Set(Ex);
            }
            finally
            {
                Cntx.EndTransaction(bRes);
            }

            // A rescan is requested after both success and a caught error, so the grid reloads.
            anInfo.RescanAfterExecution = true;
        }

        private void UpdateThemeValue(CellUpdateInfo cellUpdateInfo)
        {
            // An unchanged cell writes nothing and leaves the record as it was.
            if(!cellUpdateInfo.IsChanged)
                return;

            string newThemeValue = string.Empty;

            if(cellUpdateInfo.NewValue.Datum is AlfaImage image)
            {
                var fi = new FileInfo(image.Name);
                // The base name is the file name minus its extension, e.g. "logo.svg" gives
                // "logo".
                var uniqueNameInput = fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length);
                var iconManager = Cntx.ModelSource.IconManager;
                iconManager.Initialize(Cntx.ModelSource);

                // An original-image unique name is requested first. For a ".svg" file, matched in
                // any case, the name and icon type are then replaced with the SVG ones.
                newThemeValue = iconManager.GetUniqueName(uniqueNameInput, AlfaIconType.OriginalImage);
                var alfaIconType = AlfaIconType.OriginalImage;

                if (fi.Extension.Equals(".svg", StringComparison.OrdinalIgnoreCase))
                {
                    alfaIconType = AlfaIconType.SVG;
                    newThemeValue = iconManager.GetUniqueName(uniqueNameInput, AlfaIconType.SVG);
                }

                // The image bytes are stored as a public icon under the unique name. That name is
                // what gets written to VALUE, and OnGetData later resolves it with FindByName.
                iconManager.AddIcon(newThemeValue, image.Name, image.Bytes, alfaIconType, true, AlfaAccessibility.Public);
            }
            else
            {
                // Non-image values are stored as their string form.
                newThemeValue = cellUpdateInfo.NewValue.ToString();
            }

            // The row reference is the SAV_REF record set in OnGetData.
            Cntx.GetInstanceForUpdate(cellUpdateInfo.Row.Reference).PutValue("VALUE", newThemeValue);
        }
    }
}
