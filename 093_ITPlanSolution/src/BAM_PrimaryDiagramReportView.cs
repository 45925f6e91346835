/*
 * Shows the stored diagram of a selected artifact as a report view, and colors or decorates its
 * shapes according to query rules picked in combo boxes. CreateView writes the view layout into
 * the report: a parameter panel and a diagram control. At run time, OnEnterView builds the
 * indicator-type lookups and resolves the presentation. OnGetQueryGroup registers a rule group
 * read from each control's XML definition. OnGetPresentationData reloads the diagram, applies the
 * selected rules in a fixed order (simple, then color, then indicator) and then builds a legend
 * from the colors, indicator types and per-class cell layouts that this pass leaves on the rules
 * and on currInfo.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Concurrent;
using System.Text;
using System.Drawing;

using QuanoLix;
using PrideRen;
using MibeNor;
using QuanoLix.Cryptography;
using AlfaCore;

namespace ITPlanSolution
{
  /// <summary>
  /// Report view handler whose entry points are the methods marked with AlfaMethod attributes; the
  /// fields below carry state between those calls.
  /// </summary>
  [AlfaClass( "ViewHandler")]
  public class BAM_PrimaryDiagramReportView: CustomReport_ViewHandler
  {
    /// <summary>
    /// Created fresh in OnEnterView; loads diagrams and performs drill-down for the presentation in
    /// currPresRef.
    /// </summary>
    protected BAMPresentation bamp;

    /// <summary>
    /// Holds the loaded diagram, its reference, the set of model references shown on it, the shapes
    /// grouped per reference and, after indicator rules run, the rule indices per class id.
    /// </summary>
    private DiagramInfo currInfo = new DiagramInfo();
    /// <summary>
    /// Presentation record chosen by SetCurrentReportContext; passed to DrillDown.
    /// </summary>
    private AlfaReference currPresRef = AlfaReference.Empty;

    /// <summary>
    /// Supplies the :Model query parameter in UpdateDiagram.
    /// </summary>
    private AlfaReference modelRef = AlfaReference.Empty; // owner of bampresentation (model)
    /// <summary>
    /// Supplies :BASE and the base reference for rule queries.
    /// </summary>
    private AlfaReference ownerRef = AlfaReference.Empty; // owner of bampresentation

    /// <summary>
    /// Filled once in CreateIndicatorHash; an indicator rule whose Target has no entry here is
    /// skipped.
    /// </summary>
    private Hashtable indTypeHash = new Hashtable(); // : Evaluation/IndicatorType  -> Ref
    /// <summary>
    /// Used for legend captions, falling back to the raw Target when missing.
    /// </summary>
    private Hashtable indTypeTrHash = new Hashtable(); // : Evaluation/IndicatorType  -> TrCaption

    /// <summary>
    /// Appended by OnGetQueryGroup; read when collecting selected rules and emptied of matched
    /// items before each update.
    /// </summary>
    private ArrayList ruleGroups = new System.Collections.ArrayList(); // : QueryRuleGroup

    /// <summary>
    /// Background for objects matched by all simple rules when none of them names a color.
    /// </summary>
    private Color simpleRuleColor = Color.LightSalmon;

		#region creating and initting the view

		/// <summary>
		/// Builds the view definition in code and stores it on the report both as an object and as
		/// serialized XML. The combo box and the Update button both submit, and the diagram
		/// refreshes on submit, so a new query choice redraws the diagram; double-clicking a shape
		/// runs the DrillDown button, which OnExecuteAction handles.
		/// </summary>
		public static void CreateView( AlfaModelSource ms, AlfaReport aReport)
		{
			AlfaViewDef viewDef = new AlfaViewDef();
			viewDef.CanCreateBookmark = true;
			viewDef.OwnerTag = aReport;
			viewDef.Name = ( "Report_" + aReport.InstanceId);     // Make the name unique.
			viewDef.Caption = Tr.TranslateMM( aReport.Caption);        // Get the caption from the owner.
			viewDef.SaveContext = true;
			viewDef.Type = ( AlfaViewDef.Types.GraphicView);
			viewDef.DesignType = ( AlfaViewDef.DesignTypes.Undefined);
			viewDef.Accessibility = ( AlfaAccessibility.Public);
			viewDef.AssemblyName = ( "ITPlan"); 
			viewDef.AssemblyClass = ( "ITPlanSolution.BAM_PrimaryDiagramReportView");
			// Names the handler method called when the view opens.
			AlfaMethod m1 = new AlfaMethod( "OnEnterView", "OnEnterView");
			viewDef.Methods.Add( m1);

			AlfaControlDef panel1 = new AlfaControlDef(); // top panel
			panel1.Name = ( "ParametersPanel");
			panel1.Collapsable = ( true);
			panel1.Type = ( "Panel");
			panel1.Dock = "Top";
			panel1.Height = ( 87);
			panel1.TabIndex = ( 0);
			viewDef.Controls.Add( panel1);

			AlfaControlDef comboBox1 = new AlfaControlDef(); // combo box
			comboBox1.Name = ( "ComboBox1");
			comboBox1.Type = ( "ComboBox");
			comboBox1.DefaultButton = ( true);
			comboBox1.Height = ( 20);
			comboBox1.Width = ( 200);
			comboBox1.Caption = "Query";
			comboBox1.Submit = ( true);
			comboBox1.Left = ( 10);
			comboBox1.Top = ( 24);
			comboBox1.TabIndex = ( 0);
			panel1.Controls.Add( comboBox1);

			AlfaControlDef submitButton = new AlfaControlDef(); // update button
			submitButton.Name = ( "SubmitButton");
			submitButton.Type = ( "Button");
			submitButton.DefaultButton = ( true);
			submitButton.Height = ( 20);
			submitButton.Width = ( 100);
			submitButton.Caption = "Update";
			submitButton.Submit = ( true);
			submitButton.Left = ( 250);
			submitButton.Top = ( 24);
			submitButton.TabIndex = ( 1);
			panel1.Controls.Add( submitButton);

			AlfaControlDef diagram = new AlfaControlDef(); // diagram
			diagram.Name = ( "Diagram");
			diagram.Type = ( "Presentation");
			diagram.SubType = ( "Diagram");
			diagram.Dock = ( "Fill");
			diagram.RefreshOnSubmit = ( true);
			// Binds the control to the presentation definition named PO1 created below.
			diagram.Source = ( "PO1");
			diagram.TabIndex = ( 1);
			
			// Diagram data requests and button actions are routed to the handler methods of the
			// same names.
			AlfaMethod m2 = new AlfaMethod( "OnGetPresentationData", "OnGetPresentationData");
			diagram.Methods.Add( m2);
			AlfaMethod m3 = new AlfaMethod( "OnExecuteAction", "OnExecuteAction");
			diagram.Methods.Add( m3);

			viewDef.Controls.Add( diagram);

			AlfaPresentationDef pres = new AlfaPresentationDef(); // PO1
			pres.Name = ( "PO1");
			pres.HasToolBar = ( true);
			pres.HasDeleteButton = ( false);
			pres.HasDetachButton = ( false);
			pres.HasNavigateButton = ( true);
			pres.HasEditButton = ( true);
			pres.DoubleClickAction = ( "DrillDown");
			AlfaButton actPayload = new AlfaButton();
			actPayload.Name = ( "DrillDown");
			actPayload.Caption = "Drill Down";
			actPayload.Operation = ( ButtonOperation.RunCommand);
			actPayload.ApplyTo = ( "SingleSelection");
			actPayload.Picture = "Search";
			actPayload.Transaction = ( false);			
			actPayload.DisableInShowMode = ( false);
			pres.Buttons.Add(actPayload);

			AlfaPresentationItemDef pitem1 = new AlfaPresentationItemDef();
			pitem1.ClassName = "SEMANTICCLASS";
			pres.Items.Add( pitem1);

			viewDef.PresentationObjects.Add( pres);

			aReport.ViewDef = ( viewDef);
			aReport.View = ( XmlSerializableUtils.WriteXml( viewDef));
		}

		/// <summary>
		/// Prepares per-view state; an exception is reported through the view's error state rather
		/// than thrown.
		/// </summary>
		[AlfaMethod( "ViewHandler", "OnEnterView")]
		public override void OnEnterView( IAlfaView aView)
		{
			try
			{
				base.OnEnterView( aView);
				bamp = new BAMPresentation( Cntx);
				// The indicator lookups must exist before any indicator rule is applied in
				// OnGetPresentationData.
				CreateIndicatorHash();

				// With no artifact yet, the context is resolved later when OnGetPresentationData
				// reads the selector.
				if ( !artifactRef.IsEmpty)
				{
					SetCurrentReportContext();
				}
			}
			catch( Exception ex)
			{
				aView.ErrorState.Set( ex, AppError.Error);
			}
		}

    /// <summary>
    /// Runs for each control asking for data; only controls whose XML definition holds at least one
    /// rule become rule groups. The group takes the control's name so GetSelectedRules can find the
    /// control again.
    /// </summary>
    [AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetQueryGroup( IAlfaView aView, IAlfaControl aCtrl)  // query groups
		{
			try
			{
				if ( aCtrl.XmlDef == "") { return; }
				QueryRuleGroup rg = new QueryRuleGroup();
				// Exceptions while parsing or building the group are caught here, so such a
				// control is left without a registered group and the view still opens.
				try{ 
					rg.ReadXml( aCtrl.XmlDef);
					rg.SetDefColor();
					if (rg.Rules.Count>0) {
						rg.Name = aCtrl.Name;
						if ( aCtrl.ControlDef.Caption != "") {
							rg.Caption = Tr.TranslateMM(aCtrl.ControlDef.Caption);
						}
						// The combo box lists the group's rules; the value saved in the view
						// context for this control re-selects the row whose first column equals
						// it.
						AlfaDataSet dset = rg.CreateDataSet(Cntx, true);
						aCtrl.DataSet = dset;
						aCtrl.Data = aView.GetCntxStrValue(aCtrl.Name);
						for (int i=0; i<dset.Count; i++) {
							if ( dset[i].GetString( 0, false) == aCtrl.Data) {
								dset[i].IsSelected = true;
								break;
							}
						}
						// Registered only when parsing succeeded and the group has rules.
						ruleGroups.Add(rg);
					}
				} catch {}
			}
			catch (Exception ex) {
				aView.ErrorState.Set( ex, AppError.Error);
			}
		}			


		#endregion

		#region diagram presentation

		/// <summary>
		/// Called on each refresh. Order matters: the context is updated first, then UpdateDiagram
		/// reloads the diagram and fills rule items, colors and indicator types, which CreateLegend
		/// reads; the diagram is handed back last. Errors appear in the caption bar.
		/// </summary>
		[AlfaMethod( "ViewHandler", "OnGetPresentationData")]
		public void OnGetPresentationData(AlfaPresentationDiagram anObject)
		{
			try 
			{
				DiagramViewManager.CreateSaveSilverlightButton(anObject);

				AlfaReference bRef = GetBaseArtifactFromSelector(anObject.View);
				// A different selector choice switches to that artifact's presentation before
				// drawing.
				if ( !bRef.Equals(artifactRef) ) 
				{
					artifactRef = bRef;
					SetCurrentReportContext();
				}
		
				QueryRuleArray selectedRules = GetSelectedRules(anObject.View);
				UpdateDiagram( anObject, selectedRules);
				CreateLegend( anObject, selectedRules);
				anObject.Diagram = currInfo.Diagram;
			}
			catch( Exception ex) {
				anObject.CaptionBarException = ex;
			}
		}


		/// <summary>
		/// Action names other than the two below are ignored.
		/// </summary>
		[AlfaMethod( "ViewHandler", "OnExecuteAction")]
    public virtual void OnExecuteAction( AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
		{
			try 
			{
        switch( anInfo.Name)
				{
          case "DrillDown":
            // Drill-down runs against the presentation resolved in SetCurrentReportContext.
            bamp.DrillDown( anObject, anInfo, currPresRef);
						break;
					case "GenerateSLXML":
            DiagramViewManager.SaveSilverlightXML( anObject);
						break;
				}
			}
			catch( Exception ex) {
        anObject.ErrorState.Set( ex, AppError.Error);
			}
		}

		#endregion

		#region set current context

		/// <summary>
		/// Finds the presentation to show for artifactRef. When artifactRef is itself a
		/// BAMPresentation it is read directly; otherwise every presentation it owns that has a
		/// diagram is read. The first row supplies defaults, then the first row flagged Primary
		/// replaces diagram, presentation and owner; the model stays the first row's. With no rows,
		/// earlier values are kept.
		/// </summary>
		private void SetCurrentReportContext()
		{
			AlfaSql sql = null;
			if (Cntx.GetClassName(artifactRef) == "BAMPresentation" ) {
				sql = new AlfaSelectSql( "BAMPresentation", artifactRef, "Name,Primary,Owner,Diagram,Model", "Name");
			}
			else {
				sql = new AlfaSql( "BAMPresentation", "Name,Primary,Owner,Diagram,Model", "Name");
				sql.Where = "(AND  Owner Contains " + artifactRef.ToSqlString() + "Diagram IS NOT NULL )";				
			}
			AlfaDataSet dset = Cntx.GetDataSet( sql);
			if ( !AlfaDataSet.IsNullOrEmpty(dset)) { 
				currInfo.Reference = dset.GetReference( 0, "Diagram");
				modelRef = dset.GetReference( 0, "Model");
				currPresRef = dset[0].Reference;
				ownerRef = dset.GetReference( 0, "Owner");

				for (int  n=0; n<dset.Count; n++) {
					AlfaReference r = dset.GetReference( n, "Diagram");
					if ( dset.GetBool( n, "Primary") ) { 
						currInfo.Reference = r;
						currPresRef = dset[n].Reference;
						ownerRef = dset.GetReference( n, "Owner");
						break;
					}
				}
			}
		}
		#endregion

		#region diagram updates

		/// <summary>
		/// Reads every indicator type with its evaluation type and indexes it by the untranslated
		/// names joined with '/': evaluation 'Risk' and indicator 'Cost' give key 'Risk/Cost', with
		/// the translated 'Risk / Cost' stored for captions. A repeated key keeps the last row.
		/// </summary>
		private void CreateIndicatorHash()
		{
			AlfaSql sql = new AlfaSql( "IndicatorType", "EvaluationType.Name,IndicatorType.Name");
			sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
			AlfaDataSet dset = Cntx.GetDataSet( sql);
			int  ecol = dset.GetColIndex( "EvaluationType.Name");
			int  icol = dset.GetColIndex( "IndicatorType.Name");
				
			for (int r=0; r<dset.Count; r++) { 
				AlfaReference aref = dset[r].Reference;
				string ename = dset[r].GetString( ecol);
				string iname = dset[r].GetString( icol);
				string refname = ename + "/" + iname;
				
				indTypeHash[refname] = aref;
				indTypeTrHash[refname] = dset[r].GetString( ecol, true) + " / " + dset[r].GetString( icol, true);
			}
		}

		/// <summary>
		/// Reloads the diagram and rebuilds the lookups from model reference to shapes; shapes
		/// without a reference are ignored. A model object drawn twice ends up with both shapes in
		/// its Items entry, so coloring and icons reach every occurrence.
		/// </summary>
		private void LoadCurrDiagram()
		{
			currInfo.ClearHashs();
			currInfo.Diagram = bamp.LoadDiagram( currInfo.Reference);
			// The lookups stay cleared when no diagram loads, and UpdateDiagram then stops.
			if (currInfo.Diagram == null) { return; }
				
			for (int i=0; i<currInfo.Diagram.Objects.Count; i++)
			{
				AlfaDiagramObject dobj = currInfo.Diagram.Objects[i];
				if ( dobj.ObjRef.IsEmpty) { continue; }

				currInfo.ObjRefs.Adjoin( dobj.ObjRef);

				AlfaDiagramObjectArray refItems = (AlfaDiagramObjectArray) currInfo.Items[ dobj.ObjRef];
				if ( refItems == null) { 
					refItems = new AlfaDiagramObjectArray(2);
					currInfo.Items.Add( dobj.ObjRef, refItems);
				}
				refItems.Add( dobj);
			}
		}

		private void UpdateDiagram(AlfaPresentationObject anObject, QueryRuleArray rules)
		{
			LoadCurrDiagram();
			if (currInfo.Diagram == null) { return; }

			// Matches from the previous refresh are dropped for every registered rule, selected or
			// not, so rule items refer only to the freshly loaded diagram.
			for (int i=0; i<ruleGroups.Count; i++)
			{
				QueryRuleGroup crg = (QueryRuleGroup) ruleGroups[i];
				for (int q=0; q<crg.Rules.Count; q++) {
					crg.Rules[q].Items.Clear();
				}
			}

			// Rule queries can use :Model and :BASE placeholders, filled from the resolved
			// context.
			NameValueCollection sqlParams = new NameValueCollection();
			sqlParams.Add( ":Model", modelRef.ToSqlString());
			sqlParams.Add( ":BASE", ownerRef.ToSqlString());

			// Color rules run after simple rules, so on an object matched by both, the color
			// rule's colors are applied last.
			ApplySimpleRules( anObject, rules, sqlParams);
			ApplyColorRules( anObject, rules, sqlParams);
			ApplyIndicatorRules( anObject, rules, sqlParams);
		}

		#region legend 

		/// <summary>
		/// Builds legend groups from the state that UpdateDiagram left on the rules, so it must be
		/// called after it.
		/// </summary>
		private void CreateLegend(AlfaPresentationObject anObject, QueryRuleArray selectedRules)
		{
			AlfaPOLegend lg = anObject.CreateLegend();

			// add simple rules colors
			QueryRuleArray rules = selectedRules.GetTypeRules(QueryRuleType.Simple);
			// Simple rules are shown as one entry, with names joined by the translated 'and' (e.g.
			// 'A and B') and the same colors ApplySimpleRules used.
			string simpleRuleName = "";
			Color backColor = Color.Empty;
			Color foreColor = Color.Empty;
			GetSimpleRulesColors( rules, ref backColor, ref foreColor);
			for (int q=0; q<rules.Count; q++)
			{
				QueryRule r = rules[q];
				if (simpleRuleName != "") { simpleRuleName += " " + SolTr.Translate( "and") + " "; }
				simpleRuleName += r.Name;
			}

			rules = selectedRules.GetTypeRules(QueryRuleType.Color);
			// Walks backwards so RemoveAt does not skip the element that shifts into the removed
			// slot; rules without a stored back color are dropped because the legend casts
			// TargetObject to Color.
			for (int i=rules.Count-1; i>=0; i--)
			{
				QueryRule r = rules[i];
				if (r.TargetObject == null || (Color) r.TargetObject == Color.Empty) {
					rules.RemoveAt(i);
				}
			}
			// The combined simple entry is appended after the color rules.
			if (simpleRuleName != "") 
			{
				QueryRule r = new QueryRule(QueryRuleType.Color);
				r.Name = simpleRuleName;
				r.TargetObject = backColor;
				rules.Add(r);
			}
			AddColorRulesToLegend( lg, rules);

			// add indicator icons
			AddIndicatorRulesToLegend( lg, selectedRules);
		}

		/// <summary>
		/// The first group is titled and has one column; after every fourth entry that is not the
		/// last, an untitled four-column group starts. For 6 rules, entries 0-3 go to the first
		/// group and 4-5 to the second.
		/// </summary>
		public void AddColorRulesToLegend(AlfaPOLegend aLegend, QueryRuleArray rules)
		{
			if (rules.Count == 0) { return; }
			AlfaPOLegendGroup lg = aLegend.CreateGroup( SolTr.Translate( "Colors"));
			lg.Layout = AlfaPOLegendLayoutType.Vertical;
			lg.ColumnCount = 1;
			for (int ri=0; ri<rules.Count; ri++)
			{
				QueryRule r = rules[ri];
				lg.CreateRectangleWithCaption( r.Name, "", (Color) r.TargetObject, new Size( 32, 16));
				if (ri != rules.Count-1 && ri%4 == 3) {
					lg = aLegend.CreateGroup( "");
					lg.Layout = AlfaPOLegendLayoutType.Vertical;
					lg.ColumnCount = 4;
				}
			}
		}

		/// <summary>
		/// Needs ClassRules and each rule's IndicatorType from ApplyIndicatorRules. First, a
		/// numbered group for each class explains its icon cells; then a group for each indicator
		/// type lists its icons.
		/// </summary>
		public void AddIndicatorRulesToLegend(AlfaPOLegend aLegend, QueryRuleArray selectedRules)
		{
			QueryRuleArray rules = selectedRules.GetTypeRules(QueryRuleType.Indicator);
			if (rules.Count == 0) { return; }
			
			IDictionaryEnumerator iter = currInfo.ClassRules.GetEnumerator();
			while (iter.MoveNext()) 
			{
				int  classId = (int) iter.Key;
				AlfaIntArray rids = (AlfaIntArray) iter.Value;
				if ( rids.Count == 0 ) { continue; }

				string clName = Cntx.GetClassName( classId);
				string trClName = SolTr.Translate( "Unknown Class");
				if (clName != "") {
					trClName = CommonUtil.GetClassTrCaption(Cntx, clName);
				}
				
				trClName = SolTr.Translate( "Indicators for") + " " + trClName;
				AlfaPOLegendGroup lg = aLegend.CreateGroup( trClName);
				lg.Layout = AlfaPOLegendLayoutType.Vertical;
				// Numbers are positions in the class's rule list, matching cell names Rule0, Rule1
				// and the I1, I2 tags written by SetIndicatorValue. The last cell carries the full
				// caption, e.g. "1-'Risk / Cost' 2-'Risk / Time'".
				lg.ColumnCount = rids.Count;
				string ruleString = "";
				Size sz = new Size( 20, 20);
				for (int ri=0; ri<rids.Count; ri++)
				{
					int  rid = rids[ri];
					// Skips indices outside this rule list.
					if ( rid < 0 || rid >= rules.Count) { continue; }

					QueryRule rule = rules[ rid];
					string ridString = (ri+1).ToString();
					if (ruleString != "") { ruleString += " "; }
					string ssValue = (string) indTypeTrHash[ rule.Target];
					if (string.IsNullOrEmpty( ssValue)) { ssValue = rule.Target; }
					ruleString += ridString + "-'" + ssValue + "'";
					if ( ri != rids.Count-1) {
						lg.CreateRectangleWithCaption( "", ridString, true, sz);
					}
					else {
						lg.CreateRectangleWithCaption( ruleString, ridString, true, sz);
					}
				}
			}

			// Rules whose type was not loaded, or whose type has no icons, get no group.
			for (int ri=0; ri<rules.Count; ri++)
			{
				QueryRule rule = rules[ri];
				IndicatorType ceni = (IndicatorType) rule.TargetObject;
				if ( ceni == null || ceni.Icons.Count == 0 ) { continue; }
				
				string ssValue = (string) indTypeTrHash[ rule.Target];
				if (string.IsNullOrEmpty( ssValue)) { ssValue = rule.Target; }
				AlfaPOLegendGroup lg = aLegend.CreateGroup( ssValue);
				lg.Layout = AlfaPOLegendLayoutType.Vertical;
				lg.ColumnCount = ceni.Icons.Count;
				for (int iconIndex=0; iconIndex<ceni.Icons.Count; iconIndex++)
				{
					IndicatorTypeIcon icon = (IndicatorTypeIcon) ceni.Icons[iconIndex];
					if ( icon.picture == "") { continue; }
					string vminValue = icon.minVal.ToString( "F2");
					string vmaxValue = icon.maxVal.ToString( "F2");
					string caption = icon.caption;
					// Without an explicit caption, one is built from the range: both bounds set
					// gives '1.00:5.00', only an upper bound gives '< 5.00', only a lower bound
					// gives '> 1.00'. MinValue and MaxValue mark an open bound; an icon open at
					// both ends gets no caption and is left out.
					if (caption == "")
					{
						if (icon.minVal != double.MinValue || icon.maxVal != double.MaxValue) {
							if (icon.minVal != double.MinValue && icon.maxVal != double.MaxValue) {
								caption = vminValue + ":" + vmaxValue;  												
							}					
							if (icon.minVal == double.MinValue) {
								caption = "< " + icon.maxVal.ToString( "F2");  																		
							}
							if (icon.maxVal == double.MaxValue) {
								caption = "> " + icon.minVal.ToString( "F2");  																							
							}						
						}
					}
					if ( caption != "") {
						lg.CreateIcon( icon.picture, AlfaIconType.OriginalImage, caption);
					}
				}		
			}
		}
		#endregion

		#region apply rules

		/// <summary>
		/// Collects at most one rule per group: the one named by its control's current value.
		/// Groups whose control is missing or empty add nothing.
		/// </summary>
		private QueryRuleArray GetSelectedRules(IAlfaView aView)
		{
			QueryRuleArray rules = new QueryRuleArray();
			for (int i=0; i<ruleGroups.Count; i++)
			{
				QueryRuleGroup rg = (QueryRuleGroup) ruleGroups[i];
				IAlfaControl ctrl = aView.FindControl( rg.Name);
				if (ctrl != null && ctrl.Data != "") {
					QueryRule r = rg.Rules.Find( ctrl.Data);
					if (r != null) { rules.Add(r); }
				}
			}
			return rules;
		}
		/// <summary>
		/// Objects are colored only if every selected simple rule matches them: rule A matching {X,
		/// Y} and rule B matching {Y, Z} color only Y. With no simple rules selected, items stays
		/// null and nothing changes.
		/// </summary>
		private void ApplySimpleRules(AlfaPresentationObject anObject, 
																	QueryRuleArray selectedRules, NameValueCollection sqlParams) 
		{
			QueryRuleArray simpleRules = selectedRules.GetTypeRules( QueryRuleType.Simple);
			for (int ri=0; ri<simpleRules.Count; ri++)
			{
				QueryRule rule = simpleRules[ri];
				SetDiagramRuleObjects( anObject, rule, ownerRef, sqlParams);
			}

			RefHashArray items = null;
			for (int ri=0; ri<simpleRules.Count; ri++)
			{
				QueryRule rule = simpleRules[ri];
				if (items == null) {
					items = new RefHashArray(rule.Items.RefArray);
				}
				else {
					items = items.Intersection( rule.Items);
				}
			}
			if (items != null && items.Count > 0)
			{
				Color backColor = Color.Empty;
				Color foreColor = Color.Empty;
				GetSimpleRulesColors( simpleRules, ref backColor, ref foreColor);
				SetItemsColor( items, backColor, foreColor);
			}
		}

		/// <summary>
		/// Each color rule colors its own matches independently; its back color is kept in
		/// TargetObject for the legend.
		/// </summary>
		private void ApplyColorRules(AlfaPresentationObject anObject, 
																	QueryRuleArray selectedRules, NameValueCollection sqlParams) 
		{
			QueryRuleArray rules = selectedRules.GetTypeRules(QueryRuleType.Color);
			for (int ri=0; ri<rules.Count; ri++)
			{
				QueryRule rule = rules[ri];
				SetDiagramRuleObjects( anObject, rule, ownerRef, sqlParams);
				Color backColor=Color.Empty;
				Color foreColor=Color.Empty;
				rule.GetColors( ref backColor, ref foreColor);
				rule.TargetObject = backColor;
				SetItemsColor( rule.Items, backColor, foreColor);
			}
		}

		/// <summary>
		/// Works in four passes: match objects per rule, load indicator values per rule, lay out
		/// icon cells per class, then fill the cells per object.
		/// </summary>
		private void ApplyIndicatorRules(AlfaPresentationObject anObject, 
																		 QueryRuleArray selectedRules, NameValueCollection sqlParams) 
		{
			EvaluationManager evm = new EvaluationManager(Cntx);
			bool isAggAction = true;

			QueryRuleArray rules = selectedRules.GetTypeRules(QueryRuleType.Indicator);
			for (int ri=0; ri<rules.Count; ri++)
			{
				QueryRule rule = rules[ri];
				// Rules without a target are not matched, so their Items stay empty after the
				// clear in UpdateDiagram and they decorate nothing.
				if ( rule.Target == "") { continue; }
				SetDiagramRuleObjects( anObject, rule, ownerRef, sqlParams);
			}

			for (int ri=0; ri<rules.Count; ri++)
			{
				QueryRule rule = rules[ri];
				// The target must be an 'Evaluation/Indicator' key from CreateIndicatorHash.
				AlfaReference iref = (AlfaReference) indTypeHash[ rule.Target];
				if ( iref == null || rule.Items.Count == 0 ) { continue; }
				AlfaSql sql = new AlfaSql( "Indicator", "Indicator.Value,Indicator.SemanticValue,Indicator.IndicatorType,Indicator.Object");
				sql.SetVersion5();
				// Reads values of this type for the matched objects only, ignoring empty values
				// and rows that have an aspect.
				sql.Where = "(AND  Indicator.Object ContainsOR " + rule.Items.RefArray.ToSqlString() + " Indicator.Value IS NOT NULL " + " Indicator.IndicatorType Contains" + iref.ToSqlString() + " Indicator.Aspect IS NULL )";
				AlfaDataSet dset = Cntx.GetDataSet( sql);
				rule.DataSet = dset;
				rule.TargetObject = evm.GetIndicatorType( iref);
				// The object-to-row hash on Tag lets SetIndicatorValue find an object's row
				// without scanning.
				Hashtable objHash = dset.CreateHashTableForColumn( "Indicator.Object");
				dset.Tag = objHash;
			}

			Hashtable icoHash = new Hashtable();
			AlfaIntArray ruleIndices = new AlfaIntArray();
			// ClassRules lists, per class, the distinct rule indices matching any of its objects,
			// in first-seen order; that order fixes which cell each rule uses for every object of
			// the class. ruleIndices collects the rules matching the current object and is
			// replaced only after being stored.
			for (int i=0; i<currInfo.ObjRefs.RefArray.Count; i++)
			{
				AlfaReference oref = currInfo.ObjRefs.RefArray[i];
				AlfaIntArray classRuleIndices = (AlfaIntArray) currInfo.ClassRules[ oref.ClassId];
				if (classRuleIndices == null) {
					classRuleIndices = new AlfaIntArray();
					currInfo.ClassRules.Add( oref.ClassId, classRuleIndices);
				}
				for (int ri=0; ri<rules.Count; ri++) {
					if ( rules[ri].Items.Contains( oref) ) {
						ruleIndices.Add( ri);
						if ( !classRuleIndices.Contains( ri) ) {
							classRuleIndices.Add( ri);
						}
					}
				}
				if (ruleIndices.Count > 0) {
					icoHash.Add( oref, ruleIndices);
					ruleIndices = new AlfaIntArray();
				}
			}

			// Every user item of the object gets as many cells as its class has rules, so cells
			// line up across the class. With class rules [0, 2] and an object matching only rule
			// 2, two cells are made and the value goes into Rule1.
			IDictionaryEnumerator iter = icoHash.GetEnumerator();
			while (iter.MoveNext()) 
			{
				AlfaReference oref = (AlfaReference) iter.Key;
				ruleIndices = (AlfaIntArray) iter.Value;
				AlfaIntArray classRuleIndices = (AlfaIntArray) currInfo.ClassRules[ oref.ClassId];
				if ( classRuleIndices == null || classRuleIndices.Count == 0 ) { continue; }

				AlfaDiagramObjectArray items = (AlfaDiagramObjectArray) currInfo.Items[oref];
				
				// create icon cells if needed
				for (int i=0; i<items.Count; i++)
				{
					if ( !(items[i] is AlfaDiagramUserItem)) {
						continue;
					}
					AlfaDiagramUserItem item = (AlfaDiagramUserItem)items[i];
					CreateUserItemIcons( item, classRuleIndices.Count);
				}

				// set icon cells 
				for (int ncells=0; ncells<ruleIndices.Count; ncells++)
				{
				 	int  ri = ruleIndices[ ncells];
					QueryRule rule = rules[ri];
					int  cellIndex = classRuleIndices.IndexOf( ri);
				
					if ( AlfaDataSet.IsNullOrEmpty( rule.DataSet)) { continue; }
					for (int i=0; i<items.Count; i++)
					{
						if ( !(items[i] is AlfaDiagramUserItem)) {
							continue;
						}
						AlfaDiagramUserItem item = (AlfaDiagramUserItem)items[i];
						SetIndicatorValue( item, rule, cellIndex, evm, isAggAction);
					}
				}
			}		
		}

		/// <summary>
		/// Adds aCount transparent 6x6 cells along the bottom-left of the item, 1 unit from the
		/// edges and 7 apart, so three cells sit at x = 1, 8 and 15. SetIndicatorValue addresses
		/// the cells by their Rule{i} design names.
		/// </summary>
		private void CreateUserItemIcons( AlfaDiagramUserItem anItem, int aCount)
		{
			AlfaDRect r = anItem.OccupiedRectangle();
			AlfaDRect ir = new AlfaDRect( 1, r.Height-6-1, 6, 6);
			for (int i=0; i<aCount; i++)
			{
				AlfaDiagramNodeShape node = (AlfaDiagramNodeShape) 
					((AlfaDiagramContainerShape)anItem.Shape).CreateObject( "Node", ir);
				
				node.BackColor = Color.Transparent;
				node.PenAttr.Color = Color.Transparent;
				node.TextAttr.VerAlign = VerAlignment.Bottom;
				node.DesignName = "Rule" + i.ToString();
				ir.X += 7;
			}
		}

		/// <summary>
		/// An object without a row in the rule's indicator data gets nothing, even when its value
		/// would be computed. Only the first row found is used.
		/// </summary>
		private void SetIndicatorValue(AlfaDiagramUserItem anItem, QueryRule aRule, 
										int aRuleIndex, EvaluationManager evm, bool bAggregate)
		{
			AlfaDataSet required = aRule.DataSet;
			if ( AlfaDataSet.IsNullOrEmpty( required)) { return; }

			if ( required.Tag == null ) { return; }
			AlfaIntArray items = (AlfaIntArray) ( (Hashtable) required.Tag)[ anItem.ObjRef];
			if ( items == null || items.Count == 0 ) { return; }
			int  idx = items[0];
			
			IndicatorType inType = (IndicatorType) aRule.TargetObject;
			if (inType == null) { return; }
			
			double value = double.MinValue;
			string icon = "";
			// Column 0 is Indicator.Value. With aggregation on, as ApplyIndicatorRules passes it,
			// computable types take their value from EvaluationManager instead.
			if ( !bAggregate || !inType.IsComputable ) {
				value = required[idx].GetReal(0);
			}
			else {
				value = evm.GetIndicatorComputedValue( anItem.ObjRef, inType, null, false);
			}
			icon = inType.GetIndicatorPicture( value);
			
			// MinValue means no value and yields no text; fractional values show two decimals
			// (3.14159 gives '3.14'), whole values none ('4').
			string ssValue = "";
			if (value != double.MinValue) {
				if (Math.Floor(value) != value) {
					ssValue = value.ToString("N2");
				}
				else {
					ssValue = value.ToString();
				}
			}

			string cellName = "Rule" + aRuleIndex.ToString();
      bool noItem = true;
			// An icon takes precedence over text; a cell with either gets a gray border and a tag
			// such as 'I1' for index 0, matching the legend numbers.
			if (icon != "") {
        anItem.SetIcon( cellName, icon, false);
        noItem = false;
			}
      else if (ssValue!="")
      {
        anItem.SetText(cellName, ssValue);
        noItem = false;
      }

      if (!noItem)
      {
        IAlfaDiagramObject cell = anItem.GetItem(cellName);
        if (cell != null)
        {
          cell.PenAttr.Color = Color.Gainsboro;
          string tag = "I" + (aRuleIndex + 1).ToString();

          cell.GenInfo = new AlfaPresentationDiagram.UserItemIndicatorDef(tag, icon, ssValue);
        }
      }
		}
		

		/// <summary>
		/// Applies colors to every shape of each referenced object; Color.Empty leaves that color
		/// unchanged. User items have their background shape made visible so the back color shows.
		/// </summary>
		private void SetItemsColor(RefHashArray refs, Color aBackColor, Color aForeColor)
		{
			for (int i=0; i<refs.RefArray.Count; i++)
			{
				AlfaReference r = refs.RefArray[i];
				AlfaDiagramObjectArray items = (AlfaDiagramObjectArray) currInfo.Items[r];
				if ( items == null || items.Count == 0 ) { continue; }
				for (int q=0; q<items.Count; q++)
				{
					AlfaDiagramObject itm = items[q];
					if ( itm is AlfaDiagramUserItem ) {
						((AlfaDiagramUserItem)itm).VisibleBackgroundShape = true;
					}
					if ( aBackColor != Color.Empty ) {
						itm.EnforceBackColor(aBackColor);
					}
					if ( aForeColor != Color.Empty) {
						itm.PenAttr.Color = aForeColor;
					}
				}
			}			
		}

    /// <summary>
    /// Moves each channel a quarter of the way to white and keeps alpha: under integer division 0
    /// becomes 63 and 200 becomes 213.
    /// </summary>
    private Color ToLighterColor(Color aColor)
    {
      byte alpha = aColor.A;
      int r=aColor.R;
      int g=aColor.G;
      int b=aColor.B;
      r = (3*r + 255)/4;
      g = (3*g + 255)/4;
      b = (3*b + 255)/4;
      return Color.FromArgb( alpha, r, g, b);
    }
		#endregion
		#endregion

		#region diagram rule items set up 

		/// <summary>
		/// Query rules keep only result rows that are on the current diagram; class-based rules
		/// take the diagram's references of the named class. Items are only ever added here, so
		/// this relies on the earlier clear in UpdateDiagram.
		/// </summary>
		private void SetDiagramRuleObjects(AlfaPresentationObject anObject, QueryRule aRule, 
									AlfaReference aBaseRef, NameValueCollection sqlParams)
		{
			if (!aRule.IsClassBased) {
				AlfaDataSet dset = GetDataSet( anObject, aRule.Query, aBaseRef, sqlParams);
				if ( !AlfaDataSet.IsNullOrEmpty(dset) ) {
					for (int i=0; i<dset.Count; i++)
					{
						AlfaReference r = dset[i].Reference;
						if (currInfo.ObjRefs.Contains(r)) {
							aRule.Items.Adjoin( r);
						}
					}
				}
			}
			else {
				int  classId = Cntx.GetClassId(aRule.ClassName);
				AlfaRefArray array = currInfo.ObjRefs.RefArray.GetArrayIfClass( classId, true);
				aRule.Items.Adjoin( array);
			}
		}		

		/// <summary>
		/// A blank query returns null, which callers treat as no matches. Placeholders are filled
		/// from the base reference and sqlParams before the query runs.
		/// </summary>
		private AlfaDataSet GetDataSet(AlfaPresentationObject anObject, string aQuery, 
										AlfaReference aBaseRef, NameValueCollection sqlParams)
		{
			aQuery = aQuery.Trim();
			if (aQuery == "") { return null; }

			CustomReportExecutor exec = new CustomReportExecutor( Cntx.ModelSource, AlfaDbRestrictedUserType.Undefined, GetReport( anObject));
      exec.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;
			AlfaDataSet dset = null;
			aQuery = AlfaSql.GetParametrizedSql( Cntx.ModelSource, aQuery, new AlfaRefArray(){ aBaseRef }, 
											AlfaReference.Empty, sqlParams, false);

			// With a presentation object the query runs in its context; otherwise it goes through
			// GetDataSetByBriritorQuery.
			if (anObject != null) {
				dset = exec.ExecuteQuery(anObject, aQuery, "", aBaseRef, AlfaReference.Empty);
			}
			else {
				dset = exec.GetDataSetByBriritorQuery( aQuery);
			}
			return dset;
		}
		#endregion

		/// <summary>
		/// The first rule with a non-empty Target decides both colors, and later ones are ignored.
		/// Without such a rule the back color is simpleRuleColor and the fore color stays Empty, so
		/// pens are left untouched.
		/// </summary>
		private void GetSimpleRulesColors( QueryRuleArray rules, ref Color aBackColor, ref Color aForeColor)
		{
			aBackColor = simpleRuleColor;
			aForeColor = Color.Empty;
			for (int q=0; q<rules.Count; q++)
			{
				QueryRule r = rules[q];
				if (r.Target != "" ) {
					QueryRule.GetColors( r.Target, ref aBackColor, ref aForeColor);
					break;
				}
			}
		}
  }
}
