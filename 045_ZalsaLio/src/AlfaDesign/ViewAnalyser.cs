/*
 * Checks a model's view definitions for layout and reference problems, finds model elements and
 * classes that nothing reaches, and writes the findings as HTML tables and an Excel sheet. Run
 * first walks the model from object views and business functions through explorers, workspaces,
 * views, controls, presentation objects and buttons, filling per-kind name lists; whatever stays
 * unreached becomes the unused lists. The .cs files below DirectoriesToSeek are then scanned
 * twice: once for class definitions and string references, then for code-only class names. A final
 * walk from the unused items records the paths that lead to them. The steps share instance fields,
 * so their order in Run matters.
 */
namespace AlfaDesign
{
	using System;
	using System.IO;
    using System.Collections;
	using System.Data;
	using System.Windows.Forms;
	using System.Drawing;

using AlfaCore							;
using QuanoLix						;
using PrideRen				;
using PrideRen.Excel		;



/// <summary>
/// One instance holds the whole state of an analysis. Run does not reset datasets, notFoundErrors,
/// the unused name lists or the path arrays, so a second Run on the same instance would mix its
/// results into the first.
/// </summary>
public class ViewAnalyser
	{
	/// <summary>
	/// Model being analysed. View-model lookups go through vm, which is read once from it; ms
	/// itself supplies the model classes, the diagram descriptions and the model source of each
	/// dataset.
	/// </summary>
	private AlfaModelSource			ms					;
	private AlfaViewManager			vm					;
	/// <summary>
	/// Dataset that the row helpers write to. Each Analyze and Create method replaces it before
	/// adding rows, so a row always lands in the table created most recently.
	/// </summary>
	private AlfaDataSet				currentDataset		= null	;
	/// <summary>
	/// View context copied into every row of the layout and control-name tables. The loops set
	/// these three fields before each view is analysed, so the row helpers need no view argument.
	/// </summary>
	private string					currentViewType		= ""	;
	private string					currentViewName		= ""	;
	private string					currentViewSubtype	= ""	;
	/// <summary>
	/// Path of the HTML report. The Excel export swaps its extension for .xls, and
	/// CreateObjectViewsReport writes to the same path.
	/// </summary>
	private string					fileName			= ""	;
	/// <summary>
	/// Report tables in the order they were created; WriteReport writes them one after another.
	/// </summary>
	private AlfaDataSetArray		datasets			= new AlfaDataSetArray();

	/// <summary>
	/// Unresolved references collected by WriteNotFoundError while bCheckingUsed is true.
	/// </summary>
	private NotFoundErrorArray		notFoundErrors		= new NotFoundErrorArray();

	/// <summary>
	/// Names reached during a walk, one list per element kind. The first walk fills them.
	/// CheckFoundInCode compares them with snapshots to see what a re-walk added, and CheckUnused
	/// clears them so the second walk starts empty.
	/// </summary>
	private AlfaStrArray	businessFunctions	= new AlfaStrArray();
	private AlfaStrArray	views				= new AlfaStrArray();
	private AlfaStrArray	editViews			= new AlfaStrArray();
	private AlfaStrArray	explorers			= new AlfaStrArray();
	private AlfaStrArray	applications		= new AlfaStrArray();
	private AlfaStrArray	workspaces			= new AlfaStrArray();
	private AlfaStrArray	objectViews			= new AlfaStrArray();
	private AlfaStrArray	showViews			= new AlfaStrArray();
	private AlfaStrArray	presObjects			= new AlfaStrArray();

	/// <summary>
	/// Names of model elements that the first walk did not reach, filled by GetUnusedSimple. They
	/// seed unusedObjects, choose the roots of the second walk, and decide in each Check method
	/// whether the current path is recorded.
	/// </summary>
	private AlfaStrArray	unusedBusinessFunctions	= new AlfaStrArray();
	private AlfaStrArray	unusedViews				= new AlfaStrArray();
	private AlfaStrArray	unusedEditViews			= new AlfaStrArray();
	private AlfaStrArray	unusedExplorers			= new AlfaStrArray();
	private AlfaStrArray	unusedApplications		= new AlfaStrArray();
	private AlfaStrArray	unusedWorkspaces		= new AlfaStrArray();
	private AlfaStrArray	unusedObjectViews		= new AlfaStrArray();
	private AlfaStrArray	unusedShowViews			= new AlfaStrArray();
	private AlfaStrArray	unusedPresObjects		= new AlfaStrArray();

	/// <summary>
	/// Stack of steps from the current walk root down to the element being checked. Each Check
	/// method that pushes a step pops it again at its end. An early return placed between the push
	/// and the pop would leave stale steps in every later path.
	/// </summary>
	private ElementPath		traversePath		= new ElementPath();
	/// <summary>
	/// True during the first walk and the CheckFoundInCode re-walk, when errors and used classes
	/// are recorded. CheckUnused sets it to false, and from then on only paths to unused elements
	/// are recorded.
	/// </summary>
	private bool			bCheckingUsed		= true;

	/// <summary>
	/// Paths that lead to unused elements, one array per kind. AddPath files each recorded path by
	/// the type of its last step, and each array keeps only the longest of the paths that share a
	/// tail.
	/// </summary>
	private ElementPathArray	pathBusinessFunctions	= new ElementPathArray();
	private ElementPathArray	pathViews				= new ElementPathArray();
	private ElementPathArray	pathEditViews			= new ElementPathArray();
	private ElementPathArray	pathExplorers			= new ElementPathArray();
	private ElementPathArray	pathApplications		= new ElementPathArray();
	private ElementPathArray	pathWorkspaces			= new ElementPathArray();
	private ElementPathArray	pathObjectViews			= new ElementPathArray();
	private ElementPathArray	pathShowViews			= new ElementPathArray();
	private ElementPathArray	pathPresObjects			= new ElementPathArray();


	/// <summary>
	/// Paths that end in a Problem step, such as the note added for an unused presentation object
	/// that has a ContentObject.
	/// </summary>
	private ElementPathArray	problems				= new ElementPathArray();

	/// <summary>
	/// One row per still-unused object, with a Delete verdict. It appears in the HTML report and is
	/// the only table exported to Excel.
	/// </summary>
	private AlfaDataSet			unusedToDeleteDataSet	= new AlfaDataSet();

	/// <summary>
	/// Class tables built by CreateUnusedToDeleteDataSet from the three solution class lists below.
	/// </summary>
	private AlfaDataSet			notNeededClassesDataSet		= new AlfaDataSet();
	private AlfaDataSet			codeOnlyClassesDataSet		= new AlfaDataSet();
    private AlfaDataSet         codeOnlyHandlerClassesDataSet = new AlfaDataSet();

	/// <summary>
	/// ElementInfo entries, one per unused element. ProcessFiles(1) attaches to them the source
	/// lines that mention them, and CheckFoundInCode removes the entries that a re-walk reached.
	/// </summary>
	private ArrayList			unusedObjects = new ArrayList();


	/// <summary>
	/// Roots set through DirectoriesToSeek. csFileArray receives the full path of every .cs file
	/// below them.
	/// </summary>
	private AlfaStrArray		dirArray					= new AlfaStrArray();
	private AlfaStrArray		csFileArray					= new AlfaStrArray();

	/// <summary>
	/// Assembly class names of reached elements, plus those of all model classes and diagram
	/// descriptions.
	/// </summary>
	private AlfaStrArray		usedClasses					= new AlfaStrArray();
	/// <summary>
	/// Assembly class names of elements that the first walk did not reach.
	/// </summary>
	private AlfaStrArray		unusedClasses				= new AlfaStrArray();
	/// <summary>
	/// What Difference leaves of unusedClasses after removing usedClasses.
	/// FillNotNeededClassesDataSet later removes from it the names whose definition the scan found.
	/// </summary>
	private AlfaStrArray		notUsedClassesArray			= new AlfaStrArray();

	/// <summary>
	/// Links between an assembly class and a model element, each with a used flag, kept free of
	/// exact duplicates.
	/// </summary>
	private ClassElementInfoCollection	classElementCollection	= new ClassElementInfoCollection();

	/// <summary>
	/// Classes found by the source scan, split three ways: defined for an unreached element, found
	/// only in code, or named by a reached element.
	/// </summary>
	private SolutionClassArray	unusedSolutionClasses		= new SolutionClassArray();
	private SolutionClassArray	codeOnlySolutionClasses		= new SolutionClassArray();
	private SolutionClassArray	usedSolutionClasses			= new SolutionClassArray();


	// ===========================================================================
	public ViewAnalyser(AlfaModelSource anMs, string aFileName )
		{
		ms				= anMs;
		vm				= ms.ViewManager;

		fileName		= aFileName;

		currentViewType	= "";
		}
	// ===========================================================================
	public void Run()
		{
		// The try holds the view checks. Because of the finally, the unused analysis, the file
		// scans and the report still run when one of those checks throws; they then work with
		// whatever name lists were filled, and the exception propagates afterwards.
		try
			{
			AnalyzeViewsGeometry();			
			AnalyzeControlsConsistency() ;
			CheckHierarchy();

			objectViews.Sort();
			}
		finally
			{
			// Collects the .cs files and the unused objects and derives notUsedClassesArray.
			// ProcessFiles(1) needs all three to classify class definitions and record references.
			AnalyzeUnusedItems();
			ProcessFiles(1);
			// Unused elements that source lines mention are re-walked as used. They and everything
			// they reach are then dropped from unusedObjects.
			CheckFoundInCode();
			// Runs after CheckFoundInCode so that the explorer name list also holds the explorers
			// the re-walk reached.
			DoubleCheckUnsusedApplications();

			// Moves base classes of used classes out of the code-only list before ProcessFiles(2)
			// searches the code for the code-only names that remain.
			CheckSolutionHandlerClassesHierarchy();
			ProcessFiles(2);

			// The second walk comes last among the analyses because it turns bCheckingUsed off.
			// After that, no errors or used classes are recorded.
			CheckUnused();
			WriteReport();

			// Must follow WriteReport, which is where unusedToDeleteDataSet gets filled.
			ExportToExcel(unusedToDeleteDataSet, fileName);
			}
		}

	// ===========================================================================
	private void AnalyzeViewsGeometry()
		{
		// A fresh dataset becomes the current one so that the row helpers write layout findings
		// into it. It is added to datasets before any row exists, so the report shows it even when
		// it stays empty.
		currentDataset				= new AlfaDataSet();
		currentDataset.Caption		= "View layout inconsistencies";
		currentDataset.ModelSource	= ms;

		currentDataset.AddColumn("View",			AlfaValueType.String	, false );
		currentDataset.AddColumn("ViewType",		AlfaValueType.String	, false );
		currentDataset.AddColumn("ViewSubType",		AlfaValueType.String	, false );
		currentDataset.AddColumn("Control",			AlfaValueType.String	, false );
		currentDataset.AddColumn("ControlType",		AlfaValueType.String	, false );
		currentDataset.AddColumn("ControlSubType",	AlfaValueType.String	, false );
		currentDataset.AddColumn("Problem",			AlfaValueType.String	, false );

		datasets.Add(currentDataset);

		// Graphic views and edit views are handled in two passes. The type label set before each
		// pass is copied into every row that pass writes.
		currentViewType	= "View";		
		for(int i = 0; i < vm.Views.Count; i++ )
			{
			AlfaViewDef	itemDef		= vm.Views[i];
			currentViewName			= itemDef.Name;
			currentViewSubtype		= itemDef.SubType;
			AnalyzeViewGeometry(itemDef);
			}

		currentViewType = "Editor";
		for(int i = 0; i < vm.EditViews.Count; i++ )
			{
			AlfaViewDef	itemDef		= vm.EditViews[i];
			currentViewName			= itemDef.Name;
			currentViewSubtype		= itemDef.SubType;
			AnalyzeViewGeometry(itemDef);
			}
		}
	// ===========================================================================
	private void AnalyzeControlsConsistency()
		{
		// Same columns as the layout table, but the rows come from duplicate-name checks. Its own
		// dataset keeps the two kinds of finding in separate report tables.
		currentDataset				= new AlfaDataSet();
		currentDataset.Caption		= "View controls inconsistencies";
		currentDataset.ModelSource	= ms;

		currentDataset.AddColumn("View",			AlfaValueType.String	, false );
		currentDataset.AddColumn("ViewType",		AlfaValueType.String	, false );
		currentDataset.AddColumn("ViewSubType",		AlfaValueType.String	, false );
		currentDataset.AddColumn("Control",			AlfaValueType.String	, false );
		currentDataset.AddColumn("ControlType",		AlfaValueType.String	, false );
		currentDataset.AddColumn("ControlSubType",	AlfaValueType.String	, false );
		currentDataset.AddColumn("Problem",			AlfaValueType.String	, false );

		datasets.Add(currentDataset);

		currentViewType	= "View";		
		for(int i = 0; i < vm.Views.Count; i++ )
			{
			AlfaViewDef	itemDef		= vm.Views[i];
			currentViewName			= itemDef.Name;
			currentViewSubtype		= itemDef.SubType;
			CheckViewControlsNames(itemDef);
			}

		currentViewType = "Editor";
		for(int i = 0; i < vm.EditViews.Count; i++ )
			{
			AlfaViewDef	itemDef		= vm.EditViews[i];
			currentViewName			= itemDef.Name;
			currentViewSubtype		= itemDef.SubType;
			CheckViewControlsNames(itemDef);
			}
		}
	// ===========================================================================
	private void AnalyzeViewGeometry(AlfaViewDef viewDef)
		{
		// Only the view's top-level controls are passed in. AnalyseControlGeometry descends on its
		// own and compares each control only with its siblings.
		AlfaControlDefArray controls = GetChildControls(viewDef);
		AnalyseControlGeometry(controls);
		}
	// ===========================================================================
	private void AnalyseControlGeometry(AlfaControlDefArray controls)
		{
		// Siblings are sorted into three groups by their Dock value. Docked controls, meaning any
		// value other than Fill, None or empty (Top, for example), take part in no check at this
		// level.
		AlfaControlDefArray	fillControls		= new AlfaControlDefArray();
		AlfaControlDefArray	dockedControls		= new AlfaControlDefArray();
		AlfaControlDefArray	undockedControls	= new AlfaControlDefArray();

		// clalculate 3 types of controls
		//*******************************
		for(int i = 0; i < controls.Count; i++ )
			{
			AlfaControlDef	control = controls[i];

			if(control.Dock == "Fill")
				fillControls.Add(control)			;
			else if(control.Dock == "None" 
			     || control.Dock == ""   )
				undockedControls.Add(control)		;
			else		
				dockedControls.Add(control)			;
			}

		// Two or more Fill siblings are all flagged as errors: three such controls give three
		// rows, one per control.
		if(fillControls.Count > 1)
			{
			for(int i = 0; i < fillControls.Count; i++ )
				{
				AlfaControlDef control = fillControls[i];
				AddViewsGeometryDatasetRow(control.Name, control.Type, control.SubType, "Sibling controls with the dock style \"Fill\"", true);
				}
			}

		// A Fill sibling turns every undocked sibling into an error row, whatever the undocked
		// control's position.
		if(fillControls.Count > 0 && undockedControls.Count > 0)
			{
			for(int i = 0; i < undockedControls.Count; i++ )
				{
				AlfaControlDef control = undockedControls[i];
				AddViewsGeometryDatasetRow(control.Name, control.Type, control.SubType, "Undocked control has a sibling with the dock style \"Fill\"", true);
				}
			}
		// Each unordered pair of undocked siblings is tested once, because j starts after i. Four
		// undocked controls give six CheckOverlapping calls.
		if(undockedControls.Count > 0)
			{
			for(int i = 0; i < undockedControls.Count; i++ )
				{
				AlfaControlDef control1 = undockedControls[i];
				for(int j = i + 1; j < undockedControls.Count; j++ )
					{
					AlfaControlDef control2 = undockedControls[j];

					CheckOverlapping(control1, control2);
					}
				}
			}
		// The recursion covers the children of every control, docked or not, so each nesting level
		// is checked only against its own siblings.
		for(int i = 0; i < controls.Count; i++ )
			{
			AlfaControlDef		control = controls[i];
			if(control.Controls.Count > 0)
				AnalyseControlGeometry(control.Controls);
			}
		}
	// ===========================================================================
	private void CheckOverlapping(AlfaControlDef c1, AlfaControlDef c2)
		{
		// Pages beside pages and tabs beside tabs are accepted without any geometry test.
		if(c1.Type == "Page" && c2.Type == "Page") return;
		if(c1.Type == "Tab" && c2.Type == "Tab") return;

		// When only one of the pair is a Page, the row is written for the Page control and quotes
		// the other one: page P beside button B gives a row for P that mentions "B". Page is
		// tested before Tab, so a Page beside a Tab is reported here.
		if(c1.Type == "Page" || c2.Type == "Page")
			{
			AlfaControlDef problemDef	= c1.Type == "Page" ? c1 : c2;
			AlfaControlDef pageDef		= c2.Type == "Page" ? c1 : c2;
			AddViewsGeometryDatasetRow(problemDef.Name, problemDef.Type, problemDef.SubType, "Invalid sibling of page control found: \"" + pageDef.Name + "\"", true);
			return;
			}
		// A Tab beside a control that is neither tab nor page is reported the same way: the row
		// names the Tab and quotes the sibling.
		if(c1.Type == "Tab" || c2.Type == "Tab")
			{
			AlfaControlDef problemDef	= c1.Type == "Tab" ? c1 : c2;
			AlfaControlDef pageDef		= c2.Type == "Tab" ? c1 : c2;
			AddViewsGeometryDatasetRow(problemDef.Name, problemDef.Type, problemDef.SubType, "Invalid sibling of tab control found: \"" + pageDef.Name + "\"", true);
			return;
			}
		// A plain overlap is only a warning, so no colour is set. The row is written for the first
		// control and names the second.
		if(Overlap(c1, c2))
			{
			AddViewsGeometryDatasetRow(c1.Name, c1.Type, c1.SubType, "Overlaps with : \"" + c2.Name + "\"", false);
			}
		}

