/*
 * Runs a multi-row editor over entries of class ALFA_SYS_VOCABULARY, in either review mode or
 * implement mode. OnEnterView builds the grid dataset from view globals. Review mode is chosen
 * when the "ASVO_References_Review" reference array is present and non-empty; otherwise the
 * "ASVO_References_Implement" globals are used. The mode is kept in bImplement and decides which
 * columns get captions and cell infos. OnGetEntries hands that dataset to the presentation object,
 * so it relies on OnEnterView having run first. OnExitView, on OK, walks the rows inside one
 * transaction, compares each edited cell with the stored property and writes only values that
 * differ. It stamps reviewer or implementer and date on rows that changed, and ends the
 * transaction with a flag that is true only if every row got through.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class ASVO_MultiEditorHandler : AlfaExecutable
  {
    #region Members

    /// <summary>
    /// Built by CreateVocabulariesDataSet with one row per selected reference, each row's Reference
    /// set to that reference. OnExitView reads it back by row index, so row order and the column
    /// names used here must stay in step with CreateEmptyDataSet.
    /// </summary>
    private AlfaDataSet     ds;
    /// <summary>
    /// Set by CreateVocabulariesDataSet before CreateEmptyDataSet is called, because the column
    /// layout depends on it; OnExitView uses it again to pick the save branch.
    /// </summary>
    private Boolean         bImplement;

    #endregion

    #region constructor

    public ASVO_MultiEditorHandler()
      : base()
    {
    }

    #endregion

    #region Handler methods

    /// <summary>
    /// Method referenced in the EditorView's 'collEnter' system method.
    /// </summary>
    /// <param name="aView">EditorView that raised the event.</param>
    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        // Throws AlfaSolutionException when the selection globals are missing or empty. The catch
        // turns that into a view error and the caption stays unset.
        this.CreateVocabulariesDataSet(aView);
        // The caption is set only once the dataset holds rows.
        if (this.ds == null || this.ds.Count == 0)
        {
          return;
        }

        if (this.bImplement == true)
        {
          aView.Caption = SolTr.Translate("Multi-Editor to Implement Vocabulary Strings");
        }
        else
        {
          aView.Caption = SolTr.Translate("Multi-Editor to Review Vocabulary Strings");
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    /// <summary>
    /// Method referenced in EditorView's 'collCreatePresentationData' system method.
    /// </summary>
    /// <param name="anObject">The presentation object that receives the dataset.</param>
    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetEntries(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Set the PO's dataset
        anObject.DataSet = this.ds;
      }
      catch (Exception ex)
      {
        // A failure is reported on the presentation object, because no view is passed to this
        // handler.
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    /// <summary>
    /// Method referenced in EditorView's 'collExit' system method. For use in a multi editor where
    /// it is possible to edit several entries at a time.
    /// </summary>
    /// <param name="aView">EditorView that raised the event.</param>
    /// <param name="bRes">True when the dialog's OK button is clicked, False when the dialog's Cancel button is clicked.</param>
    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, Boolean bRes)
    {
      if (!bRes)
        return;

      try
      {
        // ds is still null when OnEnterView failed before building it, and there is then nothing
        // to save.
        if (this.ds == null)
          return;

        // Every row update runs in this one transaction. bSucceeded becomes true only after the
        // loop finishes, so an exception from any row, such as the length check, ends the
        // transaction with false.
        this.Cntx.StartTransaction();
        Boolean bSucceeded = false;

        try
        {
          for (Int32 i = 0; i < this.ds.Count; i++)
          {
            // A reference for which no instance is returned is skipped without an error.
            AlfaInstance instance = this.Cntx.GetInstanceForUpdate(this.ds[i].Reference);
            if (instance != null)
            {
              if (bImplement)
              {
                Boolean bChanged = false;

                // A changed cell that is null or empty clears the property instead of storing an
                // empty string.
                String oldImplementedChange = this.Cntx.GetStrValue(instance.Reference, "IMPLEMENTED_CHANGE");
                String newImplementedChange = ds.GetString(i, "ImplementedChange");
                if (oldImplementedChange != newImplementedChange)
                {
                  bChanged = true;
                  if (!String.IsNullOrEmpty(newImplementedChange))
                  {
                    // Exceeding 600 characters aborts the whole save, not just this row, because
                    // the exception leaves the loop before bSucceeded is set.
                    if (newImplementedChange.Length > 600)
                    {
                      throw new Exception(SolTr.Translate("The implemented change exceeds 600 characters."));
                    }

                    instance.PutValue("IMPLEMENTED_CHANGE", newImplementedChange);
                  }
                  else
                  {
                    instance.ClearValue("IMPLEMENTED_CHANGE", false);
                  }
                }

                String oldImplementationComment = this.Cntx.GetStrValue(instance.Reference, "IMPLEMENTATION_COMMENT");
                // The same variable is reused for the implementation comment, which has no length
                // limit.
                newImplementedChange = ds.GetString(i, "ImplementationComment");
                if (oldImplementationComment != newImplementedChange)
                {
                  bChanged = true;
                  if (!String.IsNullOrEmpty(newImplementedChange))
                  {
                    instance.PutValue("IMPLEMENTATION_COMMENT", newImplementedChange);
                  }
                  else
                  {
                    instance.ClearValue("IMPLEMENTATION_COMMENT", false);
                  }
                }

                // Only rows whose implemented change or implementation comment differ get a new
                // date and implementer. Untouched rows keep their earlier implementer and their
                // automatic-implementation data.
                if (bChanged)
                {
                  instance.PutValue("IMPLEMENTATION_DATE", DateTime.Now);
                  instance.PutValue("IMPLEMENTER", this.Cntx.ModelSource.User.Reference);
                  this.Cntx.ClearValue(instance.Reference, "AUTOMATICALLY_IMPLEMENTED");
                  this.Cntx.ClearValue(instance.Reference, "CHANGESET_ID");
                  this.Cntx.ClearValue(instance.Reference, "WORK_ITEM_ID");
                }
              }
              else
              {
                Boolean bChanged = false;
                String oldProposedChange = this.Cntx.GetStrValue(instance.Reference, "PROPOSED_CHANGE");
                String newProposedChange = ds.GetString(i, "ProposedChange");
                String original = this.Cntx.GetStrValue(instance.Reference, "ORIGINAL");
                Boolean bChangeRequested = false;
                // The grid is prefilled with Original when no proposal exists, so the original
                // text alone does not count as a proposal. Example with Original "Save": old ""
                // and new "Save" gives false, so just confirming does not mark the row. Old
                // "Store" and new "Save" gives true, and the else branch below then clears
                // PROPOSED_CHANGE.
                if (oldProposedChange != newProposedChange && (newProposedChange != original || !String.IsNullOrEmpty(oldProposedChange)))
                {
                  bChanged = true;
                  // A proposal is stored only when it is non-empty and differs from Original. That
                  // is also the only path that sets CHANGE_REQUESTED to true.
                  if (!String.IsNullOrEmpty(newProposedChange) && newProposedChange != original)
                  {
                    if (newProposedChange.Length > 600)
                    {
                      throw new Exception(SolTr.Translate("Proposed change exceeds 600 characters."));
                    }

                    instance.PutValue("PROPOSED_CHANGE", newProposedChange);
                    bChangeRequested = true;
                  }
                  else
                  {
                    instance.ClearValue("PROPOSED_CHANGE", false);
                  }
                }

                // CHANGE_REQUESTED is written only when the proposal itself changed. Comment or
                // flag edits leave it untouched, because bChanged is still false at this point in
                // that case.
                if (bChanged)
                {
                  instance.PutValue("CHANGE_REQUESTED", bChangeRequested);
                }

                String oldReviewComment = this.Cntx.GetStrValue(instance.Reference, "REVIEW_COMMENT");
                newProposedChange = ds.GetString(i, "ReviewComment");
                // A changed review comment alone also counts as a review and triggers the stamp
                // below.
                if (oldReviewComment != newProposedChange)
                {
                  bChanged = true;
                  if (!String.IsNullOrEmpty(newProposedChange))
                  {
                    instance.PutValue("REVIEW_COMMENT", newProposedChange);
                  }
                  else
                  {
                    instance.ClearValue("REVIEW_COMMENT", false);
                  }
                }

                // Each flag is written only when it differs, and each difference counts as a
                // review change.
                Boolean oldRequiresDeveloperReview = this.Cntx.GetBoolValue(instance.Reference, "REQUIRESDEVELOPERREVIEW");
                Boolean oldRequiresReviewDiscussion = this.Cntx.GetBoolValue(instance.Reference, "REQUIRESREVIEWDISCUSSION");
                Boolean newRequiresDeveloperReview = ds.GetBool(i, "RequiresDeveloperReview");
                Boolean newRequiresReviewDiscussion = ds.GetBool(i, "RequiresReviewDiscussion");
                if (oldRequiresDeveloperReview != newRequiresDeveloperReview)
                {
                  instance.PutValue("REQUIRESDEVELOPERREVIEW", newRequiresDeveloperReview);
                  bChanged = true;
                }

                if (oldRequiresReviewDiscussion != newRequiresReviewDiscussion)
                {
                  instance.PutValue("REQUIRESREVIEWDISCUSSION", newRequiresReviewDiscussion);
                  bChanged = true;
                }

                // Reviewer and date are stamped when the proposal, the comment or either flag
                // changed.
                if (bChanged)
                {
                  instance.PutValue("REVIEW_DATE", DateTime.Now);
                  instance.PutValue("REVIEWER", this.Cntx.ModelSource.User.Reference);
                }
              }
            }
          }
          // Reached only when no row threw, so only then does EndTransaction receive true.
          bSucceeded = true;
        }
        finally
        {
          this.Cntx.EndTransaction(bSucceeded);
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }
    #endregion

    #region private methods
    
    /// <summary>
    /// Create the dataset that will be used by the multi editor.
    /// </summary>
    /// <returns>An AlfaDataSet.</returns>
    private AlfaDataSet CreateEmptyDataSet()
    {
      // The class is used here only to look up translated property captions for the column
      // headers.
      AlfaClass objectClass = this.Cntx.ModelSource.FindClassByTechName("ALFA_SYS_VOCABULARY");

      // Create dataset, don't care about some column names/values that are specified as parameters in CreateDataSet.
      AlfaDataSet resultDs = (AlfaDataSet)this.Cntx.CreateDataSet("", "");
      resultDs.IsTree = false;

      // Every column is added in both modes. The column infos further down choose a mode-specific
      // subset, each with a caption, and give the long text columns a width of 50.
      resultDs.AddColumn("Original", AlfaValueType.String, true);
      resultDs.AddColumn("Length", AlfaValueType.Integer, true);
      resultDs.AddColumn("EndsWithBlanks", AlfaValueType.Boolean, true);
      resultDs.AddColumn("Source", AlfaValueType.Reference, true);
      resultDs.AddColumn("CreateDate", AlfaValueType.DateTime, true);
      resultDs.AddColumn("Obsolete", AlfaValueType.Boolean, true);
      resultDs.AddColumn("ObsoleteDate", AlfaValueType.DateTime, true);

      resultDs.AddColumn("Reviewer", AlfaValueType.Reference, true);
      resultDs.AddColumn("ReviewComment", AlfaValueType.String, true);
      resultDs.AddColumn("ReviewDate", AlfaValueType.DateTime, true);

      resultDs.AddColumn("Implementer", AlfaValueType.Reference, true);
      resultDs.AddColumn("ImplementedChange", AlfaValueType.String, true);
      resultDs.AddColumn("ImplementationComment", AlfaValueType.String, true);
      resultDs.AddColumn("ImplementationDate", AlfaValueType.DateTime, true);

      resultDs.AddColumn("ChangeRequested", AlfaValueType.Boolean, true);
      resultDs.AddColumn("RequiresReviewDiscussion", AlfaValueType.Boolean, true);
      resultDs.AddColumn("RequiresDeveloperReview", AlfaValueType.Boolean, true);
      resultDs.AddColumn("ProposedChange", AlfaValueType.String, true);
      resultDs.AddColumn("Replaces", AlfaValueType.Enum, false);
      resultDs.AddColumn("NumberOfOccurrences", AlfaValueType.Reference, true);
      resultDs.AddColumn("Accessibility", AlfaValueType.Reference, true);

      resultDs.Info = new AlfaDataSetInfo();
      resultDs.Info.FixedColCount = 2;
      resultDs.Info.MaxColWidth = 80;
      resultDs.Info.CreateColInfo(Tr.TranslateMM(objectClass.GetPropertyCaption("ORIGINAL", true)), resultDs.GetColIndex("Original"), 50);
      resultDs.Info.CreateColInfo(SolTr.Translate("Trailing Blank"), resultDs.GetColIndex("EndsWithBlanks"));
      resultDs.Info.CreateColInfo(Tr.TranslateMM(objectClass.GetPropertyCaption("SOURCE", true)), resultDs.GetColIndex("Source"));

      // Review mode gets the proposal, the review comment and the two flags. Implement mode gets
      // the implementation text and comment, plus the proposal, review comment and reviewer. This
      // depends on bImplement having been set before the call.
      if (!this.bImplement)
      {
        resultDs.Info.CreateColInfo(Tr.TranslateMM(objectClass.GetPropertyCaption("PROPOSED_CHANGE", true)), resultDs.GetColIndex("ProposedChange"), 50);
        resultDs.Info.CreateColInfo(Tr.TranslateMM(objectClass.GetPropertyCaption("REVIEW_COMMENT", true)), resultDs.GetColIndex("ReviewComment"), 50);
        resultDs.Info.CreateColInfo(Tr.TranslateMM(objectClass.GetPropertyCaption("REQUIRESREVIEWDISCUSSION", true)), resultDs.GetColIndex("RequiresReviewDiscussion"));
        resultDs.Info.CreateColInfo(Tr.TranslateMM(objectClass.GetPropertyCaption("REQUIRESDEVELOPERREVIEW", true)), resultDs.GetColIndex("RequiresDeveloperReview"));
      }
      else
      {
        resultDs.Info.CreateColInfo(Tr.TranslateMM(objectClass.GetPropertyCaption("IMPLEMENTED_CHANGE", true)), resultDs.GetColIndex("ImplementedChange"), 50);
        resultDs.Info.CreateColInfo(Tr.TranslateMM(objectClass.GetPropertyCaption("IMPLEMENTATION_COMMENT", true)), resultDs.GetColIndex("ImplementationComment"), 50);
        resultDs.Info.CreateColInfo(Tr.TranslateMM(objectClass.GetPropertyCaption("PROPOSED_CHANGE", true)), resultDs.GetColIndex("ProposedChange"), 50);
        resultDs.Info.CreateColInfo(Tr.TranslateMM(objectClass.GetPropertyCaption("REVIEW_COMMENT", true)), resultDs.GetColIndex("ReviewComment"), 50);
        resultDs.Info.CreateColInfo(Tr.TranslateMM(objectClass.GetPropertyCaption("REVIEWER", true)), resultDs.GetColIndex("Reviewer"));
      }
      return resultDs;
    }

    /// <summary>
    /// Fill the dataset that will be used by the multi editor with the vocabularies that need to be edited.
    /// </summary>
    /// <param name="aView">The AlfaView.</param>
    private void CreateVocabulariesDataSet(IAlfaView aView)
    {
      AlfaDataSet sourceDs = null;
      AlfaClass vocabularyClass = this.Cntx.ModelSource.FindClassByTechName("ALFA_SYS_VOCABULARY");

      // The review selection takes priority. If it is missing or empty, implement mode is chosen
      // even when the implement global is also absent, which the check below then reports.
      AlfaRefArray tmpGlobal = (AlfaRefArray)aView.Globals["ASVO_References_Review"];
      if (tmpGlobal == null || tmpGlobal.Count == 0)
      {
        tmpGlobal = (AlfaRefArray)aView.Globals["ASVO_References_Implement"];
        bImplement = true;
        // The companion dataset holds the displayed values. Every lookup below finds its row by
        // reference, not by index.
        sourceDs = (AlfaDataSet)aView.Globals["ASVO_References_Implement_DS"];
      }
      else
      {
        bImplement = false;
        sourceDs = (AlfaDataSet)aView.Globals["ASVO_References_Review_DS"];
      }

      if (tmpGlobal == null)
      {
        throw new AlfaSolutionException(SolTr.Translate("The global variable ASVO_References does not exist."));
      }
      else if (tmpGlobal.Count == 0)
      {
        throw new AlfaSolutionException(SolTr.Translate("No entries have been selected."));
      }
      else
      {
        // A fresh dataset replaces any previous one each time the view is entered.
        this.ds = this.CreateEmptyDataSet();
        for (Int32 i = 0; i < tmpGlobal.Count; i++)
        {
          // The row just added is the last one, which is why every PutValue below addresses Count
          // - 1.
          AlfaDataSetRow tmpRow = (AlfaDataSetRow)this.ds.AddEmptyRow();
          tmpRow.Reference = tmpGlobal[i];

          // Original
          String ORIGINAL = "";
          // An undefined Original becomes "", so Length is 0 and EndsWithBlanks is false.
          AlfaValue tmpVal = sourceDs.GetValueByRowRef(tmpGlobal[i], "Original");
          if (tmpVal != null && tmpVal.Defined())
          {
            ORIGINAL = (String)tmpVal.Datum;
          }
          this.ds.PutValue(this.ds.Count - 1, "Original", ORIGINAL);
          this.ds.PutValue(this.ds.Count - 1, "Length", ORIGINAL.Length);

          Boolean bEndsWithBlanks = false;
          // TrimEnd removes any trailing whitespace. For example, "Save " trims to "Save", which
          // differs, so the flag is set.
          if (ORIGINAL.TrimEnd() != ORIGINAL)
          {
            bEndsWithBlanks = true;
          }
          this.ds.PutValue(this.ds.Count - 1, "EndsWithBlanks", bEndsWithBlanks);

          // Other attributes.
          this.ds.PutValue(this.ds.Count - 1, "Accessibility", sourceDs.GetValueByRowRef(tmpGlobal[i], "Accessibility"));
          this.ds.PutValue(this.ds.Count - 1, "Source", sourceDs.GetValueByRowRef(tmpGlobal[i], "Source"));
          this.ds.PutValue(this.ds.Count - 1, "CreateDate", sourceDs.GetValueByRowRef(tmpGlobal[i], "CreateDate"));

          this.ds.PutValue(this.ds.Count - 1, "ReviewDate", sourceDs.GetValueByRowRef(tmpGlobal[i], "ReviewDate"));
          this.ds.PutValue(this.ds.Count - 1, "Implementer", sourceDs.GetValueByRowRef(tmpGlobal[i], "Implementer"));
          this.ds.PutValue(this.ds.Count - 1, "Reviewer", sourceDs.GetValueByRowRef(tmpGlobal[i], "Reviewer"));
          this.ds.PutValue(this.ds.Count - 1, "ImplementationDate", sourceDs.GetValueByRowRef(tmpGlobal[i], "ImplementationDate"));

          this.ds.PutValue(this.ds.Count - 1, "ChangeRequested", sourceDs.GetValueByRowRef(tmpGlobal[i], "ChangeRequested"));
          // In implement mode both flag cells stay empty. They are not saved in that mode.
          if (!bImplement)
          {
            this.ds.PutValue(this.ds.Count - 1, "RequiresDeveloperReview", sourceDs.GetValueByRowRef(tmpGlobal[i], "RequiresDeveloperReview"));
            this.ds.PutValue(this.ds.Count - 1, "RequiresReviewDiscussion", sourceDs.GetValueByRowRef(tmpGlobal[i], "RequiresReviewDiscussion"));
          }

          // Proposed change
          tmpVal = sourceDs.GetValueByRowRef(tmpGlobal[i], "ProposedChange");
          // proposedChange keeps only the stored proposal ("" when undefined) so it can seed the
          // implemented change below. The cell itself falls back to Original in review mode, which
          // is the prefill OnExitView's condition accounts for.
          String proposedChange = "";
          AlfaTextValue tAlfaTextVal = new AlfaTextValue();
          if (tmpVal != null && tmpVal.Defined())
          {
            tAlfaTextVal.Datum = (String)tmpVal.Datum;
            proposedChange = (String)tmpVal.Datum;
          }
          else if (!bImplement)
          {
            tAlfaTextVal.Datum = ORIGINAL;
          }
          this.ds.PutValue(this.ds.Count - 1, "ProposedChange", tAlfaTextVal);

          // ReviewComment
          tmpVal = sourceDs.GetValueByRowRef(tmpGlobal[i], "ReviewComment");
          tAlfaTextVal = new AlfaTextValue();
          if (tmpVal != null && tmpVal.Defined())
          {
            tAlfaTextVal.Datum = (String)tmpVal.Datum;
          }
          this.ds.PutValue(this.ds.Count - 1, "ReviewComment", tAlfaTextVal);

          // Implemented change
          tmpVal = sourceDs.GetValueByRowRef(tmpGlobal[i], "ImplementedChange");
          tAlfaTextVal = new AlfaTextValue();
          if (tmpVal != null && tmpVal.Defined())
          {
            tAlfaTextVal.Datum = (String)tmpVal.Datum;
          }
          else if (bImplement)
          {
            tAlfaTextVal.Datum = proposedChange;
          }
          this.ds.PutValue(this.ds.Count - 1, "ImplementedChange", tAlfaTextVal);

          // Implementation comment
          tmpVal = sourceDs.GetValueByRowRef(tmpGlobal[i], "ImplementationComment");
          tAlfaTextVal = new AlfaTextValue();
          if (tmpVal != null && tmpVal.Defined())
          {
            tAlfaTextVal.Datum = (String)tmpVal.Datum;
          }
          this.ds.PutValue(this.ds.Count - 1, "ImplementationComment", tAlfaTextVal);

          // Review mode creates cell infos for the proposal, the review comment and the three flag
          // columns. Implement mode creates them for the two implementation text columns. These
          // are the cells OnExitView reads back, apart from ChangeRequested.
          if (!bImplement)
          {
            tmpRow.CreateCellInfo(this.ds.GetColIndex("ProposedChange"), false);
            tmpRow.CreateCellInfo(this.ds.GetColIndex("ReviewComment"), false);
            tmpRow.CreateCellInfo(this.ds.GetColIndex("ChangeRequested"), false);
            tmpRow.CreateCellInfo(this.ds.GetColIndex("RequiresReviewDiscussion"), false);
            tmpRow.CreateCellInfo(this.ds.GetColIndex("RequiresDeveloperReview"), false);
          }
          else
          {
            tmpRow.CreateCellInfo(this.ds.GetColIndex("ImplementedChange"), false);
            tmpRow.CreateCellInfo(this.ds.GetColIndex("ImplementationComment"), false);
          }
        }
      }
    }

    #endregion
  }
}
