/*
 * Keeps a view's context in step between its controls, the key/value table cntxValueHash, a
 * context instance and the settings stored by ContextInstanceManager. On the read path,
 * CreateContextInstance handles form and report views that save context. It loads cntxValueHash
 * from bookmark and view settings, merges dashboard values and overlays external, local,
 * UserGlobalData and global filter values, then builds the instance for the view's class. On the
 * write path, UpdateContextInstance and UpdateContextInstanceFromContextHash rebuild a name/value
 * instance and write it back, or save a dirty context instance instead. SavelUserGlobalData
 * persists a UserGlobalData context instance at several points, and UpdateSearchStringHistory
 * records typed edit text in a history table inside an internal transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

using Microsoft.Extensions.Configuration;
using AlfaCore.DataActionRules;
using ContentAreaRepository = AlfaCore.ContentAreaRepository;

namespace PrideRen
{
    /// <summary>
    /// View definition for runtime settings
    /// </summary>
    public partial class AlfaView : AlfaPresentationObject, IAlfaView
    {
        #region public methods
        /// <summary>
        /// Retrieves the previous BaseReference. It is possible to reference the last one in 'Legacy Alfa'
        /// </summary>
        /// <returns></returns>
        public AlfaReference GetPreviousBaseReference()
        {
            // The current baseReference is looked up in the baseReferences stack, and the previous
            // one sits one position below it. For example, with three entries and the current one
            // at index 2, the Reference at index 1 is returned.
            int tLastRef = baseReferences.IndexOf(baseReference);

            // An index of -1 means the current reference is not in the stack at all, which is
            // reported as an empty stack.
            if (tLastRef == -1)
                throw new PrideRenException(Tr.Translate("System Error: No objects in stack"));
            // Index 0 has no earlier entry, so asking for the previous one is an error rather than
            // returning Empty.
            if (tLastRef == 0)
                throw new PrideRenException(Tr.Translate("System Error: End of Stack"));

            return baseReferences[tLastRef - 1].Reference;
        }

        public void SetControlBaseReference(string aControlName, AlfaReference aRef)
        {
            // An unknown control name is ignored silently, with nothing thrown and nothing
            // changed.
            AlfaControl tControl = FindControlByName(aControlName);

            if (tControl != null)
            {
                tControl.BaseReference = aRef;
                // The presentation object is updated as well, so that it does not keep using its
                // old reference. Controls without one only get the control property set.
                if (tControl.PresentationObject != null)
                    tControl.PresentationObject.SetBaseReference(aRef);
            }
        }

        public AlfaReference GetControlBaseReference(string aControlName)
        {
            AlfaControl tControl = FindControlByName(aControlName);

            // A missing control yields AlfaReference.Empty rather than null, so callers test
            // IsEmpty.
            if (tControl == null)
                return AlfaReference.Empty;

            return tControl.BaseReference;
        }

        /// <summary>
        ///  Jira AGIL-301
        /// Returns the Base Reference for the current control.
        /// </summary>
        /// <param name="aControl"></param>
        /// <returns></returns>
        public AlfaReference GetControlBaseReference(AlfaControl aControl)
        {
            // There is no null check, so passing null throws a NullReferenceException here.
            return aControl.BaseReference;
        }

        /// <summary>
        /// Create the ContextInstance from the ContextHash table which caches all ContextVariable Values.
        /// Before creating the Context, variables are replaced with those provided by presentation to allow execution from links in the view
        /// based on the view
        /// </summary>
        public void CreateContextInstance()
        {
            // Every exception below is logged at debug level and swallowed, so a failure part way
            // through leaves cntxValueHash and contextInstance in whatever state they had reached.
            try
            {
                // Only form and report views get a context; every other view type leaves
                // everything unchanged.
                if (viewDef.Type == AlfaViewDef.Types.FormView || viewDef.Type == AlfaViewDef.Types.ReportView)
                {
                    AlfaClass tClass = null;

                    // VIEW CONTEXT VIA AlfaInstance  is Managed via ContextInstanceManager 

                    if (viewDef.SaveContext)
                    {
                        // A UserGlobalData base becomes the context instance before the view
                        // context is read. This matters because both read methods call
                        // IsContextInstanceUserGlobal to decide whether dashboard values are
                        // written into that instance. It happens only outside an active
                        // transaction and only when a base reference exists.
                        if (ms.GetActiveTransaction() == null && !baseReference.IsEmpty)
                        {
                            tClass = ms.FindClassById(baseReference.ClassId);
                            if (tClass != null)
                            {
                                if (tClass.Name.Equals("UserGlobalData"))
                                { contextInstance = GetActualInstance(baseReference); } // UserGlobalData
                            }
                        }

                        // Both branches replace cntxValueHash as a whole. The captured branch
                        // reads bookmark data together with view settings stored without a
                        // configuration name.
                        if (_bUseCapturedContext)
                            ReadViewContextCaptured(); // for bookmarks
                        else
                            ReadViewContext();


                        // The order matters. External and local variables overwrite what was just
                        // read, and CreateUserGlobalData then runs last so its instance and global
                        // filter values win over both.
                        ReplaceExternalVars();

                        // AGIL-10134 Password for smart attachment blocked,
                        // (content and defaults from UGD) -> From VIEW.cntxValueHash put LAST
                        CreateUserGlobalData();
                    }

                    // With no class name, or a class the model source does not know, cntxValueHash
                    // stays filled but the CreateContextInstance overload for a class is never
                    // called.
                    if (viewDef.ClassName == "") return;
                    tClass = ms.FindClassByName(viewDef.ClassName);
                    if (tClass == null) return;
                    CreateContextInstance(tClass);

                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
            }
        }

        /// <summary>
        /// If baseReference class === UserGlobalData load the ContextInstance with the 
        /// corresponding UserGlobalData instance
        /// </summary>
        public void CreateUserGlobalData()
        {
            // All three conditions must hold: a base reference exists, no transaction is active,
            // and the base reference's class is UserGlobalData.
            if (baseReference.IsEmpty || ms.GetActiveTransaction() != null || !IsBaseReferenceUserGlobal())
                return;

            // contextInstance is replaced here; if GetActualInstance returns null the field is
            // left null and no hash values are touched.
            contextInstance = GetActualInstance(baseReference);
            if (contextInstance == null)
                return;

            AlfaControlArray tControls = GetAllControls();

            // For each control bound to a property, the hash key is the control's Name unless its
            // definition gives an SqlParamName. Example: a control named cboRegion with
            // PropertyName Region and SqlParamName :REGION uses the key :REGION.
            for (int i = 0; i < tControls.Count; i++)
            {
                if (String.IsNullOrEmpty(tControls[i].PropertyName))
                    continue;

                AlfaValue tAlfaVal;
                string tCntxValName;

                tAlfaVal = contextInstance.GetValue(tControls[i].PropertyName);
                tCntxValName = tControls[i].Name;

                if (!String.IsNullOrEmpty(tControls[i].ControlDef.SqlParamName))
                    tCntxValName = tControls[i].ControlDef.SqlParamName;

                // An instance value only replaces a key that already exists in the hash; it never
                // adds a new one.
                if (cntxValueHash.ContainsKey(tCntxValName) && tAlfaVal != null)
                    cntxValueHash[tCntxValName] = tAlfaVal;

                // A global filter value for the property is written even when the key is absent,
                // so it both overrides the instance value and can add new keys.
                tAlfaVal = ms.GlobalFilterManager.GetValueFromGlobalFilter(tControls[i].PropertyName ?? "");
                if (tAlfaVal != null)
                    cntxValueHash[tCntxValName] = tAlfaVal;
            }
        }

        /// <summary>
        /// Checks
        ///     1. the baseReference instance i.e. ::ClassId==UserGlobalData (DM-7346)
        ///     and/or
        ///     2. whether ContextInstance is UserGlobalData!
        /// </summary>
        internal bool IsBaseReferenceUserGlobal()
        {
            // The comparison ignores case. An unknown class id makes the ?. yield null, which
            // compares as false.
            return "UserGlobalData".Equals(
                            ms.FindClassById(baseReference.ClassId)?.Name, StringComparison.InvariantCultureIgnoreCase
                            );
        }

        public bool IsContextInstanceUserGlobal()
        {
            // False when no context instance exists; otherwise the instance's class name is
            // compared ignoring case.
            return contextInstance != null &&
                    "UserGlobalData".Equals(contextInstance.Class.Name, StringComparison.InvariantCultureIgnoreCase);
        }


        /// <summary>
        /// Saves the context instance to the Database
        /// </summary>
        public void SavelUserGlobalData()
        {
            // Nothing is saved without a base reference, during an active transaction, or when the
            // context instance is not UserGlobalData.
            if (baseReference.IsEmpty || ms.GetActiveTransaction() != null || !IsContextInstanceUserGlobal())
                return;

            try
            {
                // Every property is flagged as changed so the update writes all values, not only
                // the ones edited since loading.
                for (int i = 0; i < contextInstance.Properties.Count; i++)
                    contextInstance.Properties[i].SetChanged();

                AlfaInstArray tInstances = new AlfaInstArray();
                tInstances.Add(contextInstance);
                // The single instance is written through UpdateInstancesDirect. Any exception is
                // logged at debug level and does not reach the caller.
                this.ms.UpdateInstancesDirect(tInstances, false, true);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
            }
        }

        /// <summary>
        /// This method replaced external variables passed from presentation for resolving variables in Links
        /// </summary>
        public void ReplaceExternalVars()
        {
            // External values are copied unchanged and replace any entry with the same key; keys
            // not yet in the hash are added.
            if (cntxValueHash != null && externalValueHash != null)
            {
                IDictionaryEnumerator tHashEnumerator = externalValueHash.GetEnumerator();
                while (tHashEnumerator.MoveNext())
                {
                    cntxValueHash[tHashEnumerator.Key] = tHashEnumerator.Value;
                }
            }

            // Local variables are stored as AlfaStrValue under the key at the same index. Empty
            // strings are skipped, so they never clear a value already in the hash. localVars must
            // be non-null here, because Count is read before any check.
            if (cntxValueHash != null && localVars.Count != 0)
            {
                for (int i = 0; i < localVars.Count; i++)
                {
                    if (!String.IsNullOrEmpty(localVars[i]))
                        cntxValueHash[localVars.GetKey(i)] = new AlfaStrValue(localVars[i]);
                }
            }
        }

        public BookmarkContext GetContextSettingsForBookmark()
        {
            // The bookmark settings are looked up by the view definition's name.
            return this.ms.ContextInstanceManager.GetViewContextForBookmark(viewDef.Name);
        }
        #endregion

        #region internal methods
        private void ReadViewContextCaptured()
        {
            // Secondary views reuse their own ContextValueHash; other views read stored settings
            // with an empty configuration name. In contrast, ReadViewContext passes ConfigName.
            AlfaHashTable tDashboardInfo = ms.ContextInstanceManager.ReadBookmarkContext(viewDef.Name);
            AlfaHashTable tViewUserContext = IsSecondaryView
                                                ? ContextValueHash
                                                : ms.ContextInstanceManager.ReadViewContext(
                                                        ContentAreaRepository.ViewConfigurationTable.GetEntryName(viewDef),
                                                        ContentAreaRepository.ViewConfigurationTable.GetEntryType(ViewDef),
                                                        ""
                                                        );

            // Dashboard values are merged only when the bookmark holds entries and the context
            // instance is UserGlobalData. In every other case the view context is copied as a
            // whole in the else branch.
            if (tDashboardInfo != null && tDashboardInfo.Count != 0 && IsContextInstanceUserGlobal()) // customized dashboard
            {
                var unmappedControls = new Dictionary<string, AlfaControl>();
                var contextToControlMapping = new Dictionary<string, AlfaControl>();
                var contextHash = new AlfaHashTable();

                // pre-cache controls.
                foreach (var control in TraverseControls())
                {
                    var def = control.ControlDef;

                    var name = def.Name;
                    if (name.HasContent() && !unmappedControls.ContainsKey(name))
                    {
                        unmappedControls.Add(name, control);
                    }

                    var propertyName = def.PropertyName;
                    if (propertyName.HasContent() && !contextToControlMapping.ContainsKey(propertyName)) // contextToControlMapping corresponds to the Name of C# control and SavedName which is the name inside C code  | srv.getobj("ExtraParam")
                    {
                        contextToControlMapping.Add(propertyName, control);
                    }
                }

                var isConfigurationAffected = false;

                foreach (DictionaryEntry tNode in tDashboardInfo)
                {
                    var tCntxValName = (string)tNode.Key;
                    if (!tCntxValName.IsEmptyOrNull())
                    {
                        var tValue = (AlfaValue)tNode.Value;

                        // A bookmark entry is applied only when the UserGlobalData instance
                        // already returns a value for that key. Keys the instance does not know
                        // are dropped, not added.
                        if (tValue != null && contextInstance.GetValue(tCntxValName) != null) // (contextInstance.GetValue(tCntxValName) := UserGlobalData)
                        {
                            contextInstance.PutValue(tCntxValName, tValue);  // DASHBOARD values over UserGlobalData editor values IF exists

                            isConfigurationAffected = true;

                            AlfaControl control;
                            // When a control is bound to the property, the bookmark value is
                            // stored under that control's Name, which is the key the view uses.
                            if (contextToControlMapping.TryGetValue(tCntxValName, out control))
                            {
                                string controlName = control.Name;
                                if (controlName.HasContent())
                                {
                                    contextHash[controlName] = tValue;
                                }
                            }
                        }
                    }
                }

                // The UserGlobalData instance is written once after the loop, and only if at least
                // one bookmark value was applied.
                if (isConfigurationAffected)
                    SavelUserGlobalData();

                foreach (DictionaryEntry tNode in tViewUserContext)
                {
                    var tCntxValName = (string)tNode.Key;
                    // View context values fill in only keys that match a control name and were not
                    // already set from the bookmark, so keys without a control are dropped.
                    if (!tCntxValName.IsEmptyOrNull() && !contextHash.Contains(tCntxValName) && unmappedControls.ContainsKey(tCntxValName))
                    {
                        var tValue = (AlfaValue)tNode.Value;
                        if (tValue != null)
                            contextHash[tCntxValName] = tValue;
                    }
                }

                // Example: a bookmark {Region: North} with control cboRegion bound to Region, and
                // a view context {cboRegion: South, cboYear: 5, tmp: 1}, give {cboRegion: North,
                // cboYear: 5}.
                cntxValueHash = contextHash.GetCopy();
            }
            else
            {
                cntxValueHash = tViewUserContext.GetCopy();
            }
        }

        /// <summary>
        /// <para>This method is used to paint the bases of a Data Workbench or SmartReport without effectively 
        /// executing a complete refresh on the associated dashboard (ALFA-3198) </para>
        /// Only applies for Data Workbenches and SmartReports (with bases parameters)
        /// Even when AGIL-13384 was implemented, this code was reinstated after AGIL-13502 regression in
        /// case of AlfaWeb reports launched from AlfaData with @BASES parameter (Bug #1277885)
        /// </summary>
        /// <param name="aViewHash"></param>
        private void AdaptViewHashForDWBSmartReportBases(AlfaHashTable aViewHash)
        {
            // Only report views owned by an AlfaReport and opened without a configuration name are
            // adapted; all others leave the table untouched.
            if (IsReportView && ViewDef.OwnerTag is AlfaReport)
            {
                bool tUpdateContext = false;
                // Mantis 1277885
                if (String.IsNullOrEmpty(ConfigName))
                {
                    // Without a DataWorkbench object in Globals, both bases keys are removed from
                    // the table.
                    if (Globals["DataWorkbench_Object"] == null)
                    {
                        // Remove DataWorkbench for Alfa Reports. AGIL-13005
                        if (aViewHash.ContainsKey(":BASES") || aViewHash.ContainsKey("@BASES"))
                        {
                            aViewHash.Remove(":BASES");
                            aViewHash.Remove("@BASES");
                            tUpdateContext = true;
                        }
                    }
                    else
                    {
                        // With a DataWorkbench object, each bases value in Globals replaces a
                        // differing or missing table entry. A null global leaves that entry as it
                        // was.
                        object tRepBases = Globals[":BASES"];
                        // AGIL-9945 Scripts can't update :BASES
                        if (tRepBases != null)
                        {
                            if (aViewHash[":BASES"] != null)
                            {
                                if (!tRepBases.Equals(aViewHash[":BASES"]))
                                {
                                    aViewHash[":BASES"] = tRepBases;
                                    tUpdateContext = true;
                                }
                            }
                            else
                            {
                                aViewHash[":BASES"] = tRepBases;
                                tUpdateContext = true;
                            }
                        }
                        // AGIL-9477 DW bases don't match DW bases parameter (when DB changed in DataWorkbench)
                        tRepBases = Globals["@BASES"];
                        if (tRepBases != null)
                        {
                            if (aViewHash["@BASES"] != null)
                            {
                                if (!tRepBases.Equals(aViewHash["@BASES"]))
                                {
                                    aViewHash["@BASES"] = tRepBases;
                                    tUpdateContext = true;
                                }
                            }
                            else
                            {
                                aViewHash["@BASES"] = tRepBases;
                                tUpdateContext = true;
                            }
                        }
                    }

                    // aViewHash is changed in place, so the caller keeps the adapted values. Only
                    // when something changed is it persisted, by pointing cntxValueHash at a copy
                    // for the duration of UpdateContextInstanceFromContextHash.
                    if (tUpdateContext)
                    {
                        AlfaHashTable tCntxValueHash = cntxValueHash;
                        try
                        {
                            cntxValueHash = aViewHash.GetCopy();
                            UpdateContextInstanceFromContextHash();
                        }
                        finally
                        {
                            // The finally restores the previous cntxValueHash even if persisting
                            // throws, so the swap is never visible to later code.
                            cntxValueHash = tCntxValueHash;
                        }
                    }
                }
            }
        }


        private void ReadViewContext()
        {
            AlfaHashTable tDashboardInfo = ms.ContextInstanceManager.ReadBookmarkContext(viewDef.Name);

            // PB-555 Modified ReadViewContext (only applies to #model)
            AlfaHashTable tViewUserContext = IsSecondaryView || IsDataWorkbench
                                                ? ContextValueHash
                                                : ms.ContextInstanceManager.ReadViewContext(
                                                    ContentAreaRepository.ViewConfigurationTable.GetEntryName(viewDef),
                                                    ContentAreaRepository.ViewConfigurationTable.GetEntryType(ViewDef),
                                                    ConfigName);

            ////to cover global filter change in the overview screen--to refresh ws which is on it. AGIL-4458
            tViewUserContext = ReadCurrentGlobalFilterValue(tViewUserContext);

            // The bases adaptation runs before the dashboard merge, so the merge sees the adapted
            // @BASES and :BASES entries.
            AdaptViewHashForDWBSmartReportBases(tViewUserContext);


            #region PB-1334 Apply configutation from dashboard only on withunderlyinginstance control !!!
            // A non-empty bookmark is merged with the view context; otherwise the view context is
            // copied unchanged in the else branch.
            if (tDashboardInfo != null && tDashboardInfo.Count != 0) // customized dashboard useSetting
            {
                // The keys are copied into a list first because the loop below writes to and
                // removes from tDashboardInfo, which cannot be done while enumerating it.
                AlfaStrArray toRemoveKeys = new AlfaStrArray();

                IDictionaryEnumerator tNodes = tDashboardInfo.GetEnumerator();

                while (tNodes.MoveNext())
                {
                    string tCntxValName = (string)tNodes.Key;
                    toRemoveKeys.Add(tCntxValName);
                }
                tNodes = null;

                bool tISConfigurationAffected = false;
                bool tISUserGloBalData = IsContextInstanceUserGlobal();

                Dictionary<string, AlfaValue> tUpdateSQlVal = new Dictionary<string, AlfaValue>();

                for (int i = 0; i < toRemoveKeys.Count; i++)
                {
                    string tCntxValName = toRemoveKeys[i];
                    AlfaControl tControl = FindControlByName(tCntxValName);

                    // Bookmark keys without a matching control are neither changed nor removed, so
                    // they stay in the merged result.
                    if (tControl != null)
                    {
                        // For controls kept in bookmarks, the bookmark value goes into the
                        // UserGlobalData property only if the instance already has a value there.
                        // The value is also queued for the global filter update.
                        if (tControl.ControlDef.SaveInBookmark) // dashboard PB-1334 Users prefer BPA (UGD) over pbl (dashboard !saveBookmark )  only if (tControl.UnderlyingInstance || '@userGlobalData')
                        {
                            AlfaValue tValue = (AlfaValue)tDashboardInfo[tCntxValName];  // (contextInstance.GetValue(tCntxValName) := UserGlobalData)

                            if (tISUserGloBalData && tValue != null && tControl.PropertyName != "")
                            {
                                if (contextInstance.GetValue(tControl.PropertyName) != null)
                                {
                                    contextInstance.PutValue(tControl.PropertyName, tValue);  // DASHBOARD values over BPM values IF exists
                                    tUpdateSQlVal[tControl.PropertyName] = tValue;
                                    tISConfigurationAffected = true;
                                }
                            }
                        }
                        else
                        {
                            // For other controls the view context wins: its value replaces the
                            // bookmark value. When the view context has no value, the key is
                            // removed from the bookmark table.
                            AlfaValue tValue1 = (AlfaValue)tViewUserContext[tCntxValName];

                            if (tValue1 != null)
                            { tDashboardInfo[tCntxValName] = tValue1; }    // ForceFromConfig  // default value change
                            else
                            {
                                tDashboardInfo.Remove(tCntxValName); // VIEW doesn't have the control with cntxValName  -->  Remove from DASHBOARD
                            }
                        }
                    }
                }

                // The UserGlobalData instance is saved once, and the queued property values are
                // passed on to GlobalFilterManager.UpdateInstanceIntoDB.
                if (tISConfigurationAffected)
                {
                    SavelUserGlobalData(); // UGD bookmark

                    // AGIL-7750 PicToEditor 
                    if (tUpdateSQlVal.Count > 0)
                    {
                        //ms.GlobalFilterManager is not for general purpose but for UserGlobalData-FilterContext
                        ms.GlobalFilterManager.UpdateInstanceIntoDB(tUpdateSQlVal); // UGD SQLviews
                    }
                }

                // Rest of dashboard values equal with VIEW and not UGD-->  bookmarkContext  // (isDashboard && !stillUsedbyVIEW) -->  Remove from DASHBOARD
                toRemoveKeys.Clear();
                // A second pass copies every view context value of a control not kept in bookmarks
                // into the bookmark table, adding keys it lacks. The keys are listed first for the
                // same enumeration reason as above.
                tNodes = tViewUserContext.GetEnumerator();
                while (tNodes.MoveNext())
                {
                    string tCntxValName = (string)tNodes.Key;
                    toRemoveKeys.Add(tCntxValName);
                }
                tNodes = null;

                for (int i = 0; i < toRemoveKeys.Count; i++)
                {
                    string tCntxValName = toRemoveKeys[i];
                    AlfaControl tControl = FindControlByName(tCntxValName);
                    if (tControl != null && !tControl.ControlDef.SaveInBookmark)
                    {
                        AlfaValue tValue = (AlfaValue)tViewUserContext[tCntxValName];

                        if (tValue != null)
                        { tDashboardInfo[tCntxValName] = tValue; }    // LeaveRestAlone with Dashboard candy  // default value change
                    }
                }
                // Example: bookmark {cboRegion: North (kept in bookmark), cboYear: 5}, view
                // {cboYear: 7, cboSize: 3} gives {cboRegion: North, cboYear: 7, cboSize: 3}. The
                // merge is then persisted.
                cntxValueHash = tDashboardInfo.GetCopy(); //AGIL-8505-2 cntxValueHash is the DASHBOARD and VIEW contexts merged in PB-1334
                UpdateContextInstanceFromContextHash();
            }
            #endregion
            else // uncustomized dashboard
            {
                // Without bookmark data nothing is persisted here; the view context is copied as
                // it stands.
                cntxValueHash = tViewUserContext.GetCopy();
            }
        }

        /// <summary>
        /// Delete ContextIBnstance as it is no longer needed
        /// </summary>
        public void DeleteContextInstance()
        {
            // Only the reference is dropped; nothing is saved first.
            contextInstance = null;
        }

        /// <summary>
        /// If the view requires saving the context, the context is created from the hash for saving as key/value pairs.
        /// If not the ContextInstance is saved if changed
        /// </summary>
        public void UpdateContextInstanceFromContextHash()
        {
            try
            {
                if (viewDef == null)
                {
                    return;
                }
                // tPropNames and tInstance.Properties grow together, so the name at index i
                // describes Properties[i], in the order the hash enumerates them.
                AlfaStrArray tPropNames = new AlfaStrArray();
                AlfaInstance tInstance = new AlfaInstance();
                IDictionaryEnumerator tNodeEnum = cntxValueHash.GetEnumerator();

                while (tNodeEnum.MoveNext())
                {
                    string tName = (string)tNodeEnum.Key;

                    // Internal reference variables are left out of the saved instance, but
                    // WriteViewContext below still receives the full hash.
                    if (ReportChartViewsSupport.IsRefsContextVarName(tName))
                        continue; // Internal variable, do not transport to the client

                    if (!tPropNames.Contains(tName))    // patch for Scripts23 model and crosstab with external inst
                    {
                        tPropNames.Add(tName);
                        tInstance.Properties.Add((AlfaValue)tNodeEnum.Value);
                    }
                }

                // Views that save context store both the name/value instance and the whole hash
                // under the view's entry name, type and ConfigName.
                if (viewDef.SaveContext)
                {
                    if (tInstance != null)
                        ms.ContextInstanceManager.SaveSettings(tInstance, ContentAreaRepository.ViewConfigurationTable.GetEntryName(viewDef),
                            ContentAreaRepository.ViewConfigurationTable.GetEntryType(ViewDef), tPropNames, ConfigName);
                    ms.ContextInstanceManager.WriteViewContext(cntxValueHash, ContentAreaRepository.ViewConfigurationTable.GetEntryName(viewDef),
                        ContentAreaRepository.ViewConfigurationTable.GetEntryType(ViewDef), ConfigName);
                }
                else
                {
                    // Otherwise, a dirty context instance is saved only if the model source still
                    // holds it in memory, and its dirty flag is then cleared.
                    if (contextInstance != null && contextInstance.IsDirty && ms.FindInstanceInMemory(contextInstance.Reference) != null)
                    {
                        ms.ContextInstanceManager.SaveSettings(ContextInstance);
                        ContextInstance.IsDirty = false;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
            }
        }

        /// <summary>
        /// Updates the given Controls in the search string history (if they are of type edit and have autocmplete enabled)
        /// if it has not already been saved
        /// </summary>
        /// <param name="aControls"></param>
        public void UpdateSearchStringHistory(AlfaControlArray aControls)
        {
            AlfaClass tClass = null;
            bool tTransactionCommitted = false;

            try
            {
                // Nothing is recorded when UseAria is set, when no controls are passed, or when
                // the history class does not exist.
                if (ms.UseAria)
                    return;
                if (aControls.Count == 0)
                    return;

                tClass = ms.FindClassByName("ALFA_SEARCH_STRING_HISTORY");
                if (tClass == null)
                    return;

                AlfaInstArray tInstances = new AlfaInstArray();

                // tClass is non-null only once this point is reached, so the finally ends the
                // transaction only if this call started one.
                ms.DB.StartTransactionInternal();

                for (int i = 0; i < aControls.Count; i++)
                {
                    AlfaControl tControl = aControls[i];

                    // Only Edit controls that belong to a view, have look-ahead typing enabled and
                    // contain text are recorded.
                    if (tControl.View != null && tControl.Type == "Edit" && tControl.ControlDef != null
                        && tControl.ControlDef.EnableLookAheadTyping && !string.IsNullOrEmpty(tControl.Data))
                    {
                        string tContextPropertyName = tControl.PropertyName;

                        // The base class comes from the selector's start class, or else from the
                        // class of the view's base reference. It stays empty when neither exists.
                        string tBaseClass = "";
                        if (tControl.View.SelectorInfo != null)
                        {
                            tBaseClass = tControl.View.SelectorInfo.StartClass;
                        }
                        else if (!tControl.View.BaseReference.IsEmpty)
                        {
                            AlfaClass tBaseReferenceClass = tControl.View.ModelSource.FindClassById(tControl.View.BaseReference.ClassId);
                            if (tBaseReferenceClass != null)
                                tBaseClass = tBaseReferenceClass.Name;
                        }

                        AlfaClass tContextClass = null;
                        if (tControl.View.ContextInstance != null)
                            tContextClass = tControl.View.ContextInstance.Class;

                        // Single quotes are doubled before the text is placed in the SQL literal;
                        // for example, it's becomes it''s. The culture is a number and is inserted
                        // as is.
                        string tDataEscaped = EscapeSearchHistoryLiteral(tControl.Data);

                        string tQuery =
                                $" SELECT 1 AS TOTAL_INSTANCES " +
                                $" FROM {tClass.DBTableName} " +
                                $" WHERE A_USER = '{EscapeSearchHistoryLiteral(ms.User.Reference.ToString())}'" +
                                $" AND CONTROL_ID = '{EscapeSearchHistoryLiteral(tControl.Name)}' " +
                                $" AND VIEW_NAME = '{EscapeSearchHistoryLiteral(tControl.View.Name)}' " +
                                $" AND CULTURE = '{ms.CurrentCulture.LCID}' " +
                                $" AND SEARCH_STRING = '{tDataEscaped}' ";

                        // Each optional column is matched either by value or by IS NULL. A row
                        // recorded without a context property therefore does not match one
                        // recorded with it.
                        if (!string.IsNullOrEmpty(tContextPropertyName))
                        {
                            tQuery += " AND CONTEXT_PROPERTY = '" + EscapeSearchHistoryLiteral(tContextPropertyName) + "' ";
                        }
                        else
                        {
                            tQuery += " AND CONTEXT_PROPERTY IS NULL ";
                        }
                        if (tContextClass != null)
                        {
                            tQuery += " AND CONTEXT_CLASS = '" + EscapeSearchHistoryLiteral(tContextClass.Name) + "' ";
                        }
                        else
                        {
                            tQuery += " AND CONTEXT_CLASS IS NULL ";
                        }
                        if (!string.IsNullOrEmpty(tBaseClass))
                        {
                            tQuery += " AND BASE_CLASS = '" + EscapeSearchHistoryLiteral(tBaseClass) + "' ";
                        }
                        else
                        {
                            tQuery += " AND BASE_CLASS IS NULL ";
                        }

                        // Any returned row means this exact entry is already stored, so the
                        // control is skipped.
                        AlfaDataSet tRecords = ms.GetDataSetSql(tQuery);
                        if (tRecords.Count > 0)
                        {
                            //already saved
                            continue;
                        }

                        // One instance id is reserved per new row. A class that cannot create the
                        // instance raises an error, which the catch below logs as a warning.
                        int tNewId = ms.DB.ReserveInstanceId(tClass.Id, 1);
                        AlfaInstance tNewInstance = tClass.CreateInstance(tNewId);
                        if (tNewInstance == null)
                        {
                            throw new AlfaSystemException(string.Format(Tr.Translate("Cannot create the instance '{0}'."), tClass.Name));
                        }

                        // The raw Data is stored here, since escaping applies only to the query
                        // text. Optional columns are set only when present, matching the IS NULL
                        // tests above.
                        tNewInstance.PutValue("USER", ms.User.Reference);
                        tNewInstance.PutValue("SEARCH_STRING", tControl.Data);
                        tNewInstance.PutValue("CONTROL_ID", tControl.Name);
                        tNewInstance.PutValue("VIEW_NAME", tControl.View.Name);
                        tNewInstance.PutValue("CULTURE", ms.CurrentCulture.LCID);

                        if (!string.IsNullOrEmpty(tContextPropertyName))
                        {
                            tNewInstance.PutValue("CONTEXT_PROPERTY", tContextPropertyName);
                        }
                        if (tContextClass != null)
                        {
                            tNewInstance.PutValue("CONTEXT_CLASS", tContextClass.Name);
                        }
                        if (!string.IsNullOrEmpty(tBaseClass))
                        {
                            tNewInstance.PutValue("BASE_CLASS", tBaseClass);
                        }

                        tInstances.Add(tNewInstance);
                    }
                }

                // All new rows are inserted in one call. EndTransactionInternal receives true only
                // when there were rows to insert, and false otherwise.
                if (tInstances.Count > 0)
                {
                    tTransactionCommitted = true;
                    ms.DB.InsertInstances(tClass, tInstances);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteWarning(LogSubjects.Core, "UpdateSearchStringHistory: " + ex.Message);
            }
            finally
            {
                if (tClass != null)
                    ms.DB.EndTransactionInternal(tTransactionCommitted);
            }
        }

        private static string EscapeSearchHistoryLiteral(string aValue)
        {
            // Null stays null; any other value has each single quote doubled.
            return aValue == null ? null : aValue.Replace("'", "''");
        }

        public void AdaptInstanceValuesWithDWBSmartReportBases(AlfaInstance anInst, AlfaStrArray aPropNames)
        {
            // 'UPDATE BASES' scripting function works for DATAWORKBENCH
            if (Globals["DataWorkbench_Object"] != null)
            {
                // Properties and aPropNames are parallel, so the index found in the names is
                // removed from both to keep them aligned.
                var tIndex = aPropNames.FindIndex(p => p == "@BASES");
                if (tIndex > -1)
                {
                    anInst.Properties.RemoveAt(tIndex);
                    aPropNames.Remove("@BASES");
                }
                tIndex = aPropNames.FindIndex(p => p == ":BASES");
                if (tIndex > -1)
                {
                    anInst.Properties.RemoveAt(tIndex);
                    aPropNames.Remove(":BASES");
                }
                // With a DataWorkbench object, both bases entries are appended at the end with the
                // current Globals values, even when those are null. Example: names [cboRegion,
                // @BASES, tmp] become [cboRegion, tmp, @BASES, :BASES].
                anInst.Properties.Add(Globals["@BASES"]);
                aPropNames.Add("@BASES");
                anInst.Properties.Add(Globals[":BASES"]);
                aPropNames.Add(":BASES");
                return;
            }
            // for SMARTREPORT  AlfaWeb.IsReportView -> intercept for all #Model in (Alfareport.exe)

            if (String.IsNullOrEmpty(ConfigName))  // We don't know if case is 'IsSmartReportModel'
            {
                // Without a DataWorkbench object and with an empty ConfigName, both bases entries
                // are removed. With a configuration name they are kept unchanged.
                var tIndex = aPropNames.FindIndex(p => p == "@BASES");
                if (tIndex > -1)
                {
                    anInst.Properties.RemoveAt(tIndex);
                    aPropNames.Remove("@BASES");
                }
                tIndex = aPropNames.FindIndex(p => p == ":BASES");
                if (tIndex > -1)
                {
                    anInst.Properties.RemoveAt(tIndex);
                    aPropNames.Remove(":BASES");
                }
            }
        }

        /// <summary>
        /// If the view requires saving the context, the context is created from the hash for saving as key/value pairs.
        /// If not the ContextInstance is saved if changed
        /// </summary>
        public void UpdateContextInstance()
        {
            try
            {
                if (viewDef == null)
                    return;

                // The UserGlobalData instance is saved first; SavelUserGlobalData applies its own
                // guards, so this is harmless for other views.
                SavelUserGlobalData();

                AlfaStrArray tPropNames = new AlfaStrArray();
                // The values are collected from the controls, which also refreshes cntxValueHash
                // before it is written below.
                AlfaInstance tInstance = CreateContextInstanceFromView(tPropNames);

                if (viewDef.SaveContext)
                {
                    // The bases entries are adjusted only for views that save context, before the
                    // settings are stored.
                    AdaptInstanceValuesWithDWBSmartReportBases(tInstance, tPropNames);

                    if (tInstance != null)
                        ms.ContextInstanceManager.SaveSettings(tInstance, ContentAreaRepository.ViewConfigurationTable.GetEntryName(viewDef),
                            ContentAreaRepository.ViewConfigurationTable.GetEntryType(ViewDef), tPropNames, ConfigName);
                    ms.ContextInstanceManager.WriteViewContext(cntxValueHash, ContentAreaRepository.ViewConfigurationTable.GetEntryName(viewDef),
                        ContentAreaRepository.ViewConfigurationTable.GetEntryType(ViewDef), ConfigName);
                }
                else
                {
                    // Views that do not save context only save a dirty context instance that is
                    // still held in memory.
                    if (contextInstance != null && contextInstance.IsDirty && ms.FindInstanceInMemory(contextInstance.Reference) != null) //ALFA-683
                    {
                        ms.ContextInstanceManager.SaveSettings(ContextInstance);
                        ContextInstance.IsDirty = false;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
            }
        }

        public AlfaInstance CreateContextInstanceFromView(AlfaStrArray aPropNames)
        {
            // Each control with a context value contributes its Name and value, and that value is
            // also written back into cntxValueHash under the same name.
            AlfaControlArray tControls = GetAllControls();

            AlfaInstance tInstance = new AlfaInstance();
            for (int i = 0; i < tControls.Count; i++)
            {
                AlfaControl tControl = tControls[i];
                AlfaValue tValue = GetContextValue(tControls[i]);
                if (tValue != null)
                {
                    aPropNames.Add(tControl.Name); // Name or SqlParam ??
                    tInstance.Properties.Add(tValue);
                    PutCntxValue(tControl.Name, tValue);
                }
            }

            // Hash keys not produced by a control are appended after the control values, so
            // dynamically added variables are saved too.
            IDictionaryEnumerator tContextEnum = cntxValueHash.GetEnumerator(); // only dynamically added vars. AGIL-1967
            while (tContextEnum.MoveNext())
            {
                string tName = (string)tContextEnum.Key;
                if (!aPropNames.Contains(tName))
                {
                    aPropNames.Add(tName);
                    tInstance.Properties.Add((AlfaValue)tContextEnum.Value);
                }
            }

            // Global parameter filter values are written only after cntxValueHash has been
            // refreshed from the controls.
            WriteGlobalParamterFilterValues();
            return tInstance;
        }

        #endregion
    }

}