	// ===========================================================================
	private void AddViewsGeometryDatasetRow(string ctrlName, string ctrlType, string ctrlSubtype, string problem, bool bError)
		{
		// Writes into currentDataset with the view context fields. For errors the row info is set
		// to Color.Black and Color.Salmon; warnings keep the default look.
		AlfaDataSetRow			row;
		row = currentDataset.AddEmptyRow();
		currentDataset.SetValue(row, "View",			currentViewName		);
		currentDataset.SetValue(row, "ViewType",		currentViewType		);
		currentDataset.SetValue(row, "ViewSubType",		currentViewSubtype	);
		currentDataset.SetValue(row, "Control",			ctrlName			);
		currentDataset.SetValue(row, "ControlType",		ctrlType			);
		currentDataset.SetValue(row, "ControlSubType",	ctrlSubtype			);
		currentDataset.SetValue(row, "Problem",			problem				);
		if(bError)
			row.RowInfo	= new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
		}
	// ===========================================================================
	private void AddViewControlsConsistencyDatasetRow(string ctrlName, string ctrlType, string ctrlSubtype, string problem, bool bError)
		{
		// Same row layout as the geometry helper. Both write to currentDataset, so the table that
		// receives the row depends only on which Analyze method created the current dataset last.
		AlfaDataSetRow			row;
		row = currentDataset.AddEmptyRow();
		currentDataset.SetValue(row, "View",			currentViewName		);
		currentDataset.SetValue(row, "ViewType",		currentViewType		);
		currentDataset.SetValue(row, "ViewSubType",		currentViewSubtype	);
		currentDataset.SetValue(row, "Control",			ctrlName			);
		currentDataset.SetValue(row, "ControlType",		ctrlType			);
		currentDataset.SetValue(row, "ControlSubType",	ctrlSubtype			);
		currentDataset.SetValue(row, "Problem",			problem				);
		if(bError)
			row.RowInfo	= new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
		}
	// ===========================================================================
	bool Overlap(AlfaControlDef c1, AlfaControlDef c2)
		{
		// Rectangle.IntersectsWith requires shared interior area, so edges that only touch do not
		// count: a control at x 0 with width 100 and one starting at x 100 do not overlap. An
		// exception while reading the bounds is logged, and the pair counts as not overlapping.
		bool bIntersects = false;
		try
			{
		Rectangle intersectRect		= new Rectangle(c1.Left, c1.Top, c1.Width, c1.Height	);
		Rectangle checkRect			= new Rectangle(c2.Left, c2.Top, c2.Width, c2.Height	);

		bIntersects = intersectRect.IntersectsWith(checkRect);
			}
		catch(Exception ex)
			{
			LogHelper.WriteDebug(LogSubjects.DesignTime, ex.Message, ex);
			}
		return bIntersects;
		}
	// ===========================================================================
	private void CheckHierarchy()
		{
		// ObjectViews
		//*************
		for(int i = 0; i < vm.ObjectViews.Count; i++ )
			{
			// Object views and business functions are the roots of the first walk. Whatever is
			// reached from them counts as used.
			AlfaObjectViewDef	ovDef	= vm.ObjectViews[i];
			CheckObjectView( ovDef );
			}

		// BusinessFunctions
		//*******************
		for(int i = 0; i < vm.BusinessFunctions.Count; i++ )
			{
			AlfaBFunction	bfDef	= vm.BusinessFunctions[i];
			CheckBusinessFunction( bfDef );
			}

		// Must follow both root loops, because it marks as unused every element whose name the
		// walk did not record.
		GetUnusedSimple();


		// Every model class and diagram description is registered as used whether or not a view
		// reaches it. Their assembly classes are therefore in usedClasses when notUsedClassesArray
		// is derived.
		for( int i = 0 ; i < ms.Classes.Count ; i++ )
			{
			AlfaClass	aClass = ms.Classes[i];
			AddToUsedClasses(aClass);
			}

		for( int i = 0 ; i < ms.DiagramManager.DiagramDefs.Count ; i++ )
			{
			AlfaDiagramDescription	aDescr = ms.DiagramManager.DiagramDefs[i];
			AddToUsedClasses(aDescr);
			}
		}
	// ===========================================================================
	private void GetUnusedSimple()
		{
		// BusinessFunctions
		//*******************
		for(int i = 0; i < vm.BusinessFunctions.Count; i++ )
			{
			// Membership is tested by name alone: an element is unused when no element of the same
			// kind with that name was reached.
			AlfaBFunction	bfDef	= vm.BusinessFunctions[i];
			if(businessFunctions.IndexOf(bfDef.Name) < 0 )
				unusedBusinessFunctions.Adjoin( bfDef.Name );
			}

		// Views
		//*******
		for(int i = 0; i < vm.Views.Count; i++ )
			{
			AlfaViewDef	viewDef	= vm.Views[i];
			if(views.IndexOf(viewDef.Name) < 0 )
				{
				// Only graphic views register their assembly class as unused. Other entries of
				// vm.Views are listed as unused views without a class entry.
				if(viewDef.Type == AlfaViewDef.Types.GraphicView)
					{
					AddToUnUsedClasses(viewDef, ElementType.GraphicView);
					}
				unusedViews.Adjoin( viewDef.Name );
				}

			}

		// Explorers
		//***********
		for(int i = 0; i < vm.Explorers.Count; i++ )
			{
			AlfaExplorerDef	explDef	= vm.Explorers[i];
			if(explorers.IndexOf(explDef.Name) < 0 )
				{
				AddToUnUsedClasses(explDef);
				unusedExplorers.Adjoin( explDef.Name );
				}
			}

		// Applications
		//**************
		for(int i = 0; i < vm.Applications.Count; i++ )
			{
			// Applications, object views and workspaces register no class here; only their names
			// are listed.
			AlfaAppDef	appDef	= vm.Applications[i];
			if(applications.IndexOf(appDef.Name) < 0 )
				{
				unusedApplications.Adjoin( appDef.Name );
				}
			}

		// ObjectViews
		//*************
		for(int i = 0; i < vm.ObjectViews.Count; i++ )
			{
			AlfaObjectViewDef	ovDef = vm.ObjectViews[i];
			if(objectViews.IndexOf(ovDef.Name) < 0 )
				{
				unusedObjectViews.Adjoin( ovDef.Name );
				}
			}

		// WorkSpaces
		//************
		for(int i = 0; i < vm.WorkSpaces.Count; i++ )
			{
			AlfaWorkSpaceDef	wsDef = vm.WorkSpaces[i];
			if(workspaces.IndexOf(wsDef.Name) < 0 )
				{
				unusedWorkspaces.Adjoin( wsDef.Name );
				}
			}

		// EditViews
		//***********
		for(int i = 0; i < vm.EditViews.Count; i++ )
			{
			AlfaViewDef editDef = vm.EditViews[i];
			if(editViews.IndexOf(editDef.Name) < 0 )
				{
				AddToUnUsedClasses(editDef, ElementType.Editor);
				unusedEditViews.Adjoin( editDef.Name );
				}
			}

		// PresentationObject
		//*******************
		for(int i = 0; i < vm.Presentations.Count; i++ )
			{
			AlfaPresentationDef poDef = vm.Presentations[i];
			if(presObjects.IndexOf(poDef.Name) < 0 )
				{
				AddToUnUsedClasses(poDef);
				unusedPresObjects.Adjoin( poDef.Name );
				}
			}
		}

	// ===========================================================================
	private void CheckUnused()
		{
		// Switches the Check methods into path-recording mode, in which they add paths to unused
		// elements instead of errors and used classes. Clearing the name lists lets each element
		// be walked again.
		bCheckingUsed = false;
		businessFunctions.Clear();
		views.Clear();
		editViews.Clear();
		explorers.Clear();
		applications.Clear();
		workspaces.Clear();
		objectViews.Clear();
		showViews.Clear();
		presObjects.Clear();

		// BusinessFunctions
		//*******************
		for(int i = 0; i < vm.BusinessFunctions.Count; i++ )
			{
			AlfaBFunction	bfDef	= vm.BusinessFunctions[i];
			// Only elements that are still in an unused list serve as roots, so every recorded
			// path starts at an unused element. When one unused element reaches another, the path
			// to the second is recorded with the first as its root.
			if(unusedBusinessFunctions.IndexOf(bfDef.Name) >= 0 )
					{
					CheckBusinessFunction( bfDef );
					}

			}

		// Views
		//*******
		for(int i = 0; i < vm.Views.Count; i++ )
			{
			AlfaViewDef	viewDef	= vm.Views[i];
			if(unusedViews.IndexOf(viewDef.Name) >= 0 )
					{
					CheckView( viewDef );
					}
			}

		// Explorers
		//***********
		for(int i = 0; i < vm.Explorers.Count; i++ )
			{
			AlfaExplorerDef	explDef	= vm.Explorers[i];
			if(unusedExplorers.IndexOf(explDef.Name) >= 0 )
				{
				CheckExplorer( explDef );
				}
			}

		// Applications
		//**************
		for(int i = 0; i < vm.Applications.Count; i++ )
			{
			AlfaAppDef	appDef	= vm.Applications[i];
			if(unusedApplications.IndexOf(appDef.Name) >= 0 )
				{
				CheckApplication( appDef );
				}
			}

		// ObjectViews
		//*************
		for(int i = 0; i < vm.ObjectViews.Count; i++ )
			{
			AlfaObjectViewDef	ovDef = vm.ObjectViews[i];
			if(unusedObjectViews.IndexOf(ovDef.Name) >= 0 )
				{
				CheckObjectView( ovDef );
				}
			}

		// WorkSpaces
		//************
		for(int i = 0; i < vm.WorkSpaces.Count; i++ )
			{
			AlfaWorkSpaceDef	wsDef = vm.WorkSpaces[i];
			if(unusedWorkspaces.IndexOf(wsDef.Name) >= 0 )
				{
				CheckWorkspace( wsDef );
				}
			}

		// EditViews
		//***********
		for(int i = 0; i < vm.EditViews.Count; i++ )
			{
			AlfaViewDef editDef = vm.EditViews[i];
			if(unusedEditViews.IndexOf(editDef.Name) >= 0 )
				{
				CheckView( editDef );
				}
			}

		// PresentationObject
		//*******************
		for(int i = 0; i < vm.Presentations.Count; i++ )
			{
			AlfaPresentationDef poDef = vm.Presentations[i];
			if(unusedPresObjects.IndexOf(poDef.Name) >= 0 )
				{
				// The empty control subtype skips the ContentObject branch of
				// CheckPresentationObject, which runs only for ApplicationObject and
				// ExplorerObject.
				CheckPresentationObject( poDef, "");
				}
			}
		}

