/*
 * Fills the pick lists of a diagram editor: which diagram definition to use, which template files
 * to offer and which image output format to produce. OnEnterView must run first, because it loads
 * the shared visioDef and caches the object's stored DEFNAME in diagramDefName. Both later list
 * handlers read visioDef, and the definition list also reads diagramDefName and may set it. Every
 * handler reports exceptions through the view's error state instead of throwing. The definition
 * and template lists are disabled once the object is no longer new; the output format list is not
 * disabled here.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// EditorHandler class VISIOD_EditorHandler 
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class VISIOD_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Name of the chosen diagram definition; when it is empty, OnGetDiagramDefs defaults it to
        /// the first definition of the master object's class.
        /// </summary>
        protected string diagramDefName = "";
        protected AlfaDiagramDescription diagramDef;
        /// <summary>
        /// Loaded in OnEnterView; a handler that runs before it, or after it failed, hits a null
        /// reference, and its catch block reports that.
        /// </summary>
        protected VisioDiagramSupportDef visioDef;
        public VISIOD_EditorHandler()
            : base()
        {
        }

        #region Event Handlers
        /// <summary>
        /// [EditorHandler] OnEnterView event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                visioDef = VisioDiagramSupportDef.GetDef(Cntx);
                // Keeps the stored definition name so the list handler can select it, or choose a
                // default when it is empty.
                diagramDefName = Cntx.GetStrValue(aView.BaseReference, "DEFNAME");
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// [EditorHandler] OnGetControlData event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        /// <param name="aCtrl"> - control property is being inspected</param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetDiagramDefs(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The candidate definitions depend on the class of the object referenced by
                // MASTEROBJECT, not on the class of the edited object itself.
                AlfaReference masterRef = Cntx.GetRefValue(aView.BaseReference, "MASTEROBJECT");
                string masterClassName = Cntx.GetClassName(masterRef);

                AlfaDiagramDescriptionArray diagramDefs = visioDef.GetClassDiagramDefs(masterClassName);

                // Stays true unless a stored name is found neither among the class's definitions
                // nor among all definitions.
                bool bDefFound = true;
                if (diagramDefName != "")
                {
                    // A stored name outside the class list is looked up globally and appended, so
                    // a definition chosen earlier still appears even when it is not one of the
                    // master class's definitions.
                    AlfaDiagramDescription diagramDef = diagramDefs.FindByName(diagramDefName);
                    if (diagramDef == null)
                    {
                        diagramDef = visioDef.GetDiagramDef(diagramDefName);
                        if (diagramDef != null)
                        {
                            diagramDefs.Add(diagramDef);
                        }
                        else
                            bDefFound = false;
                    }
                }
                else if (diagramDefs.Count > 0)
                {
                    // With no stored name, the first definition becomes the default and is written
                    // back to DEFNAME, so later reads of DEFNAME, as in OnGetTemplates, see the
                    // same choice; with an empty class list the name stays empty.
                    AlfaDiagramDescription diagramDef = diagramDefs[0];
                    diagramDefName = diagramDef.Name;
                    Cntx.PutValue(aView.BaseReference, "DEFNAME", diagramDefName);
                }

                // One String column holds each definition's name as the row value, while the text
                // shown is the translated caption.
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.AddColumn("Name", AlfaValueType.String, false);
                for (int i = 0; i < diagramDefs.Count; i++)
                {
                    AlfaDiagramDescription adfdef = diagramDefs[i];
                    AlfaDataSetRow tRow = ds.AddRow(adfdef.Name);
                    tRow[0].TranslatedDatum = Tr.TranslateMM(adfdef.Caption);
                }
                // An unknown stored name still gets a row, without a translated caption, so the
                // current value stays visible and selectable. Example: class definitions B and A
                // with stored name C found nowhere give rows A, B, C after sorting.
                if (!bDefFound && diagramDefName != "")
                {
                    AlfaDataSetRow tRow = ds.AddRow(diagramDefName);
                }
                // Sorting happens before the selection, so the selected row is located in the
                // final order.
                ds.SortByColumn("Name");
                aCtrl.DataSet = ds;
                ds.Select(diagramDefName, true);
                // The definition can only be picked while the object is new; afterwards the list
                // is shown but disabled.
                if (!Cntx.IsInstanceNew(aView.BaseReference))
                {
                    aCtrl.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// [EditorHandler] OnGetControlData event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        /// <param name="aCtrl"> - control property is being inspected</param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetTemplates(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // A template stored on the object is listed first, so the current value is offered
                // even if the definition does not name it.
                string templateFile = Cntx.GetStrValue(aView.BaseReference, "DEFTEMPLATE");

                AlfaStrArray ResTemplates = new AlfaStrArray();
                if (templateFile != "")
                {
                    ResTemplates.Add(templateFile);
                }

                // Reads DEFNAME from the object rather than from the cached field, so it reflects
                // a default written back by OnGetDiagramDefs.
                string diagramDefName = Cntx.GetStrValue(aView.BaseReference, "DEFNAME");
                AlfaDiagramDescription diagramDef = visioDef.GetDiagramDef(diagramDefName);
                if (diagramDef != null)
                {
                    // The definition's Templates value is a comma-separated list; example: a
                    // stored x.vst with Templates "a.vst,b.vst" gives x.vst followed by a.vst and
                    // b.vst, as combined by Adjoin.
                    AlfaStrArray tempalteArr = new AlfaStrArray(diagramDef.Templates, ',');
                    ResTemplates.Adjoin(tempalteArr);
                }

                AlfaDataSet ds = Cntx.CreateStringDataSet(ResTemplates, true, true, false);
                ds.Select(templateFile, true);
                aCtrl.DataSet = ds;
                // The same lock as the definition list: templates are fixed once the object
                // exists.
                if (!Cntx.IsInstanceNew(aView.BaseReference))
                {
                    aCtrl.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// [EditorHandler] OnGetControlData event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        /// <param name="aCtrl"> - control property is being inspected</param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetOutputFormats(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Parallel arrays of the codes stored in OUTPUTFORMAT and their translated labels;
                // each pair of Add calls must stay at the same index, because the labels are
                // applied by position.
                AlfaStrArray stringRaw = new AlfaStrArray();
                AlfaStrArray translatedTexts = new AlfaStrArray();

                stringRaw.Add("PNG");
                translatedTexts.Add(SolTr.Translate("PNG (Portable Network Graphics)"));
                stringRaw.Add("JPG");
                translatedTexts.Add(SolTr.Translate("JPG (JPEG File Interchange Format)"));
                stringRaw.Add("SVG");
                translatedTexts.Add(SolTr.Translate("SVG (Scalable Vector Graphics)"));
                stringRaw.Add("GIF");
                translatedTexts.Add(SolTr.Translate("GIF (Graphics Interchange Format)"));
                stringRaw.Add("VML");
                translatedTexts.Add(SolTr.Translate("VML (Vector Markup Language)"));

                string propValue = Cntx.GetStrValue(aView.BaseReference, "OUTPUTFORMAT");

                AlfaDataSet ds = Cntx.CreateStringDataSet(stringRaw, false, false, false);
                // The labels are applied while the rows are still in Add order, which is the order
                // translatedTexts expects.
                CommonUtil.TranslateStringDataSet(ds, translatedTexts);
                ds.Sort();

                // The row is inserted at index 0 after sorting, so it stays at the top of the
                // list.
                ds.InsertRow(0);
                ds.Select(propValue, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// [EditorHandler] OnExitView event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        /// <param name="bRes"> operation result</param>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
        }

        #endregion Event Handlers
    }

}
