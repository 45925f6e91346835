/*
 * Manages which objects of one class and stereotype share a document, from an editor opened on
 * that document. OnEnterView takes the base object and an optional prior share list from the view
 * globals, removes both keys, and seeds newSharedWith from oldSharedWith. OnShareDocument and
 * OnRemoveSharedDocument add the document to, or remove it from, each chosen object's "Documents"
 * value, record or remove the relation, and keep newSharedWith in step. OnGetSqlDataSet then
 * builds the list from newSharedWith and sets up the share button. GetSharedWithObjects merges
 * stored relations with the pending relation changes of the active in-memory transaction.
 */
using System;
using System.Collections.Generic;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class SharedDocuments_EditorHandler : AlfaExecutable
  {
    #region Fields
    private AlfaInstance docInstance = null;
    /// <summary>
    /// oldSharedWith holds the share list as it was on entry, and newSharedWith is the working list
    /// that attach and detach change and the dataset is built from.
    /// </summary>
    private AlfaRefArray oldSharedWith = new AlfaRefArray();
    private AlfaRefArray newSharedWith = new AlfaRefArray();
    private AlfaReference selectedDocument = null;

    private AlfaReference selectedBaseObject = null;
    /// <summary>
    /// Both flags are set in OnEnterView: one decides whether the new base object's row gets an
    /// "(On Creation)" label, the other whether rows are read through the transaction.
    /// </summary>
    private bool bBaseObjectInstanceNew;
    private bool bActivatedFromEditor;
    /// <summary>
    /// Class-and-stereotype name of the base object; every object that is shared or listed must
    /// match it.
    /// </summary>
    private string classAndStereotype = "";
    #endregion Fields

    #region Methods

    /// <summary>
    /// Enables "ShareWithOthers" only when the base object's class key is not excluded and its
    /// class settings define an object selector; it then sets the translated caption and the
    /// selector and adds the button to the customized buttons.
    /// </summary>
    private void AdaptDynamicPOButtons(AlfaPresentationDataSet anObject)
    {
      AlfaButton aSharedWithOthersButton = anObject.FindButtonByName("ShareWithOthers");
      if (aSharedWithOthersButton == null) return;

      AlfaClass aSelClass = Cntx.ModelSource.FindClassById(selectedBaseObject.ClassId);
      if (aSelClass == null) return;

      string aSelSter = Cntx.GetStrValue(selectedBaseObject, "Stereotype");
      AlfaStereotypeArray aStereotypes = aSelClass.Stereotypes;
      AlfaStrArray aConceptionClasses = new AlfaStrArray();

      // The key is "Class:Stereotype" only when the object's stereotype is one the class defines,
      // otherwise it is the plain class name.
      if (aStereotypes == null || aStereotypes.Count == 0 || !aStereotypes.Contains(aSelSter))
        aConceptionClasses.Add(aSelClass.Name);
      else
        aConceptionClasses.Add(aSelClass.Name + ":" + aSelSter);

      aSharedWithOthersButton.Enabled = (aConceptionClasses.Count > 0);
      if (!aSharedWithOthersButton.Enabled) return;

      bool bRes = false;
      for (int j = 0; j < aConceptionClasses.Count; j++)
      {
        if (!Cntx.ModelSource.Solution.IsClassExcluded(aConceptionClasses[j]))
        {
          AlfaClassSettings aRefClassSettings = Cntx.ModelSource.Solution.GetClassSettings(aConceptionClasses[j], false);

          if (aRefClassSettings != null)
          {
            string sSelect = aRefClassSettings.Selector;
            if (!string.IsNullOrEmpty(sSelect))
            {
              bRes = true;
              string caption = string.Format(SolTr.Translate("Share with Other {0}..."), CommonUtil.GetClassTrCaption(Cntx, aConceptionClasses[j]));
              aSharedWithOthersButton.Caption = caption;
              aSharedWithOthersButton.ObjectSelector = sSelect;
            }
          }
        }
      }

      // Without a usable selector the button stays disabled and is not added to the customized
      // buttons.
      if (!bRes)
      {
        aSharedWithOthersButton.Enabled = false;
        return;
      }

      anObject.CustomizedButtons.Add(aSharedWithOthersButton);
      aSharedWithOthersButton.SetId(aSharedWithOthersButton.Id);
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        selectedDocument = aView.BaseReference;
        // The opener passes these values in the globals. The finally block removes both keys
        // whether entry succeeds, returns early or fails, so a later view cannot pick up stale
        // values.
        selectedBaseObject = (AlfaReference)aView.Globals["SharedDocuments_ObjectReference"];
        if ((AlfaReference.IsNullOrEmpty(selectedBaseObject)) || (AlfaReference.IsNullOrEmpty(selectedDocument)))
          return;

        docInstance = Cntx.ModelSource.GetInstance(selectedDocument);
        classAndStereotype = Cntx.GetClassAndStereotypeName(selectedBaseObject);

        oldSharedWith = (AlfaRefArray)aView.Globals["SharedDocuments_SharedReferences"];
        // If the opener supplied no list, it is rebuilt from the stored relations and the pending
        // transaction.
        if (oldSharedWith == null)
          oldSharedWith = GetSharedWithObjects(Cntx.ModelSource, selectedDocument, "Documents", selectedBaseObject.ClassId, classAndStereotype);

        // Elements are copied into the separate newSharedWith array, so later attaches and
        // detaches leave oldSharedWith as it was on entry.
        for (int i = 0; i < oldSharedWith.Count; i++)
        {
          newSharedWith.Add(oldSharedWith[i]);
        }

        bBaseObjectInstanceNew = Cntx.IsInstanceNew(selectedBaseObject);
        // bActivatedFromEditor stays false unless the activator is a presentation object that has
        // a view.
        AlfaPresentationObject aPO = aView.Activator as AlfaPresentationObject;
        if (aPO != null && aPO.View != null)
          bActivatedFromEditor = aPO.View.IsEditor;

      }
      catch (Exception aE)
      {
        aView.ErrorState.Set(aE, AppError.Error);
      }
      finally
      {
        aView.Globals.Remove("SharedDocuments_ObjectReference");
        aView.Globals.Remove("SharedDocuments_SharedReferences");
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnAttachInstance")]
    public void OnShareDocument(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Each selected reference must match the base class and stereotype. The first mismatch
        // throws, so references earlier in the block have already been shared and later ones are
        // not processed.
        for (int i = 0; i < anInfo.RefBlock.Count; i++)
        {
          AlfaReference aRef = anInfo.RefBlock[i];

          string classAndStereotype2 = Cntx.GetClassAndStereotypeName(aRef);
          if (classAndStereotype2 != classAndStereotype)
            throw new Exception(string.Format(SolTr.Translate("Your selection includes objects that have a stereotype that is not {0}. Redefine your selection."), Cntx.GetClassCaption(classAndStereotype)));

          AlfaRefArray aRefs = Cntx.GetRefArrayValue(aRef, "Documents");
          // The document goes into the object's Documents value, which is written back, and a
          // relation is also recorded, which GetSharedWithObjects later finds through the
          // transaction's created relations.
          aRefs.Adjoin(docInstance.Reference);
          Cntx.ModelSource.PutValue(aRef, "Documents", new AlfaRefCValue(aRefs));
          newSharedWith.Adjoin(aRef);
          Cntx.AddRelation(aRef, "Documents", docInstance.Reference);
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    public static AlfaRefArray GetSharedWithObjects(AlfaModelSource ms, AlfaReference aDocRef, string docProperty, int classId, string classAndStereotype)
    {
      AlfaRefArray retArr = null;
      try
      {
        // Finds the objects whose Documents relation points at the document, limited to one class
        // by the reference prefix; with classId 12 the filter is FROMREF LIKE '12-%'. Single
        // quotes are doubled inside the literals.
        string sqlStr = $"SELECT FROMREF FROM RELATIONS WHERE TOREF = '{aDocRef?.ToString().Replace("'", "''")}' AND PROPERTY = '{docProperty?.Replace("'", "''")}' AND FROMREF LIKE '{classId}-%'";

        retArr = ms.GetDataSetSql(sqlStr).GetColumnRefArray("FROMREF");
        if (retArr == null) retArr = new AlfaRefArray();

        // Unsaved changes count too: a created relation adds its source object if it is not
        // already listed, and a deleted relation removes it.
        AlfaMemTransaction activeTrx = ms.GetActiveTransaction();
        if (activeTrx != null)
        {
          AlfaRelationArray createdRels = activeTrx.CreatedRelations;
          AlfaRelationArray deletedRels = activeTrx.DeletedRelations;

          for (int i = 0; i < createdRels.Count; i++)
          {
            AlfaRelation r = createdRels[i];
            if (r.ToRef != aDocRef) continue;
            if (r.FromRef.ClassId != classId) continue;
            if (retArr.Contains(r.FromRef)) continue;

            retArr.Add(r.FromRef);
          }

          for (int i = 0; i < deletedRels.Count; i++)
          {
            AlfaRelation r = deletedRels[i];
            if (r.ToRef != aDocRef) continue;
            if (r.FromRef.ClassId != classId) continue;
            if (!retArr.Contains(r.FromRef)) continue;

            retArr.Remove(r.FromRef);
          }
        }
        // The loop runs backwards so that RemoveAt does not skip the next element. It drops
        // objects of the right class whose stereotype differs.
        for (int i = retArr.Count - 1; i >= 0; i--)
        {
          string conceptionClassName = ms.GetClassAndStereotypeName(retArr[i]);
          if (conceptionClassName != classAndStereotype)
            retArr.RemoveAt(i);
        }
      }
      catch (Exception)
      {
      }

      // Any failure above is swallowed, so callers always get an array, either empty or filled as
      // far as the code got before the failure.
      if (retArr == null)
        retArr = new AlfaRefArray();

      return retArr;
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetSqlDataSet(AlfaPresentationDataSet anObject)
    {
      try
      {
        // The list is filtered again by class and stereotype, so only matching objects are shown.
        AlfaRefArray tmpNewSharedWith = new AlfaRefArray();
        for (int i = 0; i < newSharedWith.Count; i++)
        {
          if (Cntx.GetClassAndStereotypeName(newSharedWith[i]) != classAndStereotype)
            continue;

          tmpNewSharedWith.Add(newSharedWith[i]);
        }

        // With no matching objects the existing dataset is left as it is, and only the button is
        // adapted.
        if (tmpNewSharedWith.Count > 0)
        {
          AlfaClass aClass = Cntx.ModelSource.FindClassById(selectedBaseObject.ClassId);

          string sImageProps = "";
          string sSortProps = "";
          // The columns come from the class settings' image and sort properties; without settings,
          // every global reference-typed property is joined with commas, for example
          // "Owner,Location".
          AlfaClassSettings aClassSettings = Cntx.GetClassSettings(selectedBaseObject);
          if (aClassSettings != null)
          {
            sImageProps = aClassSettings.ImageProperties;
            sSortProps = aClassSettings.SortProperties;
          }
          else
          {
            AlfaPropertyArray aProperties = aClass.GlobalProperties;
            for (int i = 0; i < aProperties.Count; i++)
            {
              if (aProperties[i].Type == AlfaValueType.Reference)
              {
                if (!string.IsNullOrEmpty(sImageProps))
                  sImageProps += ",";

                sImageProps += aProperties[i].Name;
              }
            }
          }

          AlfaDataSet aDataSet = null;
          if (!string.IsNullOrEmpty(sImageProps))
          {
            // When opened from an editor, rows are read through the transactional dataset so
            // unsaved values show; otherwise an AQL IN query on REFSTR is used.
            if (bActivatedFromEditor)
            {
              aDataSet = Cntx.ModelSource.GetTransactionalDataSet(tmpNewSharedWith, sImageProps, sSortProps);
            }
            else
            {
              AlfaSql aSql = new AlfaSql(aClass.Name, sImageProps, sSortProps);
              aSql.Where = AlfaSql.GetAQLStatement_IN("REFSTR", tmpNewSharedWith);
              aDataSet = Cntx.GetDataSet(aSql);
            }

            // For a new base object, the first undefined reference cell in its row gets the
            // reference text plus "(On Creation)". Clearing bNewRow stops any further cell from
            // being changed.
            bool bNewRow = bBaseObjectInstanceNew;
            List<AlfaDataSetRow> aNewRow = null;
            if (bNewRow)
            {
              aNewRow = aDataSet.FindRowsByReference(selectedBaseObject);
            }

            aDataSet.Info = new AlfaDataSetInfo();
            AlfaStrArray aProps = new AlfaStrArray(sImageProps, ",");
            for (int i = 0; i < aProps.Count; i++)
            {
              string propName = aProps[i];
              int colOffset = aDataSet.GetColIndex(propName);
              if (colOffset >= 0)
              {
                aDataSet.Info.CreateColInfo(Tr.TranslateMM(aClass.GetPropertyCaption(propName, true)), colOffset);
                if (bNewRow && aNewRow != null && aNewRow.Count > 0)
                {
                  AlfaDataSetRow aRow = aNewRow[0];
                  if (aRow.Values[colOffset].Type == AlfaValueType.Reference)
                  {
                    if (!aRow.Values[colOffset].Defined())
                    {
                      string strRef = selectedBaseObject + " " + SolTr.Translate("(On Creation)");
                      aRow.Values[colOffset].Set(strRef);
                      bNewRow = false;
                    }
                  }
                }
              }
            }
          }
          else
          {
            // Without display properties there is a single Reference column holding the reference
            // text, and each row's Reference is set so the row maps back to its object.
            aDataSet = new AlfaDataSet();
            aDataSet.AddColumn("Reference", AlfaValueType.Reference, true);
            aDataSet.Info = new AlfaDataSetInfo();
            aDataSet.Info.CreateColInfo(SolTr.Translate("Reference"), aDataSet.GetColIndex("Reference"));
            for (int i = 0; i < tmpNewSharedWith.Count; i++)
            {
              AlfaReference aRef = tmpNewSharedWith[i];
              aDataSet.AddEmptyRow();
              aDataSet.PutValue(i, "Reference", aRef.ToString());
              aDataSet[i].Reference = aRef;
            }
          }
          ((PageableDataSetBasedPO)anObject).DataSet = aDataSet;
        }

        AdaptDynamicPOButtons(anObject);
      }
      catch (Exception ex)
      {
        // Errors here go to the caption bar rather than to the error state.
        anObject.CaptionBarException = ex;
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
    public void OnRemoveSharedDocument(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Reverses OnShareDocument for the one detached reference: value, working list and
        // relation.
        AlfaRefArray aRefs = Cntx.GetRefArrayValue(anInfo.Reference, "Documents");
        aRefs.Remove(docInstance.Reference);
        Cntx.ModelSource.PutValue(anInfo.Reference, "Documents", new AlfaRefCValue(aRefs));
        newSharedWith.Remove(anInfo.Reference);
        Cntx.RemoveRelation(anInfo.Reference, "Documents", docInstance.Reference);
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    /// <summary>
    /// Nothing is done on exit, because every share and removal was already written when it
    /// happened.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
    }
    #endregion Methods
  }
}
