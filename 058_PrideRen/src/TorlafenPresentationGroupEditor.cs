/*
 * Edits one model instance at a time inside an in-memory transaction of the model source, and
 * lists the instances to choose from in a data set. StartEdit and CreateNewInstance open the
 * transaction and leave it open on success. EndEdit, DeleteInstance and Dispose end it. Data set
 * creation, instance creation and deletion look up handler methods by type name on the view
 * definition and run them through the view's code executor, with the editor itself as the first
 * argument. Failures are recorded in the error state instead of being thrown to the caller. Two
 * small settings holders follow the editor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public class AlfaPresentationGroupEditor : AlfaPresentationDataSet
    {
        private bool bAllowCreate = false;
        private bool bAllowDelete = false;

        /// <summary>
        /// Set to true only by a successful StartEdit. Set to false by CreateNewInstance, EndEdit
        /// and DeleteInstance.
        /// </summary>
        private bool bResetButtonEnabled = false;

        private AlfaRefArray references = new AlfaRefArray();

        /// <summary>
        /// Reference of the instance being edited, or Empty when there is none. StartEdit and
        /// CreateNewInstance set it, DeleteInstance clears it, and EndEdit leaves it unchanged.
        /// </summary>
        private AlfaReference curEditRef = AlfaReference.Empty;

        public AlfaPresentationGroupEditor(AlfaModelSource aMS, AlfaView aView)
        {
            ms = aMS;
            view = aView;
            objDef = aView.ViewDef;
            // The run-time counter makes each editor's id distinct.
            id = "GroupEditor_" + AlfaRunTimeEnv.GetCounterAsString();
        }

        public override void Init()
        {
            CreateDataSet();
        }

        /// <summary>
        /// The view is disposed first. Then transactions are ended with false as the first argument
        /// until the model source reports none active, so no open transaction outlives the editor.
        /// </summary>
        public override void Dispose()
        {
            view.Dispose();

            AlfaMemTransaction actTransaction = ms.GetActiveTransaction();

            while (actTransaction != null)
            {
                ms.EndInMemoryTransaction(false, false);
                actTransaction = ms.GetActiveTransaction();
            }
        }

        public AlfaRefArray References
        {
            get { return references; }
        }

        public bool IsResetButtonEnabled
        {
            get { return (bResetButtonEnabled); }
            set { bResetButtonEnabled = value; }
        }


        public bool AllowCreate
        {
            get { return bAllowCreate; }
            set { bAllowCreate = value; }
        }


        public bool AllowDelete
        {
            get { return bAllowDelete; }
            set { bAllowDelete = value; }
        }


        public AlfaReference CurrentEditReference
        {
            get { return (curEditRef); }
        }


        /// <summary>
        /// Checks for any active transaction on the model source, not only one started by this
        /// editor.
        /// </summary>
        public bool IsEditorActive
        {
            get
            {
                if (ms.GetActiveTransaction() != null)
                {
                    return (true);
                }

                return (false);
            }
        }


        public override void RescanObject()
        {
        }


        /// <summary>
        /// Base children come first, then the view's children. TraverseChildObjects keeps the same
        /// order.
        /// </summary>
        public override void GetChildObjects(PresentationObjectArray anArray)
        {
            base.GetChildObjects(anArray);
            view.GetChildObjects(anArray);
        }


        public override IEnumerable<IPresentationObject> TraverseChildObjects()
        {
            return base.TraverseChildObjects().Concat(view.TraverseChildObjects());
        }


        /// <summary>
        /// Errors and the view's InstanceChanged flag are reset before the empty check, so an empty
        /// reference still clears them.
        /// </summary>
        public void StartEdit(AlfaReference aRef)
        {
            ClearErrorState();
            view.InstanceChanged = false;

            if (aRef.IsEmpty)
            {
                return;
            }

            // Instance caching stays on only while the instance is fetched; the finally block
            // turns it off again on every path.
            ms.CacheInstancesTmp = true;
            bool bOK = false;

            try
            {
                ms.StartInMemoryTransaction(true);
                AlfaInstanceAccessor accessor = new AlfaInstanceAccessor(ms);

                // A null result records the accessor's error. The return passes through the
                // finally block, which ends the transaction because bOK is still false.
                if (accessor.GetInstanceForEdit(aRef) == null)
                {
                    errorState.SetError(Tr.Translate("Cannot edit the instance: ") + accessor.Error);
                    return;
                }

                curEditRef = aRef;
                view.ResetBaseReference(aRef);
                bResetButtonEnabled = true;
                bOK = true;
            }
            finally
            {
                ms.CacheInstancesTmp = false;

                if (!bOK)
                {
                    ms.EndInMemoryTransaction(false, false);
                }
            }
        }


        /// <summary>
        /// Does nothing without an active transaction. Otherwise bRes is passed as the first
        /// argument when ending the transaction, and the data set is rebuilt.
        /// </summary>
        public void EndEdit(bool bRes)
        {
            if (ms.GetActiveTransaction() == null)
            {
                return;
            }

            ms.EndInMemoryTransaction(bRes, false);
            bResetButtonEnabled = false;

            CreateDataSet();

        }


        public void ClearErrorState()
        {
            view.ErrorState.Clear();
            errorState.Clear();
        }


        /// <summary>
        /// Skipped entirely while BlockEventCalls is set. The selection is saved, the
        /// GE_OnGetDataSet handler runs, and the saved references are selected again in whatever
        /// dataSet exists afterwards.
        /// </summary>
        protected void CreateDataSet()
        {
            if (this.BlockEventCalls)
            {
                return;
            }

            errorState.Clear();
            AlfaRefArray refs = new AlfaRefArray();

            // With no data set yet, the saved selection stays an empty array.
            if ( dataSet != null )
            {
                refs = dataSet.Selection;
            }

            try
            {
                AlfaMethod method = ((AlfaPresentationDef)view.ViewDef).Methods.FindByType("GE_OnGetDataSet");

                if (method != null && view.CodeHandler != null)
                {
                    object[] args = new object[] { this };

                    view.CodeHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, args);
                }
            }
            catch (Exception e)
            {
                // A failing handler is recorded, but the selection and column setup below still
                // run on the existing data set.
                errorState.Set(e, AppError.Error);
            }

            if (dataSet != null)
            {
                dataSet.ClearSelect();
                dataSet.Select(refs, true);

                if (dataSet.Info != null)
                {
                    // Fixed columns are dropped when they would not leave any other end column.
                    // For example, 3 end columns with FixedColCount 3 gives 0.
                    if (dataSet.Info.GetEndColumns().Count <= dataSet.Info.FixedColCount)
                    {
                        dataSet.Info.FixedColCount = 0;
                    }

                    Font defFont = ms.GuiScheme.DSFont.CreateFont();

                    for (int pos = 0; pos < dataSet.Info.Columns.Count; pos++)
                    {
                        // pos % 2 passes 0, 1, 0, 1 … across the columns, alternating between two
                        // sets of default attributes.
                        SetColInfoDefaultAttributes(dataSet.Info.Columns[pos], defFont, pos % 2);
                    }

                    dataSet.CheckDataSetColWidth();
                }
            }
        }


        /// <summary>
        /// Needs the GE_OnCreateInstance handler and a code handler. Without them it only records
        /// an error and opens no transaction.
        /// </summary>
        public void CreateNewInstance()
        {
            if (this.BlockEventCalls)
            {
                return;
            }

            ClearErrorState();

            AlfaMethod method = ((AlfaPresentationDef)view.ViewDef).Methods.FindByType("GE_OnCreateInstance");

            if ( method == null || view.CodeHandler == null )
            {
                errorState.SetError(Tr.Translate("Cannot create the object."));
                return;    
            }

            bool bOK = false;
            // The transaction is opened outside the try, and the finally block ends it whenever
            // creation did not finish.
            ms.StartInMemoryTransaction(true);

            try
            {
                AlfaActionInfo info = new AlfaActionInfo("CreateNewInstance", ButtonOperation.Create);

                object[] args = new object[] { this, info };
                view.CodeHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, args);

                AlfaInstance instance = info.Instance;

                // The handler must put the new instance into info.Instance. A null here is thrown,
                // caught below and recorded, and the transaction is then ended.
                if ( instance == null )
                {
                    throw new PrideRenException(Tr.Translate("Cannot create the object."));
                }

                curEditRef = instance.Reference;

                view.ResetBaseReference(curEditRef);
                bResetButtonEnabled = false;
                bOK = true;

            }
            catch (Exception e)
            {
                errorState.Set(e, AppError.Error);
            }
            finally
            {
                if (!bOK)
                {
                    ms.EndInMemoryTransaction(false, false);
                }
            }
        }


        /// <summary>
        /// The reset button is disabled even when the method returns early.
        /// </summary>
        public void DeleteInstance()
        {
            bResetButtonEnabled = false;

            if (curEditRef.IsEmpty)
            {
                return;
            }

            if (this.BlockEventCalls)
            {
                return;
            }

            ClearErrorState();

            try
            {
                AlfaMethod method = ((AlfaPresentationDef)view.ViewDef).Methods.FindByType("GE_OnDeleteInstance");

                // Without a delete handler, the instance is deleted directly through the model
                // source.
                if (method == null || view.CodeHandler == null)
                {
                    ms.DeleteInstance(curEditRef);
                }
                else
                {
                    AlfaActionInfo info = new AlfaActionInfo("DeleteInstance", ButtonOperation.Delete);
                    info.Reference = curEditRef;

                    object[] args = new object[] { this, info };
                    view.CodeHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, args);
                }

                // Ends the active transaction with true, the transaction opened by StartEdit or
                // CreateNewInstance. If an exception occurs before this, it is recorded, and the
                // current reference and the transaction stay as they were.
                ms.EndInMemoryTransaction(true, false);
                curEditRef = AlfaReference.Empty;

                view.ResetBaseReference(curEditRef);
                CreateDataSet();
            }
            catch (Exception e)
            {
                errorState.Set(e, AppError.Error);
            }
        }


        /// <summary>
        /// True only if data cultures exist, the instance's class is found, that class enables
        /// instance translation, and at least one view control's property is translatable in it.
        /// The loop stops at the first such control.
        /// </summary>
        public bool HasValueTranslations
        {
            get
            {
                if (curEditRef.IsEmpty)
                {
                    return false;
                }

                bool bRes = false;
                if (ms.MultiCultureManager.DataCultures.Count > 0)
                {
                    AlfaClass instClass = ms.FindClassById(curEditRef.ClassId);

                    if (instClass != null)
                    {
                        AlfaControlArray controlArray = view.GetAllControls();
                        for (int i = 0; i < controlArray.Count; i++)
                        {
                            AlfaControl ctrl = controlArray[i];
                            bRes = instClass.EnableInstanceTranslation && instClass.IsPropertyTranslatable(ctrl.PropertyName);

                            if (bRes)
                            {
                                break;
                            }
                        }
                    }
                }

                return bRes;
            }
        }
    }

    /// <summary>
    /// Class containing settings for the HTML preview.
    /// </summary>
    public class AlfaPOHtmlSettings
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public AlfaPOHtmlSettings() { }
        private string name = "";
        /// <summary>
        /// Currently selected item.
        /// </summary>
        private AlfaRefArray selection = new AlfaRefArray();

        public string Name { get { return (name); } set { name = value; } }

        /// <summary>
        /// Seleced item
        /// </summary>
        public AlfaRefArray Selection { get { return(selection); } }
    }

    /// <summary>
    /// Holds a selected item name and a zoom factor. The hash key comes from
    /// AlfaPresentationObject.CreateHashKey with the prefix "PO".
    /// </summary>
    public class POWebSettings
    {
        public POWebSettings() { }

        public static string CreateHashKey(AlfaPresentationObject aPO)
        {
            return AlfaPresentationObject.CreateHashKey(aPO, "PO");
        }

        private string selectedItem = "";
        /// <summary>
        /// Starts at 1.0 until a caller sets another value.
        /// </summary>
        private float zoomFactor = 1.0f;
        
        public string SelectedItem
        {
            get { return selectedItem; }
            set { selectedItem = value; }
        }

        public float ZoomFactor
        {
            get { return zoomFactor; }
            set { zoomFactor = value; }
        }
    }
}
