/*
 * Builds and drives a grid of the business data used by an object, and answers that grid's
 * presentation events. OnGetData calls GetDataSet for the base object and for each assigned
 * component, and stacks the results into a tree with one header row per component. GetDataSet runs
 * two queries, one through BusinessData and one through SolutionBusinessData, merges them and adds
 * the text columns CRUDP and In/Out. The copy actions run through three handlers in turn:
 * OnGetData shows or hides their buttons, OnGetSelector lists the candidate usages, and
 * OnDuplicateInstance copies the chosen usage. Each handler catches its own exceptions and records
 * them in the presentation object's ErrorState.
 */
using System;

using QuanoLix ;
using AlfaCore ;
using PrideRen ;

namespace ITPlanSolution
{
	[AlfaClass( "PresentationObjectHandler" )]
	public class COM_SOL_BusinessData : ObjectRelationDataSet
	{
		public COM_SOL_BusinessData() : base()
		{
		}

		// PresentationObjectHandler.OnGetData
		[AlfaMethod("PresentationObjectHandler","OnGetData")]
		public override void OnGetData( AlfaPresentationDataSet anObject )
		{
			// Any failure in a lookup, query or button change lands in the catch below. The grid
			// is then left without the new DataSet assignment.
			try
			{
				ReadDefinition( anObject ) ;
				// The base object's class decides which copy buttons are shown below.
				string aClassName = Cntx.GetClassName( anObject.BaseReference ) ;

				AlfaButton aBtn = null ;
				// Copy Data from Local Component
				aBtn = anObject.FindButtonByName("CopyDataFromLC") ;
				if ( aBtn != null )
				{
					// Hidden first, so the button shows only for SolutionApplication or
					// SolutionComponent and stays off for every other class.
					aBtn.Visible = false ;
					if ( aClassName.Equals("SolutionApplication") || aClassName.Equals("SolutionComponent") )
						aBtn.Visible = true ;
				}

				// Copy Data from Base Component
				bool aVisibleBase_Comp = false ;
				// Copy Data from Parent Component
				bool aVisibleParent_Comp = false ;
				// Only a SolutionLocalComponent gets the Base and Parent buttons. Base also needs
				// a non-empty Component reference, the same condition OnGetSelector checks before
				// listing base data. Example: a local component with no Component shows Parent but
				// not Base.
				if ( aClassName.Equals("SolutionLocalComponent") )
				{
					if ( !Cntx.GetRefValue( anObject.BaseReference, "Component").IsEmpty )
						aVisibleBase_Comp = true ;
					aVisibleParent_Comp = true ;
				}

				aBtn = anObject.RootButton.FindButtonByName("CopyDataFromBase") ;
				if ( aBtn != null )
				{
					aBtn.Visible = aVisibleBase_Comp ;
				}

				aBtn = anObject.RootButton.FindButtonByName("CopyDataFromParent") ;
				if ( aBtn != null )
				{
					aBtn.Visible = aVisibleParent_Comp ;
				}

				// Rows for the base object's own usages come first. Component groups are appended
				// after them.
				AlfaDataSet aDataSet = GetDataSet( anObject, anObject.BaseReference ) ;

				AlfaRefArray aRoot = Cntx.GetRefArrayValue( anObject.BaseReference, "AssignedComponents" ) ;
				if( aRoot.Count > 0 )
				{
					// The references are loaded as instances. RemoveNullInstances then drops
					// entries that did not load, so every index in the loop has an Instance.
					AlfaInstRefArray someInstances = new AlfaInstRefArray( aRoot ) ;
					Cntx.ModelSource.GetInstances( someInstances ) ;
					someInstances.RemoveNullInstances() ;
					for (int i=0 ; i < someInstances.Count; i++)
					{
						AlfaInstance anInstance = someInstances[i].Instance ;
						AlfaDataSet aSubDS = GetDataSet( anObject, anInstance.Reference ) ;
						// A component with no usages is skipped entirely and gets no header row.
						if ( !AlfaDataSet.IsNullOrEmpty(aSubDS) )
						{
							// create dataset based on first instance
							if ( aDataSet == null )
								aDataSet = aSubDS.CreateEmptyCopy(true) ;

							// add main row
							AlfaDataSetRow aDSrow = aDataSet.AddEmptyRow();
							// The header row carries the component's own reference, and its Name
							// goes into BusinessData.Name. Count-1 is the index of the row just
							// added.
							aDSrow.Reference = anInstance.Reference ;
							string aName = Cntx.GetStrValue(anInstance, "Name");
							aDataSet.PutValue( aDataSet.Count-1, "BusinessData.Name", aName ) ;

							// get instances data and add rows under main row
							aDSrow.AddRows( aSubDS.Rows );
							// IsTree is set only once a component group exists, so a grid holding
							// just the base object's rows stays flat.
							aDataSet.IsTree = true ;
						}
					}
				}

				if( aDataSet.IsTree )
				{
					// Sorting is cleared so that sorting cannot separate child rows from their
					// header row. The tree is shown through the first column with all rows
					// expanded.
					aDataSet.SetTreeColumns( aDataSet.Columns[0] ) ;
					aDataSet.SortColumns.Clear();
					aDataSet.Info.TreeLevel = 2 ;
					aDataSet.ExpandAllRows();
				}
				aDataSet.TreeInfoType = DSTreeInfoType.RowId ;
				anObject.DataSet = aDataSet ;
			}
			catch ( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}

		/// <summary>
		/// Returns one row per BusinessDataUsage whose Object is aRef. The columns are the data's
		/// shown properties plus Name and Version, then the usage's shown properties, then the flag
		/// columns. OnGetData calls it once per object it displays.
		/// </summary>
		private AlfaDataSet GetDataSet( AlfaPresentationDataSet anObject
									,AlfaReference aRef )
		{
			// Business Data Retrival
			AlfaStrArray aStrArr = new AlfaStrArray( vx.GetClassShowProps("BusinessData"), ',' ) ;
			aStrArr.Adjoin("Name");
			aStrArr.Adjoin("Version");
			aStrArr.AddPrefix("BusinessData.");

			// Taken before the usage columns are added, so it is the position of the last
			// BusinessData column. Example: show properties "Owner,Type" give
			// Owner,Type,Name,Version, count 4, index 3. CRUDP and In/Out are inserted from this
			// position, ahead of the usage columns.
			int anArtefactNameColIndex = aStrArr.Count - 1;

			// Pure BusinessDataUsage properties
			AlfaStrArray CRUDStrArr = new AlfaStrArray("Create,Read,Update,Delete,Processing,IsInput,IsOutput",',');
			AlfaStrArray BDUStrArr = new AlfaStrArray( vx.GetClassShowProps("BusinessDataUsage"), ',' ) ;
			BDUStrArr.Adjoin( CRUDStrArr );
			BDUStrArr.AddPrefix("BusinessDataUsage.");
			// BDUStrArr is reused unchanged by the second query, so both datasets end with the
			// same usage columns.
			aStrArr.Add( BDUStrArr );

			AlfaSql sql = new AlfaSql("BusinessDataUsage",aStrArr.ToCommaString(),aStrArr.ToCommaString());
			sql.Join = "INNERJOIN BusinessData ON BusinessDataUsage.Data = BusinessData.REFSTR" ;
			// Only usages attached to aRef are returned. The reference is written inside the
			// quoted literal.
			sql.Where = "BusinessDataUsage.Object = '" + aRef + "'" ;

			AlfaDataSet aDataSet = Cntx.GetDataSet( sql );
			// The rows are tagged "BD" and the second query's rows "SBD", so each row keeps its
			// source after the merge.
			aDataSet.SetRowsCategory("BD");

			// Solution Business Data Retrival
			aStrArr = new AlfaStrArray( vx.GetClassShowProps("BusinessData"), ',' ) ;
			aStrArr.Adjoin("Name");
			aStrArr.Adjoin("Version");
			aStrArr.AddPrefix("SolutionBusinessData.");
			aStrArr.Add( BDUStrArr );

			sql = new AlfaSql("BusinessDataUsage",aStrArr.ToCommaString(),aStrArr.ToCommaString());
			sql.Join = "INNERJOIN SolutionBusinessData ON BusinessDataUsage.Data = SolutionBusinessData.REFSTR" ;
			sql.Where = "BusinessDataUsage.Object = '" + aRef + "'" ;

			AlfaDataSet aSolutionDataSet = Cntx.GetDataSet( sql ) ;
			// Only Name and Version are renamed to line up with the first dataset. Other
			// shown-property columns keep their SolutionBusinessData prefix.
			aSolutionDataSet.RenameColumn("SolutionBusinessData.Name", "BusinessData.Name");
			aSolutionDataSet.RenameColumn("SolutionBusinessData.Version", "BusinessData.Version");
			aSolutionDataSet.SetRowsCategory("SBD");

			// Combine Business Data & Solution Business Data Entities
			aDataSet.AddDataSet( aSolutionDataSet, false ) ;
			// Version is joined into BusinessData.Name with the " v." separator, so one column
			// shows both parts.
			aDataSet.JoinColumns("BusinessData.Name,BusinessData.Version", "BusinessData.Name", " v." );

			aDataSet.InsertColumn(anArtefactNameColIndex, "CRUDP", AlfaValueType.String, true);
			aDataSet.InsertColumn( anArtefactNameColIndex+1, "In/Out", AlfaValueType.String, true);

			// Convert CRUDP booleans to string fields
			for ( int i=0 ; i < aDataSet.Count ; i++ )
			{
				// The letters follow a fixed C,R,U,D,P order. Example: a row with only Read and
				// Update set gets "RU", and a row with no flag set gets an empty string.
				string aCRUDP = "" ;
				if ( aDataSet.GetBool(i, "BusinessDataUsage.Create") )
					aCRUDP += "C" ;
				if ( aDataSet.GetBool(i, "BusinessDataUsage.Read") )
					aCRUDP += "R" ;
				if ( aDataSet.GetBool(i, "BusinessDataUsage.Update") )
					aCRUDP += "U" ;
				if ( aDataSet.GetBool(i, "BusinessDataUsage.Delete") )
					aCRUDP += "D" ;
				if ( aDataSet.GetBool(i, "BusinessDataUsage.Processing") )
					aCRUDP += "P" ;
				aDataSet.PutValue(i, "CRUDP", aCRUDP);

				// The string is reused for direction: both flags give "In/Out", output alone gives
				// "Out", and neither gives "".
				aCRUDP = "" ;
				if ( aDataSet.GetBool(i, "BusinessDataUsage.IsInput") )
					aCRUDP += "In" ;
				if ( aDataSet.GetBool(i, "BusinessDataUsage.IsOutput") )
				{
					if ( aCRUDP != "" )
						aCRUDP += "/" ;
					aCRUDP += "Out" ;
				}
				aDataSet.PutValue(i, "In/Out", aCRUDP);
			}

        	// Column info is rebuilt from scratch here. The number of fixed columns is taken from
        	// vx.NumberOfFixedColumns.
        	aDataSet.Info = new AlfaDataSetInfo { FixedColCount = vx.NumberOfFixedColumns} ;

			for ( int i=0 ; i < aDataSet.Columns.Count; i++)
			{
				// The two derived columns get a translated caption and width 10.
				if ( aDataSet.Columns[i].Equals("CRUDP"))
				{
					aDataSet.Info.CreateColInfo(SolTr.Translate("CRUDP"), i, 10 ) ;
				}
				else if ( aDataSet.Columns[i].Equals("In/Out") )
				{
					aDataSet.Info.CreateColInfo(SolTr.Translate("In/Out"), i, 10 ) ;
				}
				else
				{
					// Only names of the form "Class.Property" get a caption from the class
					// property. Flag columns such as "BusinessDataUsage.Read" are skipped, and so
					// is any name that does not split into exactly two parts.
					aStrArr = new AlfaStrArray( aDataSet.Columns[i], '.' ) ;
					if ( aStrArr.Count == 2 && !CRUDStrArr.Contains(aStrArr[1]) )
					{
						AlfaClass aClass = Cntx.FindClassByName(aStrArr[0]) ;
						AlfaProperty aProp = aClass.GetProperty(aStrArr[1]) ;
						// The width comes from the property definition.
						int aWidth     = AlfaDataSet.GetDataSetColDefaultWidth(aProp) ;
						aDataSet.Info.CreateColInfo( Cntx.GetPropertyCaption(aClass, aProp, true),i, aWidth );
					}
				}
			}
			return aDataSet ;
		}

		// PresentationObjectHandler.OnDuplicateInstance
		[AlfaMethod("PresentationObjectHandler","OnDuplicateInstance")]
		public override void OnDuplicateInstance( AlfaPresentationObject anObject ,
											  AlfaActionInfo anInfo		,
											  AlfaReference aSrcRef 	)
		{
			try
			{
				// The action name decides how the new instance in anInfo is filled.
				switch ( anInfo.Name )
				{
					case "AddBusinessData" :
					{
						// This check runs before any field is set, so if it throws the new usage
						// stays empty.
						BusinessObjectManager.CheckExistingDataUsage( Cntx ,anObject.BaseReference  ,aSrcRef) ;

						anInfo.Instance.PutValue( "Object", anObject.BaseReference );
						anInfo.Instance.PutValue( "Data", aSrcRef );
						break ;
					}
					case "CreateNewBusinessData" :
						// The source data serves as a template and is copied into the new data at
						// anInfo.Reference. The new data gets Type set to the source and takes the
						// base object's Project. A separate usage then links it to the base
						// object.
						AlfaReference aProject1 = Cntx.GetRefValue(anObject.BaseReference, "Project");
						BusinessObjectManager.CopyBusinessData( Cntx, aSrcRef, anInfo.Reference );
						anInfo.Instance.PutValue( "Type", aSrcRef );
						anInfo.Instance.PutValue( "Project", aProject1 );

						AlfaInstance aBusinessDataUsage = Cntx.CreateInstance("BusinessDataUsage");
						aBusinessDataUsage.PutValue( "Data", anInfo.Reference );
						aBusinessDataUsage.PutValue( "Object", anObject.BaseReference ) ;
						break ;

					case "CreateNewVersion" :
						AlfaReference prj = Cntx.GetRefValue(anObject.BaseReference, "Project");
						// Here aSrcRef is a usage, and its Data points to the business data being
						// versioned.
						AlfaReference sourceref = Cntx.GetRefValue(aSrcRef, "Data");
						// The stereotype is read before CopyBusinessData and applied after it, so
						// the new instance keeps the stereotype it had before the copy.
						string aStereo = Cntx.GetStrValue(anInfo.Instance, "Stereotype");
						BusinessObjectManager.CopyBusinessData( Cntx, sourceref, anInfo.Reference );
						anInfo.Instance.SetStereotypeAndID( aStereo );
						anInfo.Instance.PutValue( "Project", prj );

						AlfaInstance aBusinessDataUsa = Cntx.CreateInstance("BusinessDataUsage");
						aBusinessDataUsa.PutValue( "Data", anInfo.Reference );
						aBusinessDataUsa.PutValue( "Object", anObject.BaseReference ) ;
						break ;

					case "CopyDataFromLC" :
					case "CopyDataFromBase" :
					case "CopyDataFromParent" :
					{
						// The three copy actions share one path: aSrcRef is the usage picked in
						// OnGetSelector. If it cannot be loaded, nothing is set.
						AlfaInstance aSrcInst = Cntx.GetInstance( aSrcRef );
						if ( aSrcInst != null )
						{
							// Object is set first and is not in the copied field list, so the copy
							// keeps the new owner.
							anInfo.Instance.PutValue( "Object", anObject.BaseReference ) ;
							Cntx.ModelSource.CopyInstance(aSrcInst, anInfo.Instance,
								"Data,Create,Read,Update,Delete,Processing,IsInput,IsOutput,Description");
						}
					}	break ;
				}
			}
			catch ( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}

		// PresentationObjectHandler.OnDeleteInstance
		[AlfaMethod("PresentationObjectHandler","OnDeleteInstance")]
		public override void OnDeleteInstance( AlfaPresentationObject anObject ,
											   AlfaActionInfo anInfo )
		{
			try
			{
				if ( anInfo.Name == "DeleteBusinessData" )
				{
					AlfaReference aDataRef = Cntx.GetRefValue( anInfo.Reference , "Data" );
					// The data is deleted only when the count is one or less. Data that other
					// objects also use raises the translated message instead.
					if ( BusinessObjectManager.GetBusinessDataRefCount( Cntx ,aDataRef ) > 1 )
					{
										throw new AlfaSolutionException(SolTr.Translate(
										"This data is being used by other objects and therefore cannot be deleted."));
					}

					Cntx.DeleteInstance( aDataRef );
				}
			}
			catch ( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}

		// PresentationObjectHandler.OnDetachInstance
		[AlfaMethod("PresentationObjectHandler","OnDetachInstance")]
		public override void OnDetachInstance( AlfaPresentationObject anObject ,
											   AlfaActionInfo anInfo )
		{
			try
			{
				// Only the instance at anInfo.Reference is deleted, with no reference count check,
				// unlike OnDeleteInstance.
				Cntx.DeleteInstance( anInfo.Reference );
			}
			catch ( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}

		// PresentationObjectHandler.OnBeforeNavigate
		[AlfaMethod( "PresentationObjectHandler", "OnBeforeNavigate" )]
		public void OnBeforeNavigate( AlfaPresentationDataSet anObject ,
							 AlfaActionInfo anInfo )
		{
			try
			{
				if ( anInfo.Name == "NavigateToBusinessData" )
				{
					AlfaReference aDataRef = Cntx.GetRefValue( anInfo.Reference , "Data" );
					// Navigation is redirected from the usage row to the business data it points
					// to.
					anInfo.Reference = aDataRef ;
				}
			}
			catch ( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}

		// PresentationObjectHandler.OnGetSelector
		[AlfaMethod("PresentationObjectHandler","OnGetSelector")]
		public override void OnGetSelector( AlfaPresentationObject anObject ,
									 AlfaActionInfo anInfo )
		{
			try
			{
				switch ( anInfo.Name )
				{
					case "AddBusinessData":
					{
						// The candidates are SolutionBusinessData entries whose Project contains
						// the base object's project.
						AlfaReference aProject = Cntx.GetRefValue(anObject.BaseReference, "Project");
						AlfaSql aSql = new AlfaSql("SolutionBusinessData","Name,Version","Name,Version");
						aSql.Where = "Project Contains '" + aProject + "'";

						AlfaDataSet aDataSet = Cntx.GetDataSet(aSql);

						// With no candidates it returns without setting a selector, so
						// SelectorInfo keeps whatever it held before.
						if (aDataSet.Count == 0)
							return ;

						aDataSet.Caption = SolTr.Translate("New Solution Business Data");

						aDataSet.Info = new AlfaDataSetInfo();
						aDataSet.Info.CreateColInfo(SolTr.Translate("Name"),0,90,true);
						aDataSet.Info.CreateColInfo(SolTr.Translate("Version"),1,10,true);

						anInfo.SelectorInfo.DataSet = aDataSet;
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						// The selectable classes are reset to exactly these two, and browsing
						// starts at BusinessData.
						anInfo.SelectorInfo.SelectableClasses.Clear();
						anInfo.SelectorInfo.SelectableClasses.Add("SolutionBusinessData");
						anInfo.SelectorInfo.SelectableClasses.Add("BusinessData");

						anInfo.SelectorInfo.StartClass = "BusinessData";
					} break;

					case "CopyDataFromBase" :
					{
						AlfaReference aBase = Cntx.GetRefValue( anObject.BaseReference ,"Component");
						// The base component must be set. OnGetData hides this button when it is
						// empty.
						if ( aBase.IsEmpty )
						{
							throw new AlfaSolutionException(SolTr.Translate(
																"The base component is not defined for the local component."));
						}

						// ActiveArray holds the data already used by this local component, so it
						// can be excluded. Example: the local component uses D1 and the base uses
						// D1 and D2, so only D2 is listed.
						string aSql = string.Format("SELECT DATA FROM BUSINESSDATAUSAGE WHERE OBJECT = '{0}'", anObject.BaseReference);
						var ActiveArray = Cntx.ModelSource.GetDataSetSql(aSql).GetColumnRefArray("DATA");
						AlfaSql aSqlNew = new AlfaSql("BusinessDataUsage","BusinessData.Name,BusinessData.Version","BusinessData.Name,BusinessData.Version");
						aSqlNew.Join = "INNERJOIN BusinessData ON BusinessDataUsage.Data = BusinessData.REFSTR";
						// With nothing assigned yet, the NOT IN clause is dropped and all of the
						// base's usages are listed.
						if(ActiveArray.Count == 0)
							aSqlNew.Where = string.Format("BusinessDataUsage.Object = '{0}'",aBase);
						else
							aSqlNew.Where = string.Format("(AND BusinessDataUsage.Object = '{0}' BusinessDataUsage.Data NOT IN {1})",aBase, ActiveArray.ToString_AQL());
						AlfaDataSet aDataSet = Cntx.GetDataSet(aSqlNew);

						aSqlNew = new AlfaSql("BusinessDataUsage","SolutionBusinessData.Name,SolutionBusinessData.Version","SolutionBusinessData.Name,SolutionBusinessData.Version");
						aSqlNew.Join = "INNERJOIN SolutionBusinessData ON BusinessDataUsage.Data = SolutionBusinessData.REFSTR";
						if(ActiveArray.Count == 0)
							aSqlNew.Where = string.Format("BusinessDataUsage.Object = '{0}'",aBase);
						else
							aSqlNew.Where = string.Format("(AND BusinessDataUsage.Object = '{0}' BusinessDataUsage.Data NOT IN {1})",aBase, ActiveArray.ToString_AQL());
						AlfaDataSet aSolutionDataSet = Cntx.GetDataSet(aSqlNew);

						// BusinessData and SolutionBusinessData candidates are merged into one
						// list for the selector.
						aDataSet.AddDataSet(aSolutionDataSet,true);

						if (AlfaDataSet.IsNullOrEmpty(aDataSet))
						{
							throw new AlfaSolutionException(SolTr.Translate("Either the base component does not contain business " +
								                                                "data, or all business data from the base component " +
								                                                "are already assigned to the local component."));
						}

						// Rows are offered as BusinessDataUsage, so the chosen reference is a
						// usage that OnDuplicateInstance copies from.
						anInfo.SelectorInfo.SelectableClasses.Add("BusinessDataUsage");
						anInfo.SelectorInfo.DataSet = aDataSet;
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;

					} break;

					case "CopyDataFromParent" :
					{
						// This follows the same path as the base case but draws on the Owner
						// reference instead of Component.
						AlfaReference owner = Cntx.GetRefValue( anObject.BaseReference ,"Owner");
						if ( owner.IsEmpty )
						{
							throw new AlfaSolutionException(SolTr.Translate(
								                                "Owner is not defined for local component."));
						}

						string aSql = string.Format("SELECT DATA FROM BUSINESSDATAUSAGE WHERE OBJECT = '{0}'", anObject.BaseReference);
						var ActiveArray = Cntx.ModelSource.GetDataSetSql(aSql).GetColumnRefArray("DATA");
						AlfaSql aSqlNew = new AlfaSql("BusinessDataUsage","BusinessData.Name,BusinessData.Version","BusinessData.Name,BusinessData.Version");
						aSqlNew.Join = "INNERJOIN BusinessData ON BusinessDataUsage.Data = BusinessData.REFSTR";
						if(ActiveArray.Count == 0)
							aSqlNew.Where = string.Format("BusinessDataUsage.Object = '{0}'",owner);
						else
							aSqlNew.Where = string.Format("(AND BusinessDataUsage.Object = '{0}' BusinessDataUsage.Data NOT IN {1})",owner, ActiveArray.ToString_AQL());
						AlfaDataSet aDataSet = Cntx.GetDataSet(aSqlNew);

						aSqlNew = new AlfaSql("BusinessDataUsage","SolutionBusinessData.Name,SolutionBusinessData.Version","SolutionBusinessData.Name,SolutionBusinessData.Version");
						aSqlNew.Join = "INNERJOIN SolutionBusinessData ON BusinessDataUsage.Data = SolutionBusinessData.REFSTR";
						if(ActiveArray.Count == 0)
							aSqlNew.Where = string.Format("BusinessDataUsage.Object = '{0}'",owner);
						else
							aSqlNew.Where = string.Format("(AND BusinessDataUsage.Object = '{0}' BusinessDataUsage.Data NOT IN {1})",owner, ActiveArray.ToString_AQL());
						AlfaDataSet aSolutionDataSet = Cntx.GetDataSet(aSqlNew);

						aDataSet.AddDataSet(aSolutionDataSet,true);

						if (AlfaDataSet.IsNullOrEmpty(aDataSet))
						{
							throw new AlfaSolutionException(SolTr.Translate("Either no business data is assigned to the owner, or all " +
								                                                "of the owner's business data are already assigned to " +
								                                                "the local component."));
						}

						anInfo.SelectorInfo.SelectableClasses.Add("BusinessDataUsage");
						anInfo.SelectorInfo.DataSet = aDataSet;
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;

					} break;

					case "CopyDataFromLC" :
					{
						AlfaReference aSource = anObject.BaseReference;
						string aRefClassName = Cntx.GetClassName( aSource );

						string aSql = string.Format("SELECT DATA FROM BUSINESSDATAUSAGE WHERE OBJECT = '{0}'", aSource);
						var ActiveArray = Cntx.ModelSource.GetDataSetSql(aSql).GetColumnRefArray("DATA");

						AlfaSql aSqlNew = new AlfaSql("BusinessDataUsage","BusinessData.Name,BusinessData.Version","BusinessData.Name,BusinessData.Version");
						// The candidates are usages on any SolutionLocalComponent whose Owner is
						// this object, minus data this object already uses. Only the BusinessData
						// join is queried here.
						aSqlNew.Join = "INNERJOIN BusinessData ON BusinessDataUsage.Data = BusinessData.REFSTR\r\n" +
										 "INNERJOIN SolutionLocalComponent AS LC ON LC.REFSTR = BusinessDataUsage.Object";
						if(ActiveArray.Count == 0)
							aSqlNew.Where = string.Format("LC.Owner = '{0}'",aSource);
						else
							aSqlNew.Where = string.Format("(AND LC.Owner = '{0}' BusinessDataUsage.Data NOT IN {1})",aSource, ActiveArray.ToString_AQL());

						AlfaDataSet aDataSet = Cntx.GetDataSet(aSqlNew);

						if (AlfaDataSet.IsNullOrEmpty(aDataSet))
						{
							throw new AlfaSolutionException(SolTr.Translate("Either no business data is assigned to the local components, or all of the local component's " +
								                                                "business data are already assigned to the application or component."));
						}

						anInfo.SelectorInfo.SelectableClasses.Add("BusinessDataUsage");
						anInfo.SelectorInfo.DataSet = aDataSet;
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;

					} break;

				} // switch
			}
			catch ( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}

		// PresentationObjectHandler.OnBeforeEdit
		[AlfaMethod("PresentationObjectHandler","OnBeforeEdit")]
		public override void OnBeforeEdit( AlfaPresentationDataSet anObject, AlfaActionInfo anInfo )
		{
			// The base handler runs before the try, so its exceptions are not caught here.
			base.OnBeforeEdit( anObject, anInfo ) ;

			try
			{
				switch( anInfo.Name )
				{
					case "EditBusinessData" :
						AlfaReference aDataRef = Cntx.GetRefValue( anInfo.Reference ,"Data" );
						// Editing a usage row opens the business data behind it for update.
						anInfo.Instance =  Cntx.GetInstanceForUpdate( aDataRef )  ;
						break;

					case "DataUsageGroupEdit" :
						// An empty or missing grid leaves the group edit unprepared.
						if ( anObject.DataSet == null || anObject.DataSet.Count == 0)
							return ;

						anInfo.Reference = anObject.BaseReference ;

						// The selected rows are used, or every row when nothing is selected. The
						// references are passed on through Globals under "BusinessDataUsageArray".
						AlfaRefArray DataUsageArray = anObject.GetSelection() ;
						if ( DataUsageArray.Count == 0 )
							DataUsageArray = anObject.DataSet.GetRowsReferences( );

						anObject.Globals["BusinessDataUsageArray"] = DataUsageArray ;
						break ;
				}
			}
			catch ( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error ) ;
			}
		}

		// PresentationObjectHandler.OnGetDetailsHtml
		[AlfaMethod("PresentationObjectHandler","OnGetDetailsHtml")]
		public void OnGetDetailsHtml( AlfaPresentationObject anObject ,
									  AlfaActionInfo anInfo )
		{
			try
			{
				// A usage reference is swapped for its data, so the details show the business
				// data. References of other classes pass through unchanged.
				if ( Cntx.GetClassName(anInfo.Reference).Equals("BusinessDataUsage") )
					anInfo.Reference = Cntx.GetRefValue(anInfo.Reference,"Data") ;
			}
			catch ( Exception e )
			{
				anObject.ErrorState.Set( e, AppError.Error );
			}
		}
	}
}
