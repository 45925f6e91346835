/*
 * Property-grid descriptor for a guide view link definition. It builds pick lists for the link
 * type, object name, object class, stereotype and workflow template members, and it shows only the
 * members that fit the chosen link type. Each list is rebuilt on every request from data read
 * through members of ms; the report names come from a dataset for ALFA_REPORT. ChangeMember clears
 * a dependent value before applying an edit: the object name when the destination changes, and the
 * stereotype when the class changes. It then recomputes visibility after edits to the destination,
 * link type or email flag. Visibility is also set once at construction.
 */
using System;
using System.Collections.Generic;
using System.Data;

using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using static AlfaCore.Data;
using PrideRen;

namespace ZendeLin
{
	public class GuideViewAppLinkDescriptor : AlfaObjDescriptor
	{
		public GuideViewAppLinkDescriptor( IAlfaPropertyGrid aGrid, GuideViewLinkDef aDef, AlfaObjDescriptor aParent )
			: base( aGrid, aDef, "Briritor Attribute Section", "ZendeLin.GuideViewLinkTemplate,ZendeLin", aParent )
		{
			EnableFields();
		}

		public override bool HasMemberCollection( AlfaMemberDescriptor md )
		{
			// AppLinkDestination is not among these five names, so its choices come from the base.
			if( md.Name == "ObjectName" || md.Name == "LinkTypeStr" || md.Name == "ObjectClass" || md.Name == "ObjectStereotype" || md.Name == "WfTemplateName" )
			{
				return true;
			}

			return base.HasMemberCollection( md );
		}

		public override bool IsMemberCollectionExclusive( AlfaMemberDescriptor md )
		{
			if( md.Name == "ObjectName" || md.Name == "LinkTypeStr" || md.Name == "ObjectClass" || md.Name == "ObjectStereotype" || md.Name == "WfTemplateName" )
			{
				return true;
			}

			return base.IsMemberCollectionExclusive( md );
		}