	// ===========================================================================
	private void CheckBusinessFunction( AlfaBFunction bf )
		{
		// The step is pushed before the recording test, so a recorded path ends with this business
		// function. There is no already-seen test, so the items are walked again on every call.
		AddToTraversePath( ElementType.BusinessFunction, bf.Name);
		if(!bCheckingUsed && unusedBusinessFunctions.Contains(bf.Name))
			AddPath(traversePath);

		businessFunctions.Adjoin(bf.Name);
		for(int i = 0; i < bf.Items.Count; i++ )
			{
			// Items are links of the form Type:Name. ParseViewLink strips the type prefix from
			// itemName in place, so "Explorer:Main" yields the Explorer scope and itemName "Main".
			string itemName = (string)bf.Items[i];

			AlfaViewType memberScope = ParseViewLink( ref itemName );
			switch(memberScope)
				{
				// An Editor link is looked up in vm.Views, not in vm.EditViews.
				case AlfaViewType.Editor			:
					AlfaViewDef viewDef = vm.Views.FindByName(itemName);
					if(viewDef != null)
						CheckView(viewDef)	;
					else
						WriteNotFoundError("View member points to a not found object: " + itemName, ElementType.View			, "BusinessFunction");
					break;

				case AlfaViewType.Explorer			:
					AlfaExplorerDef	explorerDef = vm.Explorers.FindByName(itemName);
					if(explorerDef != null)
						CheckExplorer(explorerDef);
					else
						WriteNotFoundError("Explorer points to a not found object: " + itemName, ElementType.ExplorerNode	, "BusinessFunction");
					break;

				case AlfaViewType.Application		:
					AlfaAppDef appDef = vm.Applications.FindByName(itemName);
					if(appDef != null)
						CheckApplication(appDef);
					else
						WriteNotFoundError("Application points to a not found object: " + itemName,  ElementType.Application	, "BusinessFunction");
					break;
				// Links without a colon or with an unrecognised prefix parse as None and end here,
				// as do recognised scopes other than the three above.
				default:
					WriteNotFoundError("BusinessFunction is of an unknown reference type: " + itemName, "Unknown reference type"	, "BusinessFunction");
					break;
				}
			}
		RemoveFromTraversePath();
		}
	// ===========================================================================
	private void CheckApplication( AlfaAppDef appDef )
		{
		// Pushed and recorded like a business function. Applications have no already-seen test
		// either; the explorers below stop repeated walks themselves.
		AddToTraversePath( ElementType.Application, appDef.Name);
		applications.Adjoin(appDef.Name);

		if(!bCheckingUsed && unusedApplications.Contains(appDef.Name))
			AddPath(traversePath);

		// Explorers are listed by name and resolved one at a time. A missing name becomes an
		// error, and the remaining explorers are still checked.
		for(int i = 0; i < appDef.Explorers.Count; i++ )
			{
			string explName			= (string)appDef.Explorers[i];
			AlfaExplorerDef explDef	= vm.Explorers.FindByName(explName);
			if(explDef != null)
				CheckExplorer(explDef);
			else
				WriteNotFoundError("Explorer points to a not found object: " + explName, ElementType.Explorer	, "Application");
			}
		RemoveFromTraversePath();
		}
	// ===========================================================================
	private void CheckExplorer(AlfaExplorerDef explDef)
		{
		AddToTraversePath( ElementType.Explorer, explDef.Name );

		// The recording test comes before the already-seen test. In the second walk, every
		// distinct path that reaches an unused explorer is therefore offered to AddPath, even when
		// the explorer's nodes were already walked.
		if(!bCheckingUsed && unusedExplorers.Contains(explDef.Name))
			AddPath(traversePath);

		// The name is recorded before the nodes are walked, so each explorer's nodes are walked
		// once per walk, and an explorer reached again through its own nodes stops here.
		if(explorers.IndexOf(explDef.Name) < 0 )
			{
			if(bCheckingUsed)
				AddToUsedClasses(explDef);

			explorers.Adjoin(explDef.Name);
	
			for(int i = 0; i < explDef.Nodes.Count; i++ )
				{
				AlfaExplNodeDef nodeDef = (AlfaExplNodeDef)explDef.Nodes[i];
				CheckExplNode( nodeDef );
				}
			}

		RemoveFromTraversePath();
		}
	// ===========================================================================
	private void CheckExplNode( AlfaExplNodeDef nodeDef )
		{
		// The node class name is used only in messages. Nodes push no step of their own, so errors
		// and paths inside a node show the explorer as the nearest step.
		string	nodeName = nodeDef.ClassName;
		for(int i = 0; i < nodeDef.Entries.Count; i++ )
			{
			AlfaViewEntry	entry = nodeDef.Entries[i];

			// Only workspace entries are followed; other entry kinds are ignored.
			if(entry.IsWorkspace)
				{
				string wsName			= entry.Name;
				AlfaWorkSpaceDef wsDef	= vm.WorkSpaces.FindByName(wsName);
				if(wsDef != null)
						CheckWorkspace(wsDef);
				else
					WriteNotFoundError("WorkSpace points to a not found object: " + wsName, ElementType.WorkSpace, "ExplorerNode")	;
				}
			}

		// An edit view named by the node is looked up in vm.EditViews.
		if(nodeDef.EditView != "")
			{
			AlfaViewDef	viewDef = vm.EditViews.FindByName(nodeDef.EditView);
			if(viewDef != null)
				CheckView( viewDef );
			else
				WriteNotFoundError("EditView member points to a not found object: " + nodeDef.EditView, ElementType.View, "ExplorerNode");
			}

		// A NodeView link is checked and ends the method. Only a node with neither a NodeView nor
		// any entries is reported as lacking workspaces; a node with entries and no NodeView
		// passes silently.
		if(nodeDef.NodeView != "")
			{
			CheckViewLink(nodeDef.NodeView, nodeName, "ExplorerNode");
			return;
			}
		else if(nodeDef.Entries.Count == 0)
			{
			WriteNotFoundError("No workspaces are defined for '"+ nodeName + "'", ElementType.WorkSpace, "ExplorerNode");
			}
		}
	//=============================================================================================
	private void CheckViewLink(string nodeView, string nodeName, string anElementType)
		{
		// The article changes only for the ExplorerNode caller. Errors are filed as within
		// PresentationItem whatever the caller, so GetShortPath starts their path at the nearest
		// PresentationObject step.
		string descr = anElementType == "ExplorerNode"
				? "An "
				: "A "											;

		// check nodes fro empty publish sheet
		nodeView		= nodeView.Trim();
		// A whitespace-only link trims to empty and is accepted without an error.
		if(nodeView == "")
			{
			return;
			}
		string viewName = nodeView;
		AlfaViewType nodeScope = ParseViewLink(ref viewName);
		switch(nodeScope)
			{
			// As in business functions, an Editor link is resolved in vm.Views.
			case AlfaViewType.Editor			:
				AlfaViewDef nodeViewDef = vm.Views.FindByName(viewName);
				if(nodeViewDef != null)
					CheckView( nodeViewDef );
				else
					WriteNotFoundError(descr + anElementType + " member points to a not found object: " + nodeView, ElementType.View			, "PresentationItem");
				break;

			case AlfaViewType.WorkSpace		:
				AlfaWorkSpaceDef nodeWorkspaceDef = vm.WorkSpaces.FindByName(viewName);
				if(nodeWorkspaceDef != null)
					{
					CheckWorkspace( nodeWorkspaceDef );
					}
				else
					WriteNotFoundError(descr + anElementType + " member  points to a not found object: " + nodeView, ElementType.WorkSpace	, "PresentationItem");
				break;

			case AlfaViewType.ObjectView		:
				AlfaObjectViewDef nodeOvDef	= vm.ObjectViews.FindByName(viewName);
				if(nodeOvDef != null)
					{
					CheckObjectView( nodeOvDef );
					}
				else
					WriteNotFoundError(descr + anElementType + " member  points to a not found object: " + nodeView, ElementType.ObjectView	, "PresentationItem");
				break;

			case AlfaViewType.WebFile				:
				// no need to perform checks
				break;
			// Reached by any scope other than the four above, including None for a link with no
			// colon or with an unknown prefix such as "Foo:Bar". The error quotes the trimmed link
			// text.
			default:
				WriteNotFoundError(descr + anElementType + " member  points to a not found object: " + nodeView, "Unknown reference type", "PresentationItem");
				break;
			}
		}
	// ===========================================================================
	private void CheckView(AlfaViewDef viewDef)
		{
		// The element kind follows the view's own type, not the list it was found in: a graphic
		// view counts as View and anything else as Editor. The kind also decides which name list
		// the already-seen test uses.
		ElementType elementType = ElementType.Editor;
		if(viewDef.Type == AlfaViewDef.Types.GraphicView)
			elementType = ElementType.View;

		AddToTraversePath( elementType, viewDef.Name );

		// The path is recorded when the name is in unusedViews for either kind, or in
		// unusedEditViews for an editor.
		if(!bCheckingUsed && (unusedViews.Contains(viewDef.Name) || (elementType == ElementType.Editor && unusedEditViews.Contains(viewDef.Name))))
			AddPath(traversePath);

		bool bHasAlreadySeenThis	= false;
		if(elementType == ElementType.View)
			bHasAlreadySeenThis	= (views.IndexOf(viewDef.Name) >= 0);
		else
			bHasAlreadySeenThis	= (editViews.IndexOf(viewDef.Name) >= 0);

		// A view's controls are walked once per walk. The recording above still runs for every
		// path that reaches the view.
		if(!bHasAlreadySeenThis)
			{
			if(bCheckingUsed)
				AddToUsedClasses(viewDef, elementType);

			if(elementType == ElementType.View)
				views.Adjoin(viewDef.Name);
			else
				editViews.Adjoin(viewDef.Name);

			// The list holds every descendant control, flattened depth first, not just the top
			// level.
			AlfaControlDefArray controls = GetAllRecursiveChildControls(viewDef);

			if(controls != null)
				CheckViewControls(controls, viewDef.Name);
			}

		RemoveFromTraversePath();
		}
	// ===========================================================================
	private void CheckViewControls(AlfaControlDefArray controls, string viewName)
		{
		for(int i = 0; i < controls.Count; i++ )
			{
			AlfaControlDef currentControl = (AlfaControlDef)controls[i];
			// Html controls accept three source forms. An empty source is an error, a link with a
			// colon must be a SolutionDocument naming an .htm or .html file, and a plain name is
			// checked as a presentation object.
			if(currentControl.Type == "Html")
				{
				if(currentControl.Source.Trim() == "")
					{
					WriteNotFoundError("Empty source in HTML control", "HtmlControl", "Source");
					}
				else if(currentControl.Source.IndexOf(":") >= 0)
					{
					string source = currentControl.Source;
					if(ParseViewLink(ref source) == AlfaViewType.SolutionDocument)
						{
						// The extension must appear after the first character:
						// "SolutionDocument:a.htm" passes, while "SolutionDocument:.htm" gives
						// index 0 and is reported. Because ".html" contains ".htm", the first test
						// already accepts both extensions.
						if(source.ToLowerInvariant().IndexOf(".htm") <= 0 && source.ToLowerInvariant().IndexOf(".html") <= 0)
							{
							WriteNotFoundError("Invalid reference to SolutionDocument in HTML control: \"" + currentControl.Source + "\"", "HtmlControl", "SolutionDocument");
							}
						}
					else
						{
						// Any other prefix, or one that does not parse, is reported as an unknown
						// specifier.
						WriteNotFoundError("Unknown reference specifier in HTML control: \"" + currentControl.Source + "\"", "HtmlControl", currentControl.Name);
						}
					}
				else
					{
					CheckControlPresentationObject(currentControl, false);
					}
				}
			else if(currentControl.Type == "AffinityMatrix" 
				 || currentControl.Type == "DataSet" 
				 || currentControl.Type == "GanttDiagram" )
				{
				CheckControlPresentationObject(currentControl, false);
				}
			else if(currentControl.Type == "Presentation")
				{
				// Presentation controls are dispatched on SubType. Subtypes that show data check
				// the presentation object named in their Source.
				switch(currentControl.SubType)
					{
					case "DataSet"					:
					case "Diagram"					:
					case "AffinityMatrix"			:
					case "GanttDiagram"				:
					case "ActionBar"				:
					case "ApplicationObject"		:
					case "HtmlView"					:
					case "BusinessGraphics"			:		CheckControlPresentationObject(currentControl, false);				break;
					// An ExplorerObject control that carries its own OnGetExplorerNodes handler is
					// not checked against a presentation object.
					case "ExplorerObject"			:		if(currentControl.Methods.FindByType("OnGetExplorerNodes") == null)
																CheckControlPresentationObject(currentControl, false);
															break;
					// The Explorer and Application subtypes name their target directly in Source,
					// and the target is walked.
					case "Explorer"					:		{
															AlfaExplorerDef explDef = vm.Explorers.FindByName(currentControl.Source);
															if(explDef != null)
																CheckExplorer(explDef);
															else
																WriteNotFoundError("Source points to a not found object: " + currentControl.Source, ElementType.PresentationObject, "Explorer");
															}
															break;
					case "Application"				:		{
															AlfaAppDef appDef = vm.Applications.FindByName(currentControl.Source);
															if(appDef != null)
																CheckApplication(appDef);
															else
																WriteNotFoundError("Source points to a not found object: " + currentControl.Source, ElementType.PresentationObject, "Application");
															}
															break;
					// SelectorBasedObjectView controls get no check.
					case "SelectorBasedObjectView"	:		System.Console.WriteLine("");									
															break;

					// An empty SubType and an unrecognised SubType produce different messages.
					default							:		if(currentControl.SubType == "")
																WriteNotFoundError("SubType not defined"												, ElementType.PresentationObject, "Control");
															else
																WriteNotFoundError("Invalid presentation control SubType: " + currentControl.SubType	, ElementType.PresentationObject, "Control");
															break;
					}
				}
			else if(currentControl.Type == "EditSearch")
				{
				// Search controls only mark the view named before the colon of their selector as
				// reached; the view itself is not walked.
				CheckSelector(currentControl.ObjectSelector);
				}
			else if(currentControl.Type == "RoleEditSearch")
				{
				CheckSelector(currentControl.ObjectSelector);
				}
			// Each control's descendants are checked through a recursive call.
			AlfaControlDefArray children = GetAllRecursiveChildControls(currentControl);
			if(children != null)
				{
				CheckViewControls(children, viewName);
				}
			}
		}
	// ===========================================================================
	private void CheckViewControlsNames(AlfaViewDef aViewDef)
		{
		// Names are compared across all nesting levels of the view. A row is written for the
		// earlier control of every equal pair, so a name used three times gives three rows: two
		// for the first control and one for the second.
		AlfaControlDefArray controls = GetAllRecursiveChildControls(aViewDef);
		// With fewer than two controls the outer loop does not run.
		for(int i = 0; i < controls.Count - 1; i++ )
			{
			AlfaControlDef currentControl = (AlfaControlDef)controls[i];
			for(int j = i + 1; j < controls.Count; j++ )
				{
				AlfaControlDef toCompareControl = (AlfaControlDef)controls[j];
				if(currentControl.Name == toCompareControl.Name)
					{
					AddViewControlsConsistencyDatasetRow(currentControl.Name, currentControl.Type, currentControl.SubType, "Exists other control with the same name on the view", true);
					}
				}
			}
		}
	// ===========================================================================
	private void CheckControlPresentationObject(AlfaControlDef aDef, bool bObsolete)
		{
		// Pushes a Control step so that errors found in the presentation object get a path through
		// this control.
		AddToTraversePath( ElementType.Control, aDef.Name);

		if(bObsolete)
			{
			WriteNotFoundError("Obsolete presentation object used: " + aDef.Name, ElementType.PresentationObject, "Control");
			}

		string sourceName = aDef.Source;
		// A control without a Source must carry its own OnGetPresentationData handler.
		if(sourceName.Trim() == "")
			{
			if(FindMethodByType(aDef, "OnGetPresentationData") == false)
				WriteNotFoundError("Control has no source and no data handler: " + aDef.Name, ElementType.PresentationObject, "Control");
			}
		else
			{
			AlfaPresentationDef presDef = vm.Presentations.FindByName( sourceName );
			if(presDef != null)
				{
				// With a Source, exactly one side must supply data. A handler on both the control
				// and its source is reported, and so is a handler on neither.
				if(FindMethodByType(aDef, "OnGetPresentationData") == true)
					{
					if(FindMethodByType(presDef, "OnGetData") == true)
						{
						WriteNotFoundError ("Control and its source have different GetData methods.", ElementType.PresentationObject, "Control");
						}
					}
				else
					{
					if(FindMethodByType(presDef, "OnGetData") == false)
						{
						WriteNotFoundError ("Neither the control nor its source have data handlers.", ElementType.PresentationObject, "Control");
						}
					}
				// The control's subtype is passed on so that ApplicationObject and ExplorerObject
				// controls get their ContentObject checked.
				CheckPresentationObject( presDef, aDef.SubType );
				}
			else
				{
				WriteNotFoundError("Source points to a not found object: " + sourceName, ElementType.PresentationObject, "Control");
				}

			}
		RemoveFromTraversePath();
		}
	// ===========================================================================
	private bool FindMethodByType(AlfaControlDef aDef, string aMethodType)
		{
		// Linear scan for a method whose Type equals the given string exactly, case included.
		for( int i = 0 ; i < aDef.Methods.Count ; i++ )
			{
			if(aDef.Methods[i].Type == aMethodType)
				return true;
			}
		return false;
		}
	// ===========================================================================
	private bool FindMethodByType(AlfaPresentationDef aDef, string aMethodType)
		{
		for( int i = 0 ; i < aDef.Methods.Count ; i++ )
			{
			if(aDef.Methods[i].Type == aMethodType)
				return true;
			}
		return false;
		}
	// ===========================================================================
	private void CheckPresentationObject(AlfaPresentationDef presDef, string controlSubType)
		{
		AddToTraversePath( ElementType.PresentationObject, presDef.Name);

		// There is no already-seen test, so the object's items and buttons are walked each time a
		// control, a preview or the second walk reaches it.
		presObjects.Adjoin(presDef.Name);
		// A missing assembly name or class is an error. Only objects that have both register their
		// class as used, and only during the first walk and the re-walk.
		if(presDef.AssemblyName	=="" || presDef.AssemblyClass == "")
			{
			WriteNotFoundError("PresentationObject '" + presDef.Name + "' has no code behind file", ElementType.PresentationObject, "CodeBehind");
			}
		else if(bCheckingUsed)
			{
			AddToUsedClasses( presDef );
			}

		// In the second walk, an unused object that has a ContentObject also yields a copy of the
		// path ending in a Problem step, which AddPath files under problems. The message appears
		// in the Name column, because PathStep renders Problem steps as empty text.
		if(!bCheckingUsed && unusedPresObjects.Contains(presDef.Name))
			{
			AddPath(traversePath);

			if(presDef.ContentObject != "")
				{
				// Working on a copy keeps the extra Problem step out of traversePath.
				ElementPath pathClone = (ElementPath)traversePath.GetCopy();
				pathClone.Add(new PathStep(ElementType.Problem, "Unused unreferenced presentation object\r\nwith ContentObject set to \"" + presDef.ContentObject + "\"."));
				AddPath(pathClone);
				}
			}

		if(controlSubType == "ApplicationObject"
		|| controlSubType == "ExplorerObject" )
			{
			// ApplicationObject looks up an application and ExplorerObject looks up an explorer,
			// both named by ContentObject. An empty ContentObject is reported with the subtype in
			// the message.
			ElementType type			= controlSubType == "ApplicationObject" ? ElementType.Application: ElementType.Explorer;
			if(presDef.ContentObject == "")
				{
				WriteNotFoundError("ContentObject points to a not found object: " + controlSubType, type, "PresentationObject");
				}
			else if( type == ElementType.Application)
				{
				AlfaAppDef appDef = vm.Applications.FindByName(presDef.ContentObject);
				if(appDef != null)
					CheckApplication( appDef );
				else
					WriteNotFoundError("ContentObject points to a not found object: " + presDef.ContentObject, type, "PresentationObject");
				}
			else
				{
				AlfaExplorerDef explDef = vm.Explorers.FindByName(presDef.ContentObject);
				if(explDef != null)
					CheckExplorer(explDef);
				else
					WriteNotFoundError("ContentObject points to a not found object: " + presDef.ContentObject, type, "PresentationObject");
				}
			}

		for( int i = 0 ; i < presDef.Items.Count ; i++ )
			{
			AlfaPresentationItemDef itemDef = presDef.Items[i];
			CheckPresentationItemDef(itemDef);
			}

		for( int i = 0 ; i < presDef.Buttons.Count ; i++ )
			{
			AlfaButton aButton = presDef.Buttons[i];
			CheckButton(aButton);
			} 

		RemoveFromTraversePath();
		}
	// ===========================================================================
	private void CheckPresentationObject(AlfaPresentationDef presDef)
		{
		// Overload used by CheckFoundInCode. It pushes no step and records no path itself.
		// ContentObject is tried first as an application and then as an explorer, with no error
		// when neither exists. Items and buttons are walked as in the other overload.
		presObjects.Adjoin(presDef.Name);

		AlfaAppDef appDef = vm.Applications.FindByName(  presDef.ContentObject );
		if(appDef != null)
			CheckApplication( appDef );
		else
			{
			AlfaExplorerDef explDef = vm.Explorers.FindByName(presDef.ContentObject);
			if(explDef != null)
				CheckExplorer(explDef);
			}
		for( int i = 0 ; i < presDef.Items.Count ; i++ )
			{
			AlfaPresentationItemDef itemDef = presDef.Items[i];
			CheckPresentationItemDef(itemDef);
			}

		for( int i = 0 ; i < presDef.Buttons.Count ; i++ )
			{
			AlfaButton aButton = presDef.Buttons[i];
			CheckButton(aButton);
			} 
		}
	// ===========================================================================
	private void CheckWorkspace(AlfaWorkSpaceDef wsDef)
		{
		AddToTraversePath( ElementType.WorkSpace, wsDef.Name);

		workspaces.Adjoin(wsDef.Name);
		if(!bCheckingUsed && unusedWorkspaces.Contains(wsDef.Name))
			AddPath(traversePath);

		// Workspace entries are resolved in vm.Views only. There is no already-seen test, so the
		// entries are checked each time the workspace is reached.
		for( int i = 0 ; i < wsDef.Entries.Count ; i++ )
			{
			string viewName			= wsDef.Entries[i].Name;
			AlfaViewDef	viewDef		= vm.Views.FindByName(viewName);
			if(viewDef != null)
				CheckView( viewDef );
			else
				WriteNotFoundError("Workspace points to a not existing view: " + wsDef.Entries[i], ElementType.View, "Workspace");
			}
		RemoveFromTraversePath();
		}
	// ===========================================================================
	private void CheckObjectView(AlfaObjectViewDef ovDef)
		{
		AddToTraversePath( ElementType.ObjectView, ovDef.Name);

		objectViews.Adjoin(ovDef.Name);
		if(!bCheckingUsed && unusedObjectViews.Contains(ovDef.Name))
			AddPath(traversePath);

		for( int i = 0 ; i < ovDef.Entries.Count ; i++ )
			{
			// Only workspace entries are followed; entries of other types are skipped without a
			// message.
			if(ovDef.Entries[i].Type == AlfaViewEntry.Types.Workspace)
				{
				string wsName			= ovDef.Entries[i].Name;
				AlfaWorkSpaceDef wsDef	= vm.WorkSpaces.FindByName(wsName);
				if(wsDef != null)
					CheckWorkspace( wsDef );
				else
					WriteNotFoundError("ObjectView member points to a not existing WorkSpace: " + ovDef.Entries[i].Name, ElementType.WorkSpace, "ObjectView");
				}
			}
		RemoveFromTraversePath();
		}
	// ===========================================================================
	private void CheckPresentationItemDef(AlfaPresentationItemDef itemDef)
		{
		// Items are pushed under their class name.
		AddToTraversePath( ElementType.PresentationItemDef, itemDef.ClassName);

		if(itemDef.Preview != "")
			{
			// Preview must be exactly PresentationObject:XmlObject. "Orders:OrderXml" checks
			// presentation object Orders and XML object OrderXml, while "A:B:C" or a value without
			// a colon is reported as an invalid specification.
			string[] prev = itemDef.Preview.Split(':');
			if(prev.Length == 2)
				{
				string presObjectName	= prev[0];
				string xmlObjName		= prev[1];
				AlfaPresentationDef presDef = vm.Presentations.FindByName(presObjectName);
				if(presDef != null)
					CheckPresentationObject( presDef, "" );
				else
					WriteNotFoundError("Preview member specification in PresentationObject does not exist: " + presObjectName, ElementType.PresentationObject, "PresentationItem");
				// The XML object is checked even when the presentation object was not found.
				if(vm.XmlObjects.FindByName(xmlObjName) == null)
					WriteNotFoundError("Invalid Preview member in preview specifiation not found: " + xmlObjName, ElementType.XmlObject, "PresentationItem");
				}
			else
				WriteNotFoundError("Invalid Preview member specification: " + itemDef.Preview, ElementType.PresentationObject, "PresentationItem");
			}

		// NavigatorView is a typed link and goes through CheckViewLink.
		if(itemDef.NavigatorView != "")
			CheckViewLink(itemDef.NavigatorView, "NavigatorView", "PresentatoinItem");

		// An edit view named by the item is looked up in vm.EditViews.
		if(itemDef.EditView != "")
			{
			AlfaViewDef	viewDef = vm.EditViews.FindByName(itemDef.EditView);
			if(viewDef != null)
				CheckView( viewDef );
			else
				WriteNotFoundError("EditView member points to a not found object: " + itemDef.EditView, ElementType.Editor, "PresentationItem");
			}
		RemoveFromTraversePath();
		}
	// ===========================================================================
	private void CheckButton(AlfaButton aButton)
		{
		AddToTraversePath( ElementType.Button, aButton.Name + " (" + aButton.Caption + ")");

		// A button with menu items acts as a container: only its items are checked, recursively,
		// and its own selector and view fields are ignored.
		if(aButton.MenuItems.Count > 0)
			{
			for( int i = 0 ; i < aButton.MenuItems.Count ; i++ )
				{
				AlfaButton aMenuItem = aButton.MenuItems[i];
				CheckButton(aMenuItem);
				}

			}
		else
			{
			// do the check
			//**************
			if(aButton.ObjectSelector != "")
				{
				// An ObjectSelector of the form View:XmlObject has its view walked and its XML
				// object looked up. Parts after the second are ignored.
				string[] selector = aButton.ObjectSelector.Split(':');
				if(selector.Length > 1)
					{
					string viewName = (string)selector[0];
					AlfaViewDef viewDef	= vm.Views.FindByName(viewName);
					if(viewDef != null)
						{
						CheckView( viewDef );
						}
					else
						WriteNotFoundError("ObjectSelector points to a not found object: " + viewName, ElementType.View, "Button");
					string xmlObjName = (string)selector[1];
					if(vm.XmlObjects.FindByName(xmlObjName) == null)
						WriteNotFoundError("ObjectSelector points to a not found object: " + xmlObjName, ElementType.XmlObject, "Button");
					}
				}

			string viewString		= aButton.View;
			// A view string containing a colon is a typed link. A plain name is interpreted
			// according to the button's Operation.
			if(viewString.IndexOf(":") >= 0)
				{
				CheckViewLink(viewString, "View", "Button");
				}
			else if(viewString != "")
				{
				// The listed operations expect an edit view. OpenObjectView parses the name with
				// AlfaObjectDef.ParseViewLink and follows a graphic view or an object view without
				// reporting a missing one. Other operations leave the view unchecked.
				switch(aButton.Operation)
					{
					case ButtonOperation.ShowEditor			:
					case ButtonOperation.ExecuteMethod	:
					case ButtonOperation.BusinessFunction	:
					case ButtonOperation.ByCriteria		:
					case ButtonOperation.CreateObjectFromTemplate		:
					case ButtonOperation.RunOffice			:
					case ButtonOperation.RunBusinessGraphics:
					case ButtonOperation.Selector		:
					case ButtonOperation.ImportExportConfig	:
					case ButtonOperation.GenericQueryEdit		:	AlfaViewDef editDef = vm.EditViews.FindByName(viewString);
																if(editDef != null)
																	{
																	CheckView( editDef );
																	}
																else
																	WriteNotFoundError
																		( "View member points to a not found object: " + viewString 
																		+ "\r\nButton operation: " + aButton.Operation.ToString()
																		, ElementType.View, "Button");
																break;

					case ButtonOperation.OpenObjectView	:		AlfaViewType nodeScope = AlfaObjectDef.ParseViewLink(ref viewString);
																if(nodeScope == AlfaViewType.GraphicView)
																	{
																	AlfaViewDef viewDef = vm.Views.FindByName(viewString);
																	if(viewDef != null)
																		{
																		CheckView( viewDef );
																		}
																	}
																else if(nodeScope == AlfaViewType.ObjectView)
																	{
																	AlfaObjectViewDef OVDef = vm.ObjectViews.FindByName(viewString);
																	if(OVDef != null)
																		{
																		CheckObjectView( OVDef );
																		}
																	}
																break;
					}
				}
			else
				if(aButton.EditAfterCreate)
					{
					WriteNotFoundError("Empty string in view", ElementType.View, "Button");
					}
			// The view names of both selectors are also marked as reached, even when no walk
			// follows them.
			CheckSelector(aButton.ObjectSelector);
			CheckSelector(aButton.InplaceSelector);
			}
		RemoveFromTraversePath();
		}
	// ===========================================================================
	private void CheckSelector(string selector)
		{
		// Only the part before the first colon is taken as a view name, and it is added to views
		// without walking the view: "ViewA:Xml1" marks ViewA. A selector without a colon marks
		// nothing.
		int selectorPos = selector.IndexOf(":");
		if(selectorPos > -1)
			{
			selector = selector.Substring(0, selectorPos);
			views.Adjoin(selector);
			}
		}
	// ===========================================================================
	private void AddToTraversePath( ElementType aType, string aName)
		{
		// Every push must be matched by RemoveFromTraversePath in the same method.
		PathStep step = new PathStep(aType, aName );
		traversePath.Add(step);
		}
	// ===========================================================================
	private void RemoveFromTraversePath()
		{
		// Pops the last step. On an empty path RemoveAt throws ArgumentOutOfRangeException, so
		// pushes and pops must pair.
		traversePath.RemoveAt(traversePath.Count - 1);
		}
	// ===========================================================================
	private void WriteNotFoundError(string name, ElementType aType, string within)
		{
		// The type column shows the ElementType member name.
		WriteNotFoundError(name, aType.ToString(), within);
		}
	// ===========================================================================
	private void WriteNotFoundError(string name, string type, string within)
		{
		// Errors are recorded only while bCheckingUsed is true, that is during the first walk and
		// the CheckFoundInCode re-walk. The second walk adds none.
		if(bCheckingUsed)
			{
			// The scope text is the shortened path, with steps separated by line breaks.
			ElementPath shortPath = GetShortPath(traversePath, within);
			NotFoundError	error	= new NotFoundError(shortPath.ToString(), name, type, within);
			notFoundErrors.Add(error);
			}
		}
	// ===========================================================================
	/// <summary>
	/// Builds a shortpath in order not to uderflow console`s visible area width
	/// </summary>
	/// <param name="aFullPath">a compleete path to the place of the error</param>
	/// <param name="aType">a type of the object</param>
	/// <returns>the needed path</returns>
	private ElementPath GetShortPath(ElementPath aFullPath, string aType)
		{
		ElementPath shortPath = new ElementPath();
		string startFromType = "";
		// Each within-value maps to the step type the short path starts from. Any other
		// within-value leaves the start type empty; that matches no step, so the full path is
		// returned.
		switch(aType)
			{
			case "Control"				:
			case "PresentationObject"	:
			case "View"					:		startFromType = "View";
												break;
			case "Button"				:
			case "PresentationItem"		:		startFromType = "PresentationObject";
												break;
			}
		bool bIsFirstSeen = false;
		// The search runs from the end, so the deepest matching step wins. With steps
		// BusinessFunction, View V1, Control C, PresentationObject P and within Control, the
		// result is View V1, Control C, PresentationObject P. Edit views are typed Editor, so a
		// path through an editor and no graphic view stays whole.
		for(int i = aFullPath.Count - 1 ; i >= 0 ; i-- )
			{
			PathStep pStep = (PathStep)aFullPath[i];
			if(pStep.type.ToString() == startFromType)
				{
				bIsFirstSeen = true;
				for(int j = i ; j < aFullPath.Count ; j++ )
					{
					shortPath.Add(aFullPath[j]);
					}
				break;
				}
			}
		if(bIsFirstSeen == false)
			{
			return aFullPath;
			}
		return shortPath;
		}

