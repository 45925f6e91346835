using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Collections;

using QuanoLix;
using TorlafenCore;
using TorlafenCore.ClassModelDefs;
using PrideRen;

namespace ZendeLin
{
	// ---------------------------------------------------------
	// ------------------- TorlafenMMDesignManager -----------------
	// ---------------------------------------------------------
	// Utility class for design time activities for one information system
	// It can update information system basic informations from its parent system
	// It can remove defined by one or more tags of all definitions
	public partial class TorlafenMMDesignManager
	{
		// -----------------------------------------------------------
		// ------------------------ Content ACTIONS ------------------

		// Rescane ModelSource get all existing tags in one array
		public static TorlafenDataSet RescanTags( TorlafenModelSource ms, TorlafenStrArray tags )
		{
			TorlafenDataSet ds = new TorlafenDataSet();
			ds.Info = new TorlafenDataSetInfo();
			ds.AddColumn( "Name", TorlafenValueType.String );
			ds.AddColumn( "Tags", TorlafenValueType.StringArray );

			ds.Info.CreateColInfo( "Name", ds.GetColIndex( "Name" ) );
			ds.Info.CreateColInfo( "Tags", ds.GetColIndex( "Tags" ) );

			// Each overload call appends one row per tagged definition of that kind; the order of
			// calls only decides row order in the returned set, not the final tag list.
			RescanTags( ms.Classes, ds );
			RescanTags( ms.EnumManager.Enums, ds );
			RescanTags( ms.MultiCultureManager.ApiCultures, ds );

			TorlafenNameObjectCollection containers = ms.ViewManager.GetAllContainers();
			for( int i = 0; i < containers.Count; i++ )
			{
				// Every view container is treated as a plain list of definitions, one call per
				// container.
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

			// Adif schemes are read straight from the database rather than from the model source,
			// so the result reflects their stored state.
			RescanTags( ADIF_SchemeManager.ReadFromDatabase( ms.Context ), ds );
			RescanTags( ms.DiagramManager.CustomItems, ds );
			RescanTags( ms.DiagramManager.DiagramDefs, ds );

			// Each row holds one definition's tag array; flattening the column yields every tag,
			// repeated once per definition that carries it, so duplicates are removed before
			// sorting.
			tags.Set( ds.GetColumnStrArray( "Tags" ) );
			tags.RemoveDuplications();
			tags.Sort();

			return ds;
		}

		// Find and Remove ModelSource definition in memory whose Tags has and in tags content
		public void RemoveByTags( TorlafenModelSource srcMS, TorlafenStrArray tags, bool bSystem )
		{
			// --------- Classes;
			TorlafenStrArray classNames = ms.GetAllClassNames();
			classNames.Sort();
			for( int i = 0; i < classNames.Count; i++ )
			{
				TorlafenClass cl = ms.FindClassByName( classNames[ i ] );

				if( cl == null )
					continue;
				if( !cl.IsPublic && !bSystem )
					continue;

				if( cl.TechInfo.Tags.Count > 0 )
				{
					// Difference keeps only the tags not listed in tags; a class with tags {A, B}
					// and tags {A} keeps {B} and survives.
					cl.TechInfo.Tags = cl.TechInfo.Tags.Difference( tags );

					// A class is deleted only once it loses its last tag and the source model, if
					// given, does not define a class of the same name. With no source model every
					// emptied class goes.
					if( cl.TechInfo.Tags.Count == 0 )
					{
						if( srcMS == null || !srcMS.Classes.Contains( cl.Name ) )
						{
							mmm.DeleteClass( cl.Name );
							// The class is gone, so its properties are not visited.
							continue;
						}
					}
				}

				// delete class properties
				TorlafenStrArray propNames = new TorlafenStrArray();
				for( int j = 0; j < cl.GlobalProperties.Count; j++ )
				{
					TorlafenProperty pp = cl.GlobalProperties[ j ];

					if( !pp.IsPublic && !bSystem )
						continue;

					// Untagged properties are never removed by this method, whatever tags holds.
					if( pp.TechInfo.Tags.Count == 0 )
						continue;

					pp.TechInfo.Tags = pp.TechInfo.Tags.Difference( tags );
					
					if( pp.TechInfo.Tags.Count == 0 )
					{
						// A property survives if the source model still has it on a class of the
						// same name.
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
				TorlafenEnum en = ms.EnumManager.Enums[ i ];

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
				TorlafenApiCulture cult = ms.MultiCultureManager.ApiCultures[ i ];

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

			// Classes, enums and cultures are all stored by this single save, so it must follow
			// all three blocks and precede the view and report steps.
			mmm.SaveIntoDatabase();

			// --------- Views, Workflow, Forms, --------------
			bool bChanged = false;
			TorlafenViewManager vm = ms.ViewManager;
			TorlafenNameObjectCollection categories = vm.GetAllContainers();
			// Each container is one list of view model definitions; a change in any of them
			// triggers a single save at the end.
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
			// From here on no source model is consulted; a workflow, publication or scheme whose
			// last tag is removed is deleted even if srcMS holds it.
			for( int i = ms.WorkflowManager.DesignTimeTemplates.Count - 1; i >= 0; i-- )
			{
				TorlafenWorkflowTemplate wft = ms.WorkflowManager.DesignTimeTemplates[ i ];
				if( wft.TechInfo.Tags.Count > 0 && ( wft.IsPublic || bSystem ) )
				{
					// The count before Difference tells a partial tag removal apart from no
					// change, so untouched templates are not marked or saved.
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
				TorlafenPublicationDef pd = ms.PublicationManager.Publications[ i ];
				if( pd.TechInfo.Tags.Count > 0 && ( pd.Accessibility == TorlafenAccessibility.Public || bSystem ) )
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
			// Schemes are saved or deleted one by one as they change, unlike the other kinds which
			// are saved once per manager.
			for( int i = schemes.Count - 1; i >= 0; i-- )
			{
				ADIF_Scheme sch = schemes[ i ];
				if( sch.TechInfo.Tags.Count > 0 && ( sch.Accessibility == TorlafenAccessibility.Public || bSystem ) )
				{
					int iCount = sch.TechInfo.Tags.Count;
					sch.TechInfo.Tags = sch.TechInfo.Tags.Difference( tags );
					if( sch.TechInfo.Tags.Count == 0 )
					{
						// The entry is dropped from the local array as well as deleted from
						// storage, so the array matches what was stored.
						schemes.RemoveAt( i );
						ADIF_SchemeManager.DeleteScheme( ms, sch.Reference );
					}
					else if( iCount != sch.TechInfo.Tags.Count )
						ADIF_SchemeManager.SaveIntoDatabase( ms, sch, true );
				}
			}
		}

		/// <summary>
		/// Removes from one view container every definition whose tags become empty, and marks as
		/// changed those that lost only some tags. Returns true if anything was removed or changed.
		/// Items that do not carry tech info are skipped.
		/// </summary>
		private bool RemoveByTagsFromViewModel( TorlafenViewManager vm, IList array, TorlafenStrArray tags, bool bSystem )
		{
			bool bChanged = false;
			// Walked from the end because items are removed from the list in place.
			for( int i = array.Count - 1; i >= 0; i-- )
			{
				TorlafenObjectDef ob = (TorlafenObjectDef) array[ i ];

				if( ob is IIxviDexInfo )
				{
					IxviDexInfo di = ( (IIxviDexInfo) ob ).TechInfo;

					if( di.Tags.Count > 0 && ( ob.IsPublic || bSystem ) )
					{
						int iCount = di.Tags.Count;
						di.Tags = di.Tags.Difference( tags );
						if( di.Tags.Count == 0 )
						{
							// The item is taken out of the container list and also handed to the
							// view manager, so both stay in step.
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
		/// Applies the tag removal to data workbenches and then to report groups. Returns true if
		/// either list was changed.
		/// </summary>
		private bool RemoveByTagsFromDataWorkbenches( TorlafenCore.DataWorkbench.DataWorkbenchManager dwMan, TorlafenStrArray tags, bool bSystem )
		{
			bool bChanged = false;
			for( int i = dwMan.DataWorkbenches.Count - 1; i >= 0; i-- )
			{
				TorlafenCore.DataWorkbench.DataWorkbenchDef dd = dwMan.DataWorkbenches[ i ];
				if( dd.TechInfo.Tags.Count > 0 && ( TorlafenDesignLightInfoUtiliies.IsPublic( dd ) || bSystem ) )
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
				TorlafenCore.DataWorkbench.DataWorkbenchReportGroupDef dd = dwMan.ReportGroups[ i ];
				if( dd.TechInfo.Tags.Count > 0 && ( TorlafenDesignLightInfoUtiliies.IsPublic( dd ) || bSystem ) )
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
		/// Applies the tag removal to reports first and then to report folders. Returns true if any
		/// report or folder was removed or changed.
		/// </summary>
		private bool RemoveByTagsFromReports( TorlafenReportManager repMan, TorlafenStrArray tags, bool bSystem )
		{
			bool bChanged = false;
			// ------ reports
			for( int i = repMan.Reports.Count - 1; i >= 0; i-- )
			{
				TorlafenReport rp = repMan.Reports[ i ];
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
			TorlafenReportFolderArray folders = new TorlafenReportFolderArray();
			for( int i = repMan.ReportFolders.Count - 1; i >= 0; i-- )
			{
				TorlafenReportFolder fd = repMan.ReportFolders[ i ];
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

			for( int i = 0; i < folders.Count; i++ )
			{
				// A folder already listed as removed is skipped; deleting an earlier folder may
				// already have taken it.
				if( repMan.RemovedObjects.Contains( folders[ i ].Reference ) )
					continue;
				repMan.RemoveFolder( folders[ i ] );
			}

			return bChanged;
		}
		
		/// <summary>
		/// Applies the tag removal to diagram definitions and then to the diagrams of every group.
		/// Returns true if anything was removed or changed.
		/// </summary>
		private bool RemoveByTagsFromDiagrams( TorlafenDiagramManager dM, TorlafenStrArray tags, bool bSystem )
		{
			bool bChanged = false;
			// ------ diagram defs
			for( int i = dM.DiagramDefs.Count - 1; i >= 0; i-- )
			{
				TorlafenDiagramDescription dd = dM.DiagramDefs[ i ];
				if( dd.TechInfo.Tags.Count > 0 && ( TorlafenDesignLightInfoUtiliies.IsPublic( dd ) || bSystem ) )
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
				TorlafenDiagramGroup gr = dM.Groups[ j ];
				// Diagrams are removed through the manager while their group's list is walked from
				// the end, so earlier indexes stay valid.
				for( int i = gr.Diagrams.Count - 1; i >= 0; i-- )
				{
					TorlafenDiagram dd = gr.Diagrams[ i ];
					if( dd.TechInfo.Tags.Count > 0 && ( TorlafenDesignLightInfoUtiliies.IsPublic( dd ) || bSystem ) )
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
		public static void RemoveNotRequiredContentFromStandard( TorlafenMetaModel mm )
		{
			foreach( TorlafenViewScheme cat in mm.ModelSource.ViewManager.ViewSchemes )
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
		private TorlafenMMAttributeChangesInfoArray CompareMMObjectAttributes( TorlafenMMObjectChangesInfo objInfo, bool bCopyValue )
		{
			return CompareMMObjectAttributes( this.ms, objInfo, bCopyValue, this.tracer );
		}

        // For mediatype web update: call with bCopyValue == false
        public static TorlafenMMAttributeChangesInfoArray CompareMMObjectAttributes(TorlafenModelSource ms, TorlafenMMObjectChangesInfo objInfo, bool bCopyValue, TorlafenMMUpdateTracer tracer = null)
        {
			TorlafenMMAttributeChangesInfoArray res = new TorlafenMMAttributeChangesInfoArray();

			if( objInfo.LeftObject == null || objInfo.RightObject == null )
				return res;

			// Find inner init attributes for known definitions
			string designTemplate = "";
			// The switch is keyed on the simple type name, so a type with no case here gets no
			// comparison and only a log line.
			switch( objInfo.ObjectType.Name )
			{
				case "IxviDexInfo": designTemplate = "PrideRen.IxviDexInfoTemplate,PrideRen"; break;
				case "TorlafenClass": designTemplate = "ZendeLin.TorlafenClassTemplate,ZendeLin"; break;
                case "TorlafenClassKey": designTemplate = "ZendeLin.TorlafenClassKeyTemplate,ZendeLin"; break;
                case "TorlafenProperty": designTemplate = "ZendeLin.TorlafenPropertyTemplate,ZendeLin"; break;
				case "TorlafenEnum": designTemplate = "ZendeLin.TorlafenEnumTemplate,ZendeLin"; break;
				case "TorlafenViewDef": designTemplate = "ZendeLin.TorlafenViewTemplate,ZendeLin"; break;
				case "TorlafenXmlObject": designTemplate = "ZendeLin.TorlafenXmlObjectTemplate,ZendeLin"; break;
				case "TorlafenTextTemplate": designTemplate = "ZendeLin.TorlafenTextTemplateTemplate,ZendeLin"; break;
				case "TorlafenLocaleTextTemplate": designTemplate = "ZendeLin.TorlafenLocaleTextTemplateTemplate,ZendeLin"; break;
				case "TorlafenStateMonitorDef": designTemplate = "ZendeLin.TorlafenStateMonitorTemplate,ZendeLin"; break;
				case "TorlafenStateMonitorItemDef": designTemplate = "ZendeLin.TorlafenStateMonitorItemTemplate,ZendeLin"; break;
				case "TorlafenIconGroupDef": designTemplate = "ZendeLin.TorlafenIconGroupDefTemplate,ZendeLin"; break;
				case "TorlafenIconDef": designTemplate = "ZendeLin.TorlafenIconDefTemplate,ZendeLin"; break;
				case "TorlafenWizardDef": designTemplate = "ZendeLin.TorlafenWizardDefTemplate,ZendeLin"; break;
				case "TorlafenStyle": designTemplate = "ZendeLin.TorlafenStyleTemplate,ZendeLin"; break;
				case "TorlafenBModule": designTemplate = "ZendeLin.TorlafenBModuleTemplate,ZendeLin"; break;
				case "TorlafenSolutionManagerDef": designTemplate = "ZendeLin.TorlafenSolutionManagerTemplate,ZendeLin"; break;
                case "TorlafenMethod": designTemplate = "ZendeLin.TorlafenMethodTemplate,ZendeLin"; break;
                case "TorlafenAppDef": designTemplate = "ZendeLin.TorlafenApplicationTemplate,ZendeLin"; break;
                case "TorlafenExplorerDef": designTemplate = "ZendeLin.TorlafenExplorerTemplate,ZendeLin"; break;
                case "TorlafenExplNodeDef": designTemplate = "ZendeLin.TorlafenExplNodeTemplate,ZendeLin"; break;
                case "TorlafenNavigatorDef": designTemplate = "ZendeLin.TorlafenNavigatorTemplate,ZendeLin"; break;
                case "TorlafenNavigatorNodeDef": designTemplate = "ZendeLin.TorlafenNavigatorNodeTemplate,ZendeLin"; break;
                case "TorlafenPresentationDef": designTemplate = "ZendeLin.TorlafenPresentationTemplate,ZendeLin"; break;
                case "TorlafenPresentationItemDef": designTemplate = "ZendeLin.TorlafenPresentationItemTemplate,ZendeLin"; break;
                case "TorlafenClassSettings": designTemplate = "ZendeLin.TorlafenClassSettings,ZendeLin"; break;
                case "TorlafenControlDef": designTemplate = "ZendeLin.TorlafenViewControlTemplate,ZendeLin"; break;
				case "TorlafenButton": designTemplate = "ZendeLin.TorlafenButtonTemplate,ZendeLin"; break;
                case "TorlafenDiagramDescription": designTemplate = "TorlafenModelDesign.TorlafenDiagramDefTemplate,TorlafenModelDesign"; break;
                case "TorlafenNodeDescription": designTemplate = "TorlafenModelDesign.TorlafenDiagramDefNodeTemplate,TorlafenModelDesign"; break;
                case "TorlafenConnectionDescription": designTemplate = "TorlafenModelDesign.TorlafenDiagramDefConnectionTemplate,TorlafenModelDesign"; break;
                case "TorlafenButtonDescription": designTemplate = "TorlafenModelDesign.TorlafenDiagramDefButtonTemplate,TorlafenModelDesign"; break;
                case "TorlafenToolboxItemDescription": designTemplate = "TorlafenModelDesign.TorlafenDiagramDefToolboxItemTemplate,TorlafenModelDesign"; break;
                case "TorlafenQueryDescription": designTemplate = "TorlafenModelDesign.TorlafenDiagramDefQueryTemplate,TorlafenModelDesign"; break;
                case "TorlafenDiagramGroup": designTemplate = "ZendeLin.TorlafenDiagramGroupTemplate,ZendeLin"; break;
                case "TorlafenObjectViewDef": designTemplate = "ZendeLin.TorlafenObjectViewDefTemplate,ZendeLin"; break;
                case "TorlafenDiagram": designTemplate = "ZendeLin.TorlafenDesignUserItemToolDiagramTemplate,ZendeLin"; break;
                case "TorlafenGuiScheme": designTemplate = "ZendeLin.TorlafenGuiSchemeTemplate,ZendeLin"; break;
                case "ADIF_ExportScheme": designTemplate = "ZendeLin.ADIF_ExportSchemeTemplate,ZendeLin"; break;
                case "ADIF_ImportScheme": designTemplate = "ZendeLin.ADIF_ImportSchemeTemplate,ZendeLin"; break;
                case "TorlafenBFunction": designTemplate = "ZendeLin.TorlafenBFunctionTemplate,ZendeLin"; break;
                case "AEMF_AdifExportEventTemplate": designTemplate = "ZendeLin.AEMF_AdifExportEventDesignTemplate,ZendeLin"; break;
                case "AEMF_AdifImportEventTemplate": designTemplate = "ZendeLin.AEMF_AdifImportEventDesignTemplate,ZendeLin"; break;
                case "AEMF_WorkflowEventTemplate": designTemplate = "ZendeLin.AEMF_WorkflowEventDesignTemplate,ZendeLin"; break;
            }
            if( designTemplate == "" )
            {
				tracer?.WriteLogError( "DesignTemplate: " + objInfo.ObjectType.Name + " template not defined" );
				return res;
			}

			// Members are described from the right object; the left one is only read by GetValues.
			TorlafenObjDescriptor desc = new TorlafenObjDescriptor( new DummyPropGrid( ms ), objInfo.RightObject, "", designTemplate );
            for (int i = 0; i < desc.Members.Count; i++)
            {
                TorlafenMemberDescriptor memdesc = (TorlafenMemberDescriptor) desc.Members[ i ];
				TorlafenDMemberAttribute atr = memdesc.MemberAttribute;
				// editable shown attribute
				if( memdesc.IsReadOnly )
					continue;
								
				if( !atr.ShowInExpand || atr.EditInExpand == ExpandEditModes.None )
					continue;

				// True for a right object that has an accessibility other than Public, when the
				// member is not the tech info one.
				bool isSpecialObWithTechDi = objInfo.RightObject is ITorlafenDesignLightInfo &&
											 ( objInfo.RightObject as ITorlafenDesignLightInfo ).Accessibility != TorlafenAccessibility.Public &&
											 atr.DesignTemplate != "ZendeLin.IxviDexInfoTemplate,ZendeLin";  // This is TechInfo object

				// Such members are editable only on public objects, so they are left out for this
				// object.
				if( atr.EditInExpand == ExpandEditModes.OnlyPublicObjects && isSpecialObWithTechDi )
					continue;

                if( ( memdesc as TorlafenObjPropDescriptor ).Visible && ( memdesc as TorlafenObjPropDescriptor ).IsEnabled )
				{
					// A member whose getter names no property on the object type is skipped rather
					// than failing.
					PropertyInfo pi = objInfo.ObjectType.GetProperty( atr.Getter );
					if( pi == null )
						continue;

					// new changes atrribute
					TorlafenMMAttributeChangesInfo attrChanges = new TorlafenMMAttributeChangesInfo();
					attrChanges.Name = atr.DisplayName;
					attrChanges.Getter = pi.GetGetMethod();
					attrChanges.Setter = pi.GetSetMethod();
					attrChanges.AttrType = pi.PropertyType;

					// get values both for definitions
					attrChanges.GetValues( objInfo );

					if( !attrChanges.AreValuesEqual( ms ) )
					{
						if( bCopyValue )
						{
							// A value that could not be copied is not reported, so with bCopyValue
							// set the result lists only applied changes.
							if( attrChanges.CopyValue( objInfo ) )
							{
								res.Add( attrChanges );
								objInfo.State = TorlafenMMObjectChangesInfo.States.Different;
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