		public override StandardValuesCollection GetMemberCollection( AlfaMemberDescriptor md )
		{
			StandardValuesCollection strCol = null;
			GuideViewLinkDef linkDef = baseObject as GuideViewLinkDef;

			if( md.Name == "LinkTypeStr" )
			{
				AlfaStrArray linkTypes = new AlfaStrArray();
				linkTypes.Add( GuideViewLinkDef.Type.Application.ToString() );
				linkTypes.Add( GuideViewLinkDef.Type.CreateObject.ToString() );
				linkTypes.Add( GuideViewLinkDef.Type.StartNewWorkflow.ToString() );
				linkTypes.Add( GuideViewLinkDef.Type.External.ToString() );
				linkTypes.Add( GuideViewLinkDef.Type.Help.ToString() );
				linkTypes.Add( GuideViewLinkDef.Type.IDoc.ToString() );

				// Conjugate, OPM, TOGAF and Reference are offered only when the owner's Type is
				// "GVText". Such an owner sees 10 link types; any other owner sees 6.
				if( linkDef.Owner.Type == "GVText" )
				{
					linkTypes.Add( GuideViewLinkDef.Type.Conjugate.ToString() );
					linkTypes.Add( GuideViewLinkDef.Type.OPM.ToString() ); 
					linkTypes.Add( GuideViewLinkDef.Type.TOGAF.ToString() ); 
					linkTypes.Add( GuideViewLinkDef.Type.Reference.ToString() ); 
				}

				strCol = new StandardValuesCollection( linkTypes );
			}
			else if( md.Name == "ObjectName" )
			{
				AlfaStrArray objNames = new AlfaStrArray();
				// An empty entry comes first. It is the same value ChangeMember writes when the
				// destination changes, so a cleared name still appears in the list.
				objNames.Add("");
				
				GPAppLinkType linkType = linkDef.AppLinkDestination;

				switch( linkType )
				{
					case GPAppLinkType.BusinessFunction:

						// Only business functions and views marked Visible are listed; start
						// views, object views and workbenches are listed unfiltered. A destination
						// with no case here yields a list holding only the blank entry.
						for( int i = 0; i < ms.ViewManager.BusinessFunctions.Count; i++ )
						{
							AlfaBFunction bf = ms.ViewManager.BusinessFunctions[i];
	
							if( bf.Visibility == Visibility.Visible )
							{
								objNames.Add( bf.Name );
							}
						}

						break;

					case GPAppLinkType.GuideView:

						for( int i = 0; i < ms.ViewManager.Views.Count; i++ )
						{
							AlfaViewDef viewDef = ms.ViewManager.Views[i];

							if( viewDef.Visibility == Visibility.Visible )
							{
								objNames.Add( viewDef.Name );
							}
						}
	
						break;

					case GPAppLinkType.StartView:

						// Without a main design-time project, only the blank entry is offered.
						if( null != ms.GPManager.MainDesignTimeProject )
						{
							for( int i = 0; i < ms.GPManager.MainDesignTimeProject.StartViews.Count; i++ )
							{
								objNames.Add( ms.GPManager.MainDesignTimeProject.StartViews[i].Name );
							}
						}

						break;

					case GPAppLinkType.Report:

						AlfaSql sql = new AlfaSql( "ALFA_REPORT", "NAME", "NAME" );
						// If the dataset is null, only the blank entry remains. Otherwise each row
						// adds the string in its first column.
						AlfaDataSet dsReports = ms.GetDataSet( sql );

						if( null != dsReports )
						{
							for( int i = 0; i < dsReports.Count; i++ )
							{
								AlfaDataSetRow aRow = dsReports[i];
								objNames.Add( aRow.GetString( 0, true ) );
							}
						}

						break;

					case GPAppLinkType.ObjectView:

						for( int i = 0; i < ms.ViewManager.ObjectViews.Count; i++ )
						{
							objNames.Add( ms.ViewManager.ObjectViews[i].Name );
						}

						break;

					case GPAppLinkType.DataWorkbench:
						for( int i = 0; i < ms.DataWorkbenchManager.DataWorkbenches.Count; i++ )
						{
							objNames.Add( ms.DataWorkbenchManager.DataWorkbenches[i].Name );
						}
						break;
				}

				strCol = new StandardValuesCollection( objNames );
			}
			else if( md.Name == "ObjectClass" )
			{
				AlfaStrArray objClasses = new AlfaStrArray();
				// Offers the descendants of "Artifact", without Artifact itself, sorted by name,
				// and keeps only those whose HasTable is true.
				AlfaClass baseClass = ms.FindClassByName( "Artifact" );
				AlfaClassArray allDescendants = new AlfaClassArray();
				baseClass.GetAllChildren( allDescendants );
				allDescendants.Remove(baseClass);
				allDescendants.SortByName();

				for( int i = 0; i < allDescendants.Count; i++ )
				{
					AlfaClass aClass = allDescendants[i];

					if( aClass.HasTable )
					{
						objClasses.Add( aClass.Name );
					}
				}

				strCol = new StandardValuesCollection( objClasses );
			}
			else if( md.Name == "ObjectStereotype" )
			{
				AlfaStrArray objStereotypes = new AlfaStrArray();

				// Stereotypes depend on the current ObjectClass. If no class is found by that
				// name, the list is empty.
				AlfaClass objClass = ms.FindClassByName( linkDef.ObjectClass );

				if( null != objClass )
				{
					for( int i = 0; i < objClass.Stereotypes.Count; i++ )
					{
						AlfaStereotype stereotype = objClass.Stereotypes[i];
						objStereotypes.Add( stereotype.Name );
					}
				}
				
				strCol = new StandardValuesCollection( objStereotypes );
			}
			else if( md.Name == "WfTemplateName" )
			{
				AlfaStrArray wfCol = new AlfaStrArray();

				for( int i = 0; i < ms.WorkflowManager.DesignTimeTemplates.Count; i++ )
				{
					AlfaWorkflowTemplate wfTemplate = ms.WorkflowManager.DesignTimeTemplates[i];

					// Keeps only templates that can start for a new object, and then sorts them by
					// name.
					if( wfTemplate.CanStartForNewObject )
					{
						wfCol.Add( wfTemplate.Name );
					}
				}

				wfCol.Sort();
				strCol = new StandardValuesCollection( wfCol );
			}
			else
			{
				strCol = base.GetMemberCollection( md );
			}

			return strCol;
		}

