/*
 * Builds a one-column list of the elements linked to the viewed issue through IssueAssoc. Each
 * entry shows the element's image text followed by its class caption in parentheses. Element
 * references are grouped by class id so that each class is read once, using that class's
 * configured image properties or, when none are set, Name. Classes that cannot be found and empty
 * groups are skipped.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;
using System.Collections;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ISU_Elements_ViewHandler : ArtifactViewHandler
    {
        public ISU_Elements_ViewHandler() : base() { }

        /*****************************************************************************/

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetElements(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaSql lSql = new AlfaSql("IssueAssoc", "AssocType,Element", "");
                lSql.Where = String.Format("Issue = '{0}'", (anObject as PageableDataSetBasedPO).BaseReference);
                AlfaDataSet lAssocOfIssue = Cntx.GetDataSet(lSql);
                // With no associations, the method returns without assigning any data set.
                if (AlfaDataSet.IsNullOrEmpty(lAssocOfIssue))
                    return;

                AlfaDataSet lDs = Cntx.CreateDataSet();
                lDs.AddColumn("Name", AlfaValueType.String, true);
                // The enumerator is built from the original association set, so reusing
                // lAssocOfIssue inside the loop does not change what is iterated.
                IDictionaryEnumerator lEnum = lAssocOfIssue.GetColumnRefArray("Element").CreateHashByClassId().GetEnumerator();
                while (lEnum.MoveNext())
                {
                    int lClassId = (int)lEnum.Key;
                    AlfaClass lClass = Cntx.FindClassById(lClassId);
                    if (lClass == null)
                        continue;
                    AlfaRefArray lObjects = lEnum.Value as AlfaRefArray;
                    if (lObjects == null || lObjects.Count == 0)
                        continue;

                    // An empty or missing ImageProperties setting falls back to Name. The value is
                    // used both for the fields that are read and for the sort.
                    var lClassSettings = Cntx.GetClassSettings(lClass.Name);
                    string lImageProperty = "Name";
                    if (lClassSettings != null && !string.IsNullOrEmpty(lClassSettings.ImageProperties))
                        lImageProperty = lClassSettings.ImageProperties;

                    lAssocOfIssue = Cntx.GetDataSet(lObjects, lImageProperty, lImageProperty);
                    for (int i = 0; i < lAssocOfIssue.Count; i++)
                    {
                        // Each row is keyed by the element's own reference, so selecting a row
                        // points at the element, not the association record.
                        lDs.AddEmptyRow(lAssocOfIssue[i].Reference);
                        AlfaRefImage lClassImage = lAssocOfIssue.GetRefImage(i, lImageProperty, " ");
                        string lCaption = Cntx.GetClassCaption(lClassImage.Reference);
                        // Produces captions such as "Alpha (Server)": the image text, a space,
                        // then the class caption in parentheses.
                        lDs.PutValue(lDs.Count - 1, "Name", lClassImage.Image + " (" + lCaption + ")");
                    }
                }
                lDs.Info = new AlfaDataSetInfo();
                lDs.Info.CreateColInfo(SolTr.Translate("Associated Elements"), lDs.GetColIndex("Name"));
                (anObject as PageableDataSetBasedPO).DataSet = lDs;

            }
            catch (Exception lException)
            {
                anObject.ErrorState.Set(lException, AppError.Error);
            }
        }

        /*****************************************************************************/
    }
}
