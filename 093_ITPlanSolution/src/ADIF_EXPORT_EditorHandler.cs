/*
 * Drives an editor view for an export scheme whose settings live as attributes of a watersign XML
 * element. On entry it loads the scheme, and each fill handler then fills a list control (class,
 * properties, mandatory properties, evaluation types, role types) or the template-only flag from
 * the model, preselecting the entries that the stored attributes name. The adifScheme field is set
 * on entry and shared by every handler, and each fill handler returns without touching its control
 * while it is null. The selected class is read back from cmbClass, and the mandatory list is built
 * from the current selection of cmbProps, so those controls must be filled first. On a confirmed
 * exit the selections are written back into the attributes and the scheme is saved to the
 * database.
 */
using System;
using System.Text;

using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;
using MibeNor;

namespace ITPlanSolution
{
	/// <summary>
	/// Each public handler carries an AlfaMethod attribute naming the editor event it serves:
	/// OnEnterView, OnGetControlData or OnExitView.
	/// </summary>
	[AlfaClass( "EditorHandler" )]
	public class ADIF_EXPORT_EditorHandler : AlfaExecutable
	{
		/// <summary>
		/// Loaded in OnEnterView for the view's base reference, read by every fill handler, and
		/// rewritten and saved by OnExitView.
		/// </summary>
		protected ADIF_Scheme adifScheme;

		public ADIF_EXPORT_EditorHandler()
		{ }

		#region OnEnterView

		[AlfaMethod( "EditorHandler", "OnEnterView" )]
		public virtual void OnEnterView( IAlfaView aView )
		{
			try
			{
				// The view's base reference picks the scheme to edit; any exception from here on
				// is reported through the view's error state instead of propagating.
				adifScheme = ADIF_SchemeManager.ReadScheme( this.Cntx, aView.BaseReference );
				ADIF_WaterSign ws = new ADIF_WaterSign( adifScheme.WaterSign );
				
				// Only a value equal to "true" in any letter case ticks the template-only
				// checkbox; a missing, empty or other value leaves the checkbox as it is.
				string templateOnly = ws.GetAttribute( "TemplateOnly" );
				if ( !String.IsNullOrEmpty(templateOnly) && templateOnly.Equals("true", StringComparison.InvariantCultureIgnoreCase))
				{
					IAlfaControl ctrl = aView.FindControl( "cbxTemplateOnly" );
					if ( ctrl!= null )
					{
						ctrl.Data = "True";
					}
				}
			}
			catch ( Exception e )
			{
				aView.ErrorState.Set( e, AppError.Error );
			}
		}

		#endregion

		#region OnGetClasses