		public override bool ChangeMember( AlfaMemberDescriptor md, object aVal )
		{
			GuideViewLinkDef linkDef = baseObject as GuideViewLinkDef;

			// These clears happen before the base change is applied and whether or not it
			// succeeds. They keep an object name or stereotype from outliving the destination or
			// class it was chosen for.
			if( md.Name == "AppLinkDestination" )
			{
				linkDef.ObjectName = "";
			}

			if( md.Name == "ObjectClass" )
			{
				linkDef.ObjectStereotype = "";
			}

			bool ret = base.ChangeMember( md, aVal );

			// Visibility is refreshed only after edits to these three members, and it is refreshed
			// even when the base change returns false.
			if( md.Name == "AppLinkDestination" || md.Name == "LinkTypeStr" || md.Name == "EmailLink" )
			{
				EnableFields();
			}

			return ret;
		}

		/// <summary>
		/// Example: for LinkType Application with destination StartView, AppLinkDestination and
		/// ObjectName are shown, but BaseRef and Arguments are hidden. For CreateObject,
		/// ObjectClass and ObjectStereotype are shown as well. Link types such as Conjugate or OPM
		/// hide every member listed here.
		/// </summary>
		private void EnableFields()
		{
			GuideViewLinkDef linkDef = baseObject as GuideViewLinkDef;

			// Application LinkType ( aplication, guide view, project )
			SetMemberVisible( "AppLinkDestination", linkDef.LinkType == GuideViewLinkDef.Type.Application || linkDef.LinkType == GuideViewLinkDef.Type.CreateObject || linkDef.LinkType == GuideViewLinkDef.Type.StartNewWorkflow );
			SetMemberVisible( "ObjectName", linkDef.LinkType == GuideViewLinkDef.Type.Application || linkDef.LinkType == GuideViewLinkDef.Type.CreateObject || linkDef.LinkType == GuideViewLinkDef.Type.StartNewWorkflow );
			SetMemberVisible( "BaseRef", linkDef.LinkType == GuideViewLinkDef.Type.Application && linkDef.AppLinkDestination != GPAppLinkType.StartView );
			SetMemberVisible( "Arguments", linkDef.LinkType == GuideViewLinkDef.Type.Application && linkDef.AppLinkDestination != GPAppLinkType.StartView );
			
			// Object Link Type
			SetMemberVisible( "ObjectClass", linkDef.LinkType == GuideViewLinkDef.Type.CreateObject );
			SetMemberVisible( "ObjectStereotype", linkDef.LinkType == GuideViewLinkDef.Type.CreateObject );
			
			// Work Item Link Type
			SetMemberVisible( "WfTemplateName", linkDef.LinkType == GuideViewLinkDef.Type.StartNewWorkflow );
			
			// Email Link Type
			SetMemberVisible( "EmailLink", linkDef.LinkType == GuideViewLinkDef.Type.External );
			// Url and Email are never shown together; EmailLink chooses between them, which is why
			// ChangeMember refreshes visibility when EmailLink changes.
			SetMemberVisible( "Url", linkDef.LinkType == GuideViewLinkDef.Type.External && !linkDef.EmailLink );
			SetMemberVisible( "Email", linkDef.LinkType == GuideViewLinkDef.Type.External && linkDef.EmailLink );
			
			// File Link Type
			SetMemberVisible( "FilePath", linkDef.LinkType == GuideViewLinkDef.Type.Help );

			// Document Link Type
			SetMemberVisible( "DocumentPath", linkDef.LinkType == GuideViewLinkDef.Type.IDoc );
		}
	}
}