	// ===========================================================================
	/// <summary>
	/// Get all child controls of a viewDef.
	/// </summary>
	/// <param name="viewDef">Parent view-Definition</param>
	/// <returns>a collection of child controls.</returns>
	AlfaControlDefArray GetChildControls(AlfaViewDef viewDef)
		{
		return viewDef.Controls;
		}
	// ===========================================================================
	/// <summary>
	/// Get all child controls of a controlDef.
	/// </summary>
	/// <param name="controlDef">Parent controlDef</param>
	/// <returns>a collection of child controls.</returns>
	AlfaControlDefArray GetChildControls(AlfaControlDef controlDef)
		{
		return controlDef.Controls;
		}

	// ===========================================================================
	/// <summary>
	/// Get all child controls of a viewDef.
	/// </summary>
	/// <param name="viewDef">Parent view-Definition</param>
	/// <returns>a collection of child controls.</returns>
	AlfaControlDefArray GetAllRecursiveChildControls(AlfaViewDef viewDef)
		{
		// Depth first, each child followed by all of its descendants: a view holding A, which
		// contains B, and then C yields A, B, C.
		AlfaControlDefArray retControls = new AlfaControlDefArray();
		for(int i = 0; i < viewDef.Controls.Count; i++ )
			{
			AlfaControlDef childControl = (AlfaControlDef)viewDef.Controls[i];
			retControls.Add(childControl);
			retControls.AddRange(GetAllRecursiveChildControls(childControl));
			}
		return retControls;
		}
	// ===========================================================================
	/// <summary>
	/// Get all child controls of a controlDef.
	/// </summary>
	/// <param name="controlDef">Parent controlDef</param>
	/// <returns>a collection of child controls.</returns>
	AlfaControlDefArray GetAllRecursiveChildControls(AlfaControlDef controlDef)
		{
		// Same preorder as the view overload, starting below the given control and leaving the
		// control itself out.
		AlfaControlDefArray retControls = new AlfaControlDefArray();
		for(int i = 0; i < controlDef.Controls.Count; i++ )
			{
			AlfaControlDef childControl = (AlfaControlDef)controlDef.Controls[i];
			retControls.Add(childControl);
			retControls.AddRange(GetAllRecursiveChildControls(childControl));
			}
		return retControls;
		}

	// ===========================================================================
	/// <summary>
	/// Get all buttons of a presentation.
	/// </summary>
	/// <param name="presDef">Presentation-Definition</param>
	/// <returns>a collection of buttons.</returns>
	private AlfaButtonArray GetButtons(AlfaPresentationDef presDef)
		{
		return presDef.Buttons;
		}
	// ===========================================================================
	/// <summary>
	/// Get all menu items of a button.
	/// </summary>
	/// <param name="aButton">Parent button</param>
	/// <returns>a collection of buttons.</returns>
	private AlfaButtonArray GetButtons(AlfaButton aButton)
		{
		return aButton.MenuItems;
		}



	// ===========================================================================
	private void AddPath(ElementPath path)
		{
		// The path is copied because traversePath keeps changing after this call. Its last step
		// picks the target array; a path ending in any other type is not stored.
		ElementPath lPath			= (ElementPath)path.GetCopy();
		switch(lPath.LastElement.type)
			{
			case ElementType.BusinessFunction	: pathBusinessFunctions	.Add(lPath);	break;
			case ElementType.Application		: pathApplications		.Add(lPath);	break;
			case ElementType.View				: pathViews				.Add(lPath);	break;
			case ElementType.Editor				: pathEditViews			.Add(lPath);	break;
			case ElementType.ShowView			: pathShowViews			.Add(lPath);	break;
			case ElementType.Explorer			: pathExplorers			.Add(lPath);	break;
			case ElementType.WorkSpace			: pathWorkspaces		.Add(lPath);	break;
			case ElementType.ObjectView			: pathObjectViews		.Add(lPath);	break;
			case ElementType.PresentationObject	: pathPresObjects		.Add(lPath);	break;
			case ElementType.Problem			: problems				.Add(lPath);	break;
			default:
				System.Console.WriteLine("");
				break;
			}
		}



	// ===========================================================================
	private void CheckSolutionHandlerClassesHierarchy()
	{
		// Promotes base classes of used classes from code-only to used, round by round up the
		// inheritance chain, and stops at classes derived from AlfaExecutable. Base classes are
		// matched by short name, and the first code-only class with that name wins. A promoted
		// class leaves the code-only list, so each class can be promoted only once and the loop
		// ends.
		SolutionClassArray classesArray = usedSolutionClasses;
		// In the first round classesArray is usedSolutionClasses itself, and the for loop rereads
		// Count, so classes appended during that round are processed in it too. Example: used C
		// derives from B, B from A, and A from AlfaExecutable, with A and B code-only. Round one
		// promotes B, then reaches the appended B and promotes A; round two finds nothing left to
		// promote.
		while(classesArray.Count > 0)
			{
			SolutionClassArray newClassesArray = new SolutionClassArray();
			for( int i = 0 ; i < classesArray.Count ; i++ )
				{
				SolutionClass currentClass = classesArray[i];
				if(currentClass.BaseClass != "" 
				&& currentClass.BaseClass != "AlfaExecutable"	// do not get it here
					)
					{
					SolutionClass baseClass = codeOnlySolutionClasses.GetClassByName(currentClass.BaseClass);
					if(baseClass != null)
						{
						if(baseClass.BaseClass != "AlfaExecutable")
							{
							newClassesArray.Add(baseClass);
							}
						codeOnlySolutionClasses.Remove(baseClass);
						usedSolutionClasses.Adjoin(baseClass);
						}
					}
				}
			classesArray = newClassesArray;
			}
		}