		/// <summary>
		/// OnGetClasses method : Initialize class control 
		///
		/// The control DataSet should contain :
		/// - Name           string
		/// </summary>
		[AlfaMethod( "EditorHandler", "OnGetControlData" )]
		public virtual void OnGetClasses( IAlfaView aView, IAlfaControl aCtrl )
		{
			try
			{
				// Without a loaded scheme the control is left unfilled.
				if ( adifScheme == null )
					return;

				ADIF_WaterSign ws = new ADIF_WaterSign( adifScheme.WaterSign );
				// Only schemes whose Type attribute is exactly "Generic" offer a class list; for
				// any other type cmbClass gets no data set, so GetSelectedClassName returns "" and
				// the class-dependent lists stay unfilled too.
				string type = ws.GetAttribute( "Type" );
				if ( String.IsNullOrEmpty(type) || type != "Generic" )
				    return;

				string objName = ws.GetAttribute( "ClassName" );
				if ( String.IsNullOrEmpty( objName ) )
					return;

				string stereo = "";
				// ParseClassName returns the class part of the stored name; the stereotype it
				// writes into stereo is not used further.
				string className = AlfaClass.ParseClassName( objName, ref stereo );

				AlfaClass aClass = this.Cntx.FindClassByName( className );
				if ( aClass == null )
					return;

				AlfaDataSet data = this.Cntx.CreateDataSet();
				data.AddColumn( "NAME", AlfaValueType.String, false );

				// One row is added per stereotype, written as class:stereotype, and the row equal
				// to the stored name is selected; e.g. a stored "Server:Virtual" on a class with
				// stereotypes Physical and Virtual gives rows "Server:Physical" and
				// "Server:Virtual", with the second selected.
				if ( aClass.Stereotypes.Count > 0 )
				{
					for ( int i = 0; i < aClass.Stereotypes.Count; i++ )
					{
						data.AddEmptyRow();
						data.PutValue( data.Count - 1, "NAME", className + ":" + aClass.Stereotypes[i].Name );
					}
					data.Select( objName , true);
					aCtrl.Data = objName;
				}
				else
				{
					// A class without stereotypes is offered under its bare name, which is then
					// selected.
					data.AddEmptyRow();
					data.PutValue( data.Count - 1, "NAME", className );
					data.Select( className, true );
					aCtrl.Data = className;
				}
				aCtrl.DataSet = data;
			}
			catch ( Exception e )
			{
				aView.ErrorState.Set( e, AppError.Error );
			}
		}
		#endregion

		#region OnGetProperties

		/// <summary>
		/// OnGetProperties method : Initialize properties control
		///
		/// The control DataSet should contain :
        /// - Name           string
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetProperties( IAlfaView aView, IAlfaControl aCtrl )
		{
			try
			{
				if ( adifScheme == null )
					return;
				// The class comes from the current selection in cmbClass rather than from the
				// stored attribute, so this list follows whatever class is picked there.
				string objName = GetSelectedClassName( aView );
				if ( objName == "" )
					return;

				string stereo = "";
				string className = AlfaClass.ParseClassName( objName, ref stereo );

				AlfaClass aClass = this.Cntx.FindClassByName( className );
				if ( aClass == null )
					return;

				ADIF_WaterSign ws = new ADIF_WaterSign( adifScheme.WaterSign );
				string allProps = ws.GetAttribute( "Properties" );
				// The stored Properties attribute is a comma-separated list of property names, or
				// ALL in any letter case, which selects every row offered.
				AlfaStrArray selectedProps = new AlfaStrArray( allProps, ',' );

				AlfaDataSet data = this.Cntx.CreateDataSet();
				data.AddColumn( "NAME", AlfaValueType.String, false );

				foreach ( AlfaProperty prop in aClass.GlobalProperties )
				{
					// Only public, non-static, persistent properties that are sortable or of
					// document type, and that have a caption, are offered; with Properties
					// "Name,Owner", only those two rows start selected.
					if ( !prop.IsPrivate && !prop.IsStatic && prop.IsPersistent && (prop.IsSortable || prop.Type == AlfaValueType.Document))
					{
						if ( !String.IsNullOrEmpty( prop.Caption ) )
						{
							data.AddEmptyRow();
							data.PutValue( data.Count - 1, "NAME", prop.Name );
							if (allProps.Equals( "ALL", StringComparison.InvariantCultureIgnoreCase ) || selectedProps.Contains( prop.Name ))
							{
								data.Select( data.Count-1 , true);
							}
						}
					}
				}
				aCtrl.DataSet = data;
			}
			catch ( Exception e )
			{
				aView.ErrorState.Set( e, AppError.Error );
			}
		}
		#endregion

		#region OnGetMandatoryProperties

