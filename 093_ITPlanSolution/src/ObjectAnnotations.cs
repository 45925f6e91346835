/*
 * Shows the annotation thread of an object as a tree and links new annotations to that object.
 * OnGetData delegates to a lazily created AnnotationManager, whose query selects annotations by
 * their Object relation. OnCreateInstance sets exactly that relation, plus Parent for replies, so
 * new entries appear in the tree.
 */
using System;
using System.Data;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectAnnotations : AlfaExecutable
    {
        private AnnotationManager am;

        public ObjectAnnotations()
        {

        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;

                // DataSet was cleared just before, so if the tree cannot be built the view stays
                // empty. The manager is created once and then reused.
                if (am == null)
                    am = new AnnotationManager(Cntx);
                ((PageableDataSetBasedPO)anObject).DataSet = am.GetAnnotationTree(((AlfaPresentationObject)anObject).BaseReference);
            }
            catch (Exception e)
            {
                ((AlfaPresentationObject)anObject).ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference aParentRef = AlfaReference.Empty;
                // CreateChild makes a reply whose parent is the first selected annotation; with
                // nothing selected, the new annotation is top level.
                if (anInfo.Name == "CreateChild")
                {
                    AlfaRefArray aRefArr = anObject.GetSelection();
                    if (aRefArr.Count > 0)
                        aParentRef = aRefArr[0];
                }

                // Gives the new instance its default release status before its relations are
                // added.
                ArtifactManager.SetDefaultReleaseStatus(Cntx, anInfo.Instance);

                // Instanzen behandeln
                Cntx.AddRelation(anInfo.Reference, "Object", anObject.BaseReference);
                if (!aParentRef.IsEmpty)
                    Cntx.AddRelation(anInfo.Reference, "Parent", aParentRef);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
        }
    }
}
