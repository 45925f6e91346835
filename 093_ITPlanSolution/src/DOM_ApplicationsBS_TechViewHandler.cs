/*
 * Supplies data for several domain-level views of a model: a process-by-application matrix,
 * diagram openers, selection lists for dashboards and capability maps, and a filtered list of
 * enterprise releases. Each class is marked with AlfaClassAttribute("ViewHandler"), and each
 * public handler carries an AlfaMethodAttribute that names the event it answers, such as
 * OnGetPresentationData, OnOpenDiagram, OnGetControlData, OnEnterView or OnBeforeNavigate.
 * Handlers read their inputs from the view's context reference (selected domain, roadmap,
 * statuses, search text and so on) and write results into the control, matrix or presentation data
 * set. Most handlers catch every exception and record it in the ErrorState of the view or object
 * instead of letting it propagate.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Drawing;
using ZendeLin;
using QuanoLix.Cryptography;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net;
using Lucene.Net.Store;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Index;
using Lucene.Net.Documents;
using System.Web;
using System.IO.Compression;
using ObdaLix;
using System.Xml.Linq;
using System.Linq;
namespace ITPlanSolution
{
	/// <summary>
	/// Builds a matrix with one column for each business process of the view's base object. Under
	/// the process headers it places a row of the applications that support each process. When a
	/// roadmap is chosen, it also adds a row of the components planned for those processes.
	/// </summary>
	[AlfaClassAttribute("ViewHandler")]
	public class DOM_ApplicationsBS_Tech : AlfaExecutable
	{
    public DOM_ApplicationsBS_Tech ()
    {
    }
    

    //событие OnGetPresentationData класса ViewHandler в представлении DOM_ApplicationsBS_Tech
    [AlfaMethodAttribute("ViewHandler", "OnGetPresentationData")]
    public void OnGetData(AlfaMatrix anObject)
    {
      // Worked layout: with 3 processes and some components found, the matrix is 4 columns by 3
      // rows, with row 0 and column 0 fixed. Row 0 holds the base object's name and the process
      // headers in columns 1 to 3, row 1 holds components and row 2 holds applications. Without
      // components the matrix is 4 by 2 and applications sit in row 1.
      try
      {
        AlfaClass appClass = Cntx.FindClassByName("Application");
        AlfaClass compClass = Cntx.FindClassByName("Component");
        AlfaClass processClass = Cntx.FindClassByName("BusinessProcess");
        AlfaClass domainClass = Cntx.FindClassByName("Domain");

        // An empty reference here means no roadmap is selected, and that skips the component query
        // below.
        AlfaReference roadmapRef = anObject.View.GetCntxRefValue("cmbBlueprint");


        //получение процессов
        AlfaSql sql = new AlfaSql("BusinessProcess", "LevelID,Name", "LevelIDNum");
        // Selects the processes whose Domain is the base object, ordered by LevelIDNum; this order
        // fixes the column positions.
        sql.Where = String.Format("Domain = '{0}'", anObject.BaseReference);
        AlfaDataSet procDataSet = Cntx.GetDataSet(sql);
        if (AlfaDataSet.IsNullOrEmpty(procDataSet))
        {
          // With no processes the method leaves before sizing the matrix, so nothing is drawn.
          return;
        }

        // procRefs follows procDataSet's row order, so a process's index in it plus one is its
        // column; the lookups further down rely on this.
        AlfaRefArray procRefs = procDataSet.GetRowsReferences();

        // Each result row pairs an application with one process through BUSINESSSUPPORT, so an
        // application that supports two processes comes back twice, once for each column.
        string mySql = @"SELECT DISTINCT APP.REFSTR APPREF, APP.NAME APPNAME, APP.VERSION APPVER, APP.STEREOTYPE APPST, APP.STEREOTYPE APPST, BS.XOBJECT PROCREF FROM APPLICATION APP
INNER JOIN BUSINESSSUPPORT BS ON BS.OBJECT = APP.REFSTR AND BS.XOBJECT IN {0} ORDER BY APPNAME, APPVER";
        // {0} becomes the list of process references in native SQL form, used by the IN clause.
        mySql = String.Format(mySql, procRefs.ToString_NativeSql());

        AlfaDataSet appDataSet = Cntx.ModelSource.GetDataSetSql(mySql);


        AlfaDataSet compDataSet = null;
        //получение компонент только по выбранной дорожной карте
        if (!roadmapRef.IsEmpty)
        {
          // Components are reached through the TACTICALBUSINESSSUPPORT link of their ICT object,
          // limited to the chosen roadmap and to the same processes.
          mySql = @"SELECT DISTINCT COMP.REFSTR COMPREF, COMP.NAME COMPNAME, COMP.VERSION COMPVER, COMP.STEREOTYPE COMPST, BS.XOBJECT PROCREF FROM ICTOBJECT ICTO
INNER JOIN TACTICALBUSINESSSUPPORT BS ON BS.OBJECT = ICTO.REFSTR AND BS.XOBJECT IN {0} AND BS.ITMASTERPLAN = '{1}'
INNER JOIN COMPONENT COMP ON COMP.ICTOBJECT = ICTO.REFSTR ORDER BY COMPNAME, COMPVER";
          mySql = String.Format(mySql, procRefs.ToString_NativeSql(), roadmapRef);

          compDataSet = Cntx.ModelSource.GetDataSetSql(mySql);
        }

        // One column per process, plus the fixed header column.
        int colCount = procDataSet.Count + 1;
        // Starts with the header row and the application row; a component row is added only when
        // the component query returned rows.
        int rowCount = 2;

        if (!AlfaDataSet.IsNullOrEmpty(compDataSet))
        {
          rowCount += 1;
        }

        anObject.MatrixSize = new System.Drawing.Size(colCount, rowCount);
        //-- Заголовок столбца
        anObject.FixedColCount = 1;
        anObject.FixedRowCount = 1;

        // Applications move down to row 2 when the component row takes row 1.
        int applicationRow = 1;
        if (!AlfaDataSet.IsNullOrEmpty(compDataSet))
        {
          anObject.FixedRowCount = 2;
          applicationRow = 2;
        }

        //-
        string title = Cntx.GetStrValue(anObject.BaseReference, "Name");
        // The corner cell shows the base object's name together with its reference.
        AlfaMatrixItem item = anObject.CreateItem(0, 0, new AlfaRefImage(anObject.BaseReference, title));
        SetItemAttributes(item);

        //-- бизнес-процессы
        for (int i = 0; i < procDataSet.Count; i++)
        {
          item = anObject.CreateItem(0, i + 1, procDataSet.GetRefImage(i, " ",true));
          SetItemAttributes(item);
        }

        //-- компоненты
        if (!AlfaDataSet.IsNullOrEmpty(compDataSet))
        {
          // Label cell of the component row; its colors are set here directly, and
          // SetItemAttributes is not called on it.
          item = anObject.CreateItem(1, 0, SolTr.Translate("Blueprint"));
          item.BColor = Color.Blue;
          item.FColor = Color.Gold;

          for (int i = 0; i < compDataSet.Count; i++)
          {
            string title1 = compDataSet.GetCombinedString(i, "COMPNAME,COMPVER", " v.");
            AlfaReference compRef = compDataSet.GetReference(i, "COMPREF");
            AlfaReference processRef = compDataSet.GetReference(i, "PROCREF");
            // Rows whose process is not among the columns (index -1) are skipped. Several rows for
            // the same process target the same cell.
            int index = procRefs.IndexOf(processRef);
            if (index != -1)
            {
              item = anObject.CreateItem(1, index + 1, new AlfaRefImage(compRef, title1));
              item.Stereotype = compClass.GetStereotypeIndex(compDataSet.GetString(i, "COMPST"));
              SetItemAttributes(item);
            }
          }

        }

        //-- приложения

        if (!AlfaDataSet.IsNullOrEmpty(appDataSet))
        {
          // Label cell in column 0 of the application row; only its background color is set.
          item = anObject.CreateItem(applicationRow, 0, SolTr.Translate("Applications"));
          item.BColor = Color.Yellow;

          for (int i = 0; i < appDataSet.Count; i++)
          {
            string title1 = appDataSet.GetCombinedString(i, "APPNAME,APPVER", " v.");
            AlfaReference appRef = appDataSet.GetReference(i, "APPREF");
            AlfaReference processRef = appDataSet.GetReference(i, "PROCREF");
            int index = procRefs.IndexOf(processRef);
            if (index != -1)
            {
              item = anObject.CreateItem(applicationRow, index + 1, new AlfaRefImage(appRef, title1));
              item.Stereotype = appClass.GetStereotypeIndex(appDataSet.GetString(i, "APPST"));
              SetItemAttributes(item);
            }
          }

        }


      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex);
      }
    }


    /// <summary>
    /// Looks up display settings by class name, extended with ":" and the stereotype name when the
    /// stereotype is not -1. For example, an Application item with a stereotype looks up
    /// "Application:" followed by that stereotype's name. Only a non-empty picture and non-empty
    /// colors are copied, so settings that are unset keep the item's current look. Items whose
    /// class or settings are not found stay unchanged.
    /// </summary>
    void SetItemAttributes(AlfaMatrixItem anItem)
    {
      AlfaClass classInst = Cntx.FindClassById(anItem.Reference.ClassId);
      if (classInst != null)
      {
        string className = classInst.Name;
        if (anItem.Stereotype != -1)
          className = className + ":" + classInst.GetStereotypeName(anItem.Stereotype);
        AlfaClassSettings classSettings = Cntx.ModelSource.Solution.GetClassSettings(className);
        if (classSettings != null)
        {
          if (classSettings.Picture != "")
            anItem.Picture = classSettings.Picture;
          if (classSettings.BackColor != Color.Empty)
            anItem.BColor = classSettings.BackColor;
          if (classSettings.ForeColor != Color.Empty)
            anItem.FColor = classSettings.ForeColor;
        }

      }
    }



    
  }//Класс DOM_ApplicationsBS_Tech


  
	/// <summary>
	/// Opens the view's base object itself as a diagram in design mode; nothing is opened when that
	/// reference is empty.
	/// </summary>
	[AlfaClassAttribute("ViewHandler")]
	public class DOM_APP_OtherStaticDiagramViewHandler : StatusLinkDiagramViewHandler
	{
    
    //событие OnOpenDiagram класса ViewHandler в представлении DOM_APP_OtherStaticDiagram
    [AlfaMethodAttribute("ViewHandler", "OnOpenDiagram")]
    public override void OnOpenDiagram(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaReference diagramRef = GetDiagramReference(aView.BaseReference);
        if (!diagramRef.IsEmpty)
        {
          aCtrl.Data = DiagramUtility.GetOpenDiagramData(Cntx, diagramRef, AlfaDiagramOpenInfo.OpenMode.DiagramDesign); 
        }

      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex);
      }
    }

    /// <summary>
    /// Returns the base reference unchanged, so the base object is treated as the diagram.
    /// </summary>
    private AlfaReference GetDiagramReference(AlfaReference aBaseRef)
    {
      AlfaReference diagramRef = aBaseRef;
      return diagramRef;
    }


    
  }//Класс DOM_APP_OtherStaticDiagramViewHandler



  
	/// <summary>
	/// Opens the diagram that belongs to the view's base object in design mode, creating a primary
	/// diagram when none is found.
	/// </summary>
	[AlfaClassAttribute("ViewHandler")]
	public class DOM_APP_StaticDiagramViewHandler : StatusLinkDiagramViewHandler
	{
    public DOM_APP_StaticDiagramViewHandler ()
    {
    }
    
    //событие OnOpenDiagram класса ViewHandler в представлении DOM_APP_StaticDiagram
    [AlfaMethodAttribute("ViewHandler", "OnOpenDiagram")]
    public override void OnOpenDiagram(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaReference diagramRef = GetDiagramReference(aView.BaseReference);
        // When the lookup finds nothing, DOM_AppDiagramsDataSet.CreatePrimaryDiagram creates one.
        // If that also returns an empty reference, the control's data is left as it was.
        if (diagramRef.IsEmpty)
          diagramRef = DOM_AppDiagramsDataSet.CreatePrimaryDiagram(Cntx, aView.BaseReference);

        if (!diagramRef.IsEmpty)
        {
          aCtrl.Data = DiagramUtility.GetOpenDiagramData(Cntx, diagramRef, AlfaDiagramOpenInfo.OpenMode.DiagramDesign); 
        }

      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex);
      }
    }

    /// <summary>
    /// Resolves the diagram in three ways. An object whose class descends from USERPROJECT is
    /// itself the diagram. An Application uses an ApplicationDiagram whose MASTEROBJECT contains
    /// it. Any other class uses the DomainApplicationDiagram marked PRIMARY = 1. The result is
    /// empty when the class is unknown or no row matches.
    /// </summary>
    private AlfaReference GetDiagramReference(AlfaReference aBaseRef)
    {
      AlfaReference diagramRef = AlfaReference.Empty;
      AlfaClass instClass = Cntx.ModelSource.FindClassById(aBaseRef.ClassId);
      if (instClass != null)
      {
        if (instClass.HasParent("USERPROJECT"))
        {
          diagramRef = aBaseRef;
        }
        else
        {
          AlfaSql sql = null;
          if (instClass.Name == "Application")
          {
            sql = new AlfaSql("ApplicationDiagram", "", "");
            sql.Where = "MASTEROBJECT Contains " + aBaseRef.ToSqlString();
          }
          else
          {
            sql = new AlfaSql("DomainApplicationDiagram", "", "");
            sql.Where = "(AND MASTEROBJECT Contains " + aBaseRef.ToSqlString() + " PRIMARY = 1)";
          }

          AlfaDataSet ds = Cntx.GetDataSet(sql);
          // Only the first matching row is used when several diagrams qualify.
          if (ds.Count > 0)
            diagramRef = ds[0].Reference;

        }
      }
      return diagramRef;
    }

    //событие OnGetControlData класса ViewHandler в представлении DOM_APP_StaticDiagram
    [AlfaMethodAttribute("ViewHandler", "OnGetControlData")]
    public override void OnGetObjectPropertyValues(IAlfaView aView, IAlfaControl aCtrl)
    {
      // Offers the property values available to DomainApplicationDiagram classes, and marks again
      // the ones saved as text in the ObjectPropertyValue context variable.
      try
      {
        AlfaStrArray classes = DiagramUtility.GetAvailableClasses("DomainApplicationDiagram");
        AlfaDataSet ds = DiagramUtility.GetObjectPropertyValuesDataSet(Cntx, classes);
        // Отмечаем выбранные значения
        string cfgStr = Cntx.GetStrValue(aView.ContextReference, "ObjectPropertyValue", false);
        AlfaStrArray selectedProps = new AlfaStrArray();
        selectedProps.SetFromText(cfgStr);

        for (int row=0; row<selectedProps.Count; row++)
          ds.Select(selectedProps[row], true);

        aCtrl.DataSet = ds;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex);
      }
    }



    
  }//Класс DOM_APP_StaticDiagramViewHandler


  
	/// <summary>
	/// Supplies the evaluation types available for BusinessFunction, with an empty row in front and
	/// the stored EvaluationType selected.
	/// </summary>
	[AlfaClassAttribute("ViewHandler")]
	public class DOM_CapabilityMap_ViewHandler : AlfaExecutable
	{
    public DOM_CapabilityMap_ViewHandler ()
    {
    }
    
    //событие OnGetControlData класса ViewHandler в представлении DOM_CapabilityMap
    [AlfaMethodAttribute("ViewHandler", "OnGetControlData")]
    public void OnGetEvaluationTypes(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        ((AlfaControl)aCtrl).ClearData();
        AlfaDataSet evDataSet = new EvaluationManager(Cntx).GetAvaliableEvaluationTypes("BusinessFunction");
        if (evDataSet == null || evDataSet.Count == 0)
          return;

        // The row inserted at position 0 gives the list a blank choice ahead of the real types.
        evDataSet.InsertRow(0);
        //ставим текущий выбранный параметр
        AlfaReference evTypeRef = Cntx.GetRefValue(aView.ContextReference, "EvaluationType");
        if (!evTypeRef.IsEmpty)
          evDataSet.Select(evTypeRef, true);

        aCtrl.DataSet = evDataSet;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex);
      }
    }




    
  }//Класс DOM_CapabilityMap_ViewHandler



  
	/// <summary>
	/// Lists the object types known to DomainManager and keeps the ObjectType context variable set
	/// to one of them.
	/// </summary>
	[AlfaClassAttribute("ViewHandler")]
	public class DOM_ExchangeDektop_ViewHandler : AlfaExecutable
	{
    private AlfaStrArray objectTypes = new AlfaStrArray();

    public DOM_ExchangeDektop_ViewHandler ()
    {
    }
    
    //событие OnGetControlData класса ViewHandler в представлении DOM_ExchangeDektop
    [AlfaMethodAttribute("ViewHandler", "OnGetControlData")]
    public void OnGetObjectTypes(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        DomainManager domMngr = new DomainManager(Cntx);

        AlfaDataSet ds = Cntx.CreateDataSet();
        ds.AddColumn("Name", AlfaValueType.String);

        // Type names with no matching class are skipped. Each kept row stores the raw type name as
        // its value and shows the translated class caption.
        for (int i = 0; i < domMngr.ObjectTypes.Count; i++)
        {
          string objTypeStr = domMngr.ObjectTypes[i];
          AlfaClass classDef = Cntx.FindClassByName(objTypeStr);
          if (classDef == null)
            continue;

          string translated = Tr.TranslateMM(classDef.Caption);
          ds.AddEmptyRow();
          ds.PutValue(ds.Count - 1, "Name", objTypeStr);
          ds[ds.Count - 1][0].TranslatedDatum = translated;
        }

        string type = Cntx.GetStrValue(aView.ContextReference, "ObjectType");
        // When nothing is stored, the first object type becomes the default and is written back to
        // the context before it is selected.
        if (type == "")
        {
          type = domMngr.ObjectTypes[0];
          Cntx.PutValue(aView.ContextReference, "ObjectType", type);
        }
        ds.Select(type, true);

        aCtrl.DataSet = ds;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex);
      }
    }
    
  }//Класс DOM_ExchangeDektop_ViewHandler


  
	/// <summary>
	/// Opens the view's base object itself as a diagram in design mode; nothing is opened when that
	/// reference is empty.
	/// </summary>
	[AlfaClassAttribute("ViewHandler")]
	public class DOM_OtherStaticDiagramViewHandler : StatusLinkDiagramViewHandler
	{
    
    //событие OnOpenDiagram класса ViewHandler в представлении DOM_OtherStaticDiagram
    [AlfaMethodAttribute("ViewHandler", "OnOpenDiagram")]
    public override void OnOpenDiagram(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaReference diagramRef = GetDiagramReference(aView.BaseReference);
        if (!diagramRef.IsEmpty)
        {
          aCtrl.Data = DiagramUtility.GetOpenDiagramData(Cntx, diagramRef, AlfaDiagramOpenInfo.OpenMode.DiagramDesign); 
        }

      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex);
      }
    }

    /// <summary>
    /// Returns the base reference unchanged, so the base object is treated as the diagram.
    /// </summary>
    private AlfaReference GetDiagramReference(AlfaReference aBaseRef)
    {
      AlfaReference diagramRef = aBaseRef;
      return diagramRef;
    }


    
  }//Класс DOM_OtherStaticDiagramViewHandler



  
	/// <summary>
	/// Opens the primary DomainFunctionDiagram of the view's base object in design mode. If none is
	/// found, it first creates one through DOM_DiagramsDataSet.CreatePrimaryDiagram.
	/// </summary>
	[AlfaClassAttribute("ViewHandler")]
	public class DOM_StaticDiagramViewHandler : StatusLinkDiagramViewHandler
	{
    public DOM_StaticDiagramViewHandler ()
    {
    }
    
    //событие OnOpenDiagram класса ViewHandler в представлении DOM_StaticDiagram
    [AlfaMethodAttribute("ViewHandler", "OnOpenDiagram")]
    public override void OnOpenDiagram(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaReference diagramRef = GetDiagramReference(aView.BaseReference);
        if (diagramRef.IsEmpty)
          diagramRef = DOM_DiagramsDataSet.CreatePrimaryDiagram(Cntx, aView.BaseReference);

        if (!diagramRef.IsEmpty)
        {
          aCtrl.Data = DiagramUtility.GetOpenDiagramData(Cntx, diagramRef, AlfaDiagramOpenInfo.OpenMode.DiagramDesign); 
        }

      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex);
      }
    }

    /// <summary>
    /// An object whose class descends from USERPROJECT is itself the diagram. For any other class,
    /// the first DomainFunctionDiagram marked PRIMARY = 1 whose MASTEROBJECT contains the object is
    /// used. The result is empty when the class is unknown or no row matches.
    /// </summary>
    private AlfaReference GetDiagramReference(AlfaReference aBaseRef)
    {
      AlfaReference diagramRef = AlfaReference.Empty;
      AlfaClass instClass = Cntx.ModelSource.FindClassById(aBaseRef.ClassId);
      if (instClass != null)
      {
        if (instClass.HasParent("USERPROJECT"))
        {
          diagramRef = aBaseRef;
        }
        else
        {
          AlfaSql sql = new AlfaSql("DomainFunctionDiagram", "", "");
          sql.Where = "(AND MASTEROBJECT Contains " + aBaseRef.ToSqlString() + " PRIMARY = 1)";

          AlfaDataSet ds = Cntx.GetDataSet(sql);
          if (ds.Count > 0)
            diagramRef = ds[0].Reference;

        }
      }
      return diagramRef;
    }



    
  }//Класс DOM_StaticDiagramViewHandler



  
	/// <summary>
	/// Dashboard handler that sets captions when the view is entered, lists the domains of the top
	/// two levels, and redirects navigation to the chosen domain.
	/// </summary>
	[AlfaClassAttribute("ViewHandler")]
	public class DSHB_CIO_ViewHandler : AlfaExecutable
	{
    public DSHB_CIO_ViewHandler ()
    {
    }
    
    //событие OnEnterView класса ViewHandler в представлении Dhb_Cio
    [AlfaMethodAttribute("ViewHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      IAlfaControl control = aView.FindControl("DomainLabel");
      if (control != null)
        control.Data = SolTr.Translate("Domain");

      AlfaControl control1 = (AlfaControl)aView.FindControl("txtCosts");
      if (control1 != null)
      {
        // The txtCosts caption gets a space and the current year from DateTime.Today appended
        // after its translated text.
        control1.Data = Tr.TranslateMM(control1.ControlDef.Caption) + " " + System.DateTime.Today.Year;
      }
    }

    //событие OnGetControlData класса ViewHandler в представлении Dhb_Cio
    [AlfaMethodAttribute("ViewHandler", "OnGetControlData")]
    public void GetDomains(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaClass domainClass = Cntx.ModelSource.FindClassByName("Domain");

        if (domainClass == null)
          return;

        AlfaReference curRef = Cntx.GetRefValue(aView.ContextReference, "Domain");

        AlfaSql sql = new AlfaSql("Domain", "LevelIDNum,Name", "LevelIDNum");
        // Four underscores match exactly four characters and eight match exactly eight, so only
        // domains whose LevelIDNum is 4 or 8 characters long are listed.
        sql.Where = "(OR LevelIDNum like '____' LevelIDNum like '________')";
        AlfaDataSet dataSet = Cntx.GetDataSet(sql);
        if (dataSet.Count == 0)
          return;

        for (int i = 0; i < dataSet.Count; i++)
        {
          string levelIdNum = dataSet.GetString(i, "Name");
          // Domains whose LevelIDNum is longer than 4 characters get their name indented by four
          // spaces.
          if (!(dataSet.GetString(i, "LevelIDNum").Length <= 4))
            dataSet.PutValue(i, "Name", "    " + levelIdNum);
        }

        // LevelIDNum was needed only for the indent test, so it is removed before the data set
        // reaches the control.
        dataSet.RemoveColumn("LevelIDNum");

        // If the stored domain is not listed, the first row is stored and selected instead, so the
        // Domain variable always names a listed domain.
        if (dataSet.Rows.IndexOf(curRef) != -1)
          dataSet.Select(curRef, true);
        else
        {
          Cntx.PutValue(aView.ContextReference, "Domain", dataSet[0].Reference);
          dataSet.Select(0, true);
        }

        aCtrl.DataSet = dataSet;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex);
      }
    }




    //событие OnBeforeNavigate класса ViewHandler в представлении Dhb_Cio
    [AlfaMethodAttribute("ViewHandler", "OnBeforeNavigate")]
    public void OnBeforeNavigateAnchor(IPresentationObject anObject, AlfaActionInfo anInfo)
    {
      // anInfo.Reference - указывает ссылку на объект текущей модели, к которой будет осуществлен переход.
      AlfaControl ctrl = (AlfaControl)anObject;
      //объект для перехода получаем по ссылке в переменной Domain
      anInfo.Reference = Cntx.GetRefValue(ctrl.View.ContextReference, "Domain");
    }
    
  }//Класс DSHB_CIO_ViewHandler



  
	/// <summary>
	/// Marked as a view handler but adds nothing of its own; all behavior comes from
	/// ApplicationDiagramReport.
	/// </summary>
	[AlfaClassAttribute("ViewHandler")]
	public class DVC_DiagramReportViewHandler : ApplicationDiagramReport
	{
    public DVC_DiagramReportViewHandler ()
    {
    }


    
  }//Класс DVC_DiagramReportViewHandler



  
	/// <summary>
	/// Lists EnterpriseRelease objects filtered by an authorization reference, search text, chosen
	/// statuses and a date condition, and supplies the status checklist that feeds the Statuses
	/// variable.
	/// </summary>
	[AlfaClassAttribute("ViewHandler")]
	public class ENTRLS_CaptureReleases : ARTIFACT_CaptureObjects_ViewHandler
	{
    public ENTRLS_CaptureReleases ()
    {
    }
    
    //событие OnEnterView класса ViewHandler в представлении ENTRLS_CaptureReleases
    [AlfaMethodAttribute("ViewHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
    }
    
    //событие OnGetControlData класса ViewHandler в представлении ENTRLS_CaptureReleases
    [AlfaMethodAttribute("ViewHandler", "OnGetControlData")]
    public void OnGetStatusSet(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        string className = "EnterpriseRelease";

        // All statuses defined for EnterpriseRelease are offered and translated for display.
        AlfaStrArray statusSet = Cntx.ReleaseStatusManager.GetObjectAllStatuses(className);

        AlfaDataSet statusSetDs = Cntx.CreateStringDataSet(statusSet,false,false,false);
        CommonUtil.TranslateMMDataSet(statusSetDs);

        // Отметим ранее выбранные статусы
        string savedCfg = Cntx.GetStrValue(aView.ContextReference, "Statuses", false);
        AlfaStrArray selectedStatuses = new AlfaStrArray();
        selectedStatuses.SetFromText(savedCfg);
        for (int i = 0; i < selectedStatuses.Count; i++)
          statusSetDs.Select(selectedStatuses[i], true);

        // The list is rebuilt from the rows actually selected, so the Statuses value written back
        // holds only statuses present in the current set. A saved status that is no longer in the
        // set is dropped.
        statusSet = new AlfaStrArray();
        for (int j = 0; j < statusSetDs.Count; j++)
          if (statusSetDs[j].IsSelected)
            statusSet.Add(statusSetDs[j].GetString(0, false));

        Cntx.PutValue(aView.ContextReference, "Statuses", statusSet.ToText());

        aCtrl.DataSet = statusSetDs;

      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex);
      }
    }

    //событие OnGetPresentationData класса ViewHandler в представлении ENTRLS_CaptureReleases
    [AlfaMethodAttribute("ViewHandler", "OnGetPresentationData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Clearing first means a failure leaves the presentation without data rather than showing
        // the previous list.
        anObject.DataSet = null;

        AlfaReference authRef = Cntx.GetRefValue(anObject.ContextReference, "Authorization");
        AlfaDataSet ds = null;
        string selectColumns = "ID,Name,Status,StartDate,EndDate";
        string orderColumns = "Name,Status,StartDate,EndDate";

        // Если задан текст поиска, получим искомые строки
        string searchStr = Cntx.GetStrValue(anObject.ContextReference, "SearchString").Trim();
        // The trimmed search text is passed through the search manager's auto-wildcard step before
        // it is used in the like conditions.
        searchStr = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchStr);
        
        string savedStatusesCfg = Cntx.GetStrValue(anObject.ContextReference, "Statuses", false);
        AlfaStrArray statuses = new AlfaStrArray();
        statuses.SetFromText(savedStatusesCfg);
        // Drops any empty entry, so no Status = '' condition is built.
        statuses.Remove("");

        string dateMode = Cntx.GetStrValue(anObject.ContextReference, "DateSearchMode");
        DateTime dateValue = Cntx.GetDateTimeValue(anObject.ContextReference, "Date");

        // The class of the Authorization reference picks the query: a Person matches on
        // ResponsibleUser, a UserGroup on ResponsibleUserGroups, and class id 0 picks either the
        // deputy branch or an unrestricted list. Every branch applies the user's mandate mask.
        if (authRef.ClassId == Cntx.GetClassId("Person"))
        {
          AlfaSql sql = new AlfaSql("EnterpriseRelease", selectColumns, orderColumns);
          // The AND group is left open so that AddFilter's conditions join it; the closing
          // parenthesis is appended after the call.
          sql.Where = "(AND ResponsibleUser Contains " + authRef.ToSqlString() + " ";
          AddFilter(sql, searchStr, statuses, dateMode, dateValue);
          sql.Where += ")";

          sql.Mandates = Cntx.UserMandateMask;
          ds = Cntx.GetDataSet(sql);
        }
        if (authRef.ClassId == 0)
        {
          if (authRef.InstanceId != 0)// Если установлен идентификатор замещаемого лица
          {
            // A non-zero instance id with class id 0 switches to releases on which the current
            // user is recorded as Deputy.
            authRef = Cntx.GetCurrentUser().Reference;
            AlfaSql deputySql = new AlfaSql("Deputy", "Object");
            deputySql.Where = "(AND Object TypeOf '" + Cntx.GetClassId("EnterpriseRelease").ToString() + "' " +
                              "Deputy Contains " + authRef.ToSqlString() + ")";

            ds = Cntx.GetDataSet(deputySql);

            AlfaRefArray refArray = ds.GetColumnRefArray("Object");
            // One release can have several Deputy rows, so duplicate references are removed before
            // the select.
            refArray.RemoveDuplications();
            // When no releases are found, a single reference (0, 1) is added so AlfaSelectSql
            // still receives a non-empty list.
            if (refArray.Count == 0)
              refArray.Add(new AlfaReference(0, 1));

            AlfaSelectSql selectSql = new AlfaSelectSql("EnterpriseRelease", refArray, selectColumns, orderColumns);
            AddFilter(selectSql, searchStr, statuses, dateMode, dateValue);
            selectSql.Mandates = Cntx.UserMandateMask;
            ds = Cntx.GetDataSet(selectSql);
          }
          else// Запись не отобрана ограничением.
          {
            // Neither id is set, so releases are filtered only by AddFilter's conditions.
            AlfaSql sql = new AlfaSql("EnterpriseRelease", selectColumns, orderColumns);
            AddFilter(sql, searchStr, statuses, dateMode, dateValue);
            sql.Mandates = Cntx.UserMandateMask;
            ds = Cntx.GetDataSet(sql);
          }
        }
        if (authRef.ClassId == Cntx.GetClassId("UserGroup"))
        {
          AlfaRefArray refArray = new AlfaRefArray(authRef);
          // With RightsInheritence on, the group list is expanded through the rights manager
          // before the CONTAINSOR match.
          if (Cntx.GetBoolValue(anObject.ContextReference, "RightsInheritence"))
            refArray = Cntx.RightsManager.GetUserVirtualUserGroups(refArray);
          AlfaSql sql = new AlfaSql("EnterpriseRelease", selectColumns, orderColumns);
          sql.Where = "(AND ResponsibleUserGroups CONTAINSOR " + refArray.ToSqlString() + " ";
          AddFilter(sql, searchStr, statuses, dateMode, dateValue);
          sql.Where += ")";
          sql.Mandates = Cntx.UserMandateMask;
          ds = Cntx.GetDataSet(sql);
        }

        // ID and Name are tree columns, 10 and 60 wide; Status, Start Date and End Date are plain
        // 10-wide columns.
        ds.Info = new AlfaDataSetInfo();
        ds.Info.CreateColInfo(SolTr.Translate("ID"), ds.GetColIndex("ID"), 10).IsTreeColumn = true;
        ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 60).IsTreeColumn = true;
        ds.Info.CreateColInfo(SolTr.Translate("Status"), ds.GetColIndex("Status"), 10).IsTreeColumn = false;
        ds.Info.CreateColInfo(SolTr.Translate("Start Date"), ds.GetColIndex("StartDate"), 10).IsTreeColumn = false;
        ds.Info.CreateColInfo(SolTr.Translate("End Date"), ds.GetColIndex("EndDate"), 10).IsTreeColumn = false;

        anObject.DataSet = ds;
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex);
      }
    }

    /// <summary>
    /// Appends conditions to sql.Where: a like match on Name or ID, an OR group of statuses, and at
    /// most one date comparison. For example, search "abc*" with status "Open" and an empty Where
    /// gives " (AND  (OR Name like 'abc*' ID like 'abc*')  (OR Status = 'Open') )". When Where
    /// already held an open group, the conditions join that group instead of being wrapped.
    /// </summary>
    void AddFilter(AlfaSql sql, string aSearchStr, AlfaStrArray statuses, string dateSearchMode, DateTime date)
    {
      // first records whether the caller supplied no Where, which decides the final wrapping.
      bool first = sql.Where == "";

      if (aSearchStr != "")// Если задан текст поиска, получим искомые строки
      {
        string escapedStr = AlfaSql.GetSqlString(aSearchStr);
        sql.Where += " (OR Name like '" + escapedStr + "' ID like '" + escapedStr + "') ";
      }

      if (statuses.Count > 0)
      {
        // Добавляем условие по статусам
        sql.Where += " (OR";
        for (int i = 0; i < statuses.Count; i++)
          sql.Where += " Status = '" + AlfaSql.GetSqlString(statuses[i]) + "'";
        sql.Where += ")";
      }

      // A date condition is added only when both a mode and a date other than DateTime.MinValue
      // are set; an unrecognized mode adds nothing.
      if (dateSearchMode != "" && date != DateTime.MinValue)
      {
        string dateStr = Cntx.GetDateSqlString(date);
        switch (dateSearchMode)
        {
          case "Start date before":
            sql.Where += " StartDate < '" + dateStr + "' ";
            break;
          case "Start date after":
            sql.Where += " StartDate > '" + dateStr + "' ";
            break;
          case "End date before":
            sql.Where += " EndDate < '" + dateStr + "' ";
            break;
          case "End date after":
            sql.Where += " EndDate > '" + dateStr + "' ";
            break;
          case "Creation date before":
            sql.Where += " CREATION_DATE < '" + dateStr + "' ";
            break;
          case "Creation date after":
            sql.Where += " CREATION_DATE > '" + dateStr + "' ";
            break;
        }
      }
      
      // Wraps the conditions in an AND group only when this method created the whole Where and
      // something was appended.
      if (first && sql.Where != "")
        sql.Where = " (AND " + sql.Where + " )";// И добавляем условие по поиску
    }


    [AlfaMethodAttribute("ViewHandler", "OnCreateInstance")]
    public void OnCreateInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
    }

    [AlfaMethodAttribute("ViewHandler", "OnDeleteInstance")]
    public void OnDeleteInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
    }



    
  }//Класс ENTRLS_CaptureReleases


}//Пространство имен ITPlanSolution