		/// <summary>
		/// OnGetMandatoryProperties method : Initialize mandatory properties control
		///
		/// The control DataSet should contain :
		/// - Name           string
		/// </summary>
		[AlfaMethod( "EditorHandler", "OnGetControlData" )]
		public void OnGetMandatoryProperties( IAlfaView aView, IAlfaControl aCtrl )
		{
			try
			{
				if ( adifScheme == null )
					return;

				// Built from cmbProps, so it reflects only the rows selected there when this
				// handler runs; with no cmbProps data the control stays unfilled.
				IAlfaControl ctrlProps = aView.FindControl( "cmbProps" );
				if ( ctrlProps == null || ctrlProps.DataSet == null )
					return;

				AlfaStrArray selectedProps = new AlfaStrArray();
				for ( int i = 0; i < ctrlProps.DataSet.Count; i++ )
				{
					if ( ctrlProps.DataSet[ i ].IsSelected )
					{
						selectedProps.Add( ctrlProps.DataSet.GetString( i, "NAME" ) );
					}
				}

				ADIF_WaterSign ws = new ADIF_WaterSign( adifScheme.WaterSign );
				// A row starts selected when its name appears in the comma-separated Mandatory
				// attribute.
				string mandatoryProps = ws.GetAttribute( "Mandatory" );
				AlfaStrArray mandatoryArray = new AlfaStrArray( mandatoryProps, ',' );

				AlfaDataSet data = this.Cntx.CreateDataSet();
				data.AddColumn( "NAME", AlfaValueType.String, false );

				foreach ( string prop in selectedProps )
				{
					data.AddEmptyRow();
					data.PutValue( data.Count - 1, "NAME", prop );
					if (mandatoryArray.Contains(prop))
					{
						data.Select( data.Count-1 , true);
					}
				}
				aCtrl.DataSet = data;
			}
			catch ( Exception e )
			{
				aView.ErrorState.Set( e, AppError.Error );
			}
		}
		#endregion

		#region OnGetEvaluations

		/// <summary>
		/// OnGetEvaluations method : Initialize evaluation types control
		///
		/// The control DataSet should contain :
		/// - Name           string
		/// </summary>
		[AlfaMethod( "EditorHandler", "OnGetControlData" )]
		public void OnGetEvaluations( IAlfaView aView, IAlfaControl aCtrl )
		{
			try
			{
				if ( adifScheme == null )
					return;

				string objName = GetSelectedClassName( aView );
				if ( objName == "" )
					return;

				ADIF_WaterSign ws = new ADIF_WaterSign( adifScheme.WaterSign );
				EvaluationManager evalMngr = new EvaluationManager( this.Cntx );
				this.Cntx.FindClassByName( "EvaluationType" );
				// Read from ws.Root; when the list is empty, selectedEvals stays empty, so only
				// ALL can preselect rows.
				string allEvals = ws.Root.GetAttribute( "Evaluations" );
				AlfaStrArray selectedEvals = new AlfaStrArray();
				if ( !String.IsNullOrEmpty( allEvals ) )
				{
					selectedEvals = new AlfaStrArray( allEvals, ',' );
				}

				AlfaStrArray AvailableEvaluations = new AlfaStrArray();
				// Technical names of the evaluation types available for the selected class are
				// gathered, skipping rows whose technical name is empty.
				AlfaDataSet ds = evalMngr.GetAvaliableEvaluationTypes( objName );
				if (!AlfaDataSet.IsNullOrEmpty(ds))
				{
					for ( int i = 0; i < ds.Count; i++ )
					{
						string techName = ds.GetString( i, "TechnicalName" );
						if ( !String.IsNullOrEmpty(techName) )
						{
							AvailableEvaluations.Adjoin( techName );
						}
					}
				}

				AlfaDataSet data=null;
				// Name and TechnicalName are then read from EvaluationType only for those
				// technical names; when none are available, the control is left unfilled.
				if (AvailableEvaluations.Count>0)
				{
					AlfaClass c = this.Cntx.FindClassByName( "IndicatorType" );
					AlfaSql sql = new AlfaSql( "EvaluationType", "Name,TechnicalName", "Name" );
					sql.Where = string.Format( "TechnicalName IN {0}", AvailableEvaluations.ToString_NativeSql() );
					data = Cntx.GetDataSet( sql );
				}
				if (!AlfaDataSet.IsNullOrEmpty(data))
				{
					for(int i=0; i<data.Count; i++)
					{
						string techName = data.GetString( i, "TechnicalName" );
						// ALL is matched here only as exactly upper-case ALL.
						if (allEvals.Equals( "ALL" ) || selectedEvals.Contains(techName))
						{
							data.Select( i, true );
						}
					}
					aCtrl.DataSet = data;
				}
			}
			catch ( Exception e )
			{
				aView.ErrorState.Set( e, AppError.Error );
			}
		}
		#endregion


		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetTemplateOnly( IAlfaView aView, IAlfaControl aCtrl )
		{
			try
			{
				if ( adifScheme == null )
					return;

				ADIF_WaterSign ws = new ADIF_WaterSign( adifScheme.WaterSign );
				// Each time the control asks for data, the checkbox is rewritten from the stored
				// attribute: "True" when it equals true in any letter case, otherwise "False".
				if (ws.Root.GetAttribute("TemplateOnly").Equals("true", StringComparison.InvariantCultureIgnoreCase))
				{
					aCtrl.Data = "True";
				}
				else
				{
					aCtrl.Data = "False";
				}
			}
			catch ( Exception e )
			{
				aView.ErrorState.Set( e, AppError.Error );
			}
		}

