/*
 * Editor handler for entering indicator evaluations of an object, optionally scoped to an aspect
 * taken from the view global Aspect. OnEnterView stores that aspect in aspectRef, which each
 * EvaluationManager made through CreateEvaluationManager carries, and sets the caption.
 * OnGetHeader renders an HTML header with the object's class, name, aspect and description. The
 * evaluation table is filled either as a grid or as a presentation. On a confirmed exit the edited
 * rows are saved under a lock, per top-level row when those rows are not indicator types.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass( "EditorHandler" )]
  public class ObjectEvaluationEditorHandler : AlfaExecutable
  { 
    protected AlfaReference aspectRef = AlfaReference.Empty;

    public ObjectEvaluationEditorHandler()
    {
    }
        
    [AlfaMethod( "EditorHandler", "OnEnterView" )]
    public virtual void OnEnterView( IAlfaView  aView )
    {
      try
      {
        // A missing global leaves aspectRef as Empty, so later code can test IsEmpty without a
        // null check.
        aspectRef = (AlfaReference) aView.Globals["Aspect"];
        if ( aspectRef == null )
          aspectRef = AlfaReference.Empty;
        string className = Cntx.ModelSource.GetClassAndStereotypeName(aView.BaseReference);
        aView.Caption = String.Format(SolTr.Translate("Evaluation for {0}"),
          CommonUtil.GetClassTrCaption(Cntx, className));
        aView.CheckUniqueKey = false;
      }
      catch( Exception e )
      {
        aView.ErrorState.Set( e, AppError.Error );
      }
    }

    [AlfaMethod( "EditorHandler", "OnGetHeader" )]
    public virtual String OnGetHeader( IAlfaView  aView )
    {
      try
      {
        string className = Cntx.ModelSource.GetClassAndStereotypeName( aView.BaseReference );
        String data = Cntx.GetStrValue(aView.BaseReference, "Name", true);
        String rootStr = CommonUtil.GetClassTrCaption( Cntx, className );
        String title = String.Format( SolTr.Translate( "Evaluation for {0}: {1}" ), rootStr, data );
        String aspectStr = "";
        if ( !aspectRef.IsEmpty )
        {
          string aspectName = Cntx.GetStrValue( aspectRef, "Name" );
          aspectStr = String.Format( SolTr.Translate("Aspect: {0}"), aspectName );
        }
        string descr = Cntx.GetStrValue(aView.BaseReference, "Description", true).Trim();
        return GetHeaderHtml( title, descr, aspectStr );
      }
      catch ( Exception e )
      {
        aView.ErrorState.Set( e, AppError.Error );
        // On failure the header shows the plain text None and the exception goes to the view's
        // error state.
        return "None";
      }
    }
	
    [AlfaMethod( "EditorHandler", "OnGetControlData" )]
    public virtual void OnGetEvaluation( IAlfaView  aView, IAlfaControl  aCtrl )
    {
      try
      {
        ((AlfaControl)aCtrl).ClearData();
        EvaluationManager mngr = CreateEvaluationManager();
        AlfaDataSet ds = mngr.CreateIndicatorDataSet( aView.BaseReference, false, null );
        if ( ds == null ) return;
        mngr.FilterIndicatorDataSetByUserProfiles( ds );
        aCtrl.DataSet = ds;
      }
      catch ( Exception e )
      {
        aView.ErrorState.Set( e, AppError.Error );
      }
    }

    [AlfaMethod( "EditorHandler", "OnGetPresentationData" )]
    public virtual void OnGetEvaluationData( AlfaPresentationDataSet anObject )
    {
      try
      {
        anObject.DataSet = null;

        EvaluationManager mngr = CreateEvaluationManager();

        AlfaDataSet ds = mngr.CreateIndicatorDataSet( anObject.BaseReference, false, null );
        if ( ds == null || ds.Count == 0 ) return;

        mngr.FilterIndicatorDataSetByUserProfiles(ds);
        // Computable rows are removed from the end backwards so indexes below i stay valid. A
        // removed row's Evaluation passes to the row that slides into index i, but only when that
        // row's own Evaluation is empty. For example, with A (computable, "3") followed by B (""),
        // A is removed and B, now at index 0, gets "3".
        for ( int i = ds.Count-1; i >= 0; i-- )
        {
          if(ds.GetBool(i, "Computable"))
          {
            string evalValue = ds.GetString( i, "Evaluation" ); // keep the value and move it to the next indicator
            ds.Rows.RemoveAt(i);
            if ( i < ds.Count && ds.GetString( i, "Evaluation" ) == "" )
              ds.PutValue( i, "Evaluation", evalValue );
          }
        }
        if ( ds.Count == 0 ) return;
        // The first remaining row is selected before the set is handed over. An empty result
        // leaves the presentation with no data set.
        ds.Select(0, true);
        anObject.DataSet = ds;
      }
      catch ( Exception e )
      {
        anObject.ErrorState.Set( e, AppError.Error );
      }
    }
		
    [AlfaMethod( "EditorHandler", "OnExitView" )]
    public virtual void OnExitView( IAlfaView  aView, Boolean bRes )
    {
      if ( !bRes ) return;
      try
      {
	      AlfaDataSet ds = null;
        AlfaControl ctrl = (AlfaControl)aView.FindControl( "EvaluationTable" );
        if ( ctrl == null ) return;
        // Rows come from the grid's own data set or, for a presentation control, from the pageable
        // presentation object behind it.
        if ( ctrl.ControlDef.Type == "DataGrid" )
          ds = ctrl.DataSet;
        if ( ctrl.ControlDef.Type == "Presentation" )
          ds = ((PageableDataSetBasedPO)(AlfaPresentationDataSet)ctrl.PresentationObject).DataSet;
        if ( ds == null || ds.Count == 0 )
          return;
        EvaluationManager mngr = CreateEvaluationManager();
        mngr.Aspect = aspectRef;

        // The instance is locked before anything is saved. A lock conflict arrives as
        // AlfaLockException and is reported with a retry message.
        mngr.LockInstance(aView.BaseReference);

        AlfaMemTransaction tr = Cntx.ModelSource.MemTransaction;
        if ( tr != null )
          tr.Clear();

        int indTypeId = Cntx.GetClassId("IndicatorType");
        // When the first row is not an IndicatorType, every row is collapsed, last to first. Then
        // each row's child rows are copied into an empty clone of the set and saved with that
        // row's reference as the aspect.
        if ( ds[0].Reference.ClassId != indTypeId )
        { 
          for(int i = ds.Count - 1; i >= 0; i--)
            ds.CollapseRow(i);
          for(int i = 0; i < ds.Count; i++)
          { 
            AlfaDataSetRow row = ds[i];
            AlfaDataSet ds1 = ds.CreateEmptyCopy( true );
            for ( int j = 0; j < row.Rows.Count; j++ )
              ds1.Rows.Add( row.Rows[j] );
            mngr.Aspect = row.Reference;
            mngr.UpdateEvaluation( aView.BaseReference, ds1, true );
          }
        }
        else
          mngr.UpdateEvaluation( aView.BaseReference, ds, true );
      }
      catch( AlfaLockException )
      {
        AlfaSolutionException exNew=new AlfaSolutionException(SolTr.Translate("Another user is currently changing the same data. Try to save again later, or close the dialog box by clicking the Cancel button."));
		    aView.ErrorState.Set( exNew, AppError.Error );
      }
      catch( Exception e )
      {
        aView.ErrorState.Set( e, AppError.Error );
      }
    }

    /// <summary>
    /// Subclasses can override this to supply another manager. The default manager is scoped to
    /// aspectRef, which is Empty until OnEnterView sets it.
    /// </summary>
    protected virtual EvaluationManager CreateEvaluationManager()
    {
      return new EvaluationManager( Cntx ){ Aspect = aspectRef };
    }

    /// <summary>
    /// Always writes the title, adds the aspect line and the description only when they are
    /// non-empty, and strips invalid XML characters from every text before HTML-encoding it. The
    /// parameter named anImage receives the title text.
    /// </summary>
    protected virtual string GetHeaderHtml( string anImage, string aDescr, string anAspectStr )
    {
	    TextAttributes font = new TextAttributes(Cntx.ModelSource.GuiScheme.AppFont);
	    font.Color = Cntx.ModelSource.GuiScheme.ViewSubcaptionFontColor;
	    string fontStr = font.ToHtmlStyleString();

      string html = "<html>";
      html += "<body>\r\n";
      html += "<div style=\"width:100%;height:100%;overflow:auto;\">\r\n";
      html += "<p style=\"" + fontStr + "\">";
	    html += System.Net.WebUtility.HtmlEncode(anImage.CleanInvalidXmlChars()) + "\r\n";
	    if ( anAspectStr != "" )
	    {
		    html += "<br/>\r\n";
		    html += System.Net.WebUtility.HtmlEncode(anAspectStr.CleanInvalidXmlChars()) + "\r\n";
	    }
      if ( aDescr != "" )
	    {
		    html += "<br/>\r\n";
		    // font is changed in place after the paragraph style string was taken, so the smaller
		    // size applies only to the description span.
		    font.Size = 8;
		    html += "<span style=\"" + font.ToHtmlStyleString() + "\">";
		    html += System.Net.WebUtility.HtmlEncode(aDescr.CleanInvalidXmlChars()) + "\r\n";
		    html += "</span>\r\n";
	    }
      html += "</p>\r\n";
      html += "</div></body></html>";
	    return html;
    }
  }
}
