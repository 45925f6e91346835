/*
 * Presents a query-based export definition in the property grid. AlfaExportQueryTemplate lists the
 * shown members through attributes, and AlfaExportQueryDescriptor ties it to an AlfaExportQuery.
 * The descriptor validates non-empty Sql on change and substitutes a default query when the stored
 * one cannot be parsed. It also offers ClassName as a fixed drop-down of semantic classes.
 */
using System;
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
	public class AlfaExportQueryTemplate
	{
		#region members
		
		[AlfaDMemberAttribute("Class Name", "ClassName", IsEditable = true, HasConverter = true, Description = "Displays the base class of the Briritor query." )]
		public string className;

		[AlfaDMemberAttribute("Query", "Sql", IsEditable = true, EditorType = typeof(AlfaSqlBuilderExDlg), Description = "Define an Briritor query to select instances to export using the Briritor Query Builder." )]
		public string sql;
		
		[AlfaDMemberAttribute("Query as Text", "SqlAsText", EditorType = typeof(BellaTra.AlfaPropGridTextEditor), Description = "Define an Briritor query to select instances to export using a text editor." )]
		public string sqlText;
		
		#endregion
		#region methods

		#endregion
	}

	public class AlfaExportQueryDescriptor : AlfaObjDescriptor
	{
		AlfaExportQuery def = null;

		public AlfaExportQueryDescriptor( IAlfaPropertyGrid aGrid, AlfaExportQuery aDef )
			: base( aGrid, aDef, "Briritor Export Query Description", "AlfaDesign.AlfaExportQueryTemplate,AlfaDesign" )
		{
			def = aDef;
		}
		
		public override bool ChangeMember( AlfaMemberDescriptor md, object aVal )
		{
			// Only Sql is validated; the text form SqlAsText passes straight to base.ChangeMember.
			if( md.Name == "Sql" )
			{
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
		
			if( !base.ChangeMember( md, aVal ) ) return false;

			return true;
		}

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
					// Unlike the class export descriptor, the fallback reads the class name
					// straight from the definition, so an empty ClassName gives FIND with no class
					// after it.
					sql = "BRIRITOR_QUERY_500 FIND " + def.ClassName;
				}
				return sql;
			}
			return iniObject;
		}
		
		/// <summary>
		/// ClassName is the only member given a value list here.
		/// </summary>
		public override bool HasMemberCollection( AlfaMemberDescriptor md )
		{
			if( md.Name == "ClassName" ) return true;
			
			return base.HasMemberCollection( md );
		}

		public override bool IsMemberCollectionExclusive( AlfaMemberDescriptor md )
		{
			// Marking the list exclusive restricts ClassName to the offered names.
			if( md.Name == "ClassName" ) return true;
			
			return base.IsMemberCollectionExclusive( md );
		}
		
		public override TypeConverter.StandardValuesCollection GetMemberCollection( AlfaMemberDescriptor md )
		{
			if( md.Name == "ClassName" )
			{
				// Every subclass name of SEMANTICCLASS, sorted, with an empty entry inserted first
				// so the class can be cleared.
				AlfaStrArray arr = AlfaRunTimeEnv.ModelSource.GetAllSubClassesNames( "SEMANTICCLASS" );
				arr.Sort(  );
            	arr.Insert( 0, "" );
				return new TypeConverter.StandardValuesCollection( arr );
			}
			
			return base.GetMemberCollection( md );
		}
	}
}
