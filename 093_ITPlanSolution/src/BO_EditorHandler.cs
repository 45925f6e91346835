/*
 * Extends the artifact editor for business objects with an editable grid of their attributes.
 * OnEnterView records the object's class name and picks the selector used by the grid's Reference
 * column; OnGetAttributesDataSet builds the grid once from the object's Attributes relation and
 * caches it in attrDS, so later calls and OnExitView work on the same set the user edits. On
 * confirmed exit, after the base handler and domain validation pass, OnExitView rejects duplicate
 * names and turns each grid row into a created, updated or deleted BusinessDataAttribute linked
 * through Attributes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using QuanoLix;
using ZendeLin;
using AlfaCore;
using ObdaLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class BO_EditorHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// attrDS is null until OnGetAttributesDataSet first builds the grid; OnExitView writes
        /// nothing while it is null or has no columns.
        /// </summary>
        AlfaDataSet attrDS = null;
        string baseClassName = "";
        /// <summary>
        /// classSelector is set by GetClassSelector during OnEnterView and is copied into the
        /// Reference column info when the grid is built.
        /// </summary>
        string classSelector = "";
        //---------------------------------------------------------------------
        public BO_EditorHandler()
        {
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// This method will be called when the view will show object.
        /// </summary>
        /// <param name="aView">Interface of the current view</param>
        //---------------------------------------------------------------------
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                // The base handler runs first; the class name of the base reference then decides
                // which selector GetClassSelector chooses.
                base.OnEnterView(aView);
                baseClassName = Cntx.GetClassName(aView.BaseReference);
                GetClassSelector();
            }
            catch (Exception ex)
            {
                //HandleException
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// This method will be called by presentation framework to get presen
        /// tation data for the page area.
        /// </summary>
        /// <param name="anObject">Presentation object which wants to get 
        /// presentation data</param>
        //---------------------------------------------------------------------
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetAttributesDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Once built, the cached set is returned as it is, so the user's unsaved grid
                // edits survive repeated requests for the area.
                if (attrDS != null)
                {
                    anObject.DataSet = attrDS;
                    anObject.InlineEdit = true;
                    return;
                }
                // Without an instance for the base reference the area gets no data and nothing is
                // cached.
                AlfaInstance inst = Cntx.GetInstance(anObject.BaseReference);
                if (inst == null)
                    return;
                AlfaClass busDescClass = Cntx.FindClassByName("BusinessDataAttribute");
                // Columns start with a fixed list and are extended with each simple, non-static
                // public property of BusinessDataAttribute; a listed name without a matching
                // property gets no column.
                AlfaStrArray colNames = new AlfaStrArray("ColNum,Name,Type,Size,Index,Cardinality,Reference", ',');
                AlfaPropertyArray p = busDescClass.PublicProperties;
                for (int j = 0; j < p.Count; j++)
                    if (p[j].IsSimple() && !p[j].IsStatic)
                        colNames.Adjoin(p[j].Name);
                AlfaRefArray aRefArr = Cntx.GetRefArrayValue(anObject.BaseReference, "Attributes");
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                for (int i = 0; i < colNames.Count; i++)
                {
                    AlfaProperty prop = busDescClass.GetProperty(colNames[i]);
                    if (prop != null)
                        ds.AddColumn(prop.Name, prop.Type, true);
                }
                // When the object has attributes, the empty set is replaced by one loaded for
                // those references with the listed columns; with none, the empty set with its
                // property columns is kept.
                if (aRefArr.Count > 0)
                    ds = Cntx.GetTransactionalDataSet(aRefArr, colNames.ToCommaString(), colNames[0]);
                // Reference values are turned into display images with one lookup over the
                // distinct non-empty references; the images go into a temporary __Reference
                // column, which then takes the place of Reference under the same name.
                AlfaRefArray arr = ds.GetColumnRefArray("Reference");
                arr.RemoveEmpty();
                arr.RemoveDuplications();
                Dictionary<AlfaReference, AlfaRefImage> dict = Cntx.ModelSource.GetRefImages(arr, " ").ToRefDictionary();
                ds.AddColumn("__Reference", AlfaValueType.Reference, false);
                int colIndex = ds.GetColIndex("__Reference");
                if (dict.Count > 0)
                {
                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaReference r = ds.GetReference(i, "Reference");
                        AlfaRefImage rImg;
                        if (dict.TryGetValue(r, out rImg))
                            ds[i][colIndex].Set(rImg);
                    }
                }
                ds.RemoveColumn("Reference");
                ds.RenameColumn("__Reference", "Reference");
                // Ten blank rows are appended as slots for new attributes; OnExitView skips
                // blank-named rows that have no reference, so unused slots create nothing.
                for (int i = 0; i < 10; i++)
                    ds.AddEmptyRow();
                // Type and Cardinality cells get the matching enum sets as their choice range, and
                // Reference cells use type-ahead choice with the selector from GetClassSelector.
                AlfaDataSet attrTypesEnumDS = Cntx.CreateEnumDataSet("BusinessDataAttributeType", true, false);
                AlfaDataSet attrCardinalityEnumDS = Cntx.CreateEnumDataSet("BusinessDataAttributeCardinality", false, false);
                ds.Info = new AlfaDataSetInfo();
                for (int i = 0; i < colNames.Count; i++)
                {
                    AlfaProperty prop = busDescClass.GetProperty(colNames[i]);
                    if (prop != null)
                    {
                        int width = AlfaDataSet.GetDataSetColDefaultWidth(prop);
                        int colIdx = ds.GetColIndex(colNames[i]);
                        AlfaDataSetColInfo info = ds.Info.CreateColInfo(Cntx.GetPropertyCaption(busDescClass, prop, true), colIdx, width, false);
                        switch (colNames[i])
                        {
                            case "Type": info.Range = attrTypesEnumDS; break;
                            case "Cardinality": info.Range = attrCardinalityEnumDS; break;
                            case "Reference":
                                info.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.TypeAhead;
                                info.ObjectSelector = classSelector;
                                info.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.None;
                                break;
                        }                        
                    }
                }
                anObject.DataSet = ds;
                anObject.InlineEdit = true;
                attrDS = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// This method will be called by presentation framework to get data 
        /// object  for the selector control of the view.
        /// </summary>
        /// <param name="anObject">Presentation object which wants the selector</param>
        /// <param name="anInfo">Action information</param>
        //---------------------------------------------------------------------
        [AlfaMethod("EditorHandler", "OnGetSelector")]
        public void OnGetLookAheadSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// This method will be called when the view is exiting.
        /// </summary>
        /// <param name="aView">Interface of the current view</param>
        /// <param name="bRes">The result of the OnCancel()</param>
        //---------------------------------------------------------------------
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // Nothing is saved unless bRes is true and the base handler left no error state.
            if (!bRes)
                return;
            base.OnExitView(aView, bRes);
            if (aView.ErrorState.IsError)
                return;
            try
            {
                ValidateObjectDomain(aView);
                AlfaDataSet ds = attrDS;
                if (ds == null || ds.Columns.Count == 0)
                    return;
                // Blank names are dropped before the duplicate check, so several empty rows do not
                // count as duplicates; two rows with the same name raise the error before any
                // attribute is touched in the loop below.
                AlfaStrArray names = ds.GetColumnStrArray("Name", false);
                for (int i = names.Count - 1; i >= 0; i--)
                    if (names[i].Trim() == "")
                        names.RemoveAt(i);
                if (names.RemoveDuplications())
                    throw new AlfaSolutionException(SolTr.Translate("Attribute name duplication"));
                for (int j = 0; j < ds.Count; j++)
                {
                    // A blank name on an existing attribute removes its relation and deletes the
                    // object, and a blank name without reference is skipped; a named row is
                    // created and related when it has no reference and opened for update
                    // otherwise.
                    AlfaReference aRef = ds[j].Reference;
                    if (ds.GetString(j, "Name").Trim() == "")
                    {
                        if (!aRef.IsEmpty)
                        {
                            Cntx.RemoveRelation(aView.BaseReference, "Attributes", aRef);
                            Cntx.DeleteInstance(aRef);
                        }
                    }
                    else
                    {
                        AlfaInstance aInst = null;
                        if (aRef.IsEmpty)
                        {
                            aInst = Cntx.CreateInstance("BusinessDataAttribute");
                            aRef = aInst.Reference;
                            Cntx.AddRelation(aView.BaseReference, "Attributes", aRef);
                        }
                        else
                            aInst = Cntx.GetInstanceForUpdate(aRef);
                        // Every grid column whose name yields a value on the instance is copied
                        // over; columns with no such value are ignored.
                        for (int i = 0; i < ds.Columns.Count; i++)
                        {
                            string propName = ds.Columns[i];
                            AlfaValue val = aInst.GetValue(propName);
                            if (val != null)
                                val.Set(ds.GetValue(j, propName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        void GetClassSelector()
        {
            // A selector configured in the solution takes precedence; otherwise BusinessObject and
            // the two business data class names get a standard selector, and any other class keeps
            // the value the solution returned.
            classSelector = Cntx.ModelSource.Solution.GetClassSelector(baseClassName);
            if (string.IsNullOrEmpty(classSelector))
            {
                switch (baseClassName)
                {
                    case "BusinessObject":
                        classSelector = "StandardSelector:BO_SelectorDef";
                        break;
                    case "SolutionBusinessData":
                    case "BusinessData":
                        classSelector = "StandardSelector:BD_SelectorDef";
                        break;
                }
            }
        }
        //---------------------------------------------------------------------
    }
}