		#region OnGetRoles

		/// <summary>
		/// OnGetRoleTypes method : Initialize roles control
		///
		/// The control DataSet should contain :
		/// - Name           string
		/// </summary>
		[AlfaMethod( "EditorHandler", "OnGetControlData" )]
		public void OnGetRoleTypes( IAlfaView aView, IAlfaControl aCtrl )
		{
			try
			{
				if ( adifScheme == null )
					return;

				string objName = GetSelectedClassName( aView );
				if ( objName == "" )
					return;

				ADIF_WaterSign ws = new ADIF_WaterSign( adifScheme.WaterSign );
				EvaluationManager evalMngr = new EvaluationManager( this.Cntx );
				string allRoles = ws.Root.GetAttribute( "Roles" );
				AlfaStrArray selectedRoles = new AlfaStrArray();
				if ( !String.IsNullOrEmpty( allRoles ) )
				{
					selectedRoles = new AlfaStrArray( allRoles, ',' );
				}

				ClassConfigurationManager ccm = new ClassConfigurationManager( this.Cntx );
				AlfaReference selRef = AlfaReference.Empty;
				// Role type references configured for the class under RoleTypes come from the
				// class configuration; selRef is passed by reference and not read afterwards.
				AlfaRefArray roleTypeRefs = ccm.GetConfRefArray( objName, "RoleTypes", ref selRef );

				if ( roleTypeRefs != null && roleTypeRefs.Count > 0 )
				{
					// Fetches the referenced role types that have a technical name, ordered by
					// name; the REFSTR column then becomes each row's reference and is dropped,
					// leaving NAME and TECHNICALNAME as columns.
					string nativeSql = string.Format( "SELECT REFSTR,NAME,TECHNICALNAME FROM ROLETYPE " +
						 "WHERE REFSTR IN {0} AND TECHNICALNAME IS NOT NULL " +
						"ORDER BY NAME", roleTypeRefs.ToString_NativeSql() );

					AlfaDataSet ds = this.Cntx.ModelSource.GetDataSetSql( nativeSql );
					if ( !AlfaDataSet.IsNullOrEmpty(ds) )
					{
						ds.SetRowReferenceFromColumn( "REFSTR" );
						ds.RemoveColumn( "REFSTR" );
						for ( int i = 0; i < ds.Count; i++ )
						{
							string techName = ds.GetString( i, "TECHNICALNAME" );
							if ( allRoles.Equals( "ALL" ) || selectedRoles.Contains( techName ) )
							{
								ds.Select( i, true );
							}
						}
						aCtrl.DataSet = ds;
					}
				}
			}
			catch ( Exception e )
			{
				aView.ErrorState.Set( e, AppError.Error );
			}
		}
		#endregion

