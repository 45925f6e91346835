/*
 * Edits an enum provider's parameter mappings. OnEnterView takes the provider's mapping collection
 * and asks the parent report definition to build a mapping data set for the field's custom enum
 * provider. OnGetPresentationData shows that set, and on confirm OnExitView clears the collection
 * and saves the data set's rows into it.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using static PrideRen.EditableClassViewReportDef;

namespace FenmeTo
{
	[AlfaClass( "EditorHandler" )]
	public class EditableClassViewEnumProviderParameterMappingsEditorWeb_EditorHandler : AlfaExecutable
	{
		AlfaObjDescriptor baseObj;
		AlfaMemberDescriptor currentMember;
		AlfaDataSet dsMappings;
		ICollection<EditableClassViewEnumProviderParameterMap> maps;
		EditableClassViewFieldDef parentFieldDef;
			
		[AlfaMethod( "EditorHandler", "OnEnterView" )]
		public void OnEnterView( IAlfaView aView )
		{
			try
			{
				var grid = aView.Activator as AlfaPresentationPropertyGrid;
				
				baseObj = (AlfaObjDescriptor)grid.SelectedObject;
				currentMember = grid.CurrentMember;
				
				var editValue = currentMember.GetValue( baseObj ) as EditableClassViewEnumProvider;
				
				// If the value is not a provider, maps and dsMappings stay null, and OnExitView
				// then returns without changes.
				if( editValue != null )
				{
					maps = editValue.ParametersMapping;
					parentFieldDef = editValue.ParentFieldDefDesignTime;
					dsMappings = parentFieldDef.ParentReportDefDesignTime.CreateMappingDataSetDesignTime( parentFieldDef.CustomEnumProvider );
				}
			}
			catch( Exception e )
			{
				aView.ErrorState.Set( e, AppError.Error );
			}
		}
		
		[AlfaMethod( "EditorHandler", "OnGetPresentationData" )]
		public void OnGetMappingsDataSet( AlfaPresentationDataSet anObject )
		{
			// No error handling here; the view receives null when OnEnterView built no data set.
			anObject.DataSet = dsMappings;
		}
		
		[AlfaMethod( "EditorHandler", "OnExitView" )]
		public void OnExitView( IAlfaView aView, Boolean bRes )
		{
			if( !bRes || maps == null )
				return;
			
			// Clearing happens before the empty check, so confirming with a null or empty data set
			// leaves the collection empty.
			maps.Clear();				
			
			if( AlfaDataSet.IsNullOrEmpty( dsMappings ) )
				return;
				
			parentFieldDef.ParentReportDefDesignTime.SaveMappingsDesignTime( maps, dsMappings );
		}
		
	}  // EditableClassViewEnumProviderParameterMappingsEditorWeb.EditorHandler
}  // FenmeTo
