/*
 * Three handlers drive a glossary browser: one lists all glossaries, one lists folders under a
 * glossary or folder, and one lists the glossary items placed there. The folder and item handlers
 * resolve the owning glossary and folder from the base object in OnGetData and keep them in
 * fields. Their create, add and selector handlers read those fields, so these actions rely on
 * OnGetData having run on the same instance. Each OnGetData queries one class, falls back to
 * default show and sort properties, and labels every column with its alias and default width.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
    // ----------------------------------------------------------------------------
    // ----------------------------------------------------------------------------
    [AlfaClass("PresentationObjectHandler")]
    public class GL_GlossaryFolders : ObjectRelationDataSet
    {
        /// <summary>
        /// Class name of the current base object, set by OnGetData and used to choose both the
        /// field values and the query.
        /// </summary>
        private string baseClassName = "";
        /// <summary>
        /// The glossary and, for a folder base, the parent folder, as resolved by the last
        /// OnGetData. OnCreateInstance, OnAddInstance and OnGetSelector pass these on; folder stays
        /// Empty at glossary level.
        /// </summary>
        private AlfaReference glossary = AlfaReference.Empty;
        private AlfaReference folder = AlfaReference.Empty;

        // ----------------------------------------------------------------------------
        public GL_GlossaryFolders() : base()
        {
        }

        // ----------------------------------------------------------------------------
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                baseClassName = Cntx.GetClassName(anObject.BaseReference);
                // Detach is disabled for a Glossary base and enabled for a GlossaryFolder base,
                // whose glossary comes from the folder's Glossary reference. Any other class
                // leaves the fields and the button as they were.
                switch (baseClassName)
                {
                    case "Glossary":
                        glossary = anObject.BaseReference;
                        folder = AlfaReference.Empty;
                        anObject.EnableButton("Detach", false);
                        break;
                    case "GlossaryFolder":
                        anObject.EnableButton("Detach", true);
                        folder = anObject.BaseReference;
                        glossary = Cntx.GetRefValue(folder, "Glossary");
                        break;
                }
                // DataSet is cleared first, so the early return for an unsupported base class
                // shows no rows.
                anObject.DataSet = null;
                ReadDefinition(anObject);
                string showProps = vx.GetClassShowProps("GlossaryFolder");
                // When nothing is configured, Name is used both as the shown property and as the
                // sort property.
                if (showProps == "")
                {
                    showProps = "Name";
                }
                string sortProps = vx.GetClassSortProps("GlossaryFolder");
                if (sortProps == "")
                {
                    sortProps = "Name";
                }
                AlfaSql sql = null;
                switch (baseClassName)
                {
                    // At glossary level only folders without a parent (BelongsTo IS NULL) are
                    // listed. Inside a folder only its direct subfolders are listed, those whose
                    // BelongsTo contains the folder. This case reads folder and glossary into
                    // locals that hold the same values as the fields.
                    case "Glossary":
                        sql = new AlfaSql("GlossaryFolder", showProps, sortProps)
                        {
                            Where = "(AND Glossary Contains '" + anObject.BaseReference + "' BelongsTo IS NULL)"
                        };
                        break;
                    case "GlossaryFolder":
                        AlfaReference folder = anObject.BaseReference;
                        AlfaReference glossary = Cntx.GetRefValue(folder, "Glossary");
                        sql = new AlfaSql("GlossaryFolder", showProps, sortProps)
                        {
                            Where = "(AND Glossary Contains '" + glossary + "' BelongsTo Contains '" + folder + "')"
                        };
                        break;
                }
                if (sql == null)
                {
                    return;
                }
                AlfaDataSet dataSet = Cntx.GetDataSet(sql);
                // The sort properties are a comma-separated list, for example Name,ID.
                dataSet.SortColumns.Set(sortProps, ',');
                dataSet.Info = new AlfaDataSetInfo
                {
                    FixedColCount = vx.NumberOfFixedColumns
                };
                dataSet.Info.Layout = AlfaDataSetLayout.HL;
                // Each result column gets the class alias of its property as header and that
                // property's default width, in column order.
                for (int i = 0; i < dataSet.Columns.Count; i++)
                {
                    string attrName = dataSet.Columns[i];
                    string alias = vx.GetClassPropertyAlias("GlossaryFolder", attrName);
                    int width = GetDataSetColDefaultWidth("GlossaryFolder", attrName);
                    dataSet.Info.CreateColInfo(alias, i, width);
                }
                anObject.DataSet = dataSet;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        // ----------------------------------------------------------------------------
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The new folder is given the stored glossary and folder, so at glossary level its
                // folder argument is Empty.
                GlossaryManager.CreateGlossaryFolder(Cntx, glossary, folder, anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        // ----------------------------------------------------------------------------
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Passes the stored glossary and folder together with the folder picked in the
                // selector.
                GlossaryManager.AddFolder(Cntx, glossary, folder, anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        // ----------------------------------------------------------------------------
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Detaching needs only the chosen folder reference, not the stored glossary or
                // folder.
                GlossaryManager.DetachFolder(Cntx, anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        // ----------------------------------------------------------------------------
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The selector offers only folders of the current glossary.
                anInfo.SelectorInfo.AddClassSql("GlossaryFolder", "Glossary Contains '" + glossary + "'");
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }

    // ----------------------------------------------------------------------------
    // ----------------------------------------------------------------------------
    [AlfaClass("PresentationObjectHandler")]
    public class GL_GlossaryItems : ObjectRelationDataSet
    {
        /// <summary>
        /// Same role as in GL_GlossaryFolders: the base class name, glossary and folder are
        /// resolved by OnGetData and used by the later actions.
        /// </summary>
        private string baseClassName = "";
        private AlfaReference glossary = AlfaReference.Empty;
        private AlfaReference folder = AlfaReference.Empty;

        // ----------------------------------------------------------------------------
        public GL_GlossaryItems() : base()
        {
        }

        // ----------------------------------------------------------------------------
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                baseClassName = Cntx.GetClassName(anObject.BaseReference);
                // Unlike the folder handler, this one does not change any buttons.
                switch (baseClassName)
                {
                    case "Glossary":
                        glossary = anObject.BaseReference;
                        folder = AlfaReference.Empty;
                        break;
                    case "GlossaryFolder":
                        folder = anObject.BaseReference;
                        glossary = Cntx.GetRefValue(folder, "Glossary");
                        break;
                }
                anObject.DataSet = null;
                ReadDefinition(anObject);
                string showProps = vx.GetClassShowProps("GlossaryItem");
                // Items fall back to Alias as both the shown and the sort property.
                if (showProps == "")
                {
                    showProps = "Alias";
                }
                string sortProps = vx.GetClassSortProps("GlossaryItem");
                if (sortProps == "")
                {
                    sortProps = "Alias";
                }
                AlfaSql sql = null;
                switch (baseClassName)
                {
                    // At glossary level only items in no folder are listed. Inside a folder only
                    // the items whose GlossaryFolder contains that folder are listed.
                    case "Glossary":
                        sql = new AlfaSql("GlossaryItem", showProps, sortProps)
                        {
                            Where = "(AND Glossary Contains '" + anObject.BaseReference + "' GlossaryFolder IS NULL)"
                        };
                        break;
                    case "GlossaryFolder":
                        AlfaReference folder = anObject.BaseReference;
                        AlfaReference glossary = Cntx.GetRefValue(folder, "Glossary");
                        sql = new AlfaSql("GlossaryItem", showProps, sortProps)
                        {
                            Where = "(AND Glossary Contains '" + glossary + "' GlossaryFolder Contains '" + folder + "')"
                        };
                        break;
                }
                if (sql == null)
                {
                    return;
                }
                AlfaDataSet dataSet = Cntx.GetDataSet(sql);
                dataSet.SortColumns.Set(sortProps, ',');
                dataSet.Info = new AlfaDataSetInfo
                {
                    FixedColCount = vx.NumberOfFixedColumns
                };
                dataSet.Info.Layout = AlfaDataSetLayout.HL;
                for (int i = 0; i < dataSet.Columns.Count; i++)
                {
                    string attrName = dataSet.Columns[i];
                    string alias = vx.GetClassPropertyAlias("GlossaryItem", attrName);
                    int width = GetDataSetColDefaultWidth("GlossaryItem", attrName);
                    dataSet.Info.CreateColInfo(alias, i, width);
                }
                anObject.DataSet = dataSet;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        // ----------------------------------------------------------------------------
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The new item is given the stored glossary and folder; at glossary level the
                // folder argument is Empty.
                GlossaryManager.CreateGlossaryItem(Cntx, glossary, folder, anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        // ----------------------------------------------------------------------------
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // MoveItemToFolder moves every selected row into the folder picked in the selector
                // (anInfo.Reference). AddItem moves the picked item into the folder being shown,
                // which is Empty at glossary level. Other action names do nothing.
                switch (anInfo.Name)
                {
                    case "MoveItemToFolder":
                        AlfaRefArray refs = anObject.GetSelection();
                        // One call is made per selected item; an exception on any item ends the
                        // loop and goes to the error state.
                        for (int i = 0; i < refs.Count; i++)
                        {
                            GlossaryManager.MoveGlossaryItemToFolder(Cntx, glossary, anInfo.Reference, refs[i]);
                        }
                        break;
                    case "AddItem":
                        GlossaryManager.MoveGlossaryItemToFolder(Cntx, glossary, folder, anInfo.Reference);
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        // ----------------------------------------------------------------------------
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The selector matches the action handled in OnAddInstance: folders of the current
                // glossary as move targets, or items of the current glossary to add.
                switch (anInfo.Name)
                {
                    case "MoveItemToFolder":
                        anInfo.SelectorInfo.AddClassSql("GlossaryFolder", "Glossary Contains '" + glossary + "'");
                        break;
                    case "AddItem":
                        anInfo.SelectorInfo.AddClassSql("GlossaryItem", "Glossary Contains '" + glossary + "'");
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }

    // ----------------------------------------------------------------------------
    // ----------------------------------------------------------------------------
    [AlfaClass("PresentationObjectHandler")]
    public class GL_RootGlossaries : ObjectRelationDataSet
    {
        // ----------------------------------------------------------------------------
        public GL_RootGlossaries() : base()
        {
        }

        // ----------------------------------------------------------------------------
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                ReadDefinition(anObject);
                string showProps = vx.GetClassShowProps("Glossary");
                // Glossaries default to showing ID and Name, sorted by Name.
                if (showProps == "")
                {
                    showProps = "ID,Name";
                }
                string sortProps = vx.GetClassSortProps("Glossary");
                if (sortProps == "")
                {
                    sortProps = "Name";
                }
                // The query has no where clause, so every glossary is listed.
                AlfaSql sql = new AlfaSql("Glossary", showProps, sortProps);
                AlfaDataSet dataSet = Cntx.GetDataSet(sql);
                dataSet.SortColumns.Set(sortProps, ',');
                dataSet.Info = new AlfaDataSetInfo
                {
                    FixedColCount = vx.NumberOfFixedColumns
                };
                dataSet.Info.Layout = AlfaDataSetLayout.HL;
                for (int i = 0; i < dataSet.Columns.Count; i++)
                {
                    string attrName = dataSet.Columns[i];
                    string alias = vx.GetClassPropertyAlias("Glossary", attrName);
                    int width = GetDataSetColDefaultWidth("Glossary", attrName);
                    dataSet.Info.CreateColInfo(alias, i, width);
                }
                anObject.DataSet = dataSet;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        // ----------------------------------------------------------------------------
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Deletion of the chosen glossary is delegated, and a failure is shown through the
                // error state.
                GlossaryManager.DeleteGlossary(Cntx, anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
