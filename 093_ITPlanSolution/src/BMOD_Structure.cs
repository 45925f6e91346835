/*
 * Shows and edits a hierarchy of business modules under either a business module or a model.
 * OnGetData queries the child modules of a base module, or the top-level modules of a base model,
 * and merges LevelID and Name into one column. It also stores the base class name and the model
 * reference in fields that the create and selector handlers read later, so it must run before
 * them. Adding a module links it to the base through Parent after a loop check, and detaching
 * removes that link.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Collections;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
    public class BMOD_Structure : ObjectRelationDataSet
    {
        /// <summary>
        /// Set by OnGetData; OnCreateInstance reads it to decide whether a new module gets a
        /// Parent.
        /// </summary>
        String baseClassName = "";
		/// <summary>
		/// For a module base this is the module's Model; for any other base it is the base itself.
		/// Creation and the selector use it.
		/// </summary>
		AlfaReference modelRef = AlfaReference.Empty;

        public BMOD_Structure()
		{
            this.bAllowClipboard = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData( AlfaPresentationDataSet anObject )
		{			
			try
			{
				((PageableDataSetBasedPO)anObject).DataSet = null;				

				//Find class
				ReadDefinition(anObject);

				// If no BusinessModule entry is found, or the class is missing from the model
				// source, the method returns with the data set still null.
				AlfaClassEntry classEntry = vx.Entries.Find("BusinessModule");
				if (classEntry == null)
					return;

				AlfaClass classDef = Cntx.ModelSource.FindClassByName( "BusinessModule" );
				if (classDef == null)
					return;

				AlfaDataSet tmpDataSet = null;
				AlfaStrArray showProps = new AlfaStrArray(classEntry.ShowProps,',');
                AlfaStrArray sortProps = new AlfaStrArray(classEntry.SortProps,',');

				// These three properties are added to both lists. LevelIDNum serves sorting only
				// and is removed from the result below.
				showProps.Adjoin( "LevelIDNum" );
				sortProps.Adjoin( "LevelIDNum" );		
				showProps.Adjoin( "LevelID" );
				sortProps.Adjoin( "LevelID" );		
				showProps.Adjoin( "Name" );
				sortProps.Adjoin( "Name" );		

				baseClassName = Cntx.GetClassName( anObject.BaseReference );
				// Any base class other than BusinessModule, not just BAModel, takes the model
				// branch.
				switch( baseClassName)
				{
					case "BusinessModule":
					{
						modelRef = Cntx.GetRefValue( anObject.BaseReference, "Model" );
						AlfaSql sql = new AlfaSql("BusinessModule", showProps.ToCommaString(), sortProps.ToCommaString());
                        sql.Where = "Parent CONTAINS '" + anObject.BaseReference + "'";
						tmpDataSet = Cntx.GetDataSet( sql );
						break;
					}
					case "BAModel":
					default:
					{
						modelRef = anObject.BaseReference;
						// Add and Detach link to or unlink from the base object through Parent, so
						// they are turned off when the base is a model.
						anObject.EnableButton( "Add", false );
						anObject.EnableButton( "Detach", false );

                        AlfaSql sql = new AlfaSql("BusinessModule", showProps.ToCommaString(), sortProps.ToCommaString());
                        // Top-level modules are those of this model with no Parent.
                        sql.Where = "(AND Model Contains " + modelRef.ToSqlString() + " Parent IS NULL)";
                        tmpDataSet = Cntx.GetDataSet(sql);
						break;
					}
				}

				tmpDataSet.RemoveColumn( "LevelIDNum");
				// LevelID and Name are merged into the Name column with a space, so "1.2" and
				// "Sales" become "1.2 Sales".
				tmpDataSet.JoinColumns("LevelID,Name","Name"," ");

				tmpDataSet.Info = new AlfaDataSetInfo();
				tmpDataSet.Info.FixedColCount = vx.NumberOfFixedColumns;
				for(int i=0;i<tmpDataSet.Columns.Count;i++)
				{
					// Each column's caption and default width come from the matching property of
					// the BusinessModule class.
					AlfaProperty prop = classDef.GetProperty( tmpDataSet.Columns[i] );
					int colWidth = AlfaDataSet.GetDataSetColDefaultWidth( prop );
					tmpDataSet.Info.CreateColInfo( Cntx.GetPropertyCaption( classDef, prop), i, colWidth );
				}
				((PageableDataSetBasedPO)anObject).DataSet = tmpDataSet;
			}	
			catch( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
            }
		}

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{				
                // Parent property can be changed only in Business Modules tree view
                if (baseClassName == "BusinessModule")
                    anInfo.Instance.PutValue("Parent", anObject.BaseReference);

				// Set necessary properties
				anInfo.Instance.PutValue( "Model", modelRef );
			}
			catch( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// refs holds every object reached from the base by following Parent repeatedly,
				// i.e. its ancestors. If A is B's parent and A is added under B, A is in refs and
				// the add is rejected.
				ArrayList refs = Cntx.GetAllObjectsRecursive( anObject.BaseReference,"Parent");                
				if ( refs.Contains(anInfo.Reference) )
				    throw new AlfaSolutionException( SolTr.Translate("Attempt to create a loop in the business node hierarchy. Please select another business node."));
	
				Cntx.AddRelation(anInfo.Reference, "Parent", anObject.BaseReference);					
			}
			catch( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}			
		}

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Only the Parent relation to the base is removed.
				Cntx.RemoveRelation(anInfo.Reference, "Parent", anObject.BaseReference);
			}
			catch( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				anInfo.SelectorInfo.Caption = "Select " + anInfo.Button.ClassName;
				// The stored model reference is passed to the selector as the :Model SQL
				// parameter.
				anInfo.SelectorInfo.SqlParams.Add(":Model", modelRef.ToSqlString());
			}
			catch( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}			
		}

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				base.OnExecuteAction(anObject,anInfo);
			}
			catch( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}

        [AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
        public void OnMoveItem(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try {
				AlfaActionDropInfo dropInfo = (AlfaActionDropInfo)anInfo.Argument;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

    }
}