	// ===========================================================================
	private void WriteReport()
		{
		// Tables reach the report in the order they were added to datasets. In a full run that is
		// layout, control names, unresolved references, the ten path tables, then the four class
		// tables.
		CreateNotFoundDataset();

		CreateUnusedDataset("Unused business functions", pathBusinessFunctions	);
		CreateUnusedDataset("Unused applications", pathApplications				);
		CreateUnusedDataset("Unused explorers", pathExplorers					);
		CreateUnusedDataset("Unused graphic views", pathViews					);
		CreateUnusedDataset("Unused object views", pathObjectViews				);
		CreateUnusedDataset("Unused workspaces", pathWorkspaces					);
		CreateUnusedDataset("Unused presentation objects", pathPresObjects		);
		CreateUnusedDataset("Unused edit views", pathEditViews					);
		CreateUnusedDataset("Unused show views", pathShowViews					);
		CreateUnusedDataset("Problems while searching", problems				);

		CreateUnusedToDeleteDataSet();

		// log datasets
		//***************
		if(datasets.Count > 0)
			{
			PORenderSettings paramStyle		= new PORenderSettings();
			AlfaDataSetHtmlWriter hxw		= new AlfaDataSetHtmlWriter(ms, paramStyle);

			// FileMode.Create replaces an existing file with the same name.
			StreamWriter writer				= new StreamWriter(new FileStream(fileName,FileMode.Create,FileAccess.Write));

			writer.WriteLine("<html>");
			writer.WriteLine("<head>");
			writer.WriteLine("<title>Briritor Export</title>");

			// The header markup comes from AlfaDataSetHtmlWriter, the same class that writes each
			// table below.
			writer.WriteLine(AlfaDataSetHtmlWriter.GetDataSetHeader(ms));

			writer.WriteLine("</head>");

			writer.WriteLine("");
			writer.WriteLine("<body >");

			for(int i = 0; i < datasets.Count; i++ )
				{
				AlfaDataSet dataset = datasets[i];
				hxw.WriteTable(writer, dataset);
				writer.WriteLine("<br>");
				}


			writer.WriteLine("</body>");
			writer.WriteLine("</html>");

			writer.Flush();
			writer.Close();
			}
		}
	// ===========================================================================
	private void CreateNotFoundDataset()
		{
		currentDataset				= new AlfaDataSet();
		currentDataset.ModelSource	= ms;
		currentDataset.Caption		= "View model inconsistencies";

		currentDataset.AddColumn("Path"		, AlfaValueType.String, false);
		currentDataset.AddColumn("Unresolved"	, AlfaValueType.String, false);
		currentDataset.AddColumn("Type"		, AlfaValueType.String, false);
		currentDataset.AddColumn("Within"		, AlfaValueType.String, false);

		datasets.Add(currentDataset);

		// One row per recorded error, in the order the errors were found.
		for( int i = 0 ; i < notFoundErrors.Count ; i++ )
			{
			NotFoundError	notFoundError		= (NotFoundError)notFoundErrors[i];
			AlfaDataSetRow			row		= currentDataset.AddEmptyRow();
			currentDataset.SetValue(row, "Path", 		notFoundError.scope);
			currentDataset.SetValue(row, "Unresolved",	notFoundError.name);
			currentDataset.SetValue(row, "Type",		notFoundError.type);
			currentDataset.SetValue(row, "Within",		notFoundError.within);
			}
		}
	// ===========================================================================
	private void CreateUnusedDatasetSimple(string caption, AlfaStrArray rows)
		{
		currentDataset				= new AlfaDataSet();
		currentDataset.ModelSource	= ms;
		currentDataset.Caption		= caption;

		currentDataset.AddColumn("Name"		, AlfaValueType.String, false);

		datasets.Add(currentDataset);

		for( int i = 0 ; i < rows.Count ; i++ )
			{
			AlfaDataSetRow row		= currentDataset.AddEmptyRow();
			currentDataset.SetValue(row, "Name", rows[i]);
			}
		}
	// ===========================================================================
	private void CreateUnusedDataset(string caption, ElementPathArray paths)
		{
		currentDataset				= new AlfaDataSet();
		currentDataset.ModelSource	= ms;
		currentDataset.Caption		= caption;

		// Path holds the steps joined by line breaks, and Name holds the last step's name. For a
		// problem path, Name holds the message and the last line of Path is empty.
		currentDataset.AddColumn("Path"	, AlfaValueType.String, false);
		currentDataset.AddColumn("Name"	, AlfaValueType.String, true);

		datasets.Add(currentDataset);

		for( int i = 0 ; i < paths.Count ; i++ )
			{
			ElementPath path	= paths[i];
			AlfaDataSetRow row		= currentDataset.AddEmptyRow();
			currentDataset.SetValue(row, "Path", path.ToString()	);
			currentDataset.SetValue(row, "Name", path.LastElement.name	);
			}

		currentDataset.Sort();
		}



	// ===========================================================================
    public void CreateObjectViewsReport()
		{
		// Independent of Run. It builds an outline-style table in which each object view,
		// workspace entry, view and presentation control gets its own row that fills only the
		// columns of its level, then writes the table to fileName as HTML. Lookups use vm, while
		// the dataset takes its model source from AlfaRunTimeEnv.
		AlfaDataSet objectViewsDataset		= new AlfaDataSet("");
		objectViewsDataset.ModelSource = AlfaRunTimeEnv.ModelSource;

		objectViewsDataset.AddColumn("Object View"				,		AlfaValueType.String	, false);
		objectViewsDataset.AddColumn("OV Changed"				,		AlfaValueType.String	, false);
		objectViewsDataset.AddColumn("Work Space"				,		AlfaValueType.String	, false);
		objectViewsDataset.AddColumn("WS Caption"				,		AlfaValueType.String	, false);
		objectViewsDataset.AddColumn("WS Changed"				,		AlfaValueType.String	, false);
		objectViewsDataset.AddColumn("View"						,		AlfaValueType.String	, false);
		objectViewsDataset.AddColumn("View Caption"				,		AlfaValueType.String	, false);
		objectViewsDataset.AddColumn("Base Classes"				,		AlfaValueType.DataSet	, false);
		objectViewsDataset.AddColumn("Standard Context-Sensitive Help File" ,		AlfaValueType.String	, false);
		objectViewsDataset.AddColumn("Standard Context-Sensitive Help Index",	AlfaValueType.String	, false);
		objectViewsDataset.AddColumn("View Changed"				,		AlfaValueType.String	, false);
		objectViewsDataset.AddColumn("Reused"					,		AlfaValueType.String	, false);
		objectViewsDataset.AddColumn("Presentation Objects"		,		AlfaValueType.String	, false);	
		objectViewsDataset.AddColumn("PO Changed"				,		AlfaValueType.String	, false);
		objectViewsDataset.AddColumn("PO Configurable"			,		AlfaValueType.Boolean	, false);

		AlfaViewDefArray allViews	= new AlfaViewDefArray();

		for(int i = 0; i < vm.ObjectViews.Count; i++ )
			{
			AlfaObjectViewDef		ovDef	= vm.ObjectViews[i];
			AlfaDataSetRow			row		= objectViewsDataset.AddEmptyRow();
			objectViewsDataset.SetValue(row, "Object View"		, ovDef.Name);
			objectViewsDataset.SetValue(row, "OV Changed"		, ovDef.TechInfo.TechLastUpdate.ToShortDateString());
			for(int j = 0; j < ovDef.Entries.Count; j++ )
				{
				AlfaViewEntry			entry	= (AlfaViewEntry)ovDef.Entries[j];
				if(entry.Type == AlfaViewEntry.Types.Workspace)
					{
					row			= objectViewsDataset.AddEmptyRow();
					string wsName	= entry.Name;
					objectViewsDataset.SetValue(row, "Work Space"		, wsName);

					// A workspace missing from the model is flagged in the caption column and
					// contributes no view rows.
					AlfaWorkSpaceDef wsDef = vm.GetWorkSpaceDef(wsName);
					if(wsDef == null)
						{
						objectViewsDataset.SetValue(row, "WS Caption"		, "!!! not found !!!");
						}
					else
						{
						objectViewsDataset.SetValue(row, "WS Caption"		, wsDef.Caption);
						objectViewsDataset.SetValue(row, "WS Changed"		, wsDef.TechInfo.TechLastUpdate.ToShortDateString());

						for(int k = 0; k < wsDef.Entries.Count; k++ )
							{
							entry	= (AlfaViewEntry)wsDef.Entries[k];
							row			= objectViewsDataset.AddEmptyRow();
							string viewName	= entry.Name;
							objectViewsDataset.SetValue(row, "View", viewName);

							AlfaViewDef viewDef	= vm.GetGraphicViewDef(viewName);
							if(viewDef == null)
								{
								objectViewsDataset.SetValue(row, "View Caption"		, "!!! not found !!!");
								}
							else
								{
								objectViewsDataset.SetValue(row, "View Caption"		, viewDef.Caption);
								objectViewsDataset.SetValue(row, "Base Classes"		, viewDef.BaseClasses);
								objectViewsDataset.SetValue(row, "Standard Context-Sensitive Help File"		, viewDef.HelpFile);
								objectViewsDataset.SetValue(row, "Standard Context-Sensitive Help Index"	, viewDef.HelpIndex);
								objectViewsDataset.SetValue(row, "View Changed"		, viewDef.TechInfo.TechLastUpdate.ToShortDateString());

								// A view that appeared in an earlier workspace entry gets an x in
								// Reused. Its first appearance is not marked, and its controls are
								// listed again each time.
								if(allViews.IndexOfObject( viewDef ) != -1)
									{
									objectViewsDataset.SetValue(row, "Reused", "x");
									}
								allViews.Add(viewDef);
								ObjectViewReportCheckControls( objectViewsDataset, viewDef.Controls ) ;
								}
							}
						}
					}
				}
			}

		PORenderSettings paramStyle		= new PORenderSettings();
		AlfaDataSetHtmlWriter hxw		= new AlfaDataSetHtmlWriter(AlfaRunTimeEnv.ModelSource, paramStyle);

		hxw.WriteHtml(fileName, objectViewsDataset);
		}
	// ===========================================================================
	private void ObjectViewReportCheckControls( AlfaDataSet ds, AlfaControlDefArray controls )
		{
		for( int i = 0 ; i < controls.Count ; i++ )
			{
			AlfaControlDef controlDef		= controls[i];
			// Controls of these types add their source as a presentation object row. Children are
			// searched whatever the parent's type.
			if(controlDef.Type == "Diagram"
				|| controlDef.Type == "UserItem"
				|| controlDef.Type == "AffinityMatrix"
				|| controlDef.Type == "DataSet"
				|| controlDef.Type == "DataGrid"
				|| controlDef.Type == "GanttDiagram"
				|| controlDef.Type == "Presentation" )
				{
				ObjectViewReportWritePresObject( ds, controlDef ) ;
				}
			if(controlDef.Controls != null) //Control supports containment hierarchy
				if(controlDef.Controls.Count > 0)
					{
					ObjectViewReportCheckControls( ds, controlDef.Controls) ;
					}
			}
		}
	// ===========================================================================
	private void ObjectViewReportWritePresObject( AlfaDataSet ds, AlfaControlDef controlDef )
		{
		// Sources that contain a colon are skipped and get no row.
		if(controlDef.Source.IndexOf(":") >= 0)
			return;

		AlfaDataSetRow row				= ds.AddEmptyRow();
		ds.SetValue(row, "Presentation Objects", controlDef.Source);

		AlfaPresentationDef poDef	= vm.Presentations.FindByName(controlDef.Source);
		// A name not found in the model still gets a row, flagged in the PO Changed column.
		if(poDef != null)
			{
			ds.SetValue(row, "PO Changed"		, poDef.TechInfo.TechLastUpdate.ToShortDateString());
			ds.SetValue(row, "PO Configurable", poDef.IsConfigurable);
			}
		else
			{
			ds.SetValue(row, "PO Changed"		, "!!! not found !!!");
			}
		}



	// ===========================================================================
	public AlfaStrArray DirectoriesToSeek 
		{
		// Roots searched recursively for .cs files. It must be set before Run; otherwise no file
		// is scanned, no code reference is found and the three solution class lists stay empty.
		set 
			{	
			dirArray		= value;
			}
		}
	// ===========================================================================
	private void AddToUsedClasses( AlfaViewDef aViewDef, ElementType aType )
		{
		// Elements without an assembly class are skipped. The class name goes into usedClasses,
		// and a link marked as used goes into classElementCollection.
		string assemblyClass		= aViewDef.AssemblyClass;
		if(assemblyClass!="")
			{
			usedClasses.Adjoin(assemblyClass);
			ClassElementInfo classElementInfo = new ClassElementInfo(assemblyClass, aViewDef.Name, aType, true);
			classElementCollection.Adjoin(classElementInfo);
			} 
		}
	// ===========================================================================
	private void AddToUsedClasses( AlfaPresentationDef aPresDef)
		{
		string assemblyClass		= aPresDef.AssemblyClass;
		if(assemblyClass!="")
			{
			usedClasses.Adjoin(assemblyClass);
			ClassElementInfo classElementInfo = new ClassElementInfo(assemblyClass, aPresDef.Name, ElementType.PresentationObject, true);
			classElementCollection.Adjoin(classElementInfo);
			} 
		}
	// ===========================================================================
	private void AddToUsedClasses( AlfaExplorerDef aExplorerDef)
		{
		string assemblyClass		= aExplorerDef.AssemblyClass;
		if(assemblyClass!="")
			{
			usedClasses.Adjoin(assemblyClass);
			ClassElementInfo classElementInfo = new ClassElementInfo(assemblyClass, aExplorerDef.Name, ElementType.Explorer, true);
			classElementCollection.Adjoin(classElementInfo);
			} 
		}
	// ===========================================================================
	private void AddToUsedClasses( AlfaClass aClass)
		{
		// Model classes and diagram descriptions add only their class name, without an element
		// link.
		string assemblyClass		= aClass.AssemblyClass;
		if(assemblyClass!="")
			{
			usedClasses.Adjoin(assemblyClass);
			} 
		}
	// ===========================================================================
	private void AddToUsedClasses( AlfaDiagramDescription aDescr)
		{
		string assemblyClass		= aDescr.AssemblyClass;
		if(assemblyClass!="")
			{
			usedClasses.Adjoin(assemblyClass);
			} 
		}

	// ===========================================================================
	private void AddToUnUsedClasses( AlfaViewDef aViewDef, ElementType aType )
		{
		// Mirror of the used registration: the class goes into unusedClasses, and the link is
		// stored with the used flag false.
		string assemblyClass		= aViewDef.AssemblyClass;
		if(assemblyClass!="")
			{
			unusedClasses.Adjoin(assemblyClass);
			ClassElementInfo classElementInfo = new ClassElementInfo(assemblyClass, aViewDef.Name, aType, false);
			classElementCollection.Adjoin(classElementInfo);
			} 
		}
	// ===========================================================================
	private void AddToUnUsedClasses( AlfaPresentationDef aPresDef)
		{
		string assemblyClass		= aPresDef.AssemblyClass;
		if(assemblyClass!="")
			{
			unusedClasses.Adjoin(assemblyClass);
			ClassElementInfo classElementInfo = new ClassElementInfo(assemblyClass, aPresDef.Name, ElementType.PresentationObject, false);
			classElementCollection.Adjoin(classElementInfo);
			} 
		}
	// ===========================================================================
	private void AddToUnUsedClasses( AlfaExplorerDef aExplorerDef)
		{
		string assemblyClass		= aExplorerDef.AssemblyClass;
		if(assemblyClass!="")
			{
			unusedClasses.Adjoin(assemblyClass);
			ClassElementInfo classElementInfo = new ClassElementInfo(assemblyClass, aExplorerDef.Name, ElementType.Explorer, false);
			classElementCollection.Adjoin(classElementInfo);
			} 
		}

