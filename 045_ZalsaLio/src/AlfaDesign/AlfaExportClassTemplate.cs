/*
 * Shows a class-level export definition in the property grid. AlfaExportClassTemplate only
 * declares, through attributes, the members the grid shows. AlfaExportClassDescriptor binds that
 * template to an AlfaExportClassDef and handles the members that need custom logic, matched by the
 * second attribute argument such as "Sql" or "Views". For the check-list members,
 * GetObjectsForCollectionEditor supplies the choices and pre-checks the current values, and
 * SetObjectsFromCollectionEditor turns the user's picks back into the stored form. For Views, that
 * result then reaches ChangeMember, which writes it onto the definition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using PrideRen;
using BellaTra;


namespace AlfaDesign
{
	[AlfaClass("AlfaDesignTemplate")]
	public class AlfaExportClassTemplate
	{
		#region members

		[AlfaDMember( "Class Name", "ClassName", IsEditable = false, Description = "Displays the name of the class. This cannot be edited." )]
		public string className;

		[AlfaDMember( "Query", "Sql", IsEditable = true, EditorType = typeof( AlfaSqlBuilderExDlg ), Description = "Define an Briritor query to collect the content from the Briritor inventory for the export." )]
		public string sql;

		[AlfaDMember( "Properties to Export", "PropertiesToExportAsString", IsEditable = true, EditorType = typeof( AlfaCheckObjectsDlg ), Description = "Select a subset of properties for the object class to be included in the export. When defining properties of the type Reference or Reference array, only the reference string of the references will be exported." )]
		public string propertiesToExport;

		[AlfaDMember( "Integrity Reference Properties", "IntegrityRefPropsAsString", IsEditable = true, EditorType = typeof( AlfaCheckObjectsDlg ), Description = "You must specify all properties of the base class selected in the Properties to Export field that are either properties of the data type Reference or Reference Array or the properties Documents or WebLinks." )]
		public string integrityRefProps;

		[AlfaDMember( "Views to Export", "Views", IsEditable = false, EditorType = typeof( AlfaCheckObjectsDlg ), Description = "Select an existing view export definition from the drop-down list to include a page view in the published data. Views cannot be exported if the publication type is an XML." )]
		public string viewsToExport;

		#endregion
		#region methods

		#endregion
	}

	public class AlfaExportClassDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// The same definition passed to the base constructor, kept typed so the overrides can read
		/// Class, PropertiesToExport, IntegrityRefProps, ClassName and Views without casting.
		/// </summary>
		AlfaExportClassDef def = null;

		/// <summary>
		/// The template string has the form "Namespace.Type,Assembly", so renaming or moving
		/// AlfaExportClassTemplate means updating it here.
		/// </summary>
		public AlfaExportClassDescriptor( IAlfaPropertyGrid aGrid, AlfaExportClassDef aDef )
			: base( aGrid, aDef, "Briritor Class Export Description", "AlfaDesign.AlfaExportClassTemplate,AlfaDesign" )
		{
			def = aDef;
		}

		public AlfaExportClassDef ClassExportDef
		{
			get { return def; }
		}

		public override bool ChangeMember( AlfaMemberDescriptor md, object aVal )
		{
			if( md.Name == "Name" )
			{
				if( (string)aVal == "" ) throw new Exception( Tr.Translate( "The name is not valid." ) );
			}

			if( md.Name == "Sql" )
			{
				// An empty query is accepted without parsing. Any other text must yield a query,
				// or the change is rejected with an exception; exceptions from the parser are not
				// caught here either.
				if( (string)aVal != "" )
				{
					AlfaSqlParser parser = AlfaSqlParser.GetParser( (string)aVal, AlfaRunTimeEnv.ModelSource );
					AlfaSqlQuery query = parser.CreateQuery( (string)aVal );
					if( query == null )
					{
						throw new Exception( Tr.Translate( "Invalid SQL" ) );
					}
				}
			}
		
			// Views arrives as the AlfaRefArray built by SetObjectsFromCollectionEditor and is
			// stored on the definition before base.ChangeMember runs.
			if( md.Name == "Views" )
			{
				AlfaRefArray ra = (AlfaRefArray)aVal;
				def.Views = ra;
			}
			
			if( !base.ChangeMember( md, aVal ) ) return false;

			return true;
		}

		/// <summary>
		/// Returns the selectable items and fills attrArray with the ones shown as already checked;
		/// unknown member names get an empty list.
		/// </summary>
		public override IList GetObjectsForCollectionEditor( AlfaObjPropDescriptor pd, IList attrArray )
		{
			if( pd.Name == "PropertiesToExportAsString" )
			{
				AlfaClass c = def.Class;
				AlfaStrArray arr = def.PropertiesToExport;

				AlfaStrArray availArr = new AlfaStrArray(  );
				for( int n = 0; n < c.GlobalProperties.Count; n++ )
				{
					AlfaProperty p = c.GlobalProperties[ n ];
					if( p.IsPersistent )
						availArr.Add( p.Name );
				}
				
				// Only stored names that still resolve to a persistent property are pre-checked,
				// so a property removed from the class silently drops out of the selection.
				for( int n = 0; n < arr.Count; n++ )
				{
					AlfaProperty p = c.GetProperty( arr[ n ] );
					if( p != null && p.IsPersistent )
						attrArray.Add( arr[ n ] );
				}

				return availArr;
			}
			if( pd.Name == "IntegrityRefPropsAsString" )
			{
				AlfaClass c = def.Class;
				AlfaStrArray arr = def.IntegrityRefProps;

				// Unlike the export properties, stored integrity names are pre-checked without any
				// check against the class.
				for( int n = 0; n < arr.Count; n++ )
					attrArray.Add( arr[ n ] );

				AlfaStrArray availArr = new AlfaStrArray(  );
				for( int n = 0; n < c.GlobalProperties.Count; n++ )
				{
					AlfaProperty p = c.GlobalProperties[ n ];
					if( p.IsReference(  ) && p.IsPersistent )
						availArr.Add( p.Name );
				}

				return availArr;
			}
			if( pd.Name == "Views" )
			{
				AlfaClass aClass = AlfaRunTimeEnv.ModelSource.FindClassByName( AlfaExportViewDef.AlfaClassName );
				if( aClass == null )
					return new AlfaRefImageArray(  );

				AlfaSql oSql = new AlfaSql( aClass.Name, "NAME", "NAME" );
				// Only view export definitions whose BASECLASS equals this class are offered.
				// Single quotes are doubled, so a class named O'Brien gives BASECLASS =
				// 'O''Brien', and a null class name compares against an empty string.
				oSql.Where = "BASECLASS = '" + ( def.ClassName ?? "" ).Replace( "'", "''" ) + "'";
				AlfaDataSet el = AlfaRunTimeEnv.ModelSource.GetDataSet( oSql );

				AlfaRefImageArray aRefArray = new AlfaRefImageArray(  );
				for( int n = 0; n < el.Count; n++ )
					aRefArray.Add( el.GetRefImage( n, "" ) );

				AlfaRefArray viewsRef = def.Views;
				
				// A stored view is pre-checked only when IndexOf finds it among the offered
				// images, so views of another base class are not carried over.
				for( int n = 0; n < viewsRef.Count; n++ )
				{
					int idx = aRefArray.IndexOf( viewsRef[ n ] );
					if( idx != -1 )
						attrArray.Add( aRefArray[ idx ] );
				}

				return aRefArray;
			}
			return new AlfaStrArray(  );
		}

		/// <summary>
		/// Both string-list members are rebuilt with ToCommaString, and Views becomes an array of
		/// the references behind the picked images; any other member yields null.
		/// </summary>
		public override object SetObjectsFromCollectionEditor( AlfaObjPropDescriptor pd, IList resArray )
		{
			if( pd.Name == "PropertiesToExportAsString" )
			{
				AlfaStrArray arr = new AlfaStrArray(  );
				for( int n = 0; n < resArray.Count; n++ )
					arr.Add( (string)resArray[ n ] );

				return arr.ToCommaString(  );
			}
			if( pd.Name == "IntegrityRefPropsAsString" )
			{
				AlfaStrArray arr = new AlfaStrArray(  );
				for( int n = 0; n < resArray.Count; n++ )
					arr.Add( (string)resArray[ n ] );

				return arr.ToCommaString(  );
			}
			if( pd.Name == "Views" )
			{
				AlfaRefArray arr = new AlfaRefArray(  );
				for( int n = 0; n < resArray.Count; n++ )
				{
					AlfaRefImage ri = (AlfaRefImage)resArray[ n ];
					arr.Add( ri.Reference );
				}
				return arr;
			}
			return null;
		}

		/// <summary>
		/// For Sql, a stored query that makes the parser throw is replaced by a default FIND query
		/// on the class, so the editor opens on parseable text. A parse that merely returns null
		/// keeps the original text.
		/// </summary>
		public override object GetObjectForEditor( AlfaObjPropDescriptor pd, object iniObject )
		{
			if( pd.Name == "Sql" )
			{
				String sql = (string)iniObject;
				try
				{
					AlfaSqlParser parser = AlfaSqlParser.GetParser( sql, AlfaRunTimeEnv.ModelSource );
					AlfaSqlQuery query = parser.CreateQuery( sql );
				}
				catch( Exception )
				{
					sql = "BRIRITOR_QUERY_500 FIND " + def.Class.Name;
				}
				return sql;
			}
			return iniObject;
		}
	}
}
