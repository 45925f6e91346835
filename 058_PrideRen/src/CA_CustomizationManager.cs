/*
 * Reads and writes per-user customizations of object view and workspace definitions, kept as a
 * JSON content string and a layout string in one customization table row per object reference,
 * owner and row kind, where IS_EXPAND_CONFIG = 1 marks designer rows and null or 0 marks runtime
 * rows. Rendering goes through GetObjectDefinitionForRender, which loads the original definition
 * from the view manager, puts the user copy over it, and merges the two when the original carries
 * a newer LastUpdateVersion, writing the result back into the view's customization dataset and the
 * table. Reads use the object view's ContentAreaCustomizationDataSet, filtered to the current
 * user, when one exists, and otherwise query the table. Writes run inside an in-memory transaction
 * and either reuse the customization row found or create one. Layouts are a CALayout map keyed by
 * page name, stored as indented JSON, and an empty map is stored as an empty string.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ContentAreaRepository;
using AlfaCore.Infrastructure;
using AlfaCore.Infrastructure.WidspreadChanges;
using PrideRen.Infrastructure;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
    /// <summary>
    /// The class manages changes made to object definition occuring in the contet area desiger. Object definition is
    /// stored in torlafen content table. This class unifies getting and setting layout and def. The main user of class is ObjectView class
    /// </summary>
    public partial class CA_CustomizationManager
    {
        /// <summary>
        /// Model source taken from the presentation manager at construction; every query, save,
        /// transaction and current-user lookup in this class goes through it, and ms.User.Reference
        /// is the owner value used for all rows.
        /// </summary>
        private AlfaModelSource ms = null;

        /// <summary>
        /// The model source is read once here, so this instance keeps using it even if the accessor
        /// later exposes a different presentation manager.
        /// </summary>
        public CA_CustomizationManager(IAlfaPresentationManagerAccessor aPmAccessor)
        {
            ms = aPmAccessor.PresentationManager.ModelSource;
        }

        /// <summary>
        /// A page counts as end-user made when IsCustomPageName accepts its name for the definition
        /// and the original view, looked up by the definition's name, has no Page entry with that
        /// name; if no original view is found, every custom-named page counts as end-user made.
        /// </summary>
        public bool IsEndUserPage(AlfaObjectView anObjView, ObjectViewBaseDef aDef, string aName)
        {
            bool isEndUserPage = false;
            if (CA_CustomizationManagerDef.IsCustomPageName(aName, aDef.Name))
            {
                isEndUserPage = true;
                AlfaObjectViewDef originalDef = ms.ViewManager.ObjectViews.FindByName(aDef.Name);
                if (originalDef != null)
                {
                    // Example: for a custom-named page "P2", an original definition holding a Page
                    // entry named "P2" makes the result false, because the page then comes from
                    // the design.
                    isEndUserPage = !originalDef.Entries.Any(e => e.Type == AlfaViewEntry.Types.Page && e.Name == aName);
                }
            }
            return isEndUserPage;
        }

        /// <summary>
        /// Equality is decided by serializing both definitions to indented JSON with Newtonsoft and
        /// comparing the strings, so every serialized property counts, including its order; two
        /// null arguments both serialize to "null" and compare equal.
        /// </summary>
        public static bool AreDefsEqual(AlfaObjectDef o1, AlfaObjectDef o2)
        {
            string json1 = JsonConvert.SerializeObject(o1, Formatting.Indented);
            string json2 = JsonConvert.SerializeObject(o2, Formatting.Indented);

            return json1.Equals(json2);
        }

        /// <summary>
        /// Only the sub-entries are compared, position by position, on Name and Type; the pages'
        /// own names and all other sub-entry properties are ignored. Example: [A:Grid, B:Chart]
        /// against [B:Chart, A:Grid] is unequal because of the order.
        /// </summary>
        public static bool ArePagesEqual(AlfaViewEntry p1, AlfaViewEntry p2)
        {
            bool bRet = true;

            if (p1.SubEntries.Count != p2.SubEntries.Count)
            {
                bRet = false;
            }
            else
            {
                for (int i = 0; i < p1.SubEntries.Count; i++)
                {
                    var se1 = p1.SubEntries[i];
                    var se2 = p2.SubEntries[i];

                    if (se1.Name != se2.Name || se1.Type != se2.Type)
                    {
                        bRet = false;
                        break;
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Returns the indented JSON of the selected page's part of the render layout, or an empty
        /// string when the view has no base definition, is a guided data view, or the layout has no
        /// key for that page. Getting the render layout runs GetObjectDefinitionForRender, which
        /// may migrate, merge and save the user customization as a side effect.
        /// </summary>
        public string GetSelectedPageLayoutString(AlfaObjectView anObjView)
        {
            string strLayout = String.Empty;

            if (anObjView.BaseDef == null || anObjView.GuidedDataViewDef != null)
            {
                return strLayout;
            }

            //Find out which page is selected
            string currPageName = GetSelectedPageName(anObjView);

            //Get layout for the selected page
            var strLayoutAll = GetLayoutStringForRender(anObjView);
            // GetLayoutFromString can return null, for example for an empty layout string, which
            // the null check below covers.
            var layoutAll = GetLayoutFromString(strLayoutAll);

            // The selected page name can be an empty string, for example when no tab is selected,
            // and it is then looked up as the key "".
            if (layoutAll != null && layoutAll.ContainsKey(currPageName))
            {
                strLayout = JsonConvert.SerializeObject(layoutAll[currPageName], Formatting.Indented);
            }

            return strLayout;
        }

        /// <summary>
        /// Chooses which definition is rendered: null when no original exists, the original when
        /// the user has no parsed customization with a row reference, otherwise the user
        /// definition, after migration when it is flagged for it and merged with the original when
        /// the original is newer outside the designer. PropagationType on the result is None, or
        /// Merged when the merge path ran; UpdateDefinition and KeepDefinition read that value
        /// later.
        /// </summary>
        public T GetObjectDefinitionForRender<T>(AlfaObjectView anObjectView, ObjectViewBaseDef aDef) where T : ObjectViewBaseDef
        {
            // True only when the view's application is in CustomizeObjectView test mode; a null
            // View makes the comparison false, so the runtime path is taken.
            bool bFromDesigner = anObjectView.View?.Application.TestMode == AlfaViewTestMode.CustomizeObjectView;
            // The original is a new definition object built from the view manager's definition by
            // name and stamped with aDef's reference (see GetObjectDefinition), so later changes
            // to rendDef do not go to the view manager's instance.
            var originalDef = GetObjectDefinition<ObjectViewBaseDef>(anObjectView, aDef, CA_CustomizationManagerDef.DefinitionSource.Original).Item1;

            if (originalDef == null)
            {
                return null;
            }

            ObjectViewBaseDef rendDef = originalDef;
            // The user lookup is passed originalDef, which carries aDef's reference, so it finds
            // the same customization rows; userRef is the REFSTR of the row that was read.
            var (userDef, userRef) = GetObjectDefinition<ObjectViewBaseDef>(anObjectView, originalDef, CA_CustomizationManagerDef.DefinitionSource.User);

            ConfigPropagationType configType = ConfigPropagationType.None;
            // A parsed user definition alone is not enough: the row reference must also be
            // present, because the dataset updates and saves below key on it.
            if (userDef != null && !AlfaReference.IsNullOrEmpty(userRef))
            {
                rendDef = userDef;
                CA_ExpandCustomizationManager caECm = null;
                // Migration adapts the stored user settings; bDefChanged tells whether the
                // returned definition differs and must replace the one being rendered.
                if (userDef.AdaptForHarmonizeMigration)
                {
                    caECm = new CA_ExpandCustomizationManager(ms);
                    var (retDef, bDefChanged) = caECm.MigrateUserContentAreaSettings(userRef, userDef);
                    //Had to do migration and adaptation takes place save it
                    if (bDefChanged)
                    {
                        userDef = retDef;
                        rendDef = userDef;
                        // The migrated definition is serialized once and written to CONTENT of
                        // each dataset row whose reference equals userRef and which has a
                        // non-empty OWNER, so the view's cached dataset matches what was rendered;
                        // rows without an owner are left as they are.
                        var definition = JsonUtils.SerializeObject(userDef, false, true);
                        //Update data set with new def.
                        if (anObjectView.ContentAreaCustomizationDataSet != null)
                        {
                            for (int i = 0; i < anObjectView.ContentAreaCustomizationDataSet.Count; i++)
                            {
                                AlfaReference objRef = anObjectView.ContentAreaCustomizationDataSet[i].Reference;
                                if (!AlfaReference.IsNullOrEmpty(objRef) && objRef == userRef)
                                {
                                    if (!AlfaReference.IsNullOrEmpty(anObjectView.ContentAreaCustomizationDataSet.GetReference(i, "OWNER")))
                                    {
                                        anObjectView.ContentAreaCustomizationDataSet.PutValue(i, "CONTENT", definition);
                                    }
                                }
                            }
                        }
                    }
                }

                // Merging happens only at runtime and only when the stored user copy is older than
                // the original. Example: user LastUpdateVersion 3 and original 5 outside the
                // designer lead to a merge; inside the designer the user copy is rendered as
                // stored.
                if (!bFromDesigner && userDef.LastUpdateVersion < originalDef.LastUpdateVersion && configType == ConfigPropagationType.None)
                {
                    configType = ConfigPropagationType.Merged;
                    // Reuses the manager created for migration when there was one, so both steps
                    // work on the same instance.
                    caECm ??= new CA_ExpandCustomizationManager(ms);
                    rendDef = caECm.MergeExpandAndUserConfigurations(originalDef, userDef);
                    if (rendDef is AlfaObjectViewDef rendAlfaDef)
                    {
                        //Merge layaouts also
                        rendAlfaDef.UpdateLastUpdateVersion();
                        // The merged definition's version is updated just before this
                        // serialization, so the JSON written to the dataset and the table carries
                        // the new value.
                        var definition = JsonUtils.SerializeObject(rendAlfaDef, false, true);
                        var layoutStr = rendAlfaDef.UserDefinedLayout;
                        //Update data set with new def.
                        if (anObjectView.ContentAreaCustomizationDataSet != null)
                        {
                            for (int i = 0; i < anObjectView.ContentAreaCustomizationDataSet.Count; i++)
                            {
                                AlfaReference objRef = anObjectView.ContentAreaCustomizationDataSet[i].Reference;
                                if (!AlfaReference.IsNullOrEmpty(objRef) && objRef == userRef)
                                {
                                    if (!AlfaReference.IsNullOrEmpty(anObjectView.ContentAreaCustomizationDataSet.GetReference(i, "OWNER")))
                                    {
                                        anObjectView.ContentAreaCustomizationDataSet.PutValue(i, "CONTENT", definition);
                                        // LAYOUT is refreshed together with CONTENT so the cached
                                        // row matches the merged definition's UserDefinedLayout.
                                        anObjectView.ContentAreaCustomizationDataSet.PutValue(i, "LAYOUT", rendAlfaDef.UserDefinedLayout);
                                    }
                                }
                            }
                        }

                        // The merged object view definition is stored under the user row
                        // reference, and rendDef is then replaced by the definition parsed back
                        // from the same JSON. A merged workspace definition skips this block and
                        // is rendered without being written back.
                        caECm.SaveUserConfiguration(rendAlfaDef, userRef);
                        rendDef = caECm.GetObjectDefinitionFromStrings(definition);
                    }
                }
            }

            // Stamps the outcome on the returned definition; configType is still None unless the
            // merge path above ran.
            rendDef.PropagationType = configType;
            // The cast throws InvalidCastException if the chosen definition is not a T.
            return (T)rendDef;
        }

        /// <summary>
        /// Returns the original or the user definition together with the user row reference.
        /// Original: the view manager's object view or workspace definition, picked by aDef's
        /// runtime type, rebuilt through its constructor and given aDef's reference. User: the
        /// current user's CONTENT JSON parsed as T, with the LAYOUT column attached. Any other
        /// source, a missing definition or a failed parse gives (null, null).
        /// </summary>
        public (T, AlfaReference) GetObjectDefinition<T>(AlfaObjectView anObjectView, ObjectViewBaseDef aDef, CA_CustomizationManagerDef.DefinitionSource defSec) where T : ObjectViewBaseDef
        {
            bool bFromDesigner = anObjectView.View?.Application.TestMode == AlfaViewTestMode.CustomizeObjectView;
            AlfaObjectDef resDef = null;
            // Stays null for the Original source; only the User branch sets it, from the row's
            // REFSTR.
            var userRef = default(AlfaReference);
            AlfaReference objRef = aDef.Reference;
            switch (defSec)
            {
                case CA_CustomizationManagerDef.DefinitionSource.Original:
                    // An AlfaObjectViewDef argument selects the object view lookup, and every
                    // other definition type selects the workspace lookup, both by aDef.Name.
                    resDef = aDef is AlfaObjectViewDef ? ms.ViewManager.GetObjectViewDef(aDef.Name) : ms.ViewManager.GetWorkSpaceDef(aDef.Name);
                    if (resDef != null)
                    {
                        resDef = aDef is AlfaObjectViewDef
                            ? new AlfaObjectViewDef((AlfaObjectViewDef)resDef)
                            : (AlfaObjectDef)new AlfaWorkSpaceDef((AlfaWorkSpaceDef)resDef);
                        // The reference is overwritten with aDef's, so user-customization lookups
                        // that start from this definition target the same object rows.
                        resDef.Reference = objRef;
                    }

                    break;
                case CA_CustomizationManagerDef.DefinitionSource.User:
                    // The tuple holds (content JSON, layout string, customization row reference)
                    // for the current user and row kind.
                    var customData = GetCstmzStrings(anObjectView, objRef, bFromDesigner);
                    // An empty content string or a failed parse leaves resDef null, and callers
                    // then treat the user as having no customization.
                    if (!string.IsNullOrEmpty(customData.Item1) && JsonUtils.DeserializeObject(customData.Item1, out T t, true))
                    {
                        // When the stored JSON carries another name than the current definition,
                        // the name is replaced and saved at once, so the next load already
                        // matches.
                        if (t.Name != aDef.Name)
                        {
                            t.Name = aDef.Name;
                            SaveObjectDefinition(t, anObjectView);
                        }
                        resDef = t;
                        // The LAYOUT column overrides any UserDefinedLayout that came in with the
                        // parsed JSON.
                        t.UserDefinedLayout = customData.Item2;
                        userRef = customData.Item3;
                    }

                    break;
                default:
                    break;
            }

            return ((T)resDef, userRef);
        }

        /// <summary>
        /// Accepts the original's changes: for a merged view the user's row is deleted, so the next
        /// render starts from the original, and the view is then recreated in every case.
        /// </summary>
        public void UpdateDefinition(AlfaObjectView anObjView)
        {
            bool bFromDesigner = anObjView.View?.Application.TestMode == AlfaViewTestMode.CustomizeObjectView;
            var t = GetFromToForPropagation(anObjView);

            // userDef is null unless the view is Merged, and it is only used inside the Merged
            // branch below.
            var userDef = t.Item2;

            if (anObjView.BaseDef.PropagationType == ConfigPropagationType.Merged)
            {
                // Deletes the current user's row, of the row kind given by bFromDesigner, for the
                // user definition's reference; a loadable user definition is needed here, since a
                // null userDef throws.
                DeleteCstmzFromDb(userDef.Reference, bFromDesigner);
            }

            anObjView.View.RecreateObjectView();
        }

        /// <summary>
        /// Keeps the user customization: the user copy takes the original's version stamp through
        /// UpdateLastUpdateVersionFrom, the value the render merge check compares, and is saved
        /// when the view is Merged, and the view is then recreated.
        /// </summary>
        public void KeepDefinition(AlfaObjectView anObjView)
        {
            var t = GetFromToForPropagation(anObjView);

            var originalDef = t.Item1;
            var userDef = t.Item2;

            // When the view is not Merged both definitions are null, so nothing is stamped and
            // only the recreate below runs.
            userDef?.UpdateLastUpdateVersionFrom(originalDef);

            //If we are merged we have to make sure we are saved after this change
            if (anObjView.BaseDef.PropagationType == ConfigPropagationType.Merged)
            {
                // Saving writes CONTENT only; the layout column stays as it was.
                SaveObjectDefinition(userDef, anObjView);
            }

            //Recreate view object so that changes take place
            anObjView.View.RecreateObjectView();
        }

        /// <summary>
        /// Function returns from - to needed for definition propagation
        /// </summary>
        /// <param name="anObjView"></param>
        /// <returns></returns>
        private (ObjectViewBaseDef, ObjectViewBaseDef) GetFromToForPropagation(AlfaObjectView anObjView)
        {
            // from is the original and to is the user definition; both stay null unless the view's
            // definition is Merged.
            ObjectViewBaseDef from = null, to = null;
            if (anObjView.BaseDef.PropagationType == ConfigPropagationType.Merged)
            {
                from = GetObjectDefinition<ObjectViewBaseDef>(anObjView, anObjView.BaseDef, CA_CustomizationManagerDef.DefinitionSource.Original).Item1;
                to = GetObjectDefinition<ObjectViewBaseDef>(anObjView, anObjView.BaseDef, CA_CustomizationManagerDef.DefinitionSource.User).Item1;
            }
            return (from, to);
        }

        /// <summary>
        /// Souce C# code that accesses the content area dataset
        /// </summary>
        /// <returns></returns>
        public AlfaDataSet GetCstmzDataset(AlfaReference objRef, bool bFromDesigner)
        {
            // Selects REFSTR, OWNER, OBJECT, CONTENT and LAYOUT for rows owned by the current user
            // for objRef, with the row kind given by bFromDesigner. Callers read only the first
            // row.
            AlfaSql aSql = new AlfaSql(CA_CustomizationManagerDef.CA_CSTMZ_TABLE_NAME, "REFSTR, OWNER" +
                ",OBJECT,CONTENT,LAYOUT");
            // The filter opens an AND group with the owner and object conditions; the row kind
            // condition and the closing bracket are appended below.
            aSql.Where = $"(AND {CA_CustomizationManagerDef.OWNER_COL} = '{ms.User.Reference}' {CA_CustomizationManagerDef.OBJECT_COL} = '{objRef}'";
            if (bFromDesigner)
            {
                aSql.Where += " IS_EXPAND_CONFIG = 1";
            }
            else
            {
                // Null counts as a runtime row because rows created outside the designer never get
                // IS_EXPAND_CONFIG set (see GetCstmzInstanceForUpdate).
                aSql.Where += " (OR IS_EXPAND_CONFIG IS NULL IS_EXPAND_CONFIG = 0 ) ";
            }
            // Closes the AND group opened in the first Where assignment.
            aSql.Where += ")";
            return ms.GetDataSet(aSql);
        }

        /// <summary>
        /// Source C# code to access the datset for all users
        /// </summary>
        public AlfaDataSet GetAllCstmzDataSet(AlfaReference objRef, bool bFromDesigner)
        {
            // Same columns as GetCstmzDataset. The OR group here holds only the owner condition,
            // so the filter selects the same rows as GetCstmzDataset, with the object condition
            // placed last.
            AlfaSql aSql = new AlfaSql(CA_CustomizationManagerDef.CA_CSTMZ_TABLE_NAME, "REFSTR, OWNER" +
                ",OBJECT,CONTENT,LAYOUT");
            aSql.Where = $"(AND (OR {CA_CustomizationManagerDef.OWNER_COL} = '{ms.User.Reference}' " +
                $") ";
            if (bFromDesigner)
            {
                aSql.Where += " IS_EXPAND_CONFIG = 1";
            }
            else
            {
                aSql.Where += " (OR IS_EXPAND_CONFIG IS NULL IS_EXPAND_CONFIG = 0 ) ";
            }
            // Appends the object condition and closes the outer AND group in one step.
            aSql.Where += $" {CA_CustomizationManagerDef.OBJECT_COL} = '{objRef}')";
            return ms.GetDataSet(aSql);
        }

        /// <summary>
        /// Source C# code filters dataset so that only infromation that belongs to the current user is in the result
        /// </summary>
        public AlfaDataSet GetCstmzDatasetFromDataSet(AlfaDataSet ds)
        {
            // Works on a copy built with CopyFrom, so the dataset passed in, usually the view's
            // own customization dataset, has no rows removed.
            AlfaDataSet userConfDs = new AlfaDataSet();
            userConfDs.CopyFrom(ds);

            //We have to store a user so that query for object from the same user always returns results
            int userColIndex = ds.GetColIndex("OWNER");
            // Without an OWNER column nothing can be filtered, so null is returned; GetTextValue
            // and the IsNullOrEmpty checks used by callers handle null as empty.
            if (userColIndex < 0)
            {
                return null;
            }

            // Loops over the source rows from the end and removes matching rows from the copy by
            // reference, so the removals never shift the indexes being read from ds.
            for (int i = ds.Count - 1; i >= 0; i--)
            {
                var userValue = ds.GetReference(i, "OWNER");
                if (AlfaReference.IsNullOrEmpty(userValue))
                {
                    // Rows without an owner are dropped as well as rows of other users, so only
                    // the current user's rows remain.
                    userConfDs.RemoveRow(ds[i].Reference);
                }
                else
                {
                    if (userValue != ms.User.Reference)
                    {
                        userConfDs.RemoveRow(ds[i].Reference);
                    }
                }
            }

            // The OWNER column is dropped after filtering; REFSTR, CONTENT and LAYOUT, which the
            // readers use, are not touched.
            userConfDs.RemoveColumn(userColIndex);
            return userConfDs;
        }

        /// <summary>
        /// Returns the original definition for the view's base definition, without the user layer.
        /// </summary>
        public AlfaObjectViewDef GetDefBeforeUser(AlfaObjectView anObjView)
        {
            var (defBeforeUser, _) = GetObjectDefinition<AlfaObjectViewDef>(anObjView, anObjView.BaseDef, CA_CustomizationManagerDef.DefinitionSource.Original);
            return defBeforeUser;
        }

        /// <summary>
        /// Function deletes customization for the page for current user and object view definition from the database.
        /// It does not update the associated layout.
        /// </summary>
        public void DeletePageCstmzFromDb(AlfaObjectView anObjView, string pageName)
        {
            // Removes one page from the user's customization. The page's item configurations are
            // deleted and the page is taken out of the current definition; a page that also exists
            // in the original is put back at the same index, and its hide marks are cleared. The
            // definition is then saved, repository sub-item usages are deleted, and the page's
            // layout is replaced by the original layout or removed. When every page then matches
            // the original and no layout remains, the user's row is deleted.
            bool bFromDesigner = anObjView.View?.Application.TestMode == AlfaViewTestMode.CustomizeObjectView;
            AlfaObjectViewDef aDef = anObjView.ObjectViewDef;
            AlfaReference objRef = GetObjectDefReference(anObjView);
            //Are we dealing with defined PAGE entry 
            AlfaViewEntry pageEntry = aDef.Entries.Where(e => (e.Name == pageName) && (e.Type == AlfaViewEntry.Types.Page)).FirstOrDefault();

            //Get orginal definition before user
            AlfaObjectViewDef originalDef = GetDefBeforeUser(anObjView);
            if (originalDef != null)
            {
                // Rebuilt through the constructor so the design page inserted into aDef below
                // comes from this definition object.
                originalDef = new AlfaObjectViewDef(originalDef);
            }

            AlfaViewEntry designPageEntry = null;
            // Null when the original has no page with this name, which means the page was added by
            // the user and is not restored.
            designPageEntry = originalDef?.Entries.Where(e => (e.Name == pageName) && (e.Type == AlfaViewEntry.Types.Page)).FirstOrDefault();

            if (pageEntry != null)
            {
                //Delete subitems singlecontent configuration
                DeletePageItemsConfigurations(pageEntry, ms.User.Reference);

                //Find out sub entries that refer to contet repository
                //Get there keys
                AlfaStrArray dwbSubItemKeys = new AlfaStrArray();

                // Collects the config names of dynamic content sub-entries that are content
                // repository items; their usages are removed only after the definition has been
                // saved.
                if (pageEntry.SubEntries.Count > 0)
                {
                    for (int j = 0; j < pageEntry.SubEntries.Count; j++)
                    {
                        AlfaViewEntry subEntry = pageEntry.SubEntries[j];

                        //Only take dyn content and content item
                        if (subEntry.Type == AlfaViewEntry.Types.DynamicContent && !string.IsNullOrEmpty(subEntry.ConfigName))
                        {
                            if (subEntry.IsContentRepositoryItem)
                            {
                                dwbSubItemKeys.Add(subEntry.ConfigName);
                            }
                        }
                    }
                }

                //First remove the page
                int idxOfPageEntry = aDef.Entries.IndexOf(pageEntry);
                // pageEntry was found in aDef.Entries, so the index is valid, and it is kept so a
                // restored design page returns to the same position.
                aDef.Entries.RemoveAt(idxOfPageEntry);

                //In case there are no pages we have to delete this view definition
                if (aDef.Entries.Count == 0)
                {
                    // When the removed page was the only entry, an empty content string is written
                    // for the object at this point.
                    SaveContentString(objRef, "", anObjView);
                }

                //Second if the page entry was defined on the top level restore it at the same position.
                if (designPageEntry != null)
                {
                    // Restoring at the same index keeps the page order of the original, which the
                    // position-by-position comparison at the end depends on.
                    aDef.Entries.Insert(idxOfPageEntry, designPageEntry);
                }

                // Drops every user hidden entry whose text starts with the key
                // GeneratePersistentSubEntryKey returns for this definition and the design page.
                List<string> hiddenEntriesToDelete = aDef.UserHiddenEntries.FindAll(e => e.StartsWith(CA_ExpandCustomizationManager.GeneratePersistentSubEntryKey(aDef, designPageEntry)));
                // Matches are collected by FindAll first and removed afterwards, so the list is
                // not changed while it is being searched.
                for (int i = 0; i < hiddenEntriesToDelete.Count; i++)
                {
                    aDef.UserHiddenEntries.Remove(hiddenEntriesToDelete[i]);
                }
                //Save the definition
                SaveObjectDefinition(aDef, anObjView);

                //Remove content item and content repository subitems for single config repository
                if (dwbSubItemKeys.Count > 0)
                {
                    // Uses the config names collected before the page was removed, since the page
                    // entry is no longer in the definition.
                    ViewConfigurationTable.DeleteDWBSubitemUsage(ms, dwbSubItemKeys);
                }
            }

            //Check also is there a configuration for pages layout and if there is delete that 
            string layoutStr = GetCstmzStrings(anObjView, objRef, bFromDesigner).Item2;
            // Reads the user's stored layout again; a layout that cannot be parsed gives null, and
            // the layout step is then skipped.
            var layoutAll = GetLayoutFromString(layoutStr);
            if (layoutAll != null && layoutAll.ContainsKey(pageName))
            {
                // The user's layout for the page is dropped; if the view manager's definition of
                // this view has a layout for the same page, that layout is added back below.
                layoutAll.Remove(pageName);

                //Now check in case this is user config does page definition for current user also exist in global view
                //in that case we should restore layout for that page.
                AlfaObjectViewDef rowDef = ms.ViewManager.ObjectViews.FindByName(anObjView.Name);
                if (rowDef != null)
                {
                    var layoutOriginal = GetLayoutFromString(rowDef.UserDefinedLayout);
                    if (layoutOriginal != null && layoutOriginal.TryGetValue(pageName, out var rowPage))
                    {
                        layoutAll.Add(pageName, rowPage);
                    }
                }
                // SaveLayout stores an empty string when the map ends empty, and that clears the
                // LAYOUT column.
                SaveLayout(anObjView, layoutAll);
            }

            // Only a definition with the same number of pages as the original can equal it; the
            // pages are then compared pairwise by index with ArePagesEqual.
            if (originalDef != null && aDef.Entries.Count == originalDef.Entries.Count)
            {
                bool aAllEqual = true;
                //Check are all equal if they are we have to delete configuration for current user
                for (int i = 0; i < aDef.Entries.Count; i++)
                {
                    var cp = aDef.Entries[i];
                    var op = originalDef.Entries[i];

                    if (!ArePagesEqual(cp, op))
                    {
                        aAllEqual = false;
                        break;
                    }
                }

                if (aAllEqual)
                {
                    //Check is there a layout string
                    (_, layoutStr, _) = GetCstmzStrings(anObjView, objRef, bFromDesigner);
                    // The layout is read again because SaveLayout above may have changed it; only
                    // an empty layout lets the row be deleted.
                    if (string.IsNullOrEmpty(layoutStr))
                    {
                        //Content definition and layout are the same as original therefor we can remove record with cstmz for user
                        DeleteCstmzFromDb(objRef, bFromDesigner);
                    }
                }
            }
        }

        /// <summary>
        /// For each sub-entry with a config name, removes that user's entries from
        /// ViewConfigurationTable, keyed by the sub-entry name, its mapped configuration type and
        /// the config name; sub-entries without a config name are skipped.
        /// </summary>
        public void DeletePageItemsConfigurations(AlfaViewEntry aPageEntry, AlfaReference aUserRef)
        {
            var ccm = new ViewConfigurationTable(ms);
            foreach (AlfaViewEntry se in aPageEntry.SubEntries)
            {
                if (!string.IsNullOrEmpty(se.ConfigName))
                {
                    ccm.RemoveEntries(se.Name, ViewConfigurationTable.GetConfEntryType(se.Type), se.ConfigName, aUserRef);
                }
            }
        }

        /// <summary>
        /// Deletion from the database of the current content area content for the current user
        /// </summary>
        public void DeleteCstmzFromDb(AlfaObjectView anObjView, AlfaReference aUserRef)
        {
            // Removes the user's customization of this view: clears the cached view settings under
            // the view's hash key, deletes the user row, then deletes item configurations for
            // every page reachable from the tab buttons.
            bool bFromDesigner = anObjView.View?.Application.TestMode == AlfaViewTestMode.CustomizeObjectView;
            //Remove all cached layyout
            string viewSettingsKey = ObjectViewSettings.CreateHashKey(anObjView);
            ms.Solution.SetSettings(viewSettingsKey, null);

            AlfaReference objRef = GetObjectDefReference(anObjView);

            //Clear the object definition
            DeleteCstmzFromDb(objRef, bFromDesigner);

            //Dleete also item configuration for the pages
            try
            {
                //Check are they new pages created in the runtime mode, if yes we have to delete configurations.
                AlfaButtonArray viewTabBtns = anObjView.TabRoot.MenuItems;
                // Any exception while walking the tab buttons is caught and ignored, so the row
                // deletion above stands even if page cleanup stops part way.
                for (int i = 0; i < viewTabBtns.Count; i++)
                {
                    AlfaViewEntry pageEntry = viewTabBtns[i].OvRuntimeOptions().ViewEntry;
                    DeletePageItemsConfigurations(pageEntry, aUserRef);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes the current user's row of the given kind with native SQL, doubling single quotes
        /// in both reference strings. Designer rows are matched by IS_EXPAND_CONFIG = 1 and runtime
        /// rows by ISNULL(IS_EXPAND_CONFIG,0) = 0, so null and 0 both count as runtime, as in
        /// GetCstmzDataset.
        /// </summary>
        private void DeleteCstmzFromDb(AlfaReference objRef, bool bIsCADesigner)
        {
            string sql = $"DELETE FROM {CA_CustomizationManagerDef.CA_CSTMZ_TABLE_NAME} WHERE {CA_CustomizationManagerDef.OBJECT_COL} = '{objRef.ToString().Replace("'", "''")}'" +
                $" AND {CA_CustomizationManagerDef.OWNER_COL} = '{ms.User.Reference.ToString().Replace("'", "''")}'";
            if (bIsCADesigner)
            {
                sql += $" AND IS_EXPAND_CONFIG = 1 ";
            }
            else
            {
                sql += $" AND ISNULL(IS_EXPAND_CONFIG,0) = 0 ";
            }
            ms.ExecuteNativeSqlDirect(sql);
        }

        /// <summary>
        /// Function returns content area and layout string saved in the database for the current user.
        /// </summary>
        public (string, string, AlfaReference) GetCstmzStrings(AlfaReference objRef, bool bFromDesigner)
        {
            // Reads the first matching row only; with no row, content and layout are empty strings
            // and the reference is null.
            AlfaDataSet alfaDs = GetCstmzDataset(objRef, bFromDesigner);
            var cont = GetTextValue(alfaDs, "CONTENT");
            var layout = GetTextValue(alfaDs, "LAYOUT");
            AlfaReference aUserRef = GetUserConfigReference(alfaDs);

            return (cont, layout, aUserRef);
        }

        /// <summary>
        /// Function returns content area content and layout from a dataset that is saved in the object view
        /// </summary>
        public (string, string, AlfaReference) GetCstmzStringsFromObjectView(AlfaObjectView anObjView, bool bFromDesigner)
        {
            // The view's cached dataset is filtered by owner only; bFromDesigner is applied only
            // when the table is queried.
            AlfaDataSet alfaDs = null;

            if (anObjView.ContentAreaCustomizationDataSet != null)
            {
                alfaDs = GetCstmzDatasetFromDataSet(anObjView.ContentAreaCustomizationDataSet);
            }
            else
            {
                var objRef = GetObjectDefReference(anObjView);
                alfaDs = GetCstmzDataset(objRef, bFromDesigner);
            }

            var cont = GetTextValue(alfaDs, "CONTENT");
            var layout = GetTextValue(alfaDs, "LAYOUT");
            AlfaReference aUserRef = GetUserConfigReference(alfaDs);

            return (cont, layout, aUserRef);
        }

        /// <summary>
        /// Function returns the custom content and layout for objRef. If it is empty then it returns
        /// content and layout from the current tool.
        /// </summary>
        /// <param name="anObjView"></param>
        /// <param name="objRef"></param>
        /// <returns></returns>
        public (string, string, AlfaReference) GetCstmzStrings(AlfaObjectView anObjView, AlfaReference objRef, bool bFromDesigner)
        {
            // With a cached dataset on the view, the objRef argument is not used.
            if (anObjView.ContentAreaCustomizationDataSet != null)
            {
                return GetCstmzStringsFromObjectView(anObjView, bFromDesigner);
            }

            else
            {
                // A null or empty objRef falls back to the view's base definition reference.
                if (AlfaReference.IsNullOrEmpty(objRef))
                {
                    objRef = GetObjectDefReference(anObjView);
                }
                return GetCstmzStrings(objRef, bFromDesigner);
            }
        }

        public bool IsCstmzEmpty(AlfaObjectView anObjectView, AlfaReference objRef, CA_CustomizationManagerDef.DefinitionSource deSrc, bool bFromDesigner)
        {
            (var defStr, var layoutStr, _) = GetCstmzStrings(anObjectView, objRef, bFromDesigner);

            // True only when both content and layout are empty; the row reference and deSrc do not
            // affect the result.
            return string.IsNullOrEmpty(defStr) && string.IsNullOrEmpty(layoutStr);
        }

        /// <summary>
        /// Returns the user's layout string. Only when that layout is empty and there is no user
        /// row does it fall back to the view manager's definition of the view; a user row with an
        /// empty layout returns an empty string.
        /// </summary>
        public string GetLayoutString(AlfaObjectView anObjView)
        {
            bool bFromDesigner = anObjView.View?.Application.TestMode == AlfaViewTestMode.CustomizeObjectView;
            var (defStr, layoutStr, aCstmzRef) = GetCstmzStrings(anObjView, null, bFromDesigner);

            //There is no cstm ref or layout 
            if (string.IsNullOrEmpty(layoutStr) && AlfaReference.IsNullOrEmpty(aCstmzRef))
            {
                var userDef = ms.ViewManager.ObjectViews.FindByName(anObjView.Name);
                if (userDef != null)
                {
                    layoutStr = userDef.UserDefinedLayout;
                }
            }

            return layoutStr;
        }

        public string GetLayoutStringForRender(AlfaObjectView anObjView)
        {
            // A null render definition or a null layout gives an empty string.
            return GetObjectDefinitionForRender<ObjectViewBaseDef>(anObjView, anObjView.BaseDef)?.UserDefinedLayout ?? string.Empty;
        }

        public CALayout GetLayoutFromString(string layoutStr)
        {
            return CA_ExpandCustomizationManager.GetLayoutFromString(layoutStr);
        }

        public CALayout GetLayout(AlfaObjectView anObjView)
        {
            string layoutString = GetLayoutString(anObjView);

            CALayout clAll = GetLayoutFromString(layoutString);

            return clAll;
        }

        /// <summary>
        /// Save view definition to the database
        /// </summary>
        /// <param name="objRef"></param>
        /// <param name="defCont"></param>
        public void SaveContentString(AlfaReference objRef, string defCont, AlfaObjectView anObjectView)
        {
            // Writes CONTENT of the user row for objRef inside an in-memory transaction, reusing
            // the row found in the view's cached dataset, else the one found in the table, else a
            // new row.
            bool bFromDesigner = anObjectView.View?.Application.TestMode == AlfaViewTestMode.CustomizeObjectView;

            ms.StartInMemoryTransaction(true);

            // bComplete turns true only after the body finished, so an exception ends the
            // transaction in the finally block with false.
            bool bComplete = false;
            try
            {
                AlfaReference cstmzRef = null;
                //In case we have  a dataset from which we can extract reference we obtain it from there, because when saving and loading
                //we use shared ms so that transaction models work both on designer and preview web sessions
                if (anObjectView != null)
                {
                    if (anObjectView.ContentAreaCustomizationDataSet != null)
                    {
                        AlfaDataSet ds = GetCstmzDatasetFromDataSet(anObjectView.ContentAreaCustomizationDataSet);
                        if (ds?.Count > 0)
                        {
                            cstmzRef = ds[0].Reference;
                        }
                    }
                }

                if (AlfaReference.IsNullOrEmpty(cstmzRef))
                {
                    // The table lookup returns AlfaReference.Empty when there is no row, and
                    // GetCstmzInstanceForUpdate then creates one.
                    cstmzRef = GetCstmzReference(objRef, bFromDesigner);
                }

                AlfaInstance inst = GetCstmzInstanceForUpdate(cstmzRef, objRef, bFromDesigner);

                if (inst != null)
                {
                    inst.PutValue(CA_CustomizationManagerDef.CONTENT_COL, defCont);
                }

                bComplete = true;
            }
            finally
            {
                ms.EndInMemoryTransaction(bComplete, false);
            }
        }

        /// <summary>
        /// Implementation save content string and layout string atomically to the user context area repository
        /// </summary>
        /// <param name="objRef"></param>
        /// <param name="defCont"></param>
        public void SaveContentStringAndLayout(AlfaReference objRef, string defCont, AlfaObjectView anObjectView, string layout)
        {
            // Same flow as SaveContentString, but also writes the layout into the same row, so
            // content and layout change in one transaction.
            bool bFromDesigner = anObjectView.View?.Application.TestMode == AlfaViewTestMode.CustomizeObjectView;

            ms.StartInMemoryTransaction(true);

            bool bComplete = false;
            try
            {
                AlfaReference cstmzRef = null;

                //In case we have  a dataset from which we can extract reference we obtain it from there, because when saving and loading
                //we use shared ms so that transaction models work both on designer and preview web sessions
                if (anObjectView != null)
                {
                    if (anObjectView.ContentAreaCustomizationDataSet != null)
                    {
                        AlfaDataSet ds = GetCstmzDatasetFromDataSet(anObjectView.ContentAreaCustomizationDataSet);
                        if (ds?.Count > 0)
                        {
                            cstmzRef = ds[0].Reference;
                        }
                    }
                }

                if (AlfaReference.IsNullOrEmpty(cstmzRef))
                {
                    cstmzRef = GetCstmzReference(objRef, bFromDesigner);
                }

                AlfaInstance inst = GetCstmzInstanceForUpdate(cstmzRef, objRef, bFromDesigner);

                if (inst != null)
                {
                    inst.PutValue(CA_CustomizationManagerDef.CONTENT_COL, defCont);

                    // An empty layout clears the column instead of storing an empty string, so
                    // readers get an empty layout through GetTextValue either way.
                    if (string.IsNullOrEmpty(layout))
                    {
                        inst.ClearValue(CA_CustomizationManagerDef.LAYOUT_COL);
                    }
                    else
                    {
                        inst.PutValue(CA_CustomizationManagerDef.LAYOUT_COL, layout);
                    }
                }

                bComplete = true;
            }
            finally
            {
                ms.EndInMemoryTransaction(bComplete, false);
            }
        }

        /// <summary>
        /// Function saves layout string json which is created from content area layout model.
        /// </summary>
        public void SaveLayoutString(AlfaObjectView anObjView, string layoutString)
        {
            //Get definition
            SaveLayoutString(anObjView.BaseDef, layoutString, anObjView);
        }

        /// <summary>
        /// The definition's UserDefinedLayout is set before it is serialized, so the JSON in
        /// CONTENT and the LAYOUT column hold the same layout.
        /// </summary>
        public void SaveLayoutString(ObjectViewBaseDef aDef, string layoutString, AlfaObjectView anObjectView)
        {
            aDef.UserDefinedLayout = layoutString;

            //Serialise it to string
            var json = JsonUtils.SerializeObject(aDef, false, true);
            SaveContentStringAndLayout(aDef.Reference, json, anObjectView, layoutString);
        }

        public void SaveLayout(AlfaObjectView anObjView, CALayout layout)
        {
            // A null or empty map becomes an empty string, which SaveContentStringAndLayout turns
            // into a cleared LAYOUT column.
            string newLayoutString = layout != null && layout.Count > 0 ? JsonConvert.SerializeObject(layout, Formatting.Indented) : string.Empty;

            //Save layout string
            SaveLayoutString(anObjView, newLayoutString);
        }

        private ObjectViewBaseDef GetUserObjectViewBaseDef(AlfaObjectView anObjectView)
        {
            // Parses the current user's content for the view's base definition; null means no
            // content or a failed parse.
            return (GetObjectDefinition<ObjectViewBaseDef>(anObjectView, anObjectView.BaseDef, CA_CustomizationManagerDef.DefinitionSource.User)).Item1;
        }

        public bool HasUserCustomization(AlfaObjectView anObjectView)
        {
            // True whenever the user's content parses into a definition, even if the definition is
            // the same as the original.
            return GetUserObjectViewBaseDef(anObjectView) != null ? true : false;
        }

        /// <summary>
        /// Pushes the designer customization of this view into the shared expand configuration and
        /// then removes the user copy. Nothing happens when the view has no object view definition
        /// or no customization row for its reference.
        /// </summary>
        public void SaveExpandChanges(AlfaObjectView anObjectView, AlfaModelSource appMgrMs)
        {
            bool bFromDesigner = anObjectView.View?.Application.TestMode == AlfaViewTestMode.CustomizeObjectView;

            AlfaObjectViewDef expDef = anObjectView.ObjectViewDef;
            if (expDef != null)
            {
                // The version is updated before anything is pushed, so the pushed definition
                // carries the new value.
                expDef.UpdateLastUpdateVersion();
                // The row kind follows bFromDesigner; at runtime the runtime row is read instead
                // of the designer row.
                var (expCont, expLayout, expUserRef) = GetCstmzStrings(anObjectView, expDef.Reference, bFromDesigner);
                //We must have noticed expand change, becouse if no configurations no target is set so nothing done
                if (AlfaReference.IsNullOrEmpty(expUserRef))
                {
                    return;
                }

                //It is crucial that we first asign user defined layout and then save the definition
                expDef.UserDefinedLayout = expLayout;
                // Builds default item configuration entries for the definition before the user
                // source is deleted and the definition is pushed.
                CreateDefaultsForViewEntries(expDef);

                //Finally delete user source
                DeleteCstmzFromDb(anObjectView, ms.User.Reference);

                //Push layout changes
                CA_ExpandCustomizationManager.PushLayoutToExpand(expDef);

                //Push metadata changes 
                CA_ExpandCustomizationManager.PushContentAreaToExpand(appMgrMs, expDef);

                //Delete and instance of user expand config
                CA_ExpandCustomizationManager.DeleteConfigContentAreaUsageInstance(ms, expUserRef);

                // -- Push changes for the mobile clients and CA designers in the main session( checked in event )
                IWidespreadChangesCollection widespreadChanges = ms.ServiceProvider.GetService<IWidespreadChangesCollection>();
                // The change event is queued only when the widespread changes service is
                // registered and a user is present; it carries the web session ID and the pushed
                // definition.
                if (widespreadChanges != null && ms.User != null)
                {
                    WidespreadChangeContentArea contentAreaUpdateEvent =
                        new WidespreadChangeContentArea(ms.WebSessionID, expDef);
                    widespreadChanges.Add(contentAreaUpdateEvent);
                }
            }
        }

        /// <summary>
        /// Function creates default view definition and configuration based on the definition defined in the source code.
        /// </summary>
        private void CreateDefaultsForViewEntries(AlfaObjectViewDef aDef)
        {
            //Save configuration for the entire def
            if (aDef != null)
            {
                // A null definition skips creating defaults.
                var configMgr = new ViewConfigurationTable(ms);
                configMgr.CreateDefaultContentItemsEntries(aDef);
            }
        }

        /// <summary>
        /// Returns the text in the first row of the named column, or an empty string for a null or
        /// empty dataset, a missing value, a value that is not text, or a text value that is not
        /// defined.
        /// </summary>
        private string GetTextValue(AlfaDataSet ds, string aColName)
        {
            string definition = "";

            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                AlfaValue value = ds.GetValue(0, aColName);
                if (value != null)
                {
                    if (value is AlfaTextValue tValue)
                    {
                        if (tValue.Defined())
                        {
                            definition = tValue.Datum;
                        }
                    }
                }
            }
            return definition;
        }

        /// <summary>
        /// Returns REFSTR of the first row; null for a null or empty dataset or when the column is
        /// missing.
        /// </summary>
        private AlfaReference GetUserConfigReference(AlfaDataSet ds)
        {
            AlfaReference rRef = null;
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                if (ds.Columns.Contains("REFSTR"))
                {
                    //Get reference to the definition we got
                    rRef = ds.GetReference(0, "REFSTR");
                }
            }
            return rRef;
        }

        /// <summary>
        /// Returns AlfaReference.Empty rather than null when the user has no row of that kind.
        /// </summary>
        private AlfaReference GetCstmzReference(AlfaObjectView anObjView, bool bDesignCAMode)
        {
            return GetCstmzReference(GetObjectDefReference(anObjView), bDesignCAMode);
        }

        private AlfaReference GetCstmzReference(AlfaReference objRef, bool bDesignCAMode)
        {
            AlfaReference rRef = AlfaReference.Empty;
            AlfaDataSet ds = GetCstmzDataset(objRef, bDesignCAMode);
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                rRef = ds[0].Reference;
            }
            return rRef;
        }

        /// <summary>
        /// Filters the view's dataset to the current user and returns the first row's reference, or
        /// AlfaReference.Empty when no row remains or the filter returns null.
        /// </summary>
        public AlfaReference GetCstmzReferenceFromDataSet(AlfaDataSet ovDs)
        {
            AlfaReference rRef = AlfaReference.Empty;
            AlfaDataSet ds = GetCstmzDatasetFromDataSet(ovDs);
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                rRef = ds[0].Reference;
            }
            return rRef;
        }

        /// <summary>
        /// Takes the row reference from the view's cached dataset when present, otherwise from the
        /// table, and loads or creates the row through the reference overload.
        /// </summary>
        private AlfaInstance GetCstmzInstanceForUpdate(AlfaObjectView anObjView)
        {
            bool bFromDesigner = anObjView.View?.Application.TestMode == AlfaViewTestMode.CustomizeObjectView;
            AlfaReference cstmzRef = null;
            //If we have content area dataset try to get reference from it
            if (anObjView.ContentAreaCustomizationDataSet != null)
            {
                cstmzRef = GetCstmzReferenceFromDataSet(anObjView.ContentAreaCustomizationDataSet);
            }

            //Else get usage from db
            if (AlfaReference.IsNullOrEmpty(cstmzRef))
            {
                return GetCstmzInstanceForUpdate(anObjView.BaseDef, bFromDesigner);
            }

            // The base definition is cast to AlfaObjectDef to read its reference, and that cast
            // throws if the base definition is not one.
            return GetCstmzInstanceForUpdate(cstmzRef, ((AlfaObjectDef)anObjView.BaseDef).Reference, bFromDesigner);
        }

        private AlfaInstance GetCstmzInstanceForUpdate(ObjectViewBaseDef anObjViewDef, bool bFromDesigner)
        {
            //This instance might already exists
            AlfaReference objRef = ((AlfaObjectDef)anObjViewDef).Reference;

            //Search for already existing
            AlfaReference cstmzRef = GetCstmzReference(objRef, bFromDesigner);
            return GetCstmzInstanceForUpdate(cstmzRef, objRef, bFromDesigner);
        }

        /// <summary>
        /// An existing row is loaded for update; otherwise a new row is created with OBJECT and
        /// OWNER set, plus IS_EXPAND_CONFIG = 1 in designer mode only, so runtime rows keep the
        /// flag unset, which the queries and the delete treat as runtime.
        /// </summary>
        private AlfaInstance GetCstmzInstanceForUpdate(AlfaReference cstmzRef, AlfaReference objRef, bool bFromDesigner)
        {
            //Try to get ref first we might have until now update it
            AlfaInstance inst = null;
            if (!AlfaReference.IsNullOrEmpty(cstmzRef))
            {
                inst = ms.GetInstanceForUpdate(cstmzRef);
            }
            else
            {
                AlfaClass userConfigClass = ms.FindClassByName(CA_CustomizationManagerDef.CA_CSTMZ_TABLE_NAME);
                inst = ms.CreateInstance(userConfigClass);
                inst.PutValue(CA_CustomizationManagerDef.OBJECT_COL, objRef);
                inst.PutValue(CA_CustomizationManagerDef.OWNER_COL, ms.User.Reference);
                if (bFromDesigner)
                {
                    inst.PutValue("IS_EXPAND_CONFIG", 1);
                }
            }
            return inst;
        }

        public AlfaReference GetObjectDefReference(AlfaObjectView anObjView) => anObjView.BaseDef.Reference;

        /// <summary>
        /// Starts from the selected tab button's name, or an empty string when there is no tab root
        /// or no selected button, and then cuts it down to the page name.
        /// </summary>
        private string GetSelectedPageName(AlfaObjectView anObjView)
        {
            string currPageName = "";
            if (anObjView.TabRoot != null)
            {
                AlfaButton pageBtn = anObjView.TabRoot.GetSelectedButton();
                if (pageBtn != null)
                {
                    currPageName = GetPageName(pageBtn);
                }
            }

            //In any case is it clone of some other view
            if (anObjView.ObjectViewDef != null)
            {
                // When the AlfaStrArray built from the button name and the definition name plus
                // "_" has more than one item, its second item becomes the page name.
                AlfaStrArray page = new AlfaStrArray(currPageName, anObjView.ObjectViewDef.Name + "_");
                if (page.Count > 1)
                {
                    currPageName = page[1];
                }
            }
            else
            {
                string name = anObjView.Name;
                // Only the part after the first colon is compared. Example: for the view name
                // "Orders:Main" and a selected button "Main", the page name becomes an empty
                // string.
                var pair = anObjView.Name.Split(":");
                if (pair.Length > 1)
                {
                    name = pair[1];
                }

                if (name == currPageName)
                {
                    currPageName = "";
                }
            }

            return currPageName;
        }

        public string GetPageName(AlfaButton aPageBtn)
        {
            return aPageBtn.Name;
        }

        /// <summary>
        /// Updates the tech info for definitions that implement IIxviDexInfo, then writes the JSON
        /// to CONTENT only, leaving LAYOUT as it was.
        /// </summary>
        public void SaveObjectDefinition(AlfaObjectDef aDef, AlfaObjectView anObjectView)
        {
            if (aDef is IIxviDexInfo techInfo)
            {
                techInfo.TechInfo.ChangeTechInfo();
            }
            //Serialise it to string
            var json = JsonUtils.SerializeObject(aDef, false, true);
            SaveContentString(aDef.Reference, json, anObjectView);
        }

        /// <summary>
        /// Same as SaveObjectDefinition, but the layout is written in the same transaction, and an
        /// empty layout clears the column.
        /// </summary>
        public void SaveObjectDefinitionAndLayout(AlfaObjectDef aDef, AlfaObjectView anObjectView, string layout)
        {
            if (aDef is IIxviDexInfo techInfo)
            {
                techInfo.TechInfo.ChangeTechInfo();
            }

            //Serialise it to string
            var json = JsonUtils.SerializeObject(aDef, false, true);
            SaveContentStringAndLayout(aDef.Reference, json, anObjectView, layout);
        }

        /// <summary>
        /// Merges the client's layout for the selected page into the stored layout map. A non-empty
        /// client layout replaces or adds the page key, and an empty or unreadable one removes it.
        /// The definition is saved first and the layout string afterwards, each in its own
        /// transaction.
        /// </summary>
        public void SavePageLayout(AlfaObjectView anObjView, string clientString)
        {
            var strLayout = GetLayoutString(anObjView);

            CALayout clALL = null;

            // An unreadable client string gives null, and it is then handled like an empty layout,
            // which removes the page's key.
            ContPageLayout cpLayout = JsonUtils.DeserializeObject<ContPageLayout>(clientString, false);
            // The existing layout is loaded whenever one is stored.
            // Otherwise the work starts from an empty layout.
            if (!string.IsNullOrEmpty(strLayout))
            {
                clALL = GetLayoutFromString(strLayout);
            }
            if (clALL == null) clALL = new CALayout();

            string currPageName = GetSelectedPageName(anObjView);
            // Example: the map holds "Main" and the client sends an empty list, so "Main" is
            // removed; if the map is then empty, an empty string is saved and the LAYOUT column is
            // cleared.
            if (clALL.ContainsKey(currPageName))
            {
                if (cpLayout == null || cpLayout.Count == 0)
                {
                    clALL.Remove(currPageName);
                }
                else
                {
                    clALL[currPageName] = cpLayout;
                }
            }
            else
            {
                if (cpLayout != null && cpLayout.Count > 0)
                {
                    clALL.Add(currPageName, cpLayout);
                }
            }

            // clALL is never null at this point; the count check alone decides between JSON and an
            // empty string.
            string newLayoutString = clALL != null && clALL.Count > 0 ? JsonConvert.SerializeObject(clALL, Formatting.Indented) : string.Empty;

            //Save definition
            SaveObjectDefinition(anObjView.BaseDef, anObjView);

            //Save layout string
            SaveLayoutString(anObjView, newLayoutString);
        }

        /// <summary>
        /// Removes the selected page's key from the stored layout and saves only when the key
        /// existed; an unreadable layout changes nothing.
        /// </summary>
        public void ClearSelectedPageLayout(AlfaObjectView anObjView)
        {
            string strLayout = GetLayoutString(anObjView);

            CALayout clALL = GetLayoutFromString(strLayout);

            if (clALL != null)
            {
                string currPageName = GetSelectedPageName(anObjView);
                if (clALL.ContainsKey(currPageName))
                {
                    clALL.Remove(currPageName);

                    string newLayoutString = clALL != null && clALL.Count > 0 ? JsonConvert.SerializeObject(clALL, Formatting.Indented) : string.Empty;

                    //Save layout string
                    SaveLayoutString(anObjView, newLayoutString);
                }
            }
        }

        /// <summary>
        /// Removes the view entry attached to the selected tab from the object view definition and
        /// saves CONTENT; unlike DeletePageCstmzFromDb, this does not change the page's layout or
        /// item configurations.
        /// </summary>
        public void DeleteSelectedPage(AlfaObjectView anObjView)
        {
            // DELETE PAGE
            AlfaButton selectedTab = anObjView.GetSelectedTabButton();
            anObjView.ObjectViewDef.Entries.Remove(selectedTab.OvRuntimeOptions().ViewEntry);
            SaveObjectDefinition(anObjView.ObjectViewDef, anObjView);
        }
    }
}