	// ===========================================================================
	private void AnalyzeUnusedItems()
		{
		// The file list and unusedObjects must exist before ProcessFiles(1). Both class lists are
		// sorted before notUsedClassesArray is derived from them.
		GetAllCsFiles();
		GetAllUnusedObjects();
		unusedClasses.Sort();
		usedClasses.Sort();
		notUsedClassesArray = unusedClasses.Difference(usedClasses);
		notUsedClassesArray.Sort();
		}
	// ===========================================================================
	private void CreateUnusedToDeleteDataSet()
		{
		// Each of the four tables is cleared, given its columns, filled and appended to datasets.
		// A default Info is created where none exists, so the row-number setting can be applied.
		unusedToDeleteDataSet.Clear();
		unusedToDeleteDataSet.AddColumn("ObjectType"	, AlfaValueType.String, false);
		unusedToDeleteDataSet.AddColumn("Name"			, AlfaValueType.String, false);
		unusedToDeleteDataSet.AddColumn("Delete"		, AlfaValueType.String, false);
		
		FillUnusedObjectsDataSet();
		
		datasets.Add( unusedToDeleteDataSet );
		if(unusedToDeleteDataSet.Info == null)
			unusedToDeleteDataSet.CreateDefaultInfo();
		unusedToDeleteDataSet.Info.ShowRowNumbers = false;
		unusedToDeleteDataSet.Caption = "Not needed objects";


		notNeededClassesDataSet.Clear();
		notNeededClassesDataSet.AddColumn("ClassName"			, AlfaValueType.String, false);
		notNeededClassesDataSet.AddColumn("FilePath"			, AlfaValueType.String, false);
		
		FillNotNeededClassesDataSet();
		
		datasets.Add( notNeededClassesDataSet );
		if(notNeededClassesDataSet.Info == null)
			notNeededClassesDataSet.CreateDefaultInfo();
		notNeededClassesDataSet.Info.ShowRowNumbers = false;
		notNeededClassesDataSet.Caption = "Handler classes which are referenced by not used objects.";



		codeOnlyHandlerClassesDataSet.Clear();
		codeOnlyHandlerClassesDataSet.AddColumn("ClassAttribute"		, AlfaValueType.String, true );
		codeOnlyHandlerClassesDataSet.AddColumn("ClassName"		, AlfaValueType.String, false );
		codeOnlyHandlerClassesDataSet.AddColumn("FilePath"			, AlfaValueType.String, false );
		codeOnlyHandlerClassesDataSet.AddColumn("UsedClassInSameFile"	, AlfaValueType.String, false );

		FillCodeOnlyHandlerClassesDataSet();

		datasets.Add( codeOnlyHandlerClassesDataSet );
		if(codeOnlyHandlerClassesDataSet.Info == null)
			codeOnlyHandlerClassesDataSet.CreateDefaultInfo();
		codeOnlyHandlerClassesDataSet.Info.ShowRowNumbers = true;
		codeOnlyHandlerClassesDataSet.Caption = "Handler classes contained in code but not referenced by any used objects.";



		codeOnlyClassesDataSet.Clear();
		codeOnlyClassesDataSet.AddColumn("ClassName"		, AlfaValueType.String, false );
		codeOnlyClassesDataSet.AddColumn("FilePath"			, AlfaValueType.String, false );
		codeOnlyClassesDataSet.AddColumn("OccurancesInCode"	, AlfaValueType.String, false );
		
		FillCodeOnlyClassesDataSet();
		
		datasets.Add( codeOnlyClassesDataSet );
		if(codeOnlyClassesDataSet.Info == null)
			codeOnlyClassesDataSet.CreateDefaultInfo();
		codeOnlyClassesDataSet.Info.ShowRowNumbers = true;
		codeOnlyClassesDataSet.Caption = "Non handler classes contained in code but not referenced by any used objects.";
		}
	// ===========================================================================
	private void FillNotNeededClassesDataSet()
		{
		// Classes of unreached elements whose definition the scan found are listed with their file
		// and removed from notUsedClassesArray. Names left there had no matching public class line
		// in any scanned file and are listed with a note instead.
		for( int i = 0 ; i < this.unusedSolutionClasses.Count ; i++ )
			{
			SolutionClass	unusedClass			= this.unusedSolutionClasses[i];
			AlfaDataSetRow			    row		= notNeededClassesDataSet.AddEmptyRow();
			notNeededClassesDataSet.SetValue(row, "ClassName"		, unusedClass.FullName				);
			notNeededClassesDataSet.SetValue(row, "FilePath"			, unusedClass.FilePath					);
			notUsedClassesArray.Remove(unusedClass.FullName);
			
			}

		if(notUsedClassesArray.Count > 0)
			{
			for( int i = 0 ; i < notUsedClassesArray.Count ; i++ )
				{
				AlfaDataSetRow			row		= notNeededClassesDataSet.AddEmptyRow();
				notNeededClassesDataSet.SetValue(row, "ClassName", notUsedClassesArray[i]	);
				notNeededClassesDataSet.SetValue(row, "FilePath", "No definition of this class in code found."	);
				}
			}
		}
	// ===========================================================================
	private void FillCodeOnlyHandlerClassesDataSet()
		{
		AlfaStrArray usedClassesInFile		= new AlfaStrArray();
		for( int i = 0 ; i < this.codeOnlySolutionClasses.Count ; i++ )
			{
			SolutionClass	unusedClass			= this.codeOnlySolutionClasses[i];
			// Handler classes are the code-only classes that have an attribute argument. For each
			// one, the used classes defined in the same file are collected into
			// UsedClassInSameFile with a comma separator; the helper list is cleared for every
			// row.
			if(unusedClass.ClassAttribute != "")
				{
				AlfaDataSetRow				row		= codeOnlyHandlerClassesDataSet.AddEmptyRow();
				codeOnlyHandlerClassesDataSet.SetValue(row, "ClassAttribute"	, unusedClass.ClassAttribute);
				codeOnlyHandlerClassesDataSet.SetValue(row, "ClassName"			, unusedClass.FullName);
				codeOnlyHandlerClassesDataSet.SetValue(row, "FilePath"			, unusedClass.FilePath);

				usedClassesInFile.Clear();
				for( int ii = 0 ; ii < this.usedSolutionClasses.Count ; ii++ )
					{
					SolutionClass	testClass	= usedSolutionClasses[ii];
					if(testClass.FilePath == unusedClass.FilePath)
						usedClassesInFile.Add(testClass.FullName);
					}
				if(usedClassesInFile.Count > 0)
					codeOnlyHandlerClassesDataSet.SetValue(row, "UsedClassInSameFile"	, usedClassesInFile.ToString(", "));
				}
			}
		codeOnlyHandlerClassesDataSet.Sort();
		}
	// ===========================================================================
	private void FillCodeOnlyClassesDataSet()
		{
		for( int i = 0 ; i < this.codeOnlySolutionClasses.Count ; i++ )
			{
			SolutionClass	unusedClass			= this.codeOnlySolutionClasses[i];
			// Non-handler code-only classes are listed only when their occurrences from
			// ProcessFiles(2) all lie in one file. The defining line itself normally counts as an
			// occurrence, so this picks classes mentioned nowhere but in their own file. A class
			// with no occurrence at all is listed too.
			if(unusedClass.ClassAttribute == "" && unusedClass.OccuresInSingleCodeFile())
				{
				AlfaDataSetRow			    row		= codeOnlyClassesDataSet.AddEmptyRow();
				codeOnlyClassesDataSet.SetValue(row, "ClassName"			, unusedClass.FullName);
				codeOnlyClassesDataSet.SetValue(row, "FilePath"				, unusedClass.FilePath);
				codeOnlyClassesDataSet.SetValue(row, "OccurancesInCode"		, unusedClass.Occurances.ToString()			);
				}
			}
		codeOnlyClassesDataSet.Sort();
		}
	// ===========================================================================
	private void GetAllCsFiles()
		{
		// Rebuilt from dirArray on every call.
		csFileArray.Clear();

		for( int i = 0 ; i < dirArray.Count ; i++ )
			{
			ProcessDir(dirArray[i]);
			}
		}
	// ===========================================================================
	private void ProcessDir(string aDirPath)
		{
		// Collects the directory's own .cs files first, then recurses into each subdirectory. A
		// missing directory makes GetDirectories throw DirectoryNotFoundException, which reaches
		// Run.
		DirectoryInfo oDir = new DirectoryInfo(aDirPath);
		
		DirectoryInfo[] oSubDirs = oDir.GetDirectories();
		FileInfo[]	oFiles = oDir.GetFiles("*.cs");
		
		for( int i = 0 ; i < oFiles.Length ; i++ )
			{
			csFileArray.Add(oFiles[i].FullName);
			}
		
		for( int i = 0 ; i < oSubDirs.Length ; i++ )
			{
			ProcessDir(oSubDirs[i].FullName);
			}
		
		}
	// ===========================================================================
	private void GetAllUnusedObjects()
		{
		// Each entry's type string is the ElementType member name, so unused edit views are stored
		// as Editor. Entries are grouped by kind in a fixed order, which becomes the row order of
		// the Not needed objects table.
		unusedObjects.Clear();
		for( int i = 0 ; i < unusedApplications.Count ; i++ )
			{
			ElementInfo	newInfo	= new ElementInfo(unusedApplications[i], ElementType.Application, true);
			unusedObjects.Add(newInfo);
			}
		for( int i = 0 ; i < unusedBusinessFunctions.Count ; i++ )
			{
			ElementInfo	newInfo	= new ElementInfo(unusedBusinessFunctions[i], ElementType.BusinessFunction, true);
			unusedObjects.Add(newInfo);
			}
		for( int i = 0 ; i < unusedEditViews.Count ; i++ )
			{
			ElementInfo	newInfo	= new ElementInfo(unusedEditViews[i], ElementType.Editor, true);
			unusedObjects.Add(newInfo);
			}
		for( int i = 0 ; i < unusedExplorers.Count ; i++ )
			{
			ElementInfo	newInfo	= new ElementInfo(unusedExplorers[i], ElementType.Explorer, true);
			unusedObjects.Add(newInfo);
			}
		for( int i = 0 ; i < unusedObjectViews.Count ; i++ )
			{
			ElementInfo	newInfo	= new ElementInfo(unusedObjectViews[i], ElementType.ObjectView, true);
			unusedObjects.Add(newInfo);
			}
		for( int i = 0 ; i < unusedPresObjects.Count ; i++ )
			{
			ElementInfo	newInfo	= new ElementInfo(unusedPresObjects[i], ElementType.PresentationObject, true);
			unusedObjects.Add(newInfo);
			}
		for( int i = 0 ; i < unusedShowViews.Count ; i++ )
			{
			ElementInfo	newInfo	= new ElementInfo(unusedShowViews[i], ElementType.ShowView, true);
			unusedObjects.Add(newInfo);
			}
		for( int i = 0 ; i < unusedViews.Count ; i++ )
			{
			ElementInfo	newInfo	= new ElementInfo(unusedViews[i], ElementType.View, true);
			unusedObjects.Add(newInfo);
			}
		for( int i = 0 ; i < unusedWorkspaces.Count ; i++ )
			{
			ElementInfo	newInfo	= new ElementInfo(unusedWorkspaces[i], ElementType.WorkSpace, true);
			unusedObjects.Add(newInfo);
			}
		}
	// ===========================================================================
	private void FillUnusedObjectsDataSet()
		{
		// The first row repeats the column names as data.
		AlfaDataSetRow row			= unusedToDeleteDataSet.AddEmptyRow();
		unusedToDeleteDataSet.SetValue(row, "ObjectType"	, "ObjectType");
		unusedToDeleteDataSet.SetValue(row, "Name"			, "Name");
		unusedToDeleteDataSet.SetValue(row, "Delete"		, "Delete");
		string strToDelete	= "";
		bool bCanDelete		= true;
		for( int i = 0 ; i < unusedObjects.Count ; i++ )
			{
			row						= unusedToDeleteDataSet.AddEmptyRow();
			ElementInfo	elementInfo	= ((ElementInfo)unusedObjects[i]);
			unusedToDeleteDataSet.SetValue(row, "ObjectType"	, elementInfo.Type);
			unusedToDeleteDataSet.SetValue(row, "Name"			, elementInfo.Name);
			// Delete becomes "True" for an object no source line mentions. Otherwise it is
			// "False", followed by a blank line and each recorded occurrence separated by a line
			// break.
			if(elementInfo.Occurrences.Count > 0)
				{
				bCanDelete						= false;
				strToDelete						= bCanDelete.ToString() + "\r\n";
				for( int j = 0 ; j < elementInfo.Occurrences.Count ; j++ )
					{
					strToDelete		= strToDelete + "\r\n" + elementInfo.Occurrences[j].ToString();
					}
				}
			else
				{
				bCanDelete						= true;
				strToDelete						= bCanDelete.ToString();
				}
			unusedToDeleteDataSet.SetValue(row, "Delete"		, strToDelete);
			}
		}
	// ===========================================================================
	private void ExportToExcel(AlfaDataSet aDataSet, string filePath)
		{
		// Everything from the last dot on is replaced by .xls, so report.html becomes report.xls.
		// A path with no dot makes LastIndexOf return -1, and Substring then throws.
		filePath	= filePath.Substring(0, filePath.LastIndexOf('.'));
		filePath	+= ".xls";
		AlfaExcelExport excelExport	= new AlfaExcelExport();
		excelExport.Export(filePath, aDataSet, false);
		}