		#region OnExitView

		[AlfaMethod( "EditorHandler", "OnExitView" )]
		public virtual void OnExitView( IAlfaView aView, bool bRes )
		{
			// A cancelled view (bRes false) leaves the stored scheme unchanged.
			if ( !bRes )
				return;
			try
			{
				// The evaluation and indicator length checks below run only when the model's
				// database driver is Oracle.
				bool isOracle9 = Cntx.ModelSource.DatabaseDriver == AlfaCore.AlfaDbDriverType.Oracle;
				// sumarizing ADIF scheme

				string xmlClassName = GetSelectedClassName( aView );
				// Without a selected class nothing is saved.
				if ( String.IsNullOrEmpty(xmlClassName) )
					return;

				AlfaStrArray selectedProps = new AlfaStrArray();
				AlfaStrArray mandatoryProps = new AlfaStrArray();
				AlfaStrArray evaluations = new AlfaStrArray();
				AlfaStrArray roleTypes = new AlfaStrArray();
				IAlfaControl ctrl;

				// selected properties
				ctrl = aView.FindControl( "cmbProps" );
				if ( ctrl != null && !AlfaDataSet.IsNullOrEmpty( ctrl.DataSet ) )
				{
					for ( int i = 0; i < ctrl.DataSet.Count; i++ )
					{
						if ( ctrl.DataSet[ i ].IsSelected )
						{
							selectedProps.Add( ctrl.DataSet.GetString( i, "NAME" ) );
						}
					}
				}
				else
				{
					// With no property list to read, the scheme records ALL, which the property
					// handler treats as every property selected.
					selectedProps.Add( "ALL" );
				}

				// mandatory properties
				ctrl = aView.FindControl( "cmbMandatoryProps" );
				if ( ctrl != null && !AlfaDataSet.IsNullOrEmpty( ctrl.DataSet ) )
				{
					for ( int i = 0; i < ctrl.DataSet.Count; i++ )
					{
						if ( ctrl.DataSet[ i ].IsSelected )
						{
							mandatoryProps.Add( ctrl.DataSet.GetString( i, "NAME" ) );
						}
					}
				}

				// evaluations
				ctrl = aView.FindControl( "cmbEvaluations" );
				if ( ctrl != null && !AlfaDataSet.IsNullOrEmpty( ctrl.DataSet ) )
				{
					for ( int i = 0; i < ctrl.DataSet.Count; i++ )
					{
						if ( ctrl.DataSet[ i ].IsSelected )
						{
							string evalName = ctrl.DataSet.GetString( i, "Name" );
							string evalTechName = ctrl.DataSet.GetString( i, "TechnicalName" );
							// Each selected evaluation type's technical name, and the name and
							// technical name of each IndicatorType row linked to it, must be at
							// most 30 characters; a longer one throws, the catch turns it into a
							// view error, and the scheme is not saved.
							if ( isOracle9 )
							{
								if ( evalTechName.Length > 30 )
								{
									throw new AlfaSolutionException( string.Format( Tr.Translate( "Technical name of Evaluation Type '{0}' is too long. 30 characters are allowed." ), evalName ) );
								}
								AlfaSql indSql = new AlfaSql( "IndicatorType", "Name,TechnicalName", "" );
								indSql.Where = "EvaluationType = " + ctrl.DataSet[i].Reference.ToSqlString();
								AlfaDataSet indDs = Cntx.GetDataSet( indSql );
								for ( int j = 0; j < indDs.Count; j++)
								{
									evalName = indDs.GetString( j, "Name" );
									evalTechName = indDs.GetString( j, "TechnicalName" );
									if ( evalName.Length > 30 )
									{
										throw new AlfaSolutionException( string.Format( Tr.Translate( "Name of Indicator Type '{0}' is too long. 30 characters are allowed." ), evalName ) );
									}
									if ( evalTechName.Length > 30 )
									{
										throw new AlfaSolutionException( string.Format( Tr.Translate( "Technical name of Indicator Type '{0}' is too long. 30 characters are allowed." ), evalName ) );
									}
								}
							}
							evaluations.Add( evalTechName );
						}
					}
				}

				// role types
				ctrl = aView.FindControl( "cmbRoles" );
				if ( ctrl != null && !AlfaDataSet.IsNullOrEmpty( ctrl.DataSet ) )
				{
					for ( int i = 0; i < ctrl.DataSet.Count; i++ )
					{
						string roleName = ctrl.DataSet.GetString( i, "NAME" );
						string techName = ctrl.DataSet.GetString( i, "TECHNICALNAME" );
						if ( ctrl.DataSet[ i ].IsSelected )
						{
							// Role types are held to the 30-character limit whatever the database
							// driver.
							if ( techName.Length > 30 )
							{
								throw new AlfaSolutionException( string.Format( Tr.Translate( "Technical name of Role Type '{0}' is too long. 30 characters are allowed." ), roleName ) );
							}
							roleTypes.Add( ctrl.DataSet.GetString( i, "TECHNICALNAME" ) );
						}
					}
				}

				// The watersign is rebuilt from the stored XML, so attributes not set below, such
				// as Type, keep their stored values.
				ADIF_WaterSign ws = new ADIF_WaterSign( adifScheme.WaterSign);
				ws.SetAttribute( "ClassName", xmlClassName );
				// Lists are stored comma-separated, the form the fill handlers split on ','.
				ws.SetAttribute( "Properties", selectedProps.ToCommaString() );
				ws.SetAttribute( "Mandatory", mandatoryProps.ToCommaString() );
				if (evaluations.Count==0)
				{
					ws.SetAttribute( "Evaluations", "" );
				}
				else
				{
					ws.SetAttribute( "Evaluations", evaluations.ToCommaString() );
				}
				if (roleTypes.Count==0)
				{
					ws.SetAttribute( "Roles", "" );
				}
				else
				{
					ws.SetAttribute( "Roles", roleTypes.ToCommaString() );
				}

				ctrl = aView.FindControl( "cbxTemplateOnly" );
				// Template-only is stored as "True" or "False" from the checkbox text, compared in
				// any letter case.
				if ( ctrl != null && ctrl.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase))
				{
					ws.SetAttribute( "TemplateOnly", "True" );
				}
				else
				{
					ws.SetAttribute( "TemplateOnly", "False" );
				}
				
				// The edited XML is written back and the scheme flagged as changed before it is
				// saved.
				adifScheme.WaterSign = ws.OuterXml;
				adifScheme.Changed = true;

				// save it
				ADIF_SchemeManager.SaveIntoDatabase( this.Cntx.ModelSource, adifScheme, true );

			}
			catch ( Exception e )
			{
				aView.ErrorState.Set( e, AppError.Error );
			}
		}
		#endregion

		#region help functions


		/// <summary>
		/// Returns the NAME of the first selected row in cmbClass, or "" when the control, its data
		/// set or a selection is missing; callers test for "".
		/// </summary>
		protected string GetSelectedClassName( IAlfaView aView )
		{
			IAlfaControl ctrl = aView.FindControl( "cmbClass" );
			if ( ctrl == null || ctrl.DataSet == null )
				return "";

			string selectedObjClass = "";
			for ( int i = 0; i < ctrl.DataSet.Count; i++ )
			{
				if ( ctrl.DataSet[ i ].IsSelected )
				{
					selectedObjClass = ctrl.DataSet.GetString( i, "NAME" );
					break;
				}
			}
			return selectedObjClass;
		}
		#endregion
	}
}
