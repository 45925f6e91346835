/*
 * Replaces a template control with a given number of copies, each filled with a sample list sized
 * by its position. On entering the view, the count comes from the view's globals.
 * PopulatePresentations removes the control named PresentationTemplate from its parent's list and
 * inserts that many clones at the same position. Each clone is tagged with its zero-based index.
 * When a presentation asks for data, GetControlIndex walks up the parents to find that tag, and
 * GenerateSampleDataSet builds index + 1 rows.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class VariableNumberOfPresentations_ViewHandler : AlfaExecutable
    {
        /// <summary>
        /// Tag payload that marks a generated control with its zero-based position.
        /// </summary>
        private class ControlIndex
        {
            internal int index;
        }

        internal const string NumberOfViewsGlobName = "NumberOfViews";

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // A missing or non-integer global gives null and leaves the template as it is.
                int? numberOfViews = aView.Globals[NumberOfViewsGlobName] as int?;
                if (numberOfViews.HasValue)
                {
                    PopulatePresentations((AlfaView)aView, numberOfViews.Value);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        private void PopulatePresentations(AlfaView aView, int aNumberOfControls)
        {
            var presentationTemplate = (AlfaControl)aView.FindControlByName("PresentationTemplate");
            if (presentationTemplate == null)
            {
                return;
            }
            IPresentationObject container = presentationTemplate.Parent;

            // The parent may be a control or the view itself; if it is neither, the template stays
            // in place.
            AlfaControlArray controls =
                container is AlfaControl ? ((AlfaControl)container).Controls :
                (container as AlfaView)?.Controls;
            if (controls == null)
            {
                return;
            }

            int insertIndex = controls.IndexOf(presentationTemplate);
            // The template is removed before the clones go in at its old position, so a count of 0
            // simply removes it.
            controls.RemoveAt(insertIndex);

            AlfaControlDef templateDef = presentationTemplate.ControlDef;
            var control = Enumerable.Range(0, aNumberOfControls)
                .Select(anIndex =>
                {
                    AlfaControlDef newCtrlDef = new AlfaControlDef();
                    newCtrlDef.Set(templateDef);
                    newCtrlDef.TabIndex = anIndex + 1;
                    // Tab order starts at 1, and each id is the container id followed by "_0",
                    // "_1" and so on. Even indices get 400 by 400 and odd ones 600 by 600.
                    return new AlfaControl(aView, newCtrlDef, container.Id + "_" + anIndex.ToString(CultureInfo.InvariantCulture))
                    {
                        Width = anIndex % 2 == 0 ? 400 : 600,
                        Height = anIndex % 2 == 0 ? 400 : 600,
                        Parent = container,
                        Tag = new ControlIndex() { index = anIndex }
                    };
                })
                .ToArray();

            controls.InsertRange(insertIndex, control);
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationDataSet anObject)
        {
            int? controlIndex = GetControlIndex(anObject);
            if (controlIndex.HasValue)
            {
                // The stored index is zero-based, so the first clone gets one row and the third
                // gets three.
                GenerateSampleDataSet(anObject, controlIndex.Value + 1);
            }
        }

        private int? GetControlIndex(AlfaPresentationDataSet anObject)
        {
            // Walking up the parents lets controls nested inside a clone find the clone's tag, and
            // the nearest tag wins.
            for (AlfaControl crtCtrl = anObject.Control; crtCtrl != null; crtCtrl = crtCtrl.Parent as AlfaControl)
            {
                ControlIndex controlInfo = crtCtrl.Tag as ControlIndex;
                if (controlInfo != null)
                {
                    return controlInfo.index;
                }
            }

            return null;
        }

        private void GenerateSampleDataSet(AlfaPresentationDataSet anObject, int anIndex)
        {
            List<string> items = new List<string>(anIndex);
            for (int i = 1; i <= anIndex; i++)
            {
                // The rows read "1-sample", "2-sample" and so on up to anIndex.
                items.Add(i + "-sample");
            }

            AlfaDataSet dataSet = Cntx.CreateStringDataSet(items, false, false, false);
            anObject.DataSet = dataSet;
        }
    }
}