	// ===========================================================================
	private void ProcessFiles(int runNumber)
		{
		// A line-based text scan, not a C# parser. Run 1 learns namespaces and class definitions
		// and records string references to unused elements; run 2 records word-bounded occurrences
		// of code-only class names. The block-comment state carries over from line to line within
		// one file.
		for( int i = 0 ; i < this.csFileArray.Count ; i++ )
			{
			bool bToFind			= true;
			bool bNamespaceNotSet	= true;
			bool bCommentFound		= false;
			string aCurrentFilePath	= this.csFileArray[i];

			string namespaceStr		= "";

			int iPosSlash			= -1;
			int iPosStartComment	= -1;
			int iPosEndComment		= -1;

			TextReader	reader		= new StreamReader(aCurrentFilePath);
			int iLine = 0;
			string s;
			string classAttribute = "";
			while(true)
				{
				bool bCommentFoundThiSLine	= false;
				iLine++;
				s						= reader.ReadLine();
				if(s == null) break;
				// Tabs are trimmed before spaces, so indentation made of a space followed by a tab
				// leaves the tab in front of the text.
				s							= s.TrimStart(new char[]{'\t'});
				s							= s.TrimStart(new char[]{' '});
				if(s != "")
					{
					if(s.StartsWith("using") == false) //!!!! using will be ignored for finding and false found
						{
				
						// -----detect and remove comment----------

						// detect and remove end of comment
						//***********************************
						iPosEndComment		= s.IndexOf("*/");
						if(bCommentFound)
							{
							if(iPosEndComment >= 0)
								{
								if(iPosSlash <= 0 || iPosSlash >= iPosEndComment)
									bCommentFound = false;
								}
							// else ignore
							}
						else
							{
							// detect and remove start of comment
							//************************************
							iPosSlash		= s.IndexOf("//");
							// A // at the very start marks the whole line as a comment. A later //
							// only records its position, and matches found after it are
							// disregarded further down.
							if(iPosSlash == 0)
								{
								// ignore line if // are in first char position
								bCommentFoundThiSLine = true;
								}
							else
								{
								iPosStartComment	= s.IndexOf("/*");
								if(iPosStartComment >= 0)
									{
									if(iPosSlash < 0 || iPosStartComment < iPosSlash)		// if there is no other comment or the new (/*) comment starts earlier
										{
										if(iPosEndComment > iPosStartComment)
											{
											if(iPosSlash < 0 || iPosEndComment < iPosSlash)	// if there is no other comment or the end starts earlierlier
												{
												s				= s.Remove(iPosStartComment, (iPosEndComment - iPosStartComment) + 2 );
												}
											else
												bCommentFound	= true;
											}
										else
											bCommentFound = true;
										}
									}
								}
							}
						// ----- end of: detect and remove comment-------

						if(!bCommentFound)
							{
							if(bCommentFoundThiSLine == false)
								{
								if(aCurrentFilePath.Contains("\\Scripts\\") == false)		// quickfix to ignore scipts folder
									{
									//-------------first run: get structures-------------
									if(runNumber == 1)
										{
										// Lines before the first namespace line are still scanned
										// for references below, but they cannot register a class.
										if(bNamespaceNotSet)
											{
											// extract name space - only the first one in file. Other may exist in ..or middle of the file
											//*********************
											int nameSpacePos	= s.IndexOf("namespace ");
											if(nameSpacePos >= 0)
												{
												namespaceStr		= s.Substring(nameSpacePos + 10);

												int lastPos			= namespaceStr.LastIndexOf(' ');
												if(lastPos > 0)
													{
													namespaceStr	= namespaceStr.Remove(lastPos);
													}
												namespaceStr		= namespaceStr.Trim();
												bNamespaceNotSet	= false;
												continue; //skip this line
												}
											}
										else if(bToFind)
											{													
											// check for class code
											//**********************
											// especially for [AlfaClassAttribute()]
											//***********************
											if(s.IndexOf("[AlfaClassAttribute(") >= 0)
												{
												// The attribute line is remembered until the next
												// class line, which consumes and resets it. Lines in
												// between do not clear it.
												classAttribute = s;
												}

											// Any line containing public class counts as a class
											// definition and is not scanned for references.
											if(s.IndexOf("public class ") >= 0)
												{
												CheckStringForClassDef(namespaceStr, s, classAttribute, aCurrentFilePath);
												classAttribute = "";

												// do not process the string for other apperances
												//***************************************************************************
												continue;
												}
											}

										// Run 1 also scans every remaining line for string
										// references to each unused element. Only the first match
										// per element and line is tested.
										for( int j = 0 ; j < this.unusedObjects.Count ; j++ )
											{
											ElementInfo	testElement			= (ElementInfo)this.unusedObjects[j];
											if(s.Length > testElement.Name.Length)
												{
												string stringToFind		= testElement.Name + "\";";
												int posInString			= s.IndexOf(stringToFind);
												// A reference is Name"; preceded by a colon or a
												// double quote and starting after the second
												// character. For unused element Orders, x =
												// "View:Orders"; and x = "Orders"; match, while
												// "MyOrders"; does not. A // before the match
												// discards it.
												if(posInString > 1)
													{
													if(s[posInString - 1] == ':' || s[posInString - 1] == '"')
														{
														// confirmed references should not be on the comment
														//***************************************************
														if(iPosSlash > posInString || iPosSlash == -1)
															{
															// registration
															//**************
															testElement.Occurrences.Add(
																 "FilePath: " + aCurrentFilePath + "\r\n" 
																+ "Line: " + iLine.ToString() + " -> " + "'" + s + "'");
															}
														}
													}
												}
											}
										}
									else if(runNumber == 2)
										{

										// Only code-only classes without an attribute are
										// searched, by their short name. Only the first occurrence
										// of the name in a line is tested, and it must be bounded
										// by characters other than letters, digits or underscore:
										// for class Order, new Order() counts and OrderList does
										// not.
										for( int j = 0 ; j < this.codeOnlySolutionClasses.Count ; j++ )
											{
											SolutionClass	testClass			= (SolutionClass)this.codeOnlySolutionClasses[j];
											if(testClass.ClassAttribute == "")
												{
												// get the current classname found in the string- with limiters (a-z, A-Z, 0-9 or _)
												//******************************
												int posClassNameStart	= s.IndexOf(testClass.Name);
												if(posClassNameStart >= 0)
													{
													// all limiter should return "false"
													//***************************
													if(posClassNameStart == 0 || (!(Char.IsLetterOrDigit(s, posClassNameStart - 1) || s[posClassNameStart - 1] == '_')))
														{
														if(posClassNameStart + testClass.Name.Length == s.Length || (!(Char.IsLetterOrDigit(s, posClassNameStart + testClass.Name.Length) || s[posClassNameStart + testClass.Name.Length] == '_')))
															{
															// check string
															bool isInQuotes		= IsClassNameQuoted(s, testClass.Name);
															if(isInQuotes == false)
																{
																// confirmed references should not be on the comment
																//***************************************************
																if(iPosSlash > posClassNameStart || iPosSlash == -1)
																	{
																	// registration
																	//**************
																	testClass.Occurances.AddCode(
																		aCurrentFilePath, iLine, s);
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}

			reader.Close();
			}
		}
	// ===========================================================================
	private bool IsClassNameQuoted(string codeStr, string className)
		{
		// Decides by counting quotes. Starting at the first unescaped double quote before the
		// first occurrence of the name, each later unescaped quote flips the state. In Log("Order
		// " + x), Order counts as quoted; in a = "x"; new Order(); it does not, since two quotes
		// precede it. If the first quote is escaped, the name counts as unquoted.
		bool isQuoted = false;
		int classNamePos	= codeStr.IndexOf(className);
		if(classNamePos >= 0)
			{
			int quotationPos	= codeStr.IndexOf('\"');
			if(quotationPos >= 0 && quotationPos < classNamePos)
				{
				if(!(quotationPos > 0 && codeStr[quotationPos - 1] == '\\'))
					{
					isQuoted = true;
					for( int i = quotationPos + 1 ; i < classNamePos ; i++ )
						{
						if(codeStr[i] == '\"' && codeStr[i - 1] != '\\')
							isQuoted = !isQuoted;
						}
					}
				}
			}
		return isQuoted;
		}
	// ===========================================================================
	/// <summary>
	/// Check for Code-Class name. 
	/// Registers the class as unused, code-only or used solution class.
	/// </summary>
	/// <param name="aNameSpace">current namespace</param>
	/// <param name="aCodeString">current string of class code</param>
	/// <param name="classAttributeLine">the class attribute line preceding the class definition</param>
	/// <param name="aFilePath">current file-path</param>
	/// <returns>found among the not used classes (true) or not (false)</returns>
	private bool CheckStringForClassDef(string aNameSpace, string aCodeString, string classAttributeLine, string aFilePath)
		{
		string classHandlerInfo		= "";
		// The handler info is the attribute's argument text between the first ( and the next ),
		// stripped of surrounding double quotes. [AlfaClassAttribute("H1")] gives H1, and an empty
		// argument list or no attribute line gives an empty string.
		int commentStart			= classAttributeLine.IndexOf('(');
		if(commentStart >= 0 && commentStart < classAttributeLine.Length - 2)
			{
			string commentString	= classAttributeLine.Substring(commentStart + 1);

			commentStart			= commentString.IndexOf(')');
			if(commentStart >= 0)
				{
				// comment string extracted
				classHandlerInfo	= commentString.Substring(0, commentStart);
				classHandlerInfo	= classHandlerInfo.Trim(new char[]{'"'});
				}
			}
		bool isFoundInArray			= false;
		string classString			= aCodeString;
		// 13 is the length of "public class ". From "public class Foo : Bar" the name is Foo and
		// the base text is Bar: the text after the first colon up to any second colon, trimmed.
		int classDefPos				= classString.IndexOf("public class ") + 13;
		classString					= classString.Substring(classDefPos);
		string classBaseName		= "";
		string[] splittedResult		= classString.Split(':');
		if(splittedResult.Length > 1)
			{
			classBaseName			= splittedResult[1].Trim();
			}
		int unnecessarySymbolPos	= classString.IndexOf(':');
		if(unnecessarySymbolPos >= 0)
			classString				= classString.Remove(unnecessarySymbolPos);

		classString					= classString.Trim();
		// The full name is the namespace plus the short name. It is compared with the model's
		// assembly class strings, so those must carry the same namespace to match.
		string className			= aNameSpace + "." + classString;

		// A name in notUsedClassesArray goes to unusedSolutionClasses. Otherwise, a name absent
		// from usedClasses goes to the code-only classes and a present one to the used classes.
		// Each list keeps the first definition found for a full name.
		for( int i = this.notUsedClassesArray.Count - 1 ; i >= 0  ; i-- )
			{
			if(this.notUsedClassesArray[i] == className)
				{
				if(unusedSolutionClasses.GetClassByFullName(className)==null)
					{
					SolutionClass aCurrentClass = new SolutionClass(aNameSpace, classString, classHandlerInfo, classBaseName, aFilePath);
					unusedSolutionClasses.Add(aCurrentClass);
					}
				isFoundInArray			= true;
				break;
				}
			}

		if(isFoundInArray == false)	// the class is not assigned to anything, but may be exist in the code; it also may be a type!
			{
			if(usedClasses.IndexOf(className) < 0)
				{
				if(codeOnlySolutionClasses.GetClassByFullName(className)==null)
					{
					SolutionClass newClass = new SolutionClass(aNameSpace, classString, classHandlerInfo, classBaseName, aFilePath);
					codeOnlySolutionClasses.Add(newClass);
					}
				}
			else
				{
				// A class named SolTr is left out of the used list.
				if(classString != "SolTr" && usedSolutionClasses.GetClassByFullName(className)==null)
					{
					SolutionClass newClass = new SolutionClass(aNameSpace, classString, classHandlerInfo, classBaseName, aFilePath);
					usedSolutionClasses.Add(newClass);
					}
				}
			}
		return isFoundInArray;
		}


	// ===========================================================================
	private void CheckFoundInCode()
		{

		// Snapshots let the names added by the re-walk below be told apart from names the first
		// walk had already recorded.
		AlfaStrArray	applicationsCopy	= (AlfaStrArray)applications.Copy();
		AlfaStrArray	businessFunctionsCopy	= (AlfaStrArray)businessFunctions.Copy();
		AlfaStrArray	viewsCopy		= (AlfaStrArray)views.Copy();
		AlfaStrArray	explorersCopy	= (AlfaStrArray)explorers.Copy();
		AlfaStrArray	objectViewsCopy	= (AlfaStrArray)objectViews.Copy();
		AlfaStrArray	workspacesCopy	= (AlfaStrArray)workspaces.Copy();
		AlfaStrArray	editViewsCopy	= (AlfaStrArray)editViews.Copy();
		AlfaStrArray	presObjectsCopy	= (AlfaStrArray)presObjects.Copy();
		AlfaStrArray	showViewsCopy	= (AlfaStrArray)showViews.Copy();
		// Unused elements that some source line mentions are walked as used while bCheckingUsed is
		// still true. They and everything they reach therefore also register used classes and
		// errors.
		for( int i = 0 ; i < this.unusedObjects.Count ; i++ )
			{
			ElementInfo	currentElement	= (ElementInfo)this.unusedObjects[i];
			if(currentElement.Occurrences.Count > 0)
				{
				switch(currentElement.Type)
					{
					case "Application"			:	{AlfaAppDef appDef			= vm.Applications.FindByName(currentElement.Name);
													if(appDef != null)
														CheckApplication(appDef);}
													break;

					case "BusinessFunction"		:	{AlfaBFunction bfDef		= vm.BusinessFunctions.FindByName(currentElement.Name);
													if(bfDef != null)
														CheckBusinessFunction(bfDef);}
													break;

					case "View"					:	{AlfaViewDef viewDef		= vm.Views.FindByName(currentElement.Name);
													if(viewDef != null)
														CheckView(viewDef);}
													break;

					case "Explorer"				:	{AlfaExplorerDef explDef	= vm.Explorers.FindByName(currentElement.Name);
													if(explDef != null)
														CheckExplorer(explDef);}
													break;

					case "ObjectView"			:	{AlfaObjectViewDef ovDef	= vm.ObjectViews.FindByName(currentElement.Name);
													if(ovDef != null)
														CheckObjectView(ovDef);}
													break;

					case "WorkSpace"			:	{AlfaWorkSpaceDef wsDef		= vm.WorkSpaces.FindByName(currentElement.Name);
													if(wsDef != null)
														CheckWorkspace(wsDef);}
													break;

					case "EditView":
					case "Editor"				:	{AlfaViewDef editDef		= vm.EditViews.FindByName(currentElement.Name);
													if(editDef != null)
														CheckView(editDef);}
													break;

					case "PresentationObject"	:	{AlfaPresentationDef poDef	= vm.Presentations.FindByName(currentElement.Name);
													if(poDef != null)
														CheckPresentationObject( poDef );}
													break;
					}
				}
			}

		// These locals shadow the fields with the same names, so the field lists that drive
		// CheckUnused and AddPath keep their content; the locals only select which unusedObjects
		// entries to drop. Each re-walked root is itself in its difference and is dropped too.
		AlfaStrArray unusedApplications			= this.applications.Difference(applicationsCopy);
		AlfaStrArray unusedBusinessFunctions	= this.businessFunctions.Difference(businessFunctionsCopy);
		AlfaStrArray unusedViews				= this.views.Difference(viewsCopy);
		AlfaStrArray unusedEditViews			= this.editViews.Difference(editViewsCopy);
		AlfaStrArray unusedShowViews			= this.showViews.Difference(showViewsCopy);
		AlfaStrArray unusedExplorers			= this.explorers.Difference(explorersCopy);
		AlfaStrArray unusedObjectViews			= this.objectViews.Difference(objectViewsCopy);
		AlfaStrArray unusedPresObjects			= this.presObjects.Difference(presObjectsCopy);
		AlfaStrArray unusedWorkspaces			= this.workspaces.Difference(workspacesCopy);
		for( int i = ( unusedApplications.Count - 1 ) ; i >= 0 ; i-- )
			{
			ElementInfo toRemove = GetElementInfoFromUnused( unusedApplications[i], "Application" );
			if(toRemove != null)
				this.unusedObjects.Remove( toRemove );
			}
		for( int i = ( unusedBusinessFunctions.Count - 1 ) ; i >= 0 ; i-- )
			{
			ElementInfo toRemove = GetElementInfoFromUnused( unusedBusinessFunctions[i], "BusinessFunction" );
			if(toRemove != null)
				this.unusedObjects.Remove( toRemove );
			}
		for( int i = ( unusedViews.Count - 1 ) ; i >= 0 ; i-- )
			{
			ElementInfo toRemove = GetElementInfoFromUnused( unusedViews[i], "View" );
			if(toRemove != null)
				this.unusedObjects.Remove( toRemove );
			}

		for( int i = ( unusedEditViews.Count - 1 ) ; i >= 0 ; i-- )
			{
			// Unused edit views are stored as "Editor", so removal looks up that type.
			ElementInfo toRemove = GetElementInfoFromUnused( unusedEditViews[i], "Editor" );
			if(toRemove != null)
				this.unusedObjects.Remove( toRemove );
			}
		for( int i = ( unusedShowViews.Count - 1 ) ; i >= 0 ; i-- )
			{
			ElementInfo toRemove = GetElementInfoFromUnused( unusedShowViews[i], "ShowView" );
			if(toRemove != null)
				this.unusedObjects.Remove( toRemove );
			}

		for( int i = ( unusedExplorers.Count - 1 ) ; i >= 0 ; i-- )
			{
			ElementInfo toRemove = GetElementInfoFromUnused( unusedExplorers[i], "Explorer" );
			if(toRemove != null)
				this.unusedObjects.Remove( toRemove );
			}
		for( int i = ( unusedObjectViews.Count - 1 ) ; i >= 0 ; i-- )
			{
			ElementInfo toRemove = GetElementInfoFromUnused( unusedObjectViews[i], "ObjectView" );
			if(toRemove != null)
				this.unusedObjects.Remove( toRemove );
			}
		for( int i = ( unusedPresObjects.Count - 1 ) ; i >= 0 ; i-- )
			{
			ElementInfo toRemove = GetElementInfoFromUnused( unusedPresObjects[i], "PresentationObject" );
			if(toRemove != null)
				this.unusedObjects.Remove( toRemove );
			}
		for( int i = ( unusedWorkspaces.Count - 1 ) ; i >= 0 ; i-- )
			{
			ElementInfo toRemove = GetElementInfoFromUnused( unusedWorkspaces[i], "WorkSpace" );
			if(toRemove != null)
				this.unusedObjects.Remove( toRemove );
			}
		}
	// ===========================================================================
	private ElementInfo GetElementInfoFromUnused(string name, string type)
		{
		// Returns the first entry matching both name and type string, or null.
		for( int j = 0 ; j < this.unusedObjects.Count ; j++ )
			{
			ElementInfo	testElement			= (ElementInfo)this.unusedObjects[j];
			if(testElement.Name		== name
				&& testElement.Type	== type)
				{
				return testElement;
				}
			}
		return null;
		}
	// ===========================================================================
	private void DoubleCheckUnsusedApplications()
		{
		// An unused application with at least one reached explorer gets an explanatory note as its
		// occurrence if it has none yet. That turns its Delete verdict to False, while the
		// application stays in unusedObjects.
		for( int i = ( this.unusedObjects.Count - 1 ); i >= 0  ; i-- )
			{
			ElementInfo	currentElement	= (ElementInfo)this.unusedObjects[i];
			if(currentElement.Type == "Application")
				{
				AlfaAppDef appDef = vm.Applications.FindByName( currentElement.Name );
				bool bExplorerIsUsedInThisApp	= false;
				string usedExplorerName			= "";
				if(appDef != null)
					{
					for( int j = 0 ; j < appDef.Explorers.Count ; j++ )
						{
						string explorerStr		= (string)appDef.Explorers[j];
						if(explorers.IndexOf( explorerStr ) > -1)
							{
							usedExplorerName	= explorerStr;
							bExplorerIsUsedInThisApp	= true;
							break;
							}
						}
					}
				if(bExplorerIsUsedInThisApp == true)
					{
					ElementInfo	currentElementInUnused	= GetElementInfoFromUnused( appDef.Name, "Application" );
					if(currentElementInUnused != null
						&& currentElementInUnused.Occurrences.Count == 0)
						currentElementInUnused.Occurrences.Add( 
							 "The Application itself is not used anywhere, but at least one explorer (" + usedExplorerName + ") in it is!"
							+ "\r\n\r\nPlaceholder?");
					}
				}
			}
		}
	// ===========================================================================
	private struct NotFoundError
		{
		/// <summary>
		/// scope holds the shortened path text built by WriteNotFoundError.
		/// </summary>
		public string		scope				;
		public string		name				;
		public string		type				;
		public string		within				;
		// ===========================================================================
		public NotFoundError( string aScope, string aName, string aType, string Within )
			{
			scope		= aScope				;
			name		= aName					;
			type		= aType					;
			within		= Within				;
			}

		}
	// ===========================================================================
	private class NotFoundErrorArray : ArrayList
		{
		public new NotFoundError this[int index]
			{
			get{return (NotFoundError)base[index];}
			set{base[index] = value;}
			}
		}

	// ===========================================================================
  	public AlfaViewType ParseViewLink( ref string aLink )
		{
		// Splits at the first colon and parses the prefix as an AlfaViewType member name, ignoring
		// case; on success aLink keeps only the text after the colon, so "workspace:Main" gives
		// the WorkSpace scope and Main. Empty text, no colon or an unknown prefix return None and
		// leave aLink unchanged. Enum.Parse also accepts numbers, so a prefix "2" yields the value
		// 2.
		if(aLink == "" )
			return AlfaViewType.None;


		int pos = aLink.IndexOf(":");
		if(pos==-1)
			return AlfaViewType.None;

		AlfaViewType aViewType;
		try
			{
			aViewType	= (AlfaViewType)Enum.Parse(typeof(AlfaViewType), aLink.Substring(0, pos), true);
			}
		catch(ArgumentException)
			{
			return AlfaViewType.None;
			}
		aLink		= aLink.Substring(pos + 1);
		return aViewType;
		}


	// ===========================================================================
	private struct PathStep
		{
		public ElementType	type	;
		public string				name	;
		// ===========================================================================
		public PathStep( ElementType aType, string aName )
			{
			type	= aType	;
			name	= aName		;
			}
		// ===========================================================================
		public override string ToString()
			{
			string ret = "";
			// Problem steps render as empty text, so a path ending in one prints with a trailing
			// line break, for example "Explorer:E1" followed by CRLF.
			if(type != ElementType.Problem)
				ret				= type.ToString() + ":" + name			;
			return ret;
			}
	  	// ===========================================================================
		public override bool Equals(object obj)
			{
			// Equality compares type and name, and expects the other object to be a PathStep.
			return (this.type == ((PathStep)obj).type && this.name == ((PathStep)obj).name);
			}
	  	// ===========================================================================
		public override int GetHashCode()
			{
			return base.GetHashCode ();
			}
		}

	// ===========================================================================
	private class ElementPath : ArrayList
		{
		public new PathStep this[int index]
			{
			get{return (PathStep)base[index];}
			set{base[index] = value;}
			}
		// ===========================================================================
		public override string ToString()
			{
			// Steps are joined by CRLF: BusinessFunction:B1, then Application:A1 on the next line.
			string ret = "";
			for( int i = 0 ; i < this.Count ; i++ )
				{
				PathStep	pStep			= this[i];
				ret += pStep.ToString();
				if(i < this.Count - 1)
					ret += "\r\n";	
				}
			return ret;
			}
		// ===========================================================================
		public PathStep LastElement
			{
			// Throws on an empty path. AddPath and CompareTo only see paths that hold at least one
			// step.
			get{return this[this.Count - 1];}
			}

		// ===========================================================================
		public ElementPath GetCopy()
			{
			// PathStep is a struct, so the copy holds its own step values and later changes to
			// traversePath do not reach it.
			ElementPath ret = new ElementPath();
			for( int i = 0 ; i < this.Count ; i++ )
				{
				ret.Add(this[i]);
				}
			return ret;
			}

		// ===========================================================================
		public CompareResult CompareTo(ElementPath aPath)
			{
			// Two paths are related only when their last steps are equal. With equal length the
			// result is Equal unless some step differs. With different length, the shorter path
			// must match the tail of the longer one. For this = BusinessFunction B, Application A,
			// Explorer E and other = Application A, Explorer E, the offset is 1, the tail matches
			// and the result is Superset; swapped, it is Subset.
			CompareResult ret = CompareResult.Equal;
			if(this.LastElement.Equals(aPath.LastElement))
				{
				if(this.Count == aPath.Count)
					{
					for( int i = 0 ; i < this.Count ; i++ )
						{
						PathStep currentStep		= (PathStep)this[i];
						PathStep currentStepCompare	= (PathStep)aPath[i];
						if(!currentStep.Equals(currentStepCompare))
							{
							ret = CompareResult.Unequal;
							break;
							}
						}
					}
				else if(this.Count != aPath.Count)
					{
					ret = CompareResult.Unequal;

					int differenceInLenght = this.Count - aPath.Count;
					ElementPath longer = null;
					ElementPath shorter = null;
					bool bFirstIsLonger = false;
					if(this.Count > aPath.Count)
						{
						longer		= this	;
						shorter		= aPath		;
						bFirstIsLonger = true;
						}
					else
						{
						differenceInLenght *= -1;
						longer		= aPath	;
						shorter		= this		;
						}
					bool bIsDifferent = false;
					for( int pathSteps = 0 ; pathSteps < shorter.Count ; pathSteps++ )
						{
						PathStep currentStep		= (PathStep)longer[pathSteps + differenceInLenght];
						PathStep currentStepCompare	= (PathStep)shorter[pathSteps];
						if(!currentStep.Equals(currentStepCompare))
							{
							bIsDifferent		= true;
							break;
							}
						}

					if(bIsDifferent == false)
						{
						ret = bFirstIsLonger 
									? CompareResult.Superset 
									: CompareResult.Subset;
						}
					}
				}
			else
				ret = CompareResult.Unequal;
			return ret;
			}
			
		}

	// ===========================================================================
	private class ElementPathArray : ArrayList
		{
		public new ElementPath this[int index]
			{
			get{return (ElementPath)base[index];}
			set{base[index] = value;}
			}

		// ===========================================================================
		public override int Add( object obj )
			{
			// Keeps one path per tail chain. A new path that equals an existing one or is its tail
			// is dropped, and a longer path that ends with an existing one replaces it. Holding
			// Application A, Explorer E and adding BusinessFunction B, Application A, Explorer E
			// gives Subset for the existing entry, which is overwritten. Only the first related
			// entry is considered, and the method returns the new Count rather than an index.
			ElementPath newPath		= (ElementPath)obj;
			CompareResult comp		= CompareResult.Unequal;
			for( int i = 0 ; i < this.Count ; i++ )
				{
				comp				= ((ElementPath)this[i]).CompareTo(newPath);
				if(comp == CompareResult.Superset
					|| comp == CompareResult.Equal)
					{
					//ignore, path already registered
					break;
					}
				else if(comp == CompareResult.Subset)
					{
					this[i] = newPath;
					break;
					}
				}
			// After a full loop without a break, comp holds Unequal from the last comparison, or
			// its initial Unequal for an empty array, and the path is appended.
			if(comp == CompareResult.Unequal)
				base.Add(newPath);

			return this.Count;
			}
		}

	private class ElementInfo
		{
		/// <summary>
		/// type is an ElementType member name. The occurrence list exists only when requested, and
		/// every ElementInfo created here requests it.
		/// </summary>
		string			name;
		string			type;
		AlfaStrArray		occurrences = null;
		// ===========================================================================
		public ElementInfo( string aName, ElementType aType, bool bUseOccurences )
			:this(aName, aType.ToString(), bUseOccurences)
			{
			}
		// ===========================================================================
		public ElementInfo( string aName, string aType, bool bUseOccurences )
			{
			type	= aType;
			name	= aName;
			if(bUseOccurences)
				occurrences = new AlfaStrArray();
			}
				
		// ===========================================================================
		public string Name
			{
			get{return name;}
			}
		// ===========================================================================
		public AlfaStrArray Occurrences
			{
			get{return occurrences;}
			set{occurrences = value;}
			}
		// ===========================================================================
		public string Type
			{
			get{return type;}
			}
		// ===========================================================================
		public ElementType GetElementType()
			{
			return (ElementType)Enum.Parse(typeof(ElementType), type);
			}
		}

	// ===========================================================================
	private class CodeOccurance
		{
		string path = "";
		string code = "";
		int line	= -1;
		  
		// ===========================================================================
		public CodeOccurance(string aPath, int aLineNumber, string aCodeString)
			{
			path = aPath;
			code = aCodeString;
			line = aLineNumber;
			}

		// ===========================================================================
		public string Path
			{
			get{return path;}
			}
		// ===========================================================================
		public string Code
			{
			get{return code;}
			}

		  
		// ===========================================================================
		public override string ToString()
			{
			// Renders as "FilePath: <path>", a line break, then "Line: <n> -> <code>".
			return "FilePath: " + path + "\r\n" + "Line: " + line.ToString() + " -> " + code;
			}
		}

	// ===========================================================================
	private class CodeOccuranceArray : ArrayList
		{
		public new CodeOccurance this[int index]
			{
			get{return (CodeOccurance)base[index];}
			set{base[index] = value;}
			}
		// ===========================================================================
		public override string ToString()
			{
			// Entries are separated by a blank line.
			string ret	= "";
			for( int i = 0 ; i < Count ; i++ )
				{
				if(ret != "")
					ret	+= "\r\n" + "\r\n";
				ret	+= this[i].ToString();
				}
			return ret;
			}
		// ===========================================================================
		public void AddCode(string aPath, int aLineNumber, string aCodeString)
			{
			CodeOccurance newCodeOccurance = new CodeOccurance(aPath, aLineNumber, aCodeString);
			Add(newCodeOccurance);
			}
		}
	// ===========================================================================
	private class SolutionClass
		{
		string	name					= "";
		string	classNamespace			= "";
		string	filePath				= "";
		string	classAttribute			= "";
		string	baseClass				= "";
		CodeOccuranceArray  occurances	= new CodeOccuranceArray();


		// ===========================================================================
		public SolutionClass(string aNamespace, string aName, string aClassAttribute, string aBaseClass, string aFilePath)
			{
			name			= aName				;
			filePath		= aFilePath			;
			classAttribute	= aClassAttribute	;
			baseClass		= aBaseClass		;
			classNamespace	= aNamespace		;
			}
		// ===========================================================================
		public string Name
			{
			get{return name;}
			}
		// ===========================================================================
		public string Namespace
			{
			get{return classNamespace;}
			}
		// ===========================================================================
		public string FullName
			{
			// Namespace and name joined by a dot; CheckStringForClassDef builds the same string to
			// look classes up.
			get{return classNamespace + "." + name;}
			}

		// ===========================================================================
		public string FilePath
			{
			get{return filePath;}
			set{filePath = value;}
			}
		// ===========================================================================
		public string ClassAttribute
			{
			get{return classAttribute;}
			set{classAttribute = value;}
			}
		// ===========================================================================
		public string BaseClass
			{
			get{return baseClass;}
			set{baseClass = value;}
			}
		// ===========================================================================
		public CodeOccuranceArray Occurances
			{
			get{return occurances;}
			}

		// ===========================================================================
		public bool OccuresInSingleCodeFile()
			{
			// True when there are no occurrences or all of them lie in one file. Empty paths are
			// skipped both when choosing the file and when comparing against it.
			bool	result				= true;
			string	testPath		= "";
			for( int i = 0 ; i < occurances.Count ; i++ )
				{
				CodeOccurance currentCode = this.occurances[i];
				if(testPath == "")
					testPath = currentCode.Path;
				else if(testPath != currentCode.Path && currentCode.Path != "")
					{
					result = false;
					break;
					}
				}
			return result;
			}
		}

	// ===========================================================================
	private class SolutionClassArray : ArrayList
		{
		// ===========================================================================
		public int Add(SolutionClass anUnusedClass)
			{
			return base.Add(anUnusedClass);
			}
		// ===========================================================================
		public new SolutionClass this[int index]
			{
			get{return (SolutionClass)base[index];}
			set{base[index] = value;}
			}
		// ===========================================================================
		public SolutionClass GetClassByName(string aClassName)
			{
			// Matches the short name only, so when two classes in different namespaces share a
			// short name, the first one in the list is returned.
			for( int i = 0 ; i < this.Count ; i++ )
				{
				if(this[i].Name == aClassName)
					{
					return this[i];
					}
				}
			return null;
			}
		// ===========================================================================
		public SolutionClass GetClassByFullName(string aFullClassName)
			{
			for( int i = 0 ; i < this.Count ; i++ )
				{
				if(this[i].FullName == aFullClassName)
					{
					return this[i];
					}
				}
			return null;
			}
		// ===========================================================================
		public int Adjoin(SolutionClass aClass)
			{
			// Adds only when no entry has the same full name. Returns the index from Add, or 1
			// when the class was already present.
			int ret					= 1;
			bool bIsAlreadyClass	= false;
			for( int i = 0 ; i < this.Count ; i++ )
				{
				if(this[i].FullName == aClass.FullName)
					{
					bIsAlreadyClass	= true;	
					break;
					}
				}
			if(!bIsAlreadyClass)
				{
				ret			= this.Add(aClass);
				}
			return ret;
			}
		}

	// ===========================================================================
	private enum CompareResult { Equal, Unequal, Subset, Superset };

	// ===========================================================================
	private class ClassElementInfo
		{
		string				className			= "";
		string				elementName			= "";
		ElementType			type				= ElementType.Unknown;
		bool				used				= false;
		// ===========================================================================
		public ClassElementInfo(string aClassName, string anElementName, string aType, bool bUsed)
			:this(aClassName, anElementName, (ElementType)Enum.Parse(typeof(ElementType), aType), bUsed)
			{
			}
		// ===========================================================================
		public ClassElementInfo(string aClassName, string anElementName, ElementType aType, bool bUsed)
			{
			className			= aClassName	;
			elementName			= anElementName	;
			type				= aType			;
			used				= bUsed			;
			}
		// ===========================================================================
		public string ClassName
			{
			get{return className;}
			}
		// ===========================================================================
		public bool IsUsed
			{
			get{return used;}
			}

		public ElementType ElementType
			{
			get{return type;}
			}

		public string ElementName
			{
			get{return elementName;}
			}
		}

	// ===========================================================================
	private class ClassElementInfoCollection : ArrayList
		{
		// ===========================================================================
		public ClassElementInfoCollection()
			{
			}
		// ===========================================================================
		public ClassElementInfoCollection(int aSize)
			:base(aSize)
			{
			}
		// ===========================================================================
		public new ClassElementInfo this[int index]
			{
			get{return (ClassElementInfo)base[index];}
			set{base[index] = value;}
			}
		// ===========================================================================
		public void Adjoin(ClassElementInfo aClassElementInfo)
			{
			// Skips only an entry equal in class, element type, element name and used flag, so one
			// class can appear both as used and as unused for the same element.
			for( int i = 0 ; i < this.Count ; i++ )
				{
				ClassElementInfo currentClassElementInfo	= (ClassElementInfo)this[i];
				if(currentClassElementInfo.ClassName == aClassElementInfo.ClassName
					&& currentClassElementInfo.ElementType == aClassElementInfo.ElementType
					&& currentClassElementInfo.ElementName == aClassElementInfo.ElementName
					&& currentClassElementInfo.IsUsed == aClassElementInfo.IsUsed
					)
					return;
				}
			this.Add(aClassElementInfo);
			}
		// ===========================================================================
		public ClassElementInfoCollection GetClassElementInfoByElement(string anElementName, ElementType anElementType)
			{
			// Returns a new collection of the matching entries; the entries themselves are shared,
			// not copied.
			ClassElementInfoCollection returnCollection	= new ClassElementInfoCollection();
			for( int i = 0 ; i < this.Count ; i++ )
				{
				if(((ClassElementInfo)this[i]).ElementName == anElementName
					&& ((ClassElementInfo)this[i]).ElementType == anElementType)
					{
					returnCollection.Add(this[i]);
					}
				}
			return returnCollection;
			}
		// ===========================================================================
		public ClassElementInfoCollection GetElementsByClass(string aClassName)
			{
			ClassElementInfoCollection returnCollection	= new ClassElementInfoCollection();
			for( int i = 0 ; i < this.Count ; i++ )
				{
				if(((ClassElementInfo)this[i]).ClassName == aClassName)
					{
					returnCollection.Add(this[i]);
					}
				}
			return returnCollection;
			}

		}	
	}
}
