/*
 * Collects and removes design-time tags on the definitions of an information system's model.
 * RescanTags walks classes, enums, cultures, view containers, reports, workbenches, workflows,
 * publications, icons, themes, ADIF schemes, diagrams and other collections. It puts each
 * definition's name and tags into a two-column data set and returns the distinct sorted tag list
 * through its tags argument. RemoveByTags subtracts a tag list from each definition's tags,
 * deletes definitions left with none and saves the managers it touched; its private helpers run
 * this pass over views, reports, workbenches and diagrams and report whether anything changed.
 * CompareMMObjectAttributes lists, and can copy, differing editable attributes between the two
 * objects of a change record.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Collections;

using QuanoLix;
using AlfaCore;
using AlfaCore.ClassModelDefs;
using PrideRen;

namespace ZendeLin
{
	// ---------------------------------------------------------
	// ------------------- TorlafenMMDesignManager -----------------
	// ---------------------------------------------------------
	// Utility class for design time activities for one information system
	// It can update information system basic informations from its parent system
	// It can remove defined by one or more tags of all definitions
	public partial class AlfaMMDesignManager
	{
		// -----------------------------------------------------------
		// ------------------------ Content ACTIONS ------------------

		// Rescane ModelSource get all existing tags in one array
		public static AlfaDataSet RescanTags( AlfaModelSource ms, AlfaStrArray tags )
		{
			// The set gets its Name and Tags columns and their column infos before any collection
			// is scanned, and every scan call below writes its rows into this same ds.
			AlfaDataSet ds = new AlfaDataSet();
			ds.Info = new AlfaDataSetInfo();
			ds.AddColumn( "Name", AlfaValueType.String );
			ds.AddColumn( "Tags", AlfaValueType.StringArray );

			ds.Info.CreateColInfo( "Name", ds.GetColIndex( "Name" ) );
			ds.Info.CreateColInfo( "Tags", ds.GetColIndex( "Tags" ) );

			RescanTags( ms.Classes, ds );
			RescanTags( ms.EnumManager.Enums, ds );
			RescanTags( ms.MultiCultureManager.ApiCultures, ds );

			// View definitions are grouped in containers, and each container is scanned as a plain
			// IList.
			AlfaNameObjectCollection containers = ms.ViewManager.GetAllContainers();
			for( int i = 0; i < containers.Count; i++ )
			{
				RescanTags( (IList) containers[ i ], ds );
			}

			RescanTags( ms.ReportManager.ReportFolders, ds );
			RescanTags( ms.ReportManager.Reports, ds );

			RescanTags( ms.DataWorkbenchManager.DataWorkbenches, ds );
			RescanTags( ms.DataWorkbenchManager.ReportGroups, ds );

			RescanTags( ms.WorkflowManager.DesignTimeTemplates, ds );

			RescanTags( ms.PublicationManager.Publications, ds );

			RescanTags( ms.IconManager.GetAllIcons(), ds );
			RescanTags( ms.DbExtensionManager.Views, ds );
			RescanTags( ms.EventManager.EventTemplates, ds );
			RescanTags( ms.anLicenseTemplateManager.AnLicenseTemplates, ds );

			RescanTags( ms.ResourceBundleManager.ResourceBundleSets, ds );

			RescanTags( ms.GlobalFilterManager_design.GlobalFilterParametersDef, ds );

			RescanTags( ms.ThemeManager.StyleGroups, ds );
			RescanTags( ms.ThemeManager.Themes, ds );

			// ADIF schemes are read from the database through ms.Context rather than taken from an
			// in-memory collection of the model source.
			RescanTags( ADIF_SchemeManager.ReadFromDatabase( ms.Context ), ds );
			RescanTags( ms.DiagramManager.CustomItems, ds );
			RescanTags( ms.DiagramManager.DiagramDefs, ds );

			// After all scans, the caller's tags array is refilled from the Tags column, then
			// duplicates are dropped and the result is sorted, so a tag carried by several
			// definitions appears once.
			tags.Set( ds.GetColumnStrArray( "Tags" ) );
			tags.RemoveDuplications();
			tags.Sort();

			return ds;
		}

		// Find and Remove ModelSource definition in memory whose Tags has and in tags content
		public void RemoveByTags( AlfaModelSource srcMS, AlfaStrArray tags, bool bSystem )
		{
			// --------- Classes;
			AlfaStrArray classNames = ms.GetAllClassNames();
			// Definitions are looked up and changed in this instance's ms. srcMS is only asked
			// whether a definition of the same name still exists there, which keeps an untagged
			// class, property, enum or culture alive. When bSystem is false, non-public items are
			// skipped, and an item with no tags at all is never touched. Classes are visited
			// through a separate sorted array of names, so DeleteClass inside the loop does not
			// change the array being indexed.
			classNames.Sort();
			for( int i = 0; i < classNames.Count; i++ )
			{
				AlfaClass cl = ms.FindClassByName( classNames[ i ] );

				// FindClassByName can return null for a listed name; such names are skipped.
				if( cl == null )
					continue;
				if( !cl.IsPublic() && !bSystem )
					continue;

				if( cl.TechInfo.Tags.Count > 0 )
				{
					// Example: tags {Core, Sales} minus {Sales} leaves {Core}, so the class stays;
					// minus {Core, Sales} leaves nothing and the class becomes a deletion
					// candidate.
					cl.TechInfo.Tags = cl.TechInfo.Tags.Difference( tags );

					if( cl.TechInfo.Tags.Count == 0 )
					{
						// With a null srcMS nothing protects the class; otherwise a class still
						// present in srcMS.Classes is kept with an empty tag list and its
						// properties are still processed.
						if( srcMS == null || !srcMS.Classes.Contains( cl.Name ) )
						{
							mmm.DeleteClass( cl.Name );
							// The property pass is skipped because the class has just been
							// deleted.
							continue;
						}
					}
				}

				// delete class properties
				AlfaStrArray propNames = new AlfaStrArray();
				// Property names to delete are gathered during the scan and passed to
				// DeleteClassProperties once, as a comma-separated list, after the loop over
				// GlobalProperties ends.
				for( int j = 0; j < cl.GlobalProperties.Count; j++ )
				{
					AlfaProperty pp = cl.GlobalProperties[ j ];

					if( !pp.IsPublic && !bSystem )
						continue;

					if( pp.TechInfo.Tags.Count == 0 )
						continue;

					pp.TechInfo.Tags = pp.TechInfo.Tags.Difference( tags );
					
					if( pp.TechInfo.Tags.Count == 0 )
					{
						// A property is kept when srcMS's context still has a property of that
						// name on a class of the same name.
						if( srcMS == null || !srcMS.Context.HasProperty( cl.Name, pp.Name ) )
							propNames.Add( pp.Name );
					}
				}

				if( propNames.Count > 0 )
					mmm.DeleteClassProperties( cl, propNames.ToCommaString() );
			}

			// --------- Enums
			for( int i = ms.EnumManager.Enums.Count - 1; i >= 0; i-- )
			{
				// Enums are walked from the last index down, so if DeleteEnum shrinks this
				// collection the items still to visit keep their indexes.
				AlfaEnum en = ms.EnumManager.Enums[ i ];

				if( !en.IsPublic && !bSystem )
					continue;

				if( en.TechInfo.Tags.Count == 0 )
					continue;

				en.TechInfo.Tags = en.TechInfo.Tags.Difference( tags );
			
				if( en.TechInfo.Tags.Count == 0 )
				{
					if( srcMS == null || !srcMS.EnumManager.Enums.Contains( en.Name ) )
					{
						mmm.DeleteEnum( en.Name );
					}
				}
			}

			// --------- Cultures
			for( int i = ms.MultiCultureManager.ApiCultures.Count - 1; i >= 0; i-- )
			{
				// Cultures have no public or system check: any tagged culture is processed
				// whatever bSystem is, and one left untagged is removed from the culture list of
				// mmm's model source unless srcMS has it.
				AlfaApiCulture cult = ms.MultiCultureManager.ApiCultures[ i ];

				if( cult.TechInfo.Tags.Count == 0 )
					continue;

				cult.TechInfo.Tags = cult.TechInfo.Tags.Difference( tags );
			
				if( cult.TechInfo.Tags.Count == 0 )
				{
					if( srcMS == null || !srcMS.MultiCultureManager.ApiCultures.Contains( cult.Name ) )
					{
						mmm.ModelSource.MultiCultureManager.ApiCultures.Remove( cult );
					}
				}
			}

			// Classes, enums and cultures were changed through mmm and are persisted together by
			// this one save, before the view, report and other managers below are processed and
			// saved one by one.
			mmm.SaveIntoDatabase();

			// --------- Views, Workflow, Forms, --------------
			bool bChanged = false;
			AlfaViewManager vm = ms.ViewManager;
			// From here on, a definition left with no tags is removed without consulting srcMS,
			// and each manager is saved only when its pass reports a change.
			AlfaNameObjectCollection categories = vm.GetAllContainers();
			for( int i = 0; i < categories.Count; i++ )
			{
				IList list = (IList) categories[ i ];
				if( RemoveByTagsFromViewModel( vm, list, tags, bSystem ) )
					bChanged = true;
			}

			if( bChanged )
				vm.SaveIntoDatabase();

			// --------- Reports
			if( RemoveByTagsFromReports( ms.ReportManager, tags, bSystem ) )
				ms.ReportManager.SaveIntoDatabase( false );

			// --------- DataWorkbench
			if( RemoveByTagsFromDataWorkbenches( ms.DataWorkbenchManager, tags, bSystem ) )
				ms.DataWorkbenchManager.SaveIntoDatabase();

			// --------- dgs
			if( RemoveByTagsFromDiagrams( ms.DiagramManager, tags, bSystem ) )
				ms.DiagramManager.SaveIntoDatabase();

			// --------- WFs
			bChanged = false;
			for( int i = ms.WorkflowManager.DesignTimeTemplates.Count - 1; i >= 0; i-- )
			{
				AlfaWorkflowTemplate wft = ms.WorkflowManager.DesignTimeTemplates[ i ];
				if( wft.TechInfo.Tags.Count > 0 && ( wft.IsPublic || bSystem ) )
				{
					// iCount tells an item that lost some tags, which is marked Changed so the
					// later save persists it, apart from one whose tags held none of the removed
					// values and needs no save.
					int iCount = wft.TechInfo.Tags.Count;
					wft.TechInfo.Tags = wft.TechInfo.Tags.Difference( tags );
					if( wft.TechInfo.Tags.Count == 0 )
					{
						ms.WorkflowManager.RemoveObject( wft );
						bChanged = true;
					}
					else if( iCount != wft.TechInfo.Tags.Count )
					{
						wft.Changed = true;
						bChanged = true;
					}
				}
			}

			if( bChanged )
				ms.WorkflowManager.SaveIntoDatabase( false );

			// --------- Publications
			bChanged = false;
			for( int i = ms.PublicationManager.Publications.Count - 1; i >= 0; i-- )
			{
				AlfaPublicationDef pd = ms.PublicationManager.Publications[ i ];
				// Publications test Accessibility against Public instead of IsPublic, and a
				// partial tag loss only raises bChanged, with no per-item Changed flag.
				if( pd.TechInfo.Tags.Count > 0 && ( pd.Accessibility == AlfaAccessibility.Public || bSystem ) )
				{
					int iCount = pd.TechInfo.Tags.Count;
					pd.TechInfo.Tags = pd.TechInfo.Tags.Difference( tags );
					if( pd.TechInfo.Tags.Count == 0 )
					{
						ms.PublicationManager.RemovePublication( pd );
						bChanged = true;
					}
					else if( iCount != pd.TechInfo.Tags.Count )
						bChanged = true;
				}
			}

			if( bChanged )
				ms.PublicationManager.SaveIntoDatabase( false );

			// -------------------- Adif Schemes
			ADIF_SchemeArray schemes = ADIF_SchemeManager.ReadFromDatabase( ms.Context );
			// Schemes are persisted one at a time rather than in one save: an emptied scheme is
			// dropped from the local array and deleted by its reference, while one that lost only
			// some tags is saved at once.
			for( int i = schemes.Count - 1; i >= 0; i-- )
			{
				ADIF_Scheme sch = schemes[ i ];
				if( sch.TechInfo.Tags.Count > 0 && ( sch.Accessibility == AlfaAccessibility.Public || bSystem ) )
				{
					int iCount = sch.TechInfo.Tags.Count;
					sch.TechInfo.Tags = sch.TechInfo.Tags.Difference( tags );
					if( sch.TechInfo.Tags.Count == 0 )
					{
						schemes.RemoveAt( i );
						ADIF_SchemeManager.DeleteScheme( ms, sch.Reference );
					}
					else if( iCount != sch.TechInfo.Tags.Count )
						ADIF_SchemeManager.SaveIntoDatabase( ms, sch, true );
				}
			}
		}

		/// <summary>
		/// Returns true when any object in the container was removed or lost tags. Only objects
		/// implementing IIxviDexInfo are checked; others are left alone. The loop runs backward
		/// because RemoveAt(i) shrinks the list, and going down keeps the lower, not yet visited
		/// indexes valid.
		/// </summary>
		private bool RemoveByTagsFromViewModel( AlfaViewManager vm, IList array, AlfaStrArray tags, bool bSystem )
		{
			bool bChanged = false;
			for( int i = array.Count - 1; i >= 0; i-- )
			{
				AlfaObjectDef ob = (AlfaObjectDef) array[ i ];

				if( ob is IIxviDexInfo )
				{
					IxviDexInfo di = ( (IIxviDexInfo) ob ).TechInfo;

					if( di.Tags.Count > 0 && ( ob.IsPublic || bSystem ) )
					{
						int iCount = di.Tags.Count;
						di.Tags = di.Tags.Difference( tags );
						if( di.Tags.Count == 0 )
						{
							// The object is taken out of both the container list and the view
							// manager, while the other branch calls ChangeObject for an object
							// that lost only some tags.
							array.RemoveAt( i );
							vm.RemoveObject( ob );
							bChanged = true;
						}
						else if( iCount != di.Tags.Count )
						{
							vm.ChangeObject( ob );
							bChanged = true;
						}
					}
				}
			}

			return bChanged;
		}

		/// <summary>
		/// Runs the same subtract-then-remove pass over workbenches and then over report groups,
		/// with publicity decided by AlfaDesignLightInfoUtiliies.IsPublic; one flag covers both
		/// collections, so the caller saves the manager if either changed.
		/// </summary>
		private bool RemoveByTagsFromDataWorkbenches( AlfaCore.DataWorkbench.DataWorkbenchManager dwMan, AlfaStrArray tags, bool bSystem )
		{
			bool bChanged = false;
			for( int i = dwMan.DataWorkbenches.Count - 1; i >= 0; i-- )
			{
				AlfaCore.DataWorkbench.DataWorkbenchDef dd = dwMan.DataWorkbenches[ i ];
				if( dd.TechInfo.Tags.Count > 0 && ( AlfaDesignLightInfoUtiliies.IsPublic( dd ) || bSystem ) )
				{
					int iCount = dd.TechInfo.Tags.Count;
					dd.TechInfo.Tags = dd.TechInfo.Tags.Difference( tags );
					if( dd.TechInfo.Tags.Count == 0 )
					{
						dwMan.RemoveObject( dd );
						bChanged = true;
					}
					else if( iCount != dd.TechInfo.Tags.Count )
					{
						dd.Changed = true;
						bChanged = true;
					}
				}
			}

			for( int i = dwMan.ReportGroups.Count - 1; i >= 0; i-- )
			{
				AlfaCore.DataWorkbench.DataWorkbenchReportGroupDef dd = dwMan.ReportGroups[ i ];
				if( dd.TechInfo.Tags.Count > 0 && ( AlfaDesignLightInfoUtiliies.IsPublic( dd ) || bSystem ) )
				{
					int iCount = dd.TechInfo.Tags.Count;
					dd.TechInfo.Tags = dd.TechInfo.Tags.Difference( tags );
					if( dd.TechInfo.Tags.Count == 0 )
					{
						dwMan.RemoveObject( dd );
						bChanged = true;
					}
					else if( iCount != dd.TechInfo.Tags.Count )
					{
						dd.Changed = true;
						bChanged = true;
					}
				}
			}

			return bChanged;
		}

		/// <summary>
		/// Reports are removed as soon as they lose their last tag, but emptied folders are only
		/// collected during the scan and removed after it.
		/// </summary>
		private bool RemoveByTagsFromReports( AlfaReportManager repMan, AlfaStrArray tags, bool bSystem )
		{
			bool bChanged = false;
			// ------ reports
			for( int i = repMan.Reports.Count - 1; i >= 0; i-- )
			{
				AlfaReport rp = repMan.Reports[ i ];
				if( rp.TechInfo.Tags.Count > 0 && ( rp.IsPublic || bSystem ) )
				{
					int iCount = rp.TechInfo.Tags.Count;
					rp.TechInfo.Tags = rp.TechInfo.Tags.Difference( tags );
					if( rp.TechInfo.Tags.Count == 0 )
					{
						repMan.RemoveReport( rp );
						bChanged = true;
					}
					else if( iCount != rp.TechInfo.Tags.Count )
					{
						rp.Changed = true;
						bChanged = true;
					}
				}
			}

			// folders
			AlfaReportFolderArray folders = new AlfaReportFolderArray();
			for( int i = repMan.ReportFolders.Count - 1; i >= 0; i-- )
			{
				AlfaReportFolder fd = repMan.ReportFolders[ i ];
				if( fd.TechInfo.Tags.Count > 0 && ( fd.IsPublic || bSystem ) )
				{
					int iCount = fd.TechInfo.Tags.Count;
					fd.TechInfo.Tags = fd.TechInfo.Tags.Difference( tags );
					if( fd.TechInfo.Tags.Count == 0 )
					{
						folders.Add( fd );
						bChanged = true;
					}
					else if( iCount != fd.TechInfo.Tags.Count )
					{
						fd.Changed = true;
						bChanged = true;
					}
				}
			}

			// A folder whose reference repMan already lists in RemovedObjects is not passed to
			// RemoveFolder again.
			for( int i = 0; i < folders.Count; i++ )
			{
				if( repMan.RemovedObjects.Contains( folders[ i ].Reference ) )
					continue;
				repMan.RemoveFolder( folders[ i ] );
			}

			return bChanged;
		}
		
		/// <summary>
		/// Diagram definitions and diagrams get the same pass; diagrams sit inside groups, so the
		/// outer loop walks the groups forward and the inner loop walks each group's diagrams
		/// backward, removing through dM.RemoveDiagram.
		/// </summary>
		private bool RemoveByTagsFromDiagrams( AlfaDiagramManager dM, AlfaStrArray tags, bool bSystem )
		{
			bool bChanged = false;
			// ------ diagram defs
			for( int i = dM.DiagramDefs.Count - 1; i >= 0; i-- )
			{
				AlfaDiagramDescription dd = dM.DiagramDefs[ i ];
				if( dd.TechInfo.Tags.Count > 0 && ( AlfaDesignLightInfoUtiliies.IsPublic( dd ) || bSystem ) )
				{
					int iCount = dd.TechInfo.Tags.Count;
					dd.TechInfo.Tags = dd.TechInfo.Tags.Difference( tags );
					if( dd.TechInfo.Tags.Count == 0 )
					{
						dM.RemoveDiagramDef( dd );
						bChanged = true;
					}
					else if( iCount != dd.TechInfo.Tags.Count )
					{
						dd.Changed = true;
						bChanged = true;
					}
				}
			}

			// diagrams
			for( int j = 0; j < dM.Groups.Count; j++ )
			{
				AlfaDiagramGroup gr = dM.Groups[ j ];
				for( int i = gr.Diagrams.Count - 1; i >= 0; i-- )
				{
					AlfaDiagram dd = gr.Diagrams[ i ];
					if( dd.TechInfo.Tags.Count > 0 && ( AlfaDesignLightInfoUtiliies.IsPublic( dd ) || bSystem ) )
					{
						int iCount = dd.TechInfo.Tags.Count;
						dd.TechInfo.Tags = dd.TechInfo.Tags.Difference( tags );
						if( dd.TechInfo.Tags.Count == 0 )
						{
							dM.RemoveDiagram( dd );
							bChanged = true;
						}
						else if( iCount != dd.TechInfo.Tags.Count )
						{
							dd.Changed = true;
							bChanged = true;
						}
					}
				}
			}

			return bChanged;
		}


		// ---------------------------------------------------------
		// ------------------ Standards ----------------------------

		// Remove all items from view schemes which are private
		public static void RemoveNotRequiredContentFromStandard( AlfaMetaModel mm )
		{
			// Only the items of schemes marked private are cleared; the schemes themselves stay in
			// ViewSchemes, and nothing is saved here.
			foreach( AlfaViewScheme cat in mm.ModelSource.ViewManager.ViewSchemes )
			{
				if( cat.IsPrivate )
				{
					cat.Items.Clear();
				}
			}
		}


		// ---------------------------------------------------------
		// ------------------------ UTILITIES ----------------------

		// For mediatype web update: call with bCopyValue == false
		private AlfaMMAttributeChangesInfoArray CompareMMObjectAttributes( AlfaMMObjectChangesInfo objInfo, bool bCopyValue )
		{
			// Runs the static comparison with this manager's ms and tracer.
			return CompareMMObjectAttributes( this.ms, objInfo, bCopyValue, this.tracer );
		}

        // For mediatype web update: call with bCopyValue == false
        public static AlfaMMAttributeChangesInfoArray CompareMMObjectAttributes(AlfaModelSource ms, AlfaMMObjectChangesInfo objInfo, bool bCopyValue, AlfaMMUpdateTracer tracer = null)
        {
			// Returns an empty array when either side is missing or the type has no design
			// template, and otherwise one entry per differing attribute.
			AlfaMMAttributeChangesInfoArray res = new AlfaMMAttributeChangesInfoArray();

			if( objInfo.LeftObject == null || objInfo.RightObject == null )
				return res;

			// Find inner init attributes for known definitions
			string designTemplate = "";
			// The switch matches the short type name only and yields an assembly-qualified
			// template type name; a type not listed here gets no comparison at all.
			switch( objInfo.ObjectType.Name )
			{
				case "IxviDexInfo": designTemplate = "PrideRen.IxviDexInfoTemplate,PrideRen"; break;
				case "AlfaClass": designTemplate = "ZendeLin.AlfaClassTemplate,ZendeLin"; break;
                case "AlfaClassKey": designTemplate = "ZendeLin.AlfaClassKeyTemplate,ZendeLin"; break;
                case "AlfaProperty": designTemplate = "ZendeLin.AlfaPropertyTemplate,ZendeLin"; break;
				case "AlfaEnum": designTemplate = "ZendeLin.AlfaEnumTemplate,ZendeLin"; break;
				case "AlfaViewDef": designTemplate = "ZendeLin.AlfaViewTemplate,ZendeLin"; break;
				case "AlfaXmlObject": designTemplate = "ZendeLin.AlfaXmlObjectTemplate,ZendeLin"; break;
				case "AlfaTextTemplate": designTemplate = "ZendeLin.AlfaTextTemplateTemplate,ZendeLin"; break;
				case "AlfaLocaleTextTemplate": designTemplate = "ZendeLin.AlfaLocaleTextTemplateTemplate,ZendeLin"; break;
				case "AlfaStateMonitorDef": designTemplate = "ZendeLin.AlfaStateMonitorTemplate,ZendeLin"; break;
				case "AlfaStateMonitorItemDef": designTemplate = "ZendeLin.AlfaStateMonitorItemTemplate,ZendeLin"; break;
				case "AlfaIconGroupDef": designTemplate = "ZendeLin.AlfaIconGroupDefTemplate,ZendeLin"; break;
				case "AlfaIconDef": designTemplate = "ZendeLin.AlfaIconDefTemplate,ZendeLin"; break;
				case "AlfaWizardDef": designTemplate = "ZendeLin.AlfaWizardDefTemplate,ZendeLin"; break;
				case "AlfaStyle": designTemplate = "ZendeLin.AlfaStyleTemplate,ZendeLin"; break;
				case "AlfaBModule": designTemplate = "ZendeLin.AlfaBModuleTemplate,ZendeLin"; break;
				case "AlfaSolutionManagerDef": designTemplate = "ZendeLin.AlfaSolutionManagerTemplate,ZendeLin"; break;
                case "AlfaMethod": designTemplate = "ZendeLin.AlfaMethodTemplate,ZendeLin"; break;
                case "AlfaAppDef": designTemplate = "ZendeLin.AlfaApplicationTemplate,ZendeLin"; break;
                case "AlfaExplorerDef": designTemplate = "ZendeLin.AlfaExplorerTemplate,ZendeLin"; break;
                case "AlfaExplNodeDef": designTemplate = "ZendeLin.AlfaExplNodeTemplate,ZendeLin"; break;
                case "AlfaNavigatorDef": designTemplate = "ZendeLin.AlfaNavigatorTemplate,ZendeLin"; break;
                case "AlfaNavigatorNodeDef": designTemplate = "ZendeLin.AlfaNavigatorNodeTemplate,ZendeLin"; break;
                case "AlfaPresentationDef": designTemplate = "ZendeLin.AlfaPresentationTemplate,ZendeLin"; break;
                case "AlfaPresentationItemDef": designTemplate = "ZendeLin.AlfaPresentationItemTemplate,ZendeLin"; break;
                case "AlfaClassSettings": designTemplate = "ZendeLin.AlfaClassSettings,ZendeLin"; break;
                case "AlfaControlDef": designTemplate = "ZendeLin.AlfaViewControlTemplate,ZendeLin"; break;
				case "AlfaButton": designTemplate = "ZendeLin.AlfaButtonTemplate,ZendeLin"; break;
                case "AlfaDiagramDescription": designTemplate = "AlfaModelDesign.AlfaDiagramDefTemplate,AlfaModelDesign"; break;
                case "AlfaNodeDescription": designTemplate = "AlfaModelDesign.AlfaDiagramDefNodeTemplate,AlfaModelDesign"; break;
                case "AlfaConnectionDescription": designTemplate = "AlfaModelDesign.AlfaDiagramDefConnectionTemplate,AlfaModelDesign"; break;
                case "AlfaButtonDescription": designTemplate = "AlfaModelDesign.AlfaDiagramDefButtonTemplate,AlfaModelDesign"; break;
                case "AlfaToolboxItemDescription": designTemplate = "AlfaModelDesign.AlfaDiagramDefToolboxItemTemplate,AlfaModelDesign"; break;
                case "AlfaQueryDescription": designTemplate = "AlfaModelDesign.AlfaDiagramDefQueryTemplate,AlfaModelDesign"; break;
                case "AlfaDiagramGroup": designTemplate = "ZendeLin.AlfaDiagramGroupTemplate,ZendeLin"; break;
                case "AlfaObjectViewDef": designTemplate = "ZendeLin.AlfaObjectViewDefTemplate,ZendeLin"; break;
                case "AlfaDiagram": designTemplate = "ZendeLin.AlfaDesignUserItemToolDiagramTemplate,ZendeLin"; break;
                case "AlfaGuiScheme": designTemplate = "ZendeLin.AlfaGuiSchemeTemplate,ZendeLin"; break;
                case "ADIF_ExportScheme": designTemplate = "ZendeLin.ADIF_ExportSchemeTemplate,ZendeLin"; break;
                case "ADIF_ImportScheme": designTemplate = "ZendeLin.ADIF_ImportSchemeTemplate,ZendeLin"; break;
                case "AlfaBFunction": designTemplate = "ZendeLin.AlfaBFunctionTemplate,ZendeLin"; break;
                case "AEMF_AdifExportEventTemplate": designTemplate = "ZendeLin.AEMF_AdifExportEventDesignTemplate,ZendeLin"; break;
                case "AEMF_AdifImportEventTemplate": designTemplate = "ZendeLin.AEMF_AdifImportEventDesignTemplate,ZendeLin"; break;
                case "AEMF_WorkflowEventTemplate": designTemplate = "ZendeLin.AEMF_WorkflowEventDesignTemplate,ZendeLin"; break;
            }
            if( designTemplate == "" )
            {
				// tracer is optional; without one, a type with no template just yields no changes
				// and nothing is logged.
				tracer?.WriteLogError( "DesignTemplate: " + objInfo.ObjectType.Name + " template not defined" );
				return res;
			}

			// Members are described from the right object only; values from both sides are read
			// later through the getter each member names.
			AlfaObjDescriptor desc = new AlfaObjDescriptor( new DummyPropGrid( ms ), objInfo.RightObject, "", designTemplate );
            for (int i = 0; i < desc.Members.Count; i++)
            {
                AlfaMemberDescriptor memdesc = (AlfaMemberDescriptor) desc.Members[ i ];
				AlfaDMemberAttribute atr = memdesc.MemberAttribute;
				// editable shown attribute
				if( memdesc.IsReadOnly )
					continue;
								
				// Only attributes that are shown in the expand view and editable there are
				// compared.
				if( !atr.ShowInExpand || atr.EditInExpand == ExpandEditModes.ReadOnly )
					continue;

				// For a design-light object that is not public, members marked PublicOnly are
				// skipped, except members whose own template is the TechInfo template, so
				// tech-info data is still compared.
				bool isSpecialObWithTechDi = objInfo.RightObject is IAlfaDesignLightInfo &&
											 ( objInfo.RightObject as IAlfaDesignLightInfo ).Accessibility != AlfaAccessibility.Public &&
											 atr.DesignTemplate != "PrideRen.IxviDexInfoTemplate,PrideRen";  // This is TechInfo object

				if( atr.EditInExpand == ExpandEditModes.PublicOnly && isSpecialObWithTechDi )
					continue;

                if( ( memdesc as AlfaObjPropDescriptor ).Visible && ( memdesc as AlfaObjPropDescriptor ).IsEnabled )
				{
					// atr.Getter names a property on objInfo.ObjectType; if reflection finds no
					// such property, the attribute is skipped.
					PropertyInfo pi = objInfo.ObjectType.GetProperty( atr.Getter );
					if( pi == null )
						continue;

					// new changes atrribute
					AlfaMMAttributeChangesInfo attrChanges = new AlfaMMAttributeChangesInfo();
					attrChanges.Name = atr.DisplayName;
					attrChanges.Getter = pi.GetGetMethod();
					attrChanges.Setter = pi.GetSetMethod();
					attrChanges.AttrType = pi.PropertyType;

					// get values both for definitions
					attrChanges.GetValues( objInfo );

					// With bCopyValue true, a difference is recorded only when CopyValue reports
					// success, and the record's State becomes Different; with it false, every
					// difference is listed and neither object is written.
					if( !attrChanges.AreValuesEqual( ms ) )
					{
						if( bCopyValue )
						{
							if( attrChanges.CopyValue( objInfo ) )
							{
								res.Add( attrChanges );
								objInfo.State = AlfaMMObjectChangesInfo.States.Different;
							}
						}
						else
							res.Add( attrChanges );
					}
				}
			}

			return res;
		}
	}
}
