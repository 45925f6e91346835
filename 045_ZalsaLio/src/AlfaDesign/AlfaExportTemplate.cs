/*
 * Edits the top-level export definition in the property grid. AlfaExportTemplate declares the
 * members in general, Publication and Base groups, and AlfaExportDescriptor binds it to an
 * AlfaExportDef. The descriptor hides the eight publication members unless the user is a developer
 * and the definition is a publication, and in design-light mode it hides the assembly members and
 * the configuration file. Both passes run at construction and again whenever IsPublication
 * changes, always in that order. The descriptor also fills drop-downs from document paths, the
 * class model and the view manager. It round-trips the base class show properties between a
 * comma-separated string and a check list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using PrideRen;
using BellaTra;
using System.Drawing.Imaging;
using System.ComponentModel.Design.Serialization;
using System.Data;
using System.Data.OleDb;
using System.IO;

namespace AlfaDesign
{
	[AlfaClass( "AlfaDesignTemplate" )]
	public class AlfaExportTemplate
	{
#region members
		/// <summary>
		/// Assembly and class are read-only here; the descriptor supplies them through its
		/// GetAssemblyName and GetAssemblyClass overrides.
		/// </summary>
		[AlfaDMemberAttribute( "Assembly", "AssemblyName", IsEditable = false )]
		public string assembly;

		/// <summary>
		/// CodeClassType names the same handler kind, PublicationHandler, as the method attribute
		/// on OnGetNextInstances below.
		/// </summary>
		[AlfaDMember( "Assembly Class", "AssemblyClass", IsEditable = false, CodeClassType = "PublicationHandler" )]
		public string assemblyClass;
		
		[AlfaDMemberAttribute( "Name", "Name", Description = "Define a unique name for the export definition." )]
		public string name;

		[AlfaDMemberAttribute( "Comment", "Comment", EditorType = typeof( BellaTra.AlfaPropGridTextEditor ), Description = "Enter comments providing information about the export definition." )]
		public string comment;
		
		[AlfaDMemberAttribute( "Is Publication", "IsPublication", Group = "Publication", EditInExpand = ExpandEditModes.ReadOnly, Description = "Select True if documents attached to objects should be exported to the directory Publications located in the output directory for the export results, and if Web links attached to objects should be included in the results." )]
		public bool bPublication;
		
		[AlfaDMemberAttribute( "Render Format", "RenderFormat", Group = "Publication", Description = "Displays the output format. MiteRex.exe publishes data in XML format." )]
		public AlfaRenderFormat renderFormat;

		[AlfaDMemberAttribute( "XSL File", "XslFile", HasConverter = true, Group = "Publication", Description = "Defines the name of the XSL file to be used when converting the export into a formatted publication. The XSL file must be available in the Document Explorer (SYSTEM > XSL)." )]
		public string xslFile;

		[AlfaDMemberAttribute( "Configuration File", "ConfigFile", HasConverter = true, Group = "Publication", Description = "Defines the name of the configuration file if the export is designed for publication." )]
		public string configFile;

		[AlfaDMemberAttribute( "CSS File", "CssFile", HasConverter = true, Group = "Publication", Description = "Defines the style sheet that determines the layout for the export if the output is HTML or XML. This file must be available in the Document Explorer (SYSTEM > CSS)." )]
		public string cssFile;

		[AlfaDMemberAttribute( "Business Graphic as SVG", "RenderBusinessGraphicAsSvg", Group = "Publication", Description = "Select True if business graphics should be exported in SVG format. Select False if business graphics should be exported in the format defined in the Image Format field." )]
		public bool bgAsSvg;

		[AlfaDMemberAttribute( "Diagram as SVG", "RenderDiagramAsSvg", Group = "Publication", Description = "Select True if diagrams should be in SVG format. Select False if diagrams should be exported in the format defined in the Image Format field." )]
		public bool dgrmAsSvg;

		[AlfaDMemberAttribute( "Image Format", "ImageFormat", Group = "Publication", Description = "Select a format for any graphics that are not rendered in SVG format in the drop-down menu. This is especially recommended when the exported information should be processed in a word processing tool." )]
		public ImageFormat imageFormat;

		[AlfaDMemberAttribute( "Business Graphic Size", "BusinessGraphicSize", Group = "Publication", Description = "Define the width and height of the business graphic. This should be a positive integer value in millimeter." )]
		public Size size;

		[AlfaDMember( "Base Class Name", "BaseClass", Group = "Base", HasConverter = true, Description = "Displays the name of the object class that is selected as the base class if the export definition is a DLL-based export definition provided by ZensaZo." )]
		public string baseClass;

		[AlfaDMemberAttribute( "Base Class Show Properties", "BaseShowProps", Group = "Base", EditorType = typeof( AlfaCheckObjectsDlg ), Description = "Displays the Show properties of the base class if the export definition is a DLL-based export definition provided by ZensaZo." )]
		public string baseShowProps;

		[AlfaDMemberAttribute( "Base Class Selector", "BaseSelector", Group = "Base", HasConverter = true, Description = "Displays the object selector of the base class if the export definition is a DLL-based export definition provided by ZensaZo." )]
		public string baseSelector;

		[AlfaDMemberAttribute( "Base Class Profile", "BaseProfile", Group = "Base", HasConverter = true, Description = "Displays the profile of the base class if the export definition is a DLL-based export definition provided by ZensaZo." )]
		public string baseProfile;

		[AlfaDMemberAttribute( "Base Class Object View", "BaseObjectView", Group = "Base", HasConverter = true, Description = "Displays the object view of the base class if the export definition is a DLL-based export definition provided by ZensaZo." )]
		public string baseObjectView;
		#endregion
		#region methods
		/// <summary>
		/// The attribute ties this method to the PublicationHandler kind used by AssemblyClass.
		/// </summary>
		[AlfaDMethodAttribute( "PublicationHandler", "OnExport", "Methods" )]
		public void OnGetNextInstances(  )
		{
		}
		#endregion
	}

	public class AlfaExportDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// Used here only for AssemblyName and AssemblyClass; the other methods cast baseObject or
		/// BaseObject to AlfaExportDef instead.
		/// </summary>
		AlfaExportDef def = null;

		public AlfaExportDescriptor( IAlfaPropertyGrid aGrid, AlfaExportDef aDef )
			: base( aGrid, aDef, "Briritor Export Description", "AlfaDesign.AlfaExportTemplate,AlfaDesign" )
		{
			def = aDef;
			// EnablePublicationMembers must run before DisableDesignLight: it may make ConfigFile
			// visible, and the second pass has to hide it again in design-light mode.
			EnablePublicationMembers(  );
			DisableDesignLight(  );
		}

		/// <summary>
		/// In design-light mode this hides AssemblyName, AssemblyClass and ConfigFile. Outside that
		/// mode it changes nothing, so it never makes a member visible.
		/// </summary>
		protected void DisableDesignLight(  )
		{
			if( IsDesignLight )
			{
				for( int n = 0; n < Members.Count; n++ )
				{
					AlfaMemberDescriptor pd = (AlfaMemberDescriptor)Members[ n ];

					switch( pd.Name )
					{
						case "AssemblyName":
						case "AssemblyClass":
						case "ConfigFile":
							pd.Visible = false;
							break;
					}
				}
			}
		}
		
		protected override string GetAssemblyName()
		{
			return def.AssemblyName;
		}
		
		protected override string GetAssemblyClass()
		{
			return def.AssemblyClass;
		}
		
		public override bool ChangeMember( AlfaMemberDescriptor md, object aVal )
		{
			if( md.Name == "Name" )
			{
				if( (string)aVal == "" ) throw new Exception( Tr.Translate( "The name is not valid." ) );
			}

			// An empty name is rejected before anything reaches the base, and the visibility
			// refresh below runs only when base.ChangeMember reports success.
			if( !base.ChangeMember( md, aVal ) ) return false;

			if( md.Name == "IsPublication" )
			{
				// Recomputed after the base call, which is when IsPublication is read again from
				// the definition. The extra grid refresh then shows the design-light hiding that
				// follows.
				EnablePublicationMembers(  );
				DisableDesignLight(  );
				grid.Refresh(  );
			}

			return true;
		}

		/// <summary>
		/// Publication members are shown only when ms.ExpandManager.IsDeveloper is true and the
		/// definition's IsPublication is true; in every other case all eight are hidden. Members
		/// that FindMember cannot locate are skipped.
		/// </summary>
		void EnablePublicationMembers(  )
		{
			bool visible = false;
			if( ms.ExpandManager.IsDeveloper )
				visible = ( (AlfaExportDef)baseObject ).IsPublication;
			
			AlfaMemberDescriptor md = FindMember( "RenderFormat" );
			if( md != null ) md.Visible = visible;

			md = FindMember( "XslFile" );
			if( md != null ) md.Visible = visible;
			
			md = FindMember( "ConfigFile" );
			if( md != null ) md.Visible = visible;

			md = FindMember( "CssFile" );
			if( md != null ) md.Visible = visible;

			md = FindMember( "RenderBusinessGraphicAsSvg" );
			if( md != null ) md.Visible = visible;

			md = FindMember( "RenderDiagramAsSvg" );
			if( md != null ) md.Visible = visible;

			md = FindMember( "ImageFormat" );
			if( md != null ) md.Visible = visible;
			
			md = FindMember( "BusinessGraphicSize" );
			if( md != null ) md.Visible = visible;
			
			grid.Refresh(  );
		}

		public override bool HasMemberCollection( AlfaMemberDescriptor md )
		{
			// Seven members get value lists from GetMemberCollection.
			if( md.Name == "XslFile" ) return true;
			if( md.Name == "ConfigFile" ) return true;
			if( md.Name == "CssFile" ) return true;
			if( md.Name == "BaseClass" ) return true;
			if( md.Name == "BaseSelector" ) return true;
			if( md.Name == "BaseProfile" ) return true;
			if( md.Name == "BaseObjectView" ) return true;

			return base.HasMemberCollection( md );
		}

		public override bool IsMemberCollectionExclusive( AlfaMemberDescriptor md )
		{
			// Only these four are forced exclusive; BaseSelector, BaseProfile and BaseObjectView
			// take whatever the base decides.
			if( md.Name == "XslFile" ) return true;
			if( md.Name == "ConfigFile" ) return true;
			if( md.Name == "CssFile" ) return true;
			if( md.Name == "BaseClass" ) return true;

			return base.IsMemberCollectionExclusive( md );
		}
		
		public override TypeConverter.StandardValuesCollection GetMemberCollection( AlfaMemberDescriptor md )
		{
			if( md.Name == "XslFile" )
			{
	            AlfaSql sql = new AlfaSql( "ALFA_IDOCUMENT", "NAME", "NAME" );
            	// The doubled backslashes are C# escapes, so the stored pattern reads
            	// IDOC:\SYSTEM\XSL\%.xsl, with % as the LIKE wildcard for the file name.
            	sql.Where = "PATH LIKE 'IDOC:\\SYSTEM\\XSL\\%.xsl'";
            	sql.MatchCase = false;
				AlfaDataSet el = AlfaRunTimeEnv.ModelSource.GetDataSet(  sql );
	            AlfaStrArray arr = new AlfaStrArray(  );
	            for( int n = 0; n < el.Count; n++ )
	            	arr.Add( el.GetString( n, "NAME" ) );
            	// An empty first entry lets the user clear the choice; every list built in this
            	// method starts with one.
            	arr.Insert( 0,"" );
            	
				return new TypeConverter.StandardValuesCollection( arr );
			}
			if( md.Name == "ConfigFile" )
			{
	            AlfaSql sql = new AlfaSql( "ALFA_IDOCUMENT", "NAME", "NAME" );
            	// Configuration files are looked up in the XSL folder, by their .conf extension.
            	sql.Where = "PATH LIKE 'IDOC:\\SYSTEM\\XSL\\%.conf'";
            	sql.MatchCase = false;
				AlfaDataSet el = AlfaRunTimeEnv.ModelSource.GetDataSet(  sql );
	            AlfaStrArray arr = new AlfaStrArray(  );
	            for( int n = 0; n < el.Count; n++ )
	            	arr.Add( el.GetString( n, "NAME" ) );
            	arr.Insert( 0,"" );
            	
				return new TypeConverter.StandardValuesCollection( arr );
			}
			if( md.Name == "CssFile" )
			{
	            AlfaSql sql = new AlfaSql( "ALFA_IDOCUMENT", "NAME", "NAME" );
            	sql.Where = "PATH LIKE 'IDOC:\\SYSTEM\\CSS\\%.css'";
            	sql.MatchCase = false;
	            AlfaDataSet el = AlfaRunTimeEnv.ModelSource.GetDataSet(  sql );
	            AlfaStrArray arr = new AlfaStrArray(  );
	            for( int n = 0; n < el.Count; n++ )
	            	arr.Add( el.GetString( n, "NAME" ) );
            	arr.Insert( 0,"" );
            	
				return new TypeConverter.StandardValuesCollection( arr );
			}
			if( md.Name == "BaseClass" )
			{
				AlfaStrArray arr = AlfaRunTimeEnv.ModelSource.GetAllSubClassesNames( "SEMANTICCLASS" );
				arr.Sort(  );
            	arr.Insert( 0, "" );
				return new TypeConverter.StandardValuesCollection( arr );
			}
			if( md.Name == "BaseSelector" )
			{
	            AlfaStrArray arr = AlfaRunTimeEnv.ModelSource.ViewManager.GetXmlObjectsByGroup( "ObjectSelectors" );
				arr.Sort(  );
            	// The prefix is added after sorting and before the empty entry. A selector named
            	// Default therefore appears as StandardSelector:Default, while the blank choice
            	// stays empty.
            	arr.AddPrefix( "StandardSelector:" );
            	arr.Insert( 0, "" );

				return new TypeConverter.StandardValuesCollection( arr );
			}
			if( md.Name == "BaseProfile" )
			{
	            AlfaStrArray arr = AlfaRunTimeEnv.ModelSource.ViewManager.GetXmlObjectsByGroup( "ObjectProfiles" );
				arr.Sort(  );
            	arr.Insert( 0,"" );

				return new TypeConverter.StandardValuesCollection( arr );
			}
			if( md.Name == "BaseObjectView" )
			{
				AlfaStrArray arr = new AlfaStrArray(  );
				// Object view names come from the view manager's ObjectViews, each cast to
				// AlfaObjectDef, and are then sorted.
				for( int n = 0; n < AlfaRunTimeEnv.ModelSource.ViewManager.ObjectViews.Count; n++ )
					arr.Add( ( (AlfaObjectDef)AlfaRunTimeEnv.ModelSource.ViewManager.ObjectViews[ n ] ).Name );
				
				arr.Sort(  );
            	arr.Insert( 0, "" );

				return new TypeConverter.StandardValuesCollection( arr );
			}
			
			return base.GetMemberCollection( md );
		}

		public override IList GetObjectsForCollectionEditor( AlfaObjPropDescriptor pd, IList attrArray )
		{
			// The stored comma string is split, and each entry is pre-checked as is, without a
			// check against the offered properties. The offered ones are the persistent, simple,
			// non-text global properties of BaseClass.
			if( pd.Name == "BaseShowProps" )
			{
				AlfaExportDef eddDef = (AlfaExportDef)BaseObject;
				AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;

				AlfaClass c = ms.FindClassByName( eddDef.BaseClass );
				// With no resolvable base class, nothing is offered and nothing is checked;
				// attrArray stays untouched.
				if( c == null ) return new AlfaStrArray(  );

				//set checkbox
				AlfaStrArray sarr = new AlfaStrArray(  );
				sarr.Set( eddDef.BaseShowProps, ',' );

				for( int n = 0; n < sarr.Count; n++ )
					attrArray.Add( sarr[ n ] );

				//get available
				AlfaStrArray sa = new AlfaStrArray(  );
				AlfaPropertyArray pa = c.GlobalProperties;
				for( int n = 0; n < pa.Count; n++ )
				{
					if(
						pa[ n ].IsSimple(  ) &&
						!pa[ n ].IsText(  ) &&
						pa[ n ].IsPersistent
					) sa.Add( pa[ n ].Name );
				}

				return sa;
			}
			return new AlfaStrArray(  );
		}

		public override object SetObjectsFromCollectionEditor( AlfaObjPropDescriptor pd, IList resArray )
		{
			if( pd.Name == "BaseShowProps" )
			{
				AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;

				string s = "";
				// Joined by hand with commas and no spaces: picks A, B and C give "A,B,C", and no
				// picks give an empty string. Other members return null.
				for( int n = 0; n < resArray.Count; n++ )
				{
					if( n > 0 ) s += ",";
					s += (string)resArray[ n ];
				}
				return s;
			}
			return null;
		}
	}
}
