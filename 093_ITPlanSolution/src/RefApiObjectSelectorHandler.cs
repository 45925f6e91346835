/*
 * Lets the user search objects from an external source and turns the chosen rows into linked
 * objects in the model. On view entry, the configuration is read and the selector class and the
 * optional selector context are taken from the selector info. The presentation handler creates the
 * object manager once, with the context's class configuration or with the selector class, and then
 * queries it with the search text. When the view is confirmed, each selected row is found or
 * created in its own transaction and linked. The view's selection is then replaced with the
 * resulting references.
 */
using System;
using System.Data;
using AlfaCore;
using ObdaLix;

using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
	public class RefApiObjectSelectorHandler : AlfaExecutable
	{
        /// <summary>
        /// Created on the first data request and reused afterwards. OnExitView does nothing while
        /// this is still null.
        /// </summary>
        private RefApiObjectManager manager = null;
        private RefApiSelectorContext selContext = null;
        private RefApiObjectConfig config = new RefApiObjectConfig();
        private string selectorClass = "";

        /// <summary>
		/// Initializes instance of class.
		/// </summary>
        public RefApiObjectSelectorHandler()
			: base()
        {
		}

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // config-Datei einlesen (ist ein Singleton)
                config.ReadXml(Cntx);

                // Selektorklasse im RefApiObjectSelector-Controller setzen
                if (aView.SelectorInfo.SelectableClasses.Count > 0)
                {
                    // Only the first selectable class is used, and with no selectable class the
                    // field stays empty.
                    selectorClass = aView.SelectorInfo.SelectableClasses[0];
                }

                if (aView.SelectorInfo.Tag is RefApiSelectorContext)
                {
                    selContext = (aView.SelectorInfo.Tag as RefApiSelectorContext);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetObjects(AlfaPresentationDataSet aPO)
        {
            try
            {
                // Cleared first, so a failed query leaves an empty list rather than the old
                // results.
                aPO.DataSet = null;

                config.CheckServerVarsXml(Cntx);

                // The class configuration and connection are set up only once per handler, so
                // later searches reuse them.
                if (manager == null)
                {
                    manager = new RefApiObjectManager(Cntx);
                    // Klassenkonfiguration und Logbereich in den Manager laden
                    if (selContext != null)
                    {
                        manager.ClassConfig = selContext.ClassConfig;
                    }
                    else
                    {
                        manager.SetCurrentClassConfigByClassName(selectorClass);
                    }
                    manager.InitConnection();
                }

                string s = GetControlValue(aPO.View, "edtSearch");

                bool moreObjectsPossible;
                // The manager reports through moreObjectsPossible whether its result was cut off.
                // That flag picks the caption asking the user to narrow the search.
                AlfaDataSet ds = manager.GetObjects(s, out moreObjectsPossible);

                aPO.MultiSelect = false;
                aPO.DataSet = ds;

                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    aPO.CaptionBarString = SolTr.Translate("No objects have been found in the database.");
                }
                else
                {
                    if (moreObjectsPossible)
                    {
                        aPO.CaptionBarString = string.Format(SolTr.Translate("More than {0} objects have been found in the database. Please redefine your search criteria."), ds.Count);
                    }
                    else
                    {
                        aPO.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found in the database."), ds.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                aPO.CaptionBarException = ex;
            }
        }

        protected string GetControlValue(AlfaView aView, string aCtrlName)
        {
            // A missing control value is treated as an empty search text, and any other value is
            // trimmed.
            string s = aView.GetCntxStrValue(aCtrlName);
            if (s == null)
            {
                return "";
            }
            return s.Trim();
        }

        [AlfaMethod("ViewHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // Nothing is created when the view is closed without confirmation.
            if (!bRes)
                return;

            try
            {
                AlfaRefArray arrRragment = aView.SelectorInfo.Selection;
                if (arrRragment.Count == 0)
                    return;

                AlfaDataSet ds = aView.GetControlDataSet("dsObjects");
                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    return;
                }

                if (manager == null)
                {
                    return;
                }

                AlfaRefArray arrLinkedObjs = new AlfaRefArray();
                for (int i = 0; i < ds.Count; i++)
                {
                    // Only rows whose reference is in the current selection are processed.
                    if (!arrRragment.Contains(ds[i].Reference))
                    {
                        continue;
                    }
                    // die selektierten Objekte "behandeln"
                    AlfaNameValueCollection attrColl = ds.GetNameValueCollectionFromRow(i);

                    // Each selected row gets its own transaction, so one row's result does not
                    // depend on another's.
                    Cntx.StartTransaction();
                    bool bChanged = false;
                    try
                    {
                        // das linkende Objekt holen bzw. erstellen
                        bool created = false;
                        AlfaReference linkingObj = AlfaReference.Empty;
                        AlfaNameObjectCollection objKeys = null;
                        if (selContext != null)
                        {
                            objKeys = selContext.InstanceKeys;
                        }
                        // The selector context's instance keys, if any, are passed on for matching
                        // or creating the object.
                        linkingObj = manager.FindOrCreateObject(attrColl, objKeys, out created);

                        if (!AlfaReference.IsNullOrEmpty(linkingObj))
                        {
                            arrLinkedObjs.Adjoin(linkingObj);

                            // falls das Objekt neu erstellt wurde, ein Logbuch dazu schreiben, sofern das an dieser Stelle überhaupt gewünscht ist.
                            if (created)
                            {
                                // For a newly created object, the manager's SQL (if any) is added
                                // to the active transaction as a precondition with a negative
                                // result type.
                                string logCmd = manager.CreateObjectSql(attrColl, objKeys);
                                if (logCmd != "")
                                {
                                    AlfaMemTransaction tra = Cntx.ModelSource.GetActiveTransaction();
                                    AlfaTACondition tacondition = new AlfaTACondition();
                                    tacondition.Query = logCmd;
                                    tacondition.ResultType = AlfaRuleResultType.Negative;
                                    tra.AddPreCondition(tacondition);
                                }
                            }
                            bChanged = true;
                        }

                        // The navigation link is requested even when no object was found or
                        // created.
                        manager.CreateNavigationLink(linkingObj);
                    }
                    finally
                    {
                        // The transaction is ended in finally, also when an exception is thrown,
                        // and the flag tells it whether anything changed.
                        Cntx.EndTransaction(bChanged);
                    }
                }

                // The selection now holds the local objects instead of the external rows. If none
                // were linked, it ends up empty.
                aView.SelectorInfo.Selection.Set(arrLinkedObjs);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }

        }
    }
}
