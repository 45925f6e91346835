/*
 * Menu handlers of the developer main form for meta-model maintenance, translation management,
 * diagnostics and test tools. Most handlers open a modal dialog, dispose it, and report results or
 * exceptions through AlfaGui message boxes. The translation handlers build a new
 * AlfaTranslationManager over the shared model source MS for each operation. The deployment and
 * update-history views are opened at most once each among designManager's documents. The
 * translatable-value handlers write per-culture columns with generated SQL, and the TMX parser
 * writes a filtered copy of a chosen file next to it.
 */
using QuanoLix;
using AlfaCore;
using AlfaDesign;
using ZendeLin;
using AlfaRest;
using BellaTra;
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace EvlaVex
{
  public partial class AlfaDeveloperMainForm : Form
  {
    #region Module Managament
    /// <summary>
    /// Runs the meta-model to database consistency check and reports the result. Errors are
    /// gathered into the array passed to the check. An empty array gives a short info box.
    /// Otherwise the translated heading, the error list and a support note are joined with blank
    /// lines and shown in a text window.
    /// </summary>
    private void OnCheckMMDBConsistency(object sender, EventArgs ev)
    {
      try
      {
        AlfaMMDesignManager iMMManager = new AlfaMMDesignManager(AlfaRunTimeEnv.ModelSource);
        Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
        AlfaStrArray errors = new AlfaStrArray();
        iMMManager.MMManger.CheckMetaModelToDatabaseConsistency(errors);
        string infstr = AlfaCore.Tr.Translate("Check is complete.\r\n");
        if (errors.Count == 0)
        {
          infstr += AlfaCore.Tr.Translate("No errors found");
          BellaTra.AlfaGui.ShowInfo(infstr);
          return;
        }
        else
        {
          infstr += AlfaCore.Tr.Translate("The following error(s) have been found:") + "\r\n\r\n";
          infstr += errors.ToText();
          infstr += "\r\n\r\n";
          infstr += AlfaCore.Tr.Translate("Please contact Briritor Service and Support.");
        }
        Cursor.Current = System.Windows.Forms.Cursors.Default;
        BellaTra.AlfaGui.ShowText(AlfaCore.Tr.Translate("Meta-Model to Database Consistency"), ref infstr, false);
      }
      catch (Exception ex)
      {
        Cursor.Current = System.Windows.Forms.Cursors.Default;
        BellaTra.AlfaGui.ShowError(ex.Message);
      }
    }

    private void OnOpenMMObjectsManager(object sender, EventArgs e)
    {
      this.OpenMMObjectsManager();
    }

    /// <summary>
    /// Keeps at most one deployment view among the designer's documents. If one is already open it
    /// is selected and no new view is created. Otherwise a new view is added with a base object
    /// that has an empty name and the changes-info type.
    /// </summary>
    private void OpenMMObjectsManager()
    {
      Control d;
      MMObjectsDeploymentDlg objView;

      try
      {
        // Linear scan over the open documents; the type test also matches subclasses of the
        // dialog.
        for (int i = 0; i < designManager.Documents.Count; i++)
        {
          d = (Control)designManager.Documents[i];
          if (d is MMObjectsDeploymentDlg)
          {
            designManager.SelectDocument(d);
            return;
          }
        }
        objView = new MMObjectsDeploymentDlg(designManager);
        objView.BaseObject = new DesignObjectInfo("", typeof(ZendeLin.AlfaMMObjectChangesInfo));
        designManager.AddDocument(objView);
      }
      catch (Exception ex)
      {
        BellaTra.AlfaGui.ShowError((Control)this, ex);
      }
    }

    private void OnOpenMMConfigHistory(object sender, EventArgs e)
    {
      this.OpenMMConfigHistory();
    }

    /// <summary>
    /// Same single-instance pattern as OpenMMObjectsManager, for the update-history view, which
    /// uses the same changes-info base object type.
    /// </summary>
    private void OpenMMConfigHistory()
    {
      Control d;
      MMUpdateHistory objView;

      try
      {
        for (int i = 0; i < designManager.Documents.Count; i++)
        {
          d = (Control)designManager.Documents[i];
          if (d is MMUpdateHistory)
          {
            designManager.SelectDocument(d);
            return;
          }
        }
        objView = new MMUpdateHistory(designManager);
        objView.BaseObject = new DesignObjectInfo("", typeof(ZendeLin.AlfaMMObjectChangesInfo));
        designManager.AddDocument(objView);
      }
      catch (Exception ex)
      {
        BellaTra.AlfaGui.ShowError((Control)this, ex);
      }
    }

    /// <summary>
    /// The trees are rescanned after the dialog closes whatever its result, so the view reflects a
    /// cleared model.
    /// </summary>
    private void OnClearMetaModel(object sender, EventArgs ev)
    {
      AlfaClearModelDlg dlg = new AlfaClearModelDlg();
      dlg.ModelSource = MS;
      dlg.ShowDialog();
      dlg.Dispose();
      RescanTrees();
    }

    /// <summary>
    /// Asks for confirmation first; answering no leaves memory untouched.
    /// </summary>
    private void OnClearInstances(object sender, EventArgs ev)
    {
      if (!BellaTra.AlfaGui.ShowWarningYesNo("Would you like to remove all instances loaded in memory?"))
        return;
      MS.RemoveAllInstancesFromMemory();
      BellaTra.AlfaGui.ShowInfo(AlfaCore.Tr.Translate("All instances have been removed from memory"));
    }
    #endregion

    #region MetaModel Editors
    private void OnEditTranslation(object sender, System.EventArgs ev)
    {
      try
      {
        AlfaTranslationEditor dlg = new AlfaTranslationEditor();
        dlg.ShowDialog(this);
        dlg.Dispose();
        // Runtime translation is reinitialised from MS after the editor closes, however it was
        // closed. If the editor throws, this step is skipped and the error is shown.
        AlfaCore.Tr.InitRuntimeTranslation(MS);
      }
      catch (Exception ex)
      {
        BellaTra.AlfaGui.ShowError((Control)this, ex);
      }
    }
    #endregion

    #region Translation Management
    /// <summary>
    /// Scans design templates with a new manager. The wait cursor is restored in the finally block
    /// on both success and failure.
    /// </summary>
    private void OnScanForDesignTemplatesVocOriginals(object sender, EventArgs ev)
    {
      try
      {
        this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
        AlfaTranslationManager TranslationManager = new AlfaTranslationManager(MS);
        TranslationManager.ScanDesignTemplates(false, null);
        BellaTra.AlfaGui.ShowInfo(AlfaCore.Tr.Translate("Design Templates scanned."));
      }
      catch (Exception ex)
      {
        BellaTra.AlfaGui.ShowError((Control)this, ex);
      }
      finally
      {
        this.Cursor = System.Windows.Forms.Cursors.Default;
      }
    }

    private void OnScanForVocOriginals(object sender, System.EventArgs ev)
    {
      try
      {
        AlfaTranslationScanDlg dlg = new AlfaTranslationScanDlg();
        dlg.ShowDialog(this);
        dlg.Dispose();
      }
      catch (Exception ex)
      {
        BellaTra.AlfaGui.ShowError((Control)this, ex);
      }
    }

    /// <summary>
    /// Asks for a target XML file and exports vocabulary originals into it. Cancelling the dialog
    /// ends the handler with no export and no message.
    /// </summary>
    private void OnExportVocOriginals(object sender, EventArgs ev)
    {
      System.Windows.Forms.DialogResult dlgResultSave;
      SaveFileDialog save;

      try
      {
        save = new SaveFileDialog();
        // Only the filter label is translated; the pattern part stays fixed, so the dialog always
        // filters on .xml.
        save.Filter = AlfaCore.Tr.Translate("XML Files ") + "(*.xml)|*.xml";
        save.RestoreDirectory = true;
        dlgResultSave = save.ShowDialog();
        save.Dispose();
        if (dlgResultSave != DialogResult.OK)
        {
          return;
        }

        AlfaTranslationManager TranslationManager = new AlfaTranslationManager(MS);
        TranslationManager.ExportOriginals(save.FileName, false);

        BellaTra.AlfaGui.ShowInfo(AlfaCore.Tr.Translate("Originals exported"));
      }
      catch (Exception ex)
      {
        BellaTra.AlfaGui.ShowError(ex.Message);
      }
    }

    /// <summary>
    /// Same flow as OnExportVocOriginals, but exports design-template originals, and that export
    /// call takes only the file name.
    /// </summary>
    private void OnExportDesignTemplateOriginals(object sender, EventArgs ev)
    {
      System.Windows.Forms.DialogResult dlgResultSave;
      SaveFileDialog save;

      try
      {
        save = new SaveFileDialog();
        save.Filter = AlfaCore.Tr.Translate("XML Files ") + "(*.xml)|*.xml";
        save.RestoreDirectory = true;
        dlgResultSave = save.ShowDialog();
        save.Dispose();
        if (dlgResultSave != DialogResult.OK)
        {
          return;
        }

        AlfaTranslationManager TranslationManager = new AlfaTranslationManager(MS);
        TranslationManager.ExportDesignTemplateOriginals(save.FileName);

        BellaTra.AlfaGui.ShowInfo(AlfaCore.Tr.Translate("Originals exported"));
      }
      catch (Exception ex)
      {
        BellaTra.AlfaGui.ShowError(ex.Message);
      }
    }

    /// <summary>
    /// Imports vocabulary originals from a chosen XML file. Problems that do not abort the import
    /// are collected in updateErrors. When any are recorded, the TranslationErrors data set is
    /// shown with the summary text instead of a plain info box.
    /// </summary>
    private void OnImportVocOriginals(object sender, EventArgs ev)
    {
      DialogResult dlgResultOpen;
      OpenFileDialog open;

      try
      {
        open = new OpenFileDialog();
        open.Filter = AlfaCore.Tr.Translate("XML Files") + " (*.xml)|*.xml";
        dlgResultOpen = open.ShowDialog(this);
        open.Dispose();
        if (dlgResultOpen != DialogResult.OK)
        {
          return;
        }

        AlfaMMUpdateErrorInfo updateErrors = new AlfaMMUpdateErrorInfo(MS);
        AlfaTranslationManager TranslationManager = new AlfaTranslationManager(MS);
        TranslationManager.ImportOriginals(open.FileName, updateErrors, false);
        string infstr = AlfaCore.Tr.Translate("The originals have been updated in the database.");
        if (updateErrors.IsEmpty)
        {
          BellaTra.AlfaGui.ShowInfo(infstr);
        }
        else
        {
          BellaTra.AlfaGui.ShowDataSet(this, infstr, updateErrors.TranslationErrors);
        }
      }
      catch (Exception ex)
      {
        BellaTra.AlfaGui.ShowError(ex.Message);
      }
    }

    /// <summary>
    /// Design-template counterpart of OnImportVocOriginals, with the same error reporting.
    /// </summary>
    private void OnImportDesignTemplateOriginals(object sender, EventArgs ev)
    {
      DialogResult dlgResultOpen;
      OpenFileDialog open;

      try
      {
        open = new OpenFileDialog();
        open.Filter = AlfaCore.Tr.Translate("XML Files") + " (*.xml)|*.xml";
        dlgResultOpen = open.ShowDialog(this);
        open.Dispose();
        if (dlgResultOpen != DialogResult.OK)
        {
          return;
        }

        AlfaMMUpdateErrorInfo updateErrors = new AlfaMMUpdateErrorInfo(MS);
        AlfaTranslationManager TranslationManager = new AlfaTranslationManager(MS);
        TranslationManager.ImportDesignTemplateOriginals(open.FileName, updateErrors, false);
        string infstr = AlfaCore.Tr.Translate("The design template originals have been updated in the database.");
        if (updateErrors.IsEmpty)
        {
          BellaTra.AlfaGui.ShowInfo(infstr);
        }
        else
        {
          BellaTra.AlfaGui.ShowDataSet(this, infstr, updateErrors.TranslationErrors);
        }
      }
      catch (Exception ex)
      {
        BellaTra.AlfaGui.ShowError(ex.Message);
      }
    }


    /// <summary>
    /// MMCulture and DataCulture hold numeric culture identifiers, which are turned into
    /// CultureInfo only to show their display names on two lines.
    /// </summary>
    private void OnShowCurrentCulture(object sender, EventArgs ev)
    {
      BellaTra.AlfaGui.ShowInfo(AlfaCore.Tr.Translate("Current Meta-Model Culture: ") +
                                   new System.Globalization.CultureInfo(MS.MMCulture).DisplayName +
                                   "\r\n" +
                                   AlfaCore.Tr.Translate("Current Data Culture: ") +
                                   new System.Globalization.CultureInfo(MS.DataCulture).DisplayName);
    }

    /// <summary>
    /// Confirms with a translated question, then clears instance automated translations. The
    /// boolean result only picks between the finished message and the no-results message.
    /// </summary>
    private void OnRemoveInstanceAutoTrans(object sender, EventArgs ev)
    {
      if (!BellaTra.AlfaGui.ShowWarningYesNo(AlfaCore.Tr.Translate(AlfaInfo.QUESTION_REMOVE_AUTOSENTENCE.GetDescription())))
        return;
      try
      {
        this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
        AlfaTranslationManager trManager = new AlfaTranslationManager(MS);
        if (trManager.ClearInstanceAutomatedTranslations())
          BellaTra.AlfaGui.ShowInfo(AlfaCore.Tr.Translate(AlfaInfo.OPERATION_FINISHED.GetDescription()));
        else
          BellaTra.AlfaGui.ShowInfo(AlfaCore.Tr.Translate(AlfaInfo.OPERATIONFINISHEDNORESULTS.GetDescription()));
      }
      catch (Exception ex)
      {
        // The cursor is reset before the error box so the box is not shown under a wait cursor;
        // finally resets it again.
        this.Cursor = System.Windows.Forms.Cursors.Default;
        BellaTra.AlfaGui.ShowError(ex.Message);
      }
      finally
      {
        this.Cursor = System.Windows.Forms.Cursors.Default;
      }
    }

    /// <summary>
    /// Vocabulary-wide counterpart of OnRemoveInstanceAutoTrans. The clearing call returns nothing,
    /// so every run that does not throw ends with the same finished message.
    /// </summary>
    private void OnRemoveAutoTransFromVocs(object sender, EventArgs ev)
    {
      if (!BellaTra.AlfaGui.ShowWarningYesNo(AlfaCore.Tr.Translate("Would you like to clear low-confidence translations fetched via the automated translation capability from all vocabularies?")))
        return;
      try
      {
        this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
        AlfaTranslationManager trManager = new AlfaTranslationManager(MS);
        trManager.ClearAutomatedTranslationsForVocabularies();
        BellaTra.AlfaGui.ShowInfo(AlfaCore.Tr.Translate("Operation finished."));
      }
      catch (Exception ex)
      {
        this.Cursor = System.Windows.Forms.Cursors.Default;
        BellaTra.AlfaGui.ShowError(ex.Message);
      }
      finally
      {
        this.Cursor = System.Windows.Forms.Cursors.Default;
      }
    }

    /// <summary>
    /// Offers every configured data culture plus the invariant culture, minus the one in use, and
    /// switches to the chosen one.
    /// </summary>
    private void OnChangeDataCulture(object sender, EventArgs ev)
    {
      AlfaIntArray iAvailableCultures = new AlfaIntArray();
      iAvailableCultures.Set(MS.MultiCultureManager.DataCultures);
      iAvailableCultures.Add(AlfaMultiCultureManager.Invariant);
      // Removing the current culture leaves only cultures the user can switch to. Example: with
      // data cultures 1033 and 1031 and 1033 active, the list becomes 1031 and Invariant.
      iAvailableCultures.Remove(MS.DataCulture);

      AlfaStrArray avCulturesNames = new AlfaStrArray();
      // Names are added in the same order as iAvailableCultures, so a selected index in the dialog
      // maps directly to the culture id at that index.
      for (int dc = 0; dc < iAvailableCultures.Count; dc++)
      {
        var avCulture = new CultureInfo(iAvailableCultures[dc]);
        // Native names are title-cased with each culture's own text rules, so each culture is
        // listed in its own language.
        var avCultureName = avCulture.TextInfo.ToTitleCase(avCulture.NativeName);
        avCulturesNames.Add(avCultureName);
      }

      AlfaObjectSelectDlg dlg = new AlfaObjectSelectDlg();
      dlg.Items = avCulturesNames;
      dlg.MultiSelect = false;
      dlg.ShowDialog(this);
      dlg.Dispose();
      // Cancelling, or closing the dialog without OK, keeps the current culture.
      if (dlg.DialogResult != DialogResult.OK)
      {
        return;
      }
      System.Collections.IList selItems = dlg.SelectedIndices;
      if ((selItems != null) && (selItems.Count == 1))
      {
        this.MS.SetDataCulture(iAvailableCultures[(int)selItems[0]]);
        // Instances already in memory were loaded under the previous culture, so they are dropped
        // after the switch. The new cultures are then shown through OnShowCurrentCulture.
        MS.RemoveAllInstancesFromMemory();
        this.OnShowCurrentCulture(sender, ev);
      }
    }

    /// <summary>
    /// Covers each class that has a table and translatable properties. For each such class it
    /// builds one UPDATE statement that writes every data culture's column of every translatable
    /// string property, then runs it directly against the database.
    /// </summary>
    private void OnSetTranslatableValues(object sender, EventArgs ev)
    {
      if (!BellaTra.AlfaGui.ShowWarningYesNo("Would you like to initialize translatable values of all instances?"))
        return;
      try
      {
        this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
        AlfaIntArray dataCultures = MS.MultiCultureManager.DataCultures;
        AlfaStrArray ar = new AlfaStrArray();
        for (int cl = 0; cl < MS.Classes.Count; cl++)
        {
          AlfaCore.AlfaClass iClass = MS.Classes[cl];
          if (iClass.HasTable && iClass.HasTranslatableProperties)
          {
            // Tables are named C plus the class id, so class 12 gives "UPDATE C12 SET ".
            string sql = "UPDATE C" + iClass.Id.ToString() + " SET ";
            AlfaPropertyArray props = iClass.GetTranslatableProperties();
            int c = 0;
            for (int p = 0; p < props.Count; p++)
            {
              AlfaProperty prop = props[p];
              // Only string properties are written, and only when the class enables instance
              // translation. If no property qualifies, c stays 0 and the class is skipped.
              if ((prop.Type == AlfaValueType.String) && prop.IsTranslatable && iClass.EnableInstanceTranslation)
              {
                for (int cul = 0; cul < dataCultures.Count; cul++)
                {
                  // c counts the assignments already appended, so commas go only between them.
                  if (c > 0)
                    sql += ", ";
                  // Each culture has its own column: the property's database field name, an
                  // underscore and the culture id. Each cell is set to the culture's name.
                  // Example: field Title with cultures 1033 and 1031 gives "Title_1033 = N'en-US'
                  // , Title_1031 = N'de-DE' ".
                  string dbFld = iClass.DBFieldName(prop.Name) + "_" + dataCultures[cul];
                  string culName = (new System.Globalization.CultureInfo(dataCultures[cul])).Name;
                  sql = sql + dbFld +  " = N'" + culName + "' ";
                  c++;
                }
              }
            }
            if (c == 0)
              continue;
            // One statement runs per class. An exception stops the loop for all remaining classes
            // and shows the message.
            MS.ExecuteNativeSqlDirect(sql);
          }
        }

        this.Cursor = System.Windows.Forms.Cursors.Default;
      }
      catch (Exception ex)
      {
        this.Cursor = System.Windows.Forms.Cursors.Default;
        BellaTra.AlfaGui.ShowError(ex.Message);
      }
    }

    /// <summary>
    /// Counterpart of OnSetTranslatableValues that sets every per-culture column of translatable
    /// properties to NULL.
    /// </summary>
    private void OnClearTranslatableValues(object sender, EventArgs ev)
    {
      if (!BellaTra.AlfaGui.ShowWarningYesNo("Would you like to clear translatable values of all instances?"))
        return;

      try
      {
        this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
        AlfaIntArray dataCultures = MS.MultiCultureManager.DataCultures;
        AlfaStrArray ar = new AlfaStrArray();
        for (int cl = 0; cl < MS.Classes.Count; cl++)
        {
          AlfaCore.AlfaClass iClass = MS.Classes[cl];
          if (iClass.HasTable && iClass.HasTranslatableProperties)
          {
            string sql = "UPDATE C" + iClass.Id.ToString() + " SET ";
            AlfaPropertyArray props = iClass.GetTranslatableProperties();
            int c = 0;
            for (int p = 0; p < props.Count; p++)
            {
              AlfaProperty prop = props[p];
              // Unlike the set handler there is no string-type condition, so every translatable
              // property of a class that enables instance translation is cleared.
              if (iClass.EnableInstanceTranslation && prop.IsTranslatable)
              {
                for (int cul = 0; cul < dataCultures.Count; cul++)
                {
                  if (c > 0)
                    sql += ", ";
                  string dbFld = iClass.DBFieldName(prop.Name) + "_" + dataCultures[cul];
                  string culName = (new System.Globalization.CultureInfo(dataCultures[cul])).Name;
                  // Example: field Title with cultures 1033 and 1031 in class 12 gives "UPDATE C12
                  // SET Title_1033 = NULL , Title_1031 = NULL ".
                  sql = sql + dbFld + " = NULL ";
                  c++;
                }
              }
            }
            if (c == 0)
              continue;
            MS.ExecuteNativeSqlDirect(sql);
          }
        }
        this.Cursor = System.Windows.Forms.Cursors.Default;
      }
      catch (Exception ex)
      {
        this.Cursor = System.Windows.Forms.Cursors.Default;
        BellaTra.AlfaGui.ShowError(ex.Message);
      }
    }
    #endregion

    #region Diagnostic

    /// <summary>
    /// Lets the user edit a query text, parses it against the model source and opens the query
    /// builder dialog on the result.
    /// </summary>
    private void OnTestBriritorQuery(object sender, EventArgs ev)
    {
      AlfaTextDlg dlgTxt = new AlfaTextDlg();
      // The editor is prefilled with a FIND query template.
      dlgTxt.Content = "BRIRITOR_QUERY_500 FIND\r\n";
      DialogResult dlgRes = dlgTxt.ShowDialog();
      dlgTxt.Dispose();
      string briritorQuery = dlgTxt.Content;
      // Cancelling or leaving the text empty ends the handler before any parsing.
      if ((dlgRes != DialogResult.OK) || (briritorQuery == ""))
        return;
      try
      {
        // A parser is chosen for the text and then builds the query. Parse errors land in the
        // catch and are shown as a message.
        AlfaSqlParser parser = AlfaSqlParser.GetParser(briritorQuery, MS);
        AlfaSqlQuery query = parser.CreateQuery(briritorQuery);
        query.RescanSearchRootClass();
        // A standard query is parsed again after its BRIRITOR_QUERY_400 token is replaced by
        // BRIRITOR_QUERY_500. Only this second query reaches the builder dialog.
        if (query is AlfaSqlQuery_Std)
        {
          briritorQuery = briritorQuery.Replace("BRIRITOR_QUERY_400", "BRIRITOR_QUERY_500");
          query = AlfaSqlParser.GetParser(briritorQuery, MS).CreateQuery(briritorQuery);
        }
        AlfaSqlBuilderExDlg dlg = new AlfaSqlBuilderExDlg(MS, query);
        DialogResult res = dlg.ShowDialog();
        dlg.Dispose();
      }
      catch (Exception ex)
      {
        BellaTra.AlfaGui.ShowError(ex.Message);
      }
    }

    /// <summary>
    /// Opens the native SQL test dialog over MS; errors while opening it are shown relative to this
    /// form.
    /// </summary>
    private void OnTestNativeQuery(object sender, EventArgs ev)
    {
      try
      {
        NativeSqlTestDlg dlg = new NativeSqlTestDlg(MS);
        dlg.ShowDialog();
        dlg.Dispose();
      }
      catch (Exception ex)
      {
        BellaTra.AlfaGui.ShowError((Control)this, ex);
      }
    }

    #endregion

    /// <summary>
    /// In every edit view, turns each read-only Edit control bound to the ObjectState property into
    /// a ComboBox. Its data comes from an OnGetObjectStates method attached as the OnGetControlData
    /// handler, and the view is then saved through the view manager.
    /// </summary>
    private void ReplaceObjectStateEditFields()
    {
      AlfaViewDef currentView;
      AlfaControlDefArray controls;
      for (int i = 0; i < MS.ViewManager.EditViews.Count; i++)
      {
        currentView = MS.ViewManager.EditViews[i];
        controls = currentView.GetAllControls();
        for (int j = 0; j < controls.Count; j++)
        {
          AlfaControlDef ctrl = controls[j];
          if ((ctrl.Type == "Edit") && ctrl.ReadOnly && (ctrl.PropertyName.Equals("ObjectState")))
          {
            AlfaMethod method = new AlfaMethod("OnGetObjectStates", "OnGetControlData");
            ctrl.Methods.Add(method);
            ctrl.Type = "ComboBox";
            // The view is saved once per matching control, so a view with two such controls is
            // saved twice.
            MS.ViewManager.ChangeObject(currentView);
          }
        }
      }
    }
    private void OnExecuteScript(object sender, EventArgs ev)
    {
      ScriptForm f = new ScriptForm(MS);
      f.ShowDialog();
      f.Dispose();
    }

    private void OnColorConverter(object sender, EventArgs e)
    {
      BellaTra.ColorConverter converterForm = new BellaTra.ColorConverter();
      converterForm.ShowDialog();
      converterForm.Dispose();
    }

    /// <summary>
    /// Stress test that creates 1000 ServerTest instances, named ServerTest0 to ServerTest999, each
    /// in its own in-memory transaction.
    /// </summary>
    private void OnServerTestCreateInstances(object sender, EventArgs ev)
    {
      try
      {
        AlfaClass msClass = MS.FindClassByName("ServerTest");
        if (msClass == null)
        {
          // The class must already exist with a string Name property; without it nothing is
          // created.
          AlfaGui.ShowError("Class ServerTest has not been found. Create class with 1 property Name - String 255");
          return;
        }
        for (int i = 0; i < 1000; i++)
        {
          // Each iteration opens its own transaction, so a failure affects only that instance.
          MS.StartInMemoryTransaction(true);
          bool success = false;
          try
          {
            MS.CreateInstance(msClass).PutValue("Name", "ServerTest" + i.ToString());
            success = true;
          }
          catch (Exception e)
          {
            // A failing instance shows an error, and the loop goes on with the next index.
            BellaTra.AlfaGui.ShowError(e.Message);
          }
          finally
          {
            // The flag tells the transaction end whether creating the instance and setting its
            // value both succeeded.
            MS.EndInMemoryTransaction(success, false);
          }
        }
      }
      catch (Exception ex) { BellaTra.AlfaGui.ShowError(ex.Message); }
    }
    private void OnServerTestWebServices(object sender, EventArgs ev)
    {
      WebServiceFunctionTest f = new WebServiceFunctionTest(MS);
      f.ShowDialog();
      f.Dispose();
    }

    private void CmServerTestRemoteAdmin(object sender, EventArgs ev)
    {
      ServerAdminForm f = new ServerAdminForm(MS);
      f.ShowDialog();
      f.Dispose();
    }



    private void OnImportFromExternalDB(object sender, EventArgs ev)
    {
    }

    private void OnBindClasses(object sender, EventArgs ev)
    {
      AlfaBindClassesDialog f = new AlfaBindClassesDialog(MS);
      f.ShowDialog();
      f.Dispose();
    }

    /// <summary>
    /// The dialog is disposed in finally, so it is released even if showing it throws.
    /// </summary>
    private void OnArisImport(object sender, EventArgs ev)
    {
      ArisImportDlg f = new ArisImportDlg();
      f.ModelSource = MS;
      try
      {
        f.ShowDialog(this);
      }
      catch (Exception ex)
      {
        BellaTra.AlfaGui.ShowError(ex.Message);
      }
      finally
      {
        f.Dispose();
      }
    }

    private void OnTestVocs(object sender, EventArgs ev)
    {
      AlfaBuildHandler ah = new AlfaBuildHandler(MS.DB.Alias.DatabaseFullName, "sa", "<database-password>", serviceProvider);
      AlfaGui.ShowInfo("ScanExtensionsTrans finished");
    }

    /// <summary>
    /// Writes a filtered copy of a chosen TMX file. The copy keeps only tu elements, and within
    /// them only tuv entries in the source and target languages together with their seg elements.
    /// </summary>
    private void ParseTmxFile()
    {
      try
      {
        string srcLang = "";
        string dstLang = "";
        OpenFileDialog tmxFileDlg = new OpenFileDialog();
        tmxFileDlg.Filter = AlfaCore.Tr.Translate("Tmx files") + " (*.tmx)|*.tmx";
        tmxFileDlg.CheckFileExists = true;
        tmxFileDlg.RestoreDirectory = true;
        DialogResult dlgResult = tmxFileDlg.ShowDialog();
        tmxFileDlg.Dispose();
        if (dlgResult != DialogResult.OK)
          return;
        string srcFile = tmxFileDlg.FileName;
        FileInfo tmxFile = new FileInfo(srcFile);
        // Languages are read from the lower-cased file name without its extension. Example:
        // "Glossary_SOURCE_en_TARGET_de.tmx" becomes "glossary_source_en_target_de", and the text
        // after "source_" up to the next underscore gives "en".
        string s = tmxFile.Name.TrimEnd(tmxFile.Extension);
        s = s.ToLower();
        if (s.Contains("source_"))
        {
          int i = s.IndexOf("source_") + "source_".Length;
          s = s.Substring(i);
          // With no underscore after the marker, the rest of the name is the code, so
          // "x_target_de" gives "de".
          if (s.IndexOf("_") > -1)
            srcLang = s.Substring(0, s.IndexOf("_"));
          else
            srcLang = s;
        }
        srcLang = srcLang.ToLower();

        s = tmxFile.Name.TrimEnd(tmxFile.Extension);
        s = s.ToLower();
        // Same extraction for the target; the example name gives "de".
        if (s.Contains("target_"))
        {
          int i = s.IndexOf("target_") + "target_".Length;
          s = s.Substring(i);
          if (s.IndexOf("_") > -1)
            dstLang = s.Substring(0, s.IndexOf("_"));
          else
            dstLang = s;
        }
        dstLang = dstLang.ToLower();

        string tmxFileName = tmxFile.Name.TrimEnd(tmxFile.Extension);
        // The output name adds both codes, giving
        // "Glossary_SOURCE_en_TARGET_de_PARSED_en_TO_de.tmx" in the same folder. An existing file
        // of that name is deleted first.
        tmxFileName = tmxFileName + "_PARSED_" + srcLang + "_TO_" + dstLang + tmxFile.Extension;
        string parsedFileName = Path.Combine(tmxFile.DirectoryName, tmxFileName);
        if (File.Exists(parsedFileName))
          File.Delete(parsedFileName);
        // The target language must come from the file name, and this check runs after the old
        // output file is deleted.
        if (String.IsNullOrEmpty(dstLang))
          throw new Exception("Target Language not defined. File Name must specify it 'xxx_TARGET_en_yyy.tmx'");
        string parsedInnerXml;
        XmlDocument dstXmlDoc = new XmlDocument();
        // With no resolver, external resources referenced by the document are not fetched while
        // loading.
        dstXmlDoc.XmlResolver = null;
        dstXmlDoc.Load(srcFile);
        parsedInnerXml = dstXmlDoc.InnerXml;
        XmlNode body = null;
        // Root children are read in order until body, so a header that follows body is not
        // examined.
        if (dstXmlDoc.DocumentElement.ChildNodes.Count > 0)
        {
          foreach (XmlNode child in dstXmlDoc.DocumentElement.ChildNodes)
          {
            if (child.Name.ToLower() == "header")
            {
              // An empty srclang attribute is filled from the file-name code when there is one.
              // Otherwise the attribute must equal that code, ignoring case, or parsing stops. A
              // header with no srclang attribute always stops parsing.
              if (child.Attributes != null && child.Attributes["srclang"] != null)
              {
                if (String.IsNullOrEmpty(child.Attributes["srclang"].Value.ToLower()) && !String.IsNullOrEmpty(srcLang))
                  child.Attributes["srclang"].Value = srcLang;
                else if (srcLang.ToLower() != child.Attributes["srclang"].Value.ToLower())
                  throw new Exception(String.Format("Source Language not valid: header '{0}', input '{1}'", child.Attributes["srclang"].Value, srcLang));
              }
              else
                throw new Exception("Source Language attribute 'srclang' not specified in header");
            }
            else if (child.Name.ToLower() == "body")
            {
              body = child;
              break;
            }
          }
        }
        // The source language must come from the file name; a header srclang alone never sets
        // srcLang.
        if (String.IsNullOrEmpty(srcLang))
          throw new Exception("Source Language not defined neither in 'srclang' attribute of header element nor in file name 'xxx_SOURCE_en_yyy.tmx'");
        if (body != null)
        {
          int itu = 0;
          // The index only advances when a node is kept, because RemoveChild shifts the following
          // siblings down, which lets nodes be removed while walking the list. Non-element
          // children such as whitespace or comments have names like "#text" and are removed too.
          while (itu < body.ChildNodes.Count)
          {
            XmlNode child = body.ChildNodes[itu];
            if (child.Name.ToLower() != "tu")
            {
              body.RemoveChild(child);
            }
            else
            {
              ++itu;
              int ituv = 0;
              while (ituv < child.ChildNodes.Count)
              {
                XmlNode childuv = child.ChildNodes[ituv];
                if (childuv.Name.ToLower() != "tuv")
                {
                  child.RemoveChild(childuv);
                }
                else
                {
                  string lng = "";
                  if (childuv.Attributes != null && childuv.Attributes["xml:lang"] != null)
                    lng = childuv.Attributes["xml:lang"].Value.ToLower();
                  // The tuv code is lower-cased like the file-name codes before this comparison,
                  // so a tuv tagged "EN" is kept when the source is "en". A tuv with no
                  // xml:lang gets "", which never matches, because both codes are non-empty by
                  // this point.
                  if (lng != srcLang && lng != dstLang)
                  {
                    child.RemoveChild(childuv);
                  }
                  else
                  {
                    ++ituv;
                    int itseg = 0;
                    // Inside a kept tuv only seg children remain, and their contents are left
                    // untouched.
                    while (itseg < childuv.ChildNodes.Count)
                    {
                      XmlNode child1 = childuv.ChildNodes[itseg];
                      if (child1.Name.ToLower() != "seg")
                      {
                        childuv.RemoveChild(child1);
                      }
                      else
                      {
                        ++itseg;
                      }
                    }
                  }
                }
              }
            }
          }
          // Saving happens only when a body was found. A tu left with no tuv is kept as an empty
          // element.
          dstXmlDoc.Save(parsedFileName);
        }
        else
          throw new Exception("body element not found");

        string infstr = "File parsed to " + parsedFileName;
        AlfaGui.ShowText("Tmx File Parser", ref infstr, false);
      }
      catch (Exception ex)
      {
        // Any failure, including the validation exceptions above, is shown in the same text window
        // as a success, prefixed with a failure note.
        string infstr = "File could not be parsed " + ex.Message;
        AlfaGui.ShowText("Tmx File Parser", ref infstr, false);
      }
    }

    private void OnParseTmxFile(object sender, EventArgs ev)
    {
      ParseTmxFile();
    }

    private void OnTestTeamsIntegration(object sender, EventArgs ev)
    {
      return;
    }
  }
}
