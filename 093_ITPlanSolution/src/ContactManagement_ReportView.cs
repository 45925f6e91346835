/*
 * Serves a contact-management report whose view definition is cloned from the
 * ADMIN_ContactsOverview view. CreateView builds that definition once, stores it on the report
 * and, on every call, binds its Presentation/DataSet control to ADMIN_ContactsOverviewDataSet. At
 * run time OnEnterView sets the context class to Person, and OnGetSimpleDataSet copies the filter
 * controls into the view's context before running the report query through CustomReportExecutor.
 * For Custom reports the query and its instructions come from the XML on the Presentation/DataSet
 * control, which GetTranslatableStrings and ScanForQueries also parse. The fields report and
 * reportDef are filled on the first data request and reused after that.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Linq;

#nullable disable
namespace ITPlanSolution
{
  /// <summary>
  /// Registered as a ViewHandler. CreateView writes this class's full name into the view
  /// definition's AssemblyClass, so renaming or moving the class also requires changing those
  /// strings.
  /// </summary>
  [AlfaClass("ViewHandler")]
  public class ContactManagement_ReportView : ADMIN_CONTACTS_SRCH_ViewHandler, ITranslatableReportTemplate, IQueryOwner
  {
    /// <summary>
    /// The report that owns the current view, taken from the view definition's OwnerTag on each
    /// data request. Once it is set, GetReport returns it instead of looking the report up again.
    /// </summary>
    protected AlfaReport report;
    /// <summary>
    /// Parsed XML of the Presentation/DataSet control. CreateReportDef builds it on the first
    /// Custom-report data request, and it is then kept for the life of the handler, so later edits
    /// to that XML are not read again by this instance.
    /// </summary>
    private ContactManagementReportDef reportDef;
    /// <summary>
    /// Base artifact selected in the view context. While it is empty, a report with ApplyToClass
    /// set returns no data.
    /// </summary>
    AlfaReference baseArtifact = QuanoLix.AlfaReference.Empty;

    protected AlfaInstance tmpInst;

    /// <summary>
    /// Returns the first control definition in the view's traversal whose Type is Presentation and
    /// SubType is DataSet. Returns null when the view definition is null or has no such control;
    /// the report query lives in that control's XmlDef.
    /// </summary>
    private static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
    {
      if (aViewDef == null)
        return null;
      return aViewDef.TraverseControlDefs().FirstOrDefault<AlfaControlDef>(c => c.Type == "Presentation" && c.SubType == "DataSet");
    }

    /// <summary>
    /// Collects translatable strings from the report query. Without a DataSet control, or when its
    /// XML is empty, the empty array is returned. The XML is parsed outside the try, so a parse
    /// failure propagates; failures while combining or scanning are logged at debug level, and the
    /// strings gathered up to that point are still returned.
    /// </summary>
    public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
    {
      AlfaStrArray translatableStrings = new AlfaStrArray();
      AlfaControlDef graphicControlDef = ContactManagement_ReportView.GetGraphicControlDef(aReport.ViewDef);
      if (graphicControlDef == null || QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(graphicControlDef.XmlDef))
        return translatableStrings;
      ContactManagementReportDef managementReportDef = new ContactManagementReportDef();
      managementReportDef.ReadXml(graphicControlDef.XmlDef);
      try
      {
        string str1 = managementReportDef.Query.Trim();
        string aQryInstrString = managementReportDef.QueryInstructions.Trim();
        string aStatement = str1;
        // Instructions are merged only when present. Statements recognised as AQL are combined
        // through AlfaSqlQuery, and all others through AlfaNativeSql.
        if (!string.IsNullOrEmpty(aQryInstrString))
          aStatement = !AlfaSqlParser.IsAQL(str1) ? AlfaNativeSql.CombineStatementAndInstructions(aStatement, aQryInstrString) : AlfaSqlQuery.CombineStatementAndInstructions(aStatement, aQryInstrString);
        AlfaTranslationScanner.ScanReportQuery(aStatement, translatableStrings, this.Cntx.ModelSource);
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
      }
      return translatableStrings;
    }

    /// <summary>
    /// Registers the report query with the query scan under the DataSet control's name. It skips
    /// owners that are not an AlfaReport and reports without a DataSet control or its XML. An
    /// exception while adding the query is logged rather than raised.
    /// </summary>
    public void ScanForQueries(QueryInfoObject aQueryInfoObj)
    {
      if (!(((QueryInfo) aQueryInfoObj).Owner is AlfaReport owner))
        return;
      AlfaControlDef graphicControlDef = ContactManagement_ReportView.GetGraphicControlDef(owner.ViewDef);
      if (graphicControlDef == null || QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(graphicControlDef.XmlDef))
        return;
      ContactManagementReportDef managementReportDef = new ContactManagementReportDef();
      managementReportDef.ReadXml(graphicControlDef.XmlDef);
      try
      {
        aQueryInfoObj.AddQuery(this.CombineQueryTextAndInstructions(managementReportDef.Query, managementReportDef.QueryInstructions), graphicControlDef.Name);
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
      }
    }


    /// <summary>
    /// Builds the report's view definition when the report has none, then binds its DataSet
    /// presentation control to ADMIN_ContactsOverviewDataSet on every call. Throws when the
    /// template name is not ContactManagementReport, when no Presentation/DataSet control is found,
    /// or when the dataset presentation definition is missing.
    /// </summary>
    public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
    {
      if (aReport.Template != "ContactManagementReport")
        throw new Exception(SolTr.Translate("The report template ContactManagementReport must be defined."));
      AlfaViewDef alfaViewDef1 = aReport.ViewDef;
      // The view is built only once. A report that already carries a ViewDef keeps its layout and
      // goes only through the binding steps below.
      if (alfaViewDef1 == null)
      {
        // The ADMIN_ContactsOverview view and its Panel1 control are dereferenced without null
        // checks, so both must exist in the model.
        AlfaViewDef viewDef = ms.ViewManager.Views.FindByName("ADMIN_ContactsOverview");
        alfaViewDef1 = new AlfaViewDef();
        alfaViewDef1.ClassName = "CntxAdminUser";
        alfaViewDef1.CanCreateBookmark = viewDef.CanCreateBookmark;
        alfaViewDef1.OwnerTag = aReport;
        alfaViewDef1.Name = "Report_View";
        alfaViewDef1.Caption = Tr.TranslateMM(aReport.Caption);
        alfaViewDef1.SaveContext = viewDef.SaveContext;
        alfaViewDef1.Type = viewDef.Type;
        alfaViewDef1.DesignType = viewDef.DesignType;
        alfaViewDef1.Accessibility = AlfaAccessibility.Public;
        alfaViewDef1.AssemblyName = "ITPlan";
        alfaViewDef1.AssemblyClass = "ITPlanSolution.ContactManagement_ReportView";
        for (int index = 0; index < viewDef.Methods.Count; ++index)
          alfaViewDef1.Methods.Add(viewDef.Methods[index]);
        // Only the layout properties of Panel1 are copied. The filter controls below are added
        // inside this new panel, not to the view itself.
        AlfaControlDef alfaControlDef1 = viewDef.FindControl("Panel1");
        AlfaControlDef alfaControlDef2 = new AlfaControlDef();
        alfaControlDef2.Name = alfaControlDef1.Name;
        alfaControlDef2.Collapsable = alfaControlDef1.Collapsable;
        alfaControlDef2.Type = alfaControlDef1.Type;
        alfaControlDef2.Dock = alfaControlDef1.Dock;
        alfaControlDef2.Height = alfaControlDef1.Height;
        alfaControlDef2.Width = alfaControlDef1.Width;
        alfaControlDef2.TabIndex = alfaControlDef1.TabIndex;
        alfaViewDef1.Controls.Add(alfaControlDef2);
        AlfaControlDef alfaControlDef3 = null;
        AlfaControlDef alfaControlDef4 = viewDef.FindControl("edtSearch");
        if (alfaControlDef4 != null)
        {
          alfaControlDef3 = new AlfaControlDef();
          // The colon prefix is part of the contract. OnGetSimpleDataSet looks the copies up as
          // :edtSearch, :ComboBox3, :chkUsersNoPass and :chkOnlyDeletionRequested and stores their
          // values under those names in the context.
          alfaControlDef3.Name = ":" + alfaControlDef4.Name;
          alfaControlDef3.Type = alfaControlDef4.Type;
          alfaControlDef3.DefaultButton = alfaControlDef4.DefaultButton;
          alfaControlDef3.Height = alfaControlDef4.Height;
          // The search box is made 150 wider than in the source view; a source width of 200 gives
          // 300.
          alfaControlDef3.Width = alfaControlDef4.Width + 150;
          alfaControlDef3.Caption = alfaControlDef4.Caption;
          alfaControlDef3.Submit = alfaControlDef4.Submit;
          alfaControlDef3.Left = alfaControlDef4.Left;
          alfaControlDef3.Top = alfaControlDef4.Top;
          alfaControlDef3.Hint = alfaControlDef4.Hint;
          alfaControlDef3.ValidatorMessage = alfaControlDef4.ValidatorMessage;
          alfaControlDef3.TabIndex = alfaControlDef4.TabIndex;
          alfaControlDef3.PropertyName = alfaControlDef4.PropertyName;
          alfaControlDef3.MasterNames = alfaControlDef4.MasterNames;
          alfaControlDef3.SubType = alfaControlDef4.SubType;
          alfaControlDef3.Dock = alfaControlDef4.Dock;
          alfaControlDef3.RefreshOnSubmit = alfaControlDef4.RefreshOnSubmit;
          alfaControlDef3.Source = alfaControlDef4.Source;
          alfaControlDef3.ReadOnly = alfaControlDef4.ReadOnly;
          alfaControlDef3.RefreshOnSubmit = alfaControlDef4.RefreshOnSubmit;
          alfaControlDef3.Range = alfaControlDef4.Range;
          alfaControlDef3.ValueType = alfaControlDef4.ValueType;
          for (int index = 0; index < alfaControlDef4.Methods.Count; ++index)
            alfaControlDef3.Methods.Add(alfaControlDef4.Methods[index]);
          alfaControlDef2.Controls.Add(alfaControlDef3);
        }
        AlfaControlDef alfaControlDef5 = viewDef.FindControl("ComboBox3");
        if (alfaControlDef5 != null)
        {
          alfaControlDef3 = new AlfaControlDef();
          alfaControlDef3.Name = ":" + alfaControlDef5.Name;
          alfaControlDef3.Type = alfaControlDef5.Type;
          alfaControlDef3.DefaultButton = alfaControlDef5.DefaultButton;
          alfaControlDef3.Height = alfaControlDef5.Height;
          alfaControlDef3.Width = alfaControlDef5.Width;
          alfaControlDef3.Caption = alfaControlDef5.Caption;
          alfaControlDef3.Submit = alfaControlDef5.Submit;
          alfaControlDef3.Left = alfaControlDef5.Left;
          alfaControlDef3.Top = alfaControlDef5.Top;
          alfaControlDef3.Hint = alfaControlDef5.Hint;
          alfaControlDef3.ValidatorMessage = alfaControlDef5.ValidatorMessage;
          alfaControlDef3.TabIndex = alfaControlDef5.TabIndex;
          alfaControlDef3.PropertyName = alfaControlDef5.PropertyName;
          alfaControlDef3.MasterNames = alfaControlDef5.MasterNames;
          alfaControlDef3.SubType = alfaControlDef5.SubType;
          alfaControlDef3.Dock = alfaControlDef5.Dock;
          alfaControlDef3.RefreshOnSubmit = alfaControlDef5.RefreshOnSubmit;
          alfaControlDef3.Source = alfaControlDef5.Source;
          alfaControlDef3.ReadOnly = alfaControlDef5.ReadOnly;
          alfaControlDef3.RefreshOnSubmit = alfaControlDef5.RefreshOnSubmit;
          alfaControlDef3.Range = alfaControlDef5.Range;
          alfaControlDef3.ValueType = alfaControlDef5.ValueType;
          for (int index = 0; index < alfaControlDef5.Methods.Count; ++index)
            alfaControlDef3.Methods.Add(alfaControlDef5.Methods[index]);
          alfaControlDef2.Controls.Add(alfaControlDef3);
        }
        AlfaControlDef alfaControlDef6 = viewDef.FindControl("Button1");
        if (alfaControlDef6 != null)
        {
          alfaControlDef3 = new AlfaControlDef();
          // The button keeps its original name without the colon prefix, and so does the
          // Presentation1 copy below.
          alfaControlDef3.Name = alfaControlDef6.Name;
          alfaControlDef3.Type = alfaControlDef6.Type;
          alfaControlDef3.DefaultButton = alfaControlDef6.DefaultButton;
          alfaControlDef3.Height = alfaControlDef6.Height;
          alfaControlDef3.Width = alfaControlDef6.Width;
          alfaControlDef3.Caption = alfaControlDef6.Caption;
          alfaControlDef3.Submit = alfaControlDef6.Submit;
          alfaControlDef3.Left = alfaControlDef6.Left;
          alfaControlDef3.Top = alfaControlDef6.Top;
          alfaControlDef3.Hint = alfaControlDef6.Hint;
          alfaControlDef3.ValidatorMessage = alfaControlDef6.ValidatorMessage;
          alfaControlDef3.TabIndex = alfaControlDef6.TabIndex;
          alfaControlDef3.PropertyName = alfaControlDef6.PropertyName;
          alfaControlDef3.MasterNames = alfaControlDef6.MasterNames;
          alfaControlDef3.SubType = alfaControlDef6.SubType;
          alfaControlDef3.Dock = alfaControlDef6.Dock;
          alfaControlDef3.RefreshOnSubmit = alfaControlDef6.RefreshOnSubmit;
          alfaControlDef3.Source = alfaControlDef6.Source;
          alfaControlDef3.ReadOnly = alfaControlDef6.ReadOnly;
          alfaControlDef3.RefreshOnSubmit = alfaControlDef6.RefreshOnSubmit;
          alfaControlDef3.Range = alfaControlDef6.Range;
          alfaControlDef3.ValueType = alfaControlDef6.ValueType;
          for (int index = 0; index < alfaControlDef6.Methods.Count; ++index)
            alfaControlDef3.Methods.Add(alfaControlDef6.Methods[index]);
          alfaControlDef2.Controls.Add(alfaControlDef3);
        }
        AlfaControlDef alfaControlDef7 = viewDef.FindControl("chkUsersNoPass");
        if (alfaControlDef7 != null)
        {
          alfaControlDef3 = new AlfaControlDef();
          alfaControlDef3.Name = ":" + alfaControlDef7.Name;
          alfaControlDef3.Type = alfaControlDef7.Type;
          alfaControlDef3.DefaultButton = alfaControlDef7.DefaultButton;
          alfaControlDef3.Height = alfaControlDef7.Height;
          alfaControlDef3.Width = alfaControlDef7.Width;
          alfaControlDef3.Caption = alfaControlDef7.Caption;
          alfaControlDef3.Submit = alfaControlDef7.Submit;
          alfaControlDef3.Left = alfaControlDef7.Left;
          alfaControlDef3.Top = alfaControlDef7.Top;
          alfaControlDef3.Hint = alfaControlDef7.Hint;
          alfaControlDef3.ValidatorMessage = alfaControlDef7.ValidatorMessage;
          alfaControlDef3.TabIndex = alfaControlDef7.TabIndex;
          alfaControlDef3.PropertyName = alfaControlDef7.PropertyName;
          alfaControlDef3.MasterNames = alfaControlDef7.MasterNames;
          alfaControlDef3.SubType = alfaControlDef7.SubType;
          alfaControlDef3.Dock = alfaControlDef7.Dock;
          alfaControlDef3.RefreshOnSubmit = alfaControlDef7.RefreshOnSubmit;
          alfaControlDef3.Source = alfaControlDef7.Source;
          alfaControlDef3.ReadOnly = alfaControlDef7.ReadOnly;
          alfaControlDef3.RefreshOnSubmit = alfaControlDef7.RefreshOnSubmit;
          alfaControlDef3.Range = alfaControlDef7.Range;
          alfaControlDef3.ValueType = alfaControlDef7.ValueType;
          for (int index = 0; index < alfaControlDef7.Methods.Count; ++index)
            alfaControlDef3.Methods.Add(alfaControlDef7.Methods[index]);
          alfaControlDef2.Controls.Add(alfaControlDef3);
        }
        AlfaControlDef alfaControlDef8 = viewDef.FindControl("chkOnlyDeletionRequested");
        if (alfaControlDef8 != null)
        {
          alfaControlDef3 = new AlfaControlDef();
          alfaControlDef3.Name = ":" + alfaControlDef8.Name;
          alfaControlDef3.Type = alfaControlDef8.Type;
          alfaControlDef3.DefaultButton = alfaControlDef8.DefaultButton;
          alfaControlDef3.Height = alfaControlDef8.Height;
          alfaControlDef3.Width = alfaControlDef8.Width;
          alfaControlDef3.Caption = alfaControlDef8.Caption;
          alfaControlDef3.Submit = alfaControlDef8.Submit;
          alfaControlDef3.Left = alfaControlDef8.Left;
          alfaControlDef3.Top = alfaControlDef8.Top;
          alfaControlDef3.Hint = alfaControlDef8.Hint;
          alfaControlDef3.ValidatorMessage = alfaControlDef8.ValidatorMessage;
          alfaControlDef3.TabIndex = alfaControlDef8.TabIndex;
          alfaControlDef3.PropertyName = alfaControlDef8.PropertyName;
          alfaControlDef3.MasterNames = alfaControlDef8.MasterNames;
          alfaControlDef3.SubType = alfaControlDef8.SubType;
          alfaControlDef3.Dock = alfaControlDef8.Dock;
          alfaControlDef3.RefreshOnSubmit = alfaControlDef8.RefreshOnSubmit;
          alfaControlDef3.Source = alfaControlDef8.Source;
          alfaControlDef3.ReadOnly = alfaControlDef8.ReadOnly;
          alfaControlDef3.RefreshOnSubmit = alfaControlDef8.RefreshOnSubmit;
          alfaControlDef3.Range = alfaControlDef8.Range;
          alfaControlDef3.ValueType = alfaControlDef8.ValueType;
          for (int index = 0; index < alfaControlDef8.Methods.Count; ++index)
            alfaControlDef3.Methods.Add(alfaControlDef8.Methods[index]);
          alfaControlDef2.Controls.Add(alfaControlDef3);
        }
        // The presentation control goes directly on the view, not inside the panel. Unlike the
        // filter controls, its Range and ValueType are not copied.
        AlfaControlDef alfaControlDef9 = viewDef.FindControl("Presentation1");
        if (alfaControlDef9 != null)
        {
          alfaControlDef3 = new AlfaControlDef();
          alfaControlDef3.Name = alfaControlDef9.Name;
          alfaControlDef3.Type = alfaControlDef9.Type;
          alfaControlDef3.DefaultButton = alfaControlDef9.DefaultButton;
          alfaControlDef3.Height = alfaControlDef9.Height;
          alfaControlDef3.Width = alfaControlDef9.Width;
          alfaControlDef3.Caption = alfaControlDef9.Caption;
          alfaControlDef3.Submit = alfaControlDef9.Submit;
          alfaControlDef3.Left = alfaControlDef9.Left;
          alfaControlDef3.Top = alfaControlDef9.Top;
          alfaControlDef3.Hint = alfaControlDef9.Hint;
          alfaControlDef3.ValidatorMessage = alfaControlDef9.ValidatorMessage;
          alfaControlDef3.TabIndex = alfaControlDef9.TabIndex;
          alfaControlDef3.PropertyName = alfaControlDef9.PropertyName;
          alfaControlDef3.MasterNames = alfaControlDef9.MasterNames;
          alfaControlDef3.SubType = alfaControlDef9.SubType;
          alfaControlDef3.Dock = alfaControlDef9.Dock;
          alfaControlDef3.RefreshOnSubmit = alfaControlDef9.RefreshOnSubmit;
          alfaControlDef3.Source = alfaControlDef9.Source;
          alfaControlDef3.ReadOnly = alfaControlDef9.ReadOnly;
          alfaControlDef3.RefreshOnSubmit = alfaControlDef9.RefreshOnSubmit;
          for (int index = 0; index < alfaControlDef9.Methods.Count; ++index)
            alfaControlDef3.Methods.Add(alfaControlDef9.Methods[index]);
          alfaViewDef1.Controls.Add(alfaControlDef3);
          // A publication control is inserted for it only when the report has publication
          // definitions.
          if (aReport.PublicationDefs.Count > 0)
            aReport.InsertPublicationControl(alfaViewDef1, alfaControlDef3);
        }
        // OnEnterView is added to the view's method list so that this handler's OnEnterView is
        // bound to the new view.
        AlfaMethod alfaMethod = new AlfaMethod("OnEnterView", "OnEnterView");
        alfaViewDef1.Methods.Add(alfaMethod);
        alfaViewDef1.ClassName = "CntxAdminUser";
        alfaViewDef1.PresentationType = viewDef.PresentationType;
        alfaViewDef1.ViewEntry = viewDef.ViewEntry;
        alfaViewDef1.InlineNavigation = viewDef.InlineNavigation;
        alfaViewDef1.CachedDef = viewDef.CachedDef;
        alfaViewDef1.CanCreateBookmark = viewDef.CanCreateBookmark;
        alfaViewDef1.CanCreateExpressView = viewDef.CanCreateExpressView;
        alfaViewDef1.IsConfigurable = viewDef.IsConfigurable;
        alfaViewDef1.CheckRights = viewDef.CheckRights;
        alfaViewDef1.ContextDependent = viewDef.ContextDependent;
        // Each source presentation object is added to the new view. For each item of that object,
        // one OnGetSimpleDataSet entry mapped to OnGetPresentationData is appended to the source
        // object's methods, so an object with three items gains three entries.
        for (int index1 = 0; index1 < viewDef.PresentationObjects.Count; ++index1)
        {
          alfaViewDef1.PresentationObjects.Add(viewDef.PresentationObjects[index1]);
          for (int index2 = 0; index2 < viewDef.PresentationObjects[index1].Items.Count; ++index2)
          {
            alfaMethod = new AlfaMethod("OnGetSimpleDataSet", "OnGetPresentationData");
            viewDef.PresentationObjects[index1].Methods.Add(alfaMethod);
          }
        }
        // The definition is stored on the report both as an object and as its XML serialisation in
        // View.
        aReport.ViewDef = alfaViewDef1;
        aReport.View = XmlSerializableUtils.WriteXml(alfaViewDef1);
      }
      AlfaControlDef alfaControlDef = null;
      if (alfaViewDef1 != null)
      {
        // The first Presentation/DataSet control found is the one bound below. For a freshly built
        // view, that is the Presentation1 copy when its type and subtype match.
        foreach (AlfaControlDef alfaControlDef10 in alfaViewDef1.GetAllControls())
        {
          if (alfaControlDef10.Type.Equals("Presentation") && alfaControlDef10.SubType.Equals("DataSet"))
          {
            alfaControlDef = alfaControlDef10;
            break;
          }
        }
      }
      if (alfaControlDef == null)
        throw new AlfaSolutionException(SolTr.Translate(SolTr.Translate("Control with type Presentation and subtype DataSet has not been found in the view.")));
      AlfaPresentationDef presentation;
      // The first presentation object is reused when one exists; otherwise a new one is added. In
      // both cases it is renamed PO1.
      if (alfaViewDef1.PresentationObjects.Count > 0)
      {
        presentation = alfaViewDef1.PresentationObjects[0];
      }
      else
      {
        presentation = new AlfaPresentationDef();
        alfaViewDef1.PresentationObjects.Add(presentation);
      }
      string str1 = "PO1";
      presentation.Name = str1;
      // The methods and items of the dataset presentation are appended to PO1 on every call,
      // including calls for a report whose view already existed.
      alfaControlDef.Source = "ADMIN_ContactsOverviewDataSet";
      AlfaPresentationDef presentationDef1 = ms.ViewManager.GetPresentationDef(alfaControlDef.Source);
      for (int index = 0; index < presentationDef1.Methods.Count; ++index)
        presentation.Methods.Add(presentationDef1.Methods[index]);
      for (int index = 0; index < presentationDef1.Items.Count; ++index)
      {
        AlfaPresentationItemDef presentationItemDef = presentationDef1.Items[index];
        presentation.Items.Add(presentationItemDef);
      }
      string str2 = "ADMIN_ContactsOverviewDataSet";
      string str3 = "ITPlanSolution.ContactManagement_ReportView";
      if (string.IsNullOrEmpty(str2))
        return;
      // At this point the report's ViewDef is the same object as alfaViewDef1 in both branches
      // above, so these settings apply to the view just bound.
      aReport.ViewDef.AssemblyClass = str3;
      aReport.ViewDef.AssemblyName = "ITPlan";
      AlfaPresentationDef presentationDef2 = ms.ViewManager.GetPresentationDef(str2);
      if (presentationDef2 == null)
        throw new Exception(string.Format(SolTr.Translate("Presentation object {0} does not exist."), str2));
      presentation.Name = str1;
      presentation.HasDeleteButton = presentationDef2.HasDeleteButton;
      // Buttons named ViewOptions, View and &Delete are left out. Every other button of the
      // dataset presentation is added to PO1 as a new AlfaButton built from the source button.
      for (int index = 0; index < presentationDef2.Buttons.Count; ++index)
      {
        if (!presentationDef2.Buttons[index].Name.Equals("ViewOptions") && !presentationDef2.Buttons[index].Name.Equals("View") && !presentationDef2.Buttons[index].Name.Equals("&Delete"))
        {
          AlfaButton button = new AlfaButton(presentationDef2.Buttons[index]);
          presentation.Buttons.Add(button);
        }
      }
      // Every button of PO1 is enabled. For an OpenReport button on a report with Parameters, the
      // comma-separated parameter list is split, the button's class name plus a colon is added as
      // a prefix, and the list is joined back into the button's ClassName.
      AlfaButtonArray allButtons = presentation.GetAllButtons();
      for (int index = 0; index < allButtons.Count; ++index)
      {
        AlfaButton alfaButton = allButtons[index];
        alfaButton.Enabled = true;
        if (alfaButton.Operation == ButtonOperation.OpenReport && !string.IsNullOrEmpty(aReport.Parameters))
        {
          AlfaStrArray alfaStrArray = new AlfaStrArray(aReport.Parameters, ',');
          alfaStrArray.AddPrefix(alfaButton.ClassName + ":");
          alfaButton.ClassName = alfaStrArray.ToCommaString();
        }
      }
    }

    /// <summary>
    /// A second entry point for OnGetPresentationData that only delegates, so both method names
    /// lead to the same data loading.
    /// </summary>
    [AlfaMethod("ViewHandler", "OnGetPresentationData")]
    public void OnGetSqlDataSet(AlfaPresentationDataSet anObject)
    {
      this.OnGetSimpleDataSet(anObject);
    }

    /// <summary>
    /// Loads report data into the presentation. For Custom reports it first mirrors the filter
    /// controls into the view's context values. It exits early when the report applies to a class
    /// but no base artifact is selected; otherwise it runs the query and sets the result as the
    /// data set, and errors go to the caption bar rather than being thrown.
    /// </summary>
    [AlfaMethod("ViewHandler", "OnGetPresentationData")]
    public override void OnGetSimpleDataSet(
      AlfaPresentationDataSet anObject)
    {
      // GetReport returns null when no report is cached and the view has no owning report, and
      // report.Type is then dereferenced, so the view must belong to a report.
      AlfaReport report = this.GetReport(anObject);
      if (report.Type == AlfaReport.Types.Custom)
      {
        AlfaControl aControl1 = anObject.View.FindControlByName(":chkUsersNoPass");
        if (aControl1 != null)
        {
          AlfaBoolValue aValue = new AlfaBoolValue();
          // Only the exact string True counts as checked. In that case a true bool value replaces
          // any earlier entry under :chkUsersNoPass; any other value removes the entry, so the
          // filter is absent rather than set to false.
          if (aControl1.Data == "True")
          {
            aValue.Datum = true;
            // Removing the key before Add means repeated requests never add a second entry under
            // an existing key.
            if (anObject.View.ContextValueHash.ContainsKey(aControl1.Name))
              anObject.View.ContextValueHash.Remove(aControl1.Name);
            anObject.View.ContextValueHash.Add(aControl1.Name, aValue);
          }
          else if (anObject.View.ContextValueHash.ContainsKey(aControl1.Name))
            anObject.View.ContextValueHash.Remove(aControl1.Name);
        }
        AlfaControl aControl2 = anObject.View.FindControlByName(":chkOnlyDeletionRequested");
        if (aControl2 != null)
        {
          AlfaBoolValue aValue = new AlfaBoolValue();
          if (aControl2.Data == "True")
          {
            aValue.Datum = true;
            if (anObject.View.ContextValueHash.ContainsKey(aControl2.Name))
              anObject.View.ContextValueHash.Remove(aControl2.Name);
            anObject.View.ContextValueHash.Add(aControl2.Name, aValue);
          }
          else if (anObject.View.ContextValueHash.ContainsKey(aControl2.Name))
            anObject.View.ContextValueHash.Remove(aControl2.Name);
        }
        // The search text and the combo selection are copied into the context on every call.
        {
          // Unlike the checkbox values, the search text is stored even when it is empty, and it
          // replaces the previous value.
          AlfaControl aControl3 = anObject.View.FindControlByName(":" + "edtSearch");
          if (aControl3 != null)
          {
            AlfaStrValue alfaStrValue = new AlfaStrValue();
            alfaStrValue.Datum = aControl3.Data;
            if (anObject.View.ContextValueHash.ContainsKey(aControl3.Name))
              anObject.View.ContextValueHash.Remove(aControl3.Name);
            anObject.View.ContextValueHash.Add(aControl3.Name, alfaStrValue);
          }
          AlfaControl alfaControl = anObject.View.FindControlByName(":ComboBox3");
          if (alfaControl != null)
          {
            AlfaRefValue alfaRefValue = new AlfaRefValue();
            // An empty combo selection stores a reference value with no Datum assigned, which
            // still replaces any earlier selection.
            if (!string.IsNullOrEmpty(alfaControl.Data))
              alfaRefValue.Datum = new AlfaReference(alfaControl.Data);
            if (anObject.View.ContextValueHash.ContainsKey(alfaControl.Name))
              anObject.View.ContextValueHash.Remove(alfaControl.Name);
            anObject.View.ContextValueHash.Add(alfaControl.Name, alfaRefValue);
          }
        }
      }
      DiagramViewManager.CreateSaveSilverlightButton(anObject);
      // baseArtifact and report are refreshed on every request, and the report field comes from
      // OwnerTag through a hard cast. The local report from GetReport decides the Custom branch
      // and is the one handed to the executor.
      this.baseArtifact = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
      this.report = (AlfaReport) anObject.View.ViewDef.OwnerTag;
      // A class-bound report with no selected base artifact returns before the caption is cleared,
      // leaving the existing data set untouched.
      if (!string.IsNullOrEmpty(this.report.ApplyToClass) && this.baseArtifact.IsEmpty)
      {
        return;
      }
      else
      {
        anObject.CaptionBarString = "";
        if (report.Type == AlfaReport.Types.Custom)
        {
          // The definition is parsed once from the presentation control. If that control is not a
          // DataSet presentation or its XML is blank, reportDef stays null, and the caption bar
          // shows the missing-definition message as an exception instead of running the query.
          if (this.reportDef == null)
            this.CreateReportDef(anObject.Control);
          try
          {
            if (this.reportDef == null)
              throw new AlfaSolutionException(SolTr.Translate("The report definition does not exist."));
          }
          catch (Exception ex)
          {
            anObject.CaptionBarString = ex.Message;
            anObject.CaptionBarType = CaptionBarType.Exception;
            return;
          }
        }
        try
        {
          // The executor is restricted to this report as a Report-type object and takes
          // AutoWildCard from the model's search manager.
          CustomReportExecutor reportExecutor = new CustomReportExecutor(this.Cntx.ModelSource, AlfaDbRestrictedUserType.Report, (IAlfaDbRestrictedObject) report);
          ((GeneralQueryExecutor) reportExecutor).AutoWildCard = this.Cntx.ModelSource.SearchManager.AutoWildCard;
          AlfaDataSet alfaDataSet = null;
          // Custom reports run the parsed query with its instructions; other reports run
          // report.Query with no instructions. Both calls pass the base artifact and an empty
          // second reference.
          alfaDataSet = report.Type != AlfaReport.Types.Custom ? reportExecutor.ExecuteQuery(anObject, report.Query, (string) null, this.baseArtifact, AlfaReference.Empty) : reportExecutor.ExecuteQuery(anObject, this.reportDef.Query, this.reportDef.QueryInstructions, this.baseArtifact, AlfaReference.Empty);
          // A null or empty result returns early, leaving the previous data set in place.
          if (AlfaDataSet.IsNullOrEmpty(alfaDataSet))
            return;
          ((PageableDataSetBasedPO) anObject).DataSet = alfaDataSet;
        }
        catch (Exception ex)
        {
          // Query failures are attached to the presentation as its caption-bar exception instead
          // of propagating.
          anObject.CaptionBarException = ex;
        }
      }
    }

    /// <summary>
    /// Returns the cached report when it is set. Otherwise it returns the view definition's
    /// OwnerTag if that is an AlfaReport, and null when the view, its definition or such an owner
    /// is missing. It does not fill the cache.
    /// </summary>
    protected AlfaReport GetReport(
      AlfaPresentationObject anObject)
    {
      if (this.report != null)
        return this.report;
      return anObject.View == null || anObject.View.ViewDef == null ? null : anObject.View.ViewDef.OwnerTag as AlfaReport;
    }

    /// <summary>
    /// Parses the control's XML into reportDef only for a Presentation/DataSet control with
    /// non-blank XML. In every other case reportDef is left as it was.
    /// </summary>
    private void CreateReportDef(AlfaControl aCtrl)
    {
      AlfaControlDef controlDef = aCtrl.ControlDef;
      if (!"Presentation".Equals(controlDef.Type) || !"DataSet".Equals(controlDef.SubType) || !(((AlfaObjectDef) controlDef).XmlDef.Trim() != ""))
        return;
      this.reportDef = new ContactManagementReportDef();
      this.reportDef.ReadXml(((AlfaObjectDef) controlDef).XmlDef);
    }

    /// <summary>
    /// Prepares the context when the view opens. It sets the context class name to Person, records
    /// Person in the class lists with translated captions, and sets the checkbox bound to
    /// OnlyUsersWithoutPassword to True or False from the context value. Any exception is stored in
    /// the view's error state instead of being thrown.
    /// </summary>
    public override void OnEnterView(IAlfaView aView)
    {
      AlfaView alfaView;
      try
      {
        alfaView = (AlfaView) aView;
        // A view definition without a class name gets CntxAdminUser and a fresh temporary context
        // instance of that class, matching the class name CreateView assigns.
        if (string.IsNullOrEmpty(aView.ViewDef.ClassName))
        {
          aView.ViewDef.ClassName = "CntxAdminUser";
          ((AlfaPresentationObject) alfaView).ContextInstance = this.Cntx.CreateTmpInstance("CntxAdminUser");
        }
        this.view = alfaView;
        this.cntxInst = this.Cntx.GetInstance(aView.ContextReference);
        this.cntxInst.PutValue("ClassName", "Person");
        this.curClass = "Person";
        // curClass is appended to classNames each time the view is entered, before the translated
        // captions are rebuilt from the whole list.
        this.classNames.Add(this.curClass);
        this.trClassNames = CommonUtil.GetClassTrCaptions(this.Cntx, this.classNames);
        AlfaControl alfaControl = aView.FindControlByProperty("OnlyUsersWithoutPassword");
        // Without a control bound to OnlyUsersWithoutPassword there is nothing to sync, and the
        // method ends.
        if (alfaControl == null)
          return;
        alfaControl.Data = !this.Cntx.GetBoolValue(aView.ContextReference, "OnlyUsersWithoutPassword") ? "False" : "True";
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex);
        return;
      }
    }

    /// <summary>
    /// Builds the list query for a class. The filter has up to three parts: the class's
    /// parametrized dataset SQL, a search over the configured search properties, and a profile
    /// condition. The search is combined with the other two parts by AND, and the record limit
    /// applies only when there is neither dataset SQL nor a profile.
    /// </summary>
    protected override AlfaSql GetSimpleSql(AlfaPresentationObject anObject, SelectorClassDef aClassDef, string aShowProps)
    {
      AlfaClass classByName = this.Cntx.ModelSource.FindClassByName(aClassDef.ClassName);
      AlfaSql alfaSql = null;
      string str1 = "";
      // Dataset SQL is parametrized with the context's BASE reference and the context instance's
      // own reference.
      if (aClassDef.DataSetSql != "")
      {
        new ObjectDataSetDef(this.Cntx);
        AlfaReference toParam = this.Cntx.GetRefValue((IAlfaInstance) this.cntxInst, "BASE");
        str1 = AlfaSql.GetParametrizedSql(this.Cntx, aClassDef.DataSetSql, toParam, this.cntxInst.Reference);
      }
      string str2 = this.Cntx.GetStrValue(anObject.ContextReference, "SearchString");
      string s = str2.Trim();
      alfaSql = new AlfaSql(aClassDef.ClassName, aShowProps, aShowProps);
      // An empty or whitespace-only search string adds no search condition. Otherwise the auto
      // wildcard is applied, and each search property must exist on the class, or an
      // AlfaSolutionException naming it is thrown.
      if (s != "")
      {
        s = this.Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(s);
        AlfaStrArray strArrayValue = this.Cntx.GetStrArrayValue((IAlfaInstance) this.cntxInst, "SearchProperties");
        if (strArrayValue.Count == 1)
        {
          AlfaProperty alfaProperty = classByName.GetProperty(strArrayValue[0]);
          if (alfaProperty == null)
            throw new AlfaSolutionException(SolTr.Translate("Attribute does not exist") + strArrayValue[0]);
          AlfaValue alfaValue = alfaProperty.MakeValue();
          alfaValue.Set(s);
          // When the value is not defined after the search text is set, no condition is created
          // for that property.
          if (alfaValue.Defined())
          {
            string str3 = alfaSql.CreateSearchItem(alfaProperty.Name, alfaValue, false);
            alfaSql.Where = str3;
          }
        }
        // With several properties, the non-empty items are joined into an OR group. For items a
        // and b the loop builds " a b", and Where becomes "(OR  a b)". If no item is produced,
        // Where is set to the empty string; with no search properties at all, Where is not set.
        if (strArrayValue.Count > 1)
        {
          string aStr = "";
          for (int index = 0; index < strArrayValue.Count; ++index)
          {
            AlfaProperty alfaProperty = classByName.GetProperty(strArrayValue[index]);
            if (alfaProperty == null)
              throw new AlfaSolutionException(SolTr.Translate("Attribute does not exist") + strArrayValue[index]);
            AlfaValue alfaValue = alfaProperty.MakeValue();
            alfaValue.Set(s);
            if (alfaValue.Defined())
            {
              string str3 = alfaSql.CreateSearchItem(alfaProperty.Name, alfaValue, false);
              if (str3 != "")
                aStr = aStr + " " + str3;
            }
          }
          if (aStr != "")
            aStr = "(OR " + aStr + ")";
          alfaSql.Where = aStr;
        }
      }
      AlfaReference refValue = this.Cntx.GetRefValue(anObject.ContextReference, "Profile");
      // A selected profile appends " PROFILES ContainsOR '<profile>' " to the dataset SQL part,
      // with the reference's string form between the quotes.
      if (!refValue.IsEmpty)
        str1 = str1 + " PROFILES ContainsOR '" + refValue + "' ";
      if (str1 != "")
      {
        // When both parts are present, Where becomes "(AND <search> <rest>)". For search item a
        // and profile P with no dataset SQL, that is "(AND a  PROFILES ContainsOR 'P' )".
        if (alfaSql.Where != "")
          alfaSql.Where = "(AND " + alfaSql.Where + " " + str1 + ")";
        else
          alfaSql.Where = str1;
      }
      // The handler's iMaxRecCount limit is applied only when there is neither dataset SQL nor a
      // profile; a search condition alone keeps the limit.
      if (str1 == "")
        alfaSql.MaxRecCount = this.iMaxRecCount;
      return alfaSql;
    }
  }
}
