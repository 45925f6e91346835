/*
 * Holds diagram display settings read from an XML definition stored in the model. The root
 * element's attributes give the link-count decoration flag and the node and link thresholds, and
 * its child elements become per-class decoration entries and named item sizes. GetFromDB loads the
 * definition and ReadXml walks the XML, handing each child element to the matching class's own
 * ReadXml, which reads only attributes and returns the reader to the element. Lookups by class or
 * size name are linear searches. The file also has a small bar chart builder whose items keep one
 * value per series and are turned into framework chart objects on demand.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;
using System;
using System.Collections;
using System.Xml;
using System.Drawing;

namespace ITPlanSolution
{
	public class DiagramInformationFlowDef
	{

		/// <summary>
		/// Defaults kept when the XML omits an attribute or, for the thresholds, gives a value that
		/// is not an integer.
		/// </summary>
		private bool bLinkCountDecoration = true;
		private int nodeNumberThreshold = 500;
		private int linkNumberThreshold = 500;
		private ArrayList classes = new ArrayList();
		private ArrayList sizeDefs = new ArrayList();

		public DiagramInformationFlowDef()
		{
		}

		public bool LinkCountDecoration
		{
			get { return bLinkCountDecoration; }
			set { bLinkCountDecoration = value; }
		}

		public int NodeNumberThreshold
		{
			get { return nodeNumberThreshold; }
			set { nodeNumberThreshold = value; }
		}

		public int LinkNumberThreshold
		{
			get { return linkNumberThreshold; }
			set { linkNumberThreshold = value; }
		}

		public ArrayList SizeDefs
		{
			get { return sizeDefs; }
		}

		/// <summary>
		/// The first entry with that exact class name wins; "" when none matches.
		/// </summary>
		public string GetClassProperties( string aClassName )
		{
			for ( int i = 0; i < classes.Count; i++ )
			{
				InformationFlowClassDef def = (InformationFlowClassDef)classes[i];
				if ( def.ClassName == aClassName )
				{
					return def.Properties;
				}
			}
			return "";
		}

		/// <summary>
		/// Same search as GetClassProperties, returning the whole entry or null.
		/// </summary>
		public InformationFlowClassDef GetClassDef( string aClassName )
		{
			for ( int i = 0; i < classes.Count; i++ )
			{
				InformationFlowClassDef def = (InformationFlowClassDef)classes[i];
				if ( def.ClassName == aClassName )
				{
					return def;
				}
			}
			return null;
		}

		/// <summary>
		/// First size definition with that exact name, or null.
		/// </summary>
		public UserItemSizeDef GetItemSizeDef( string aName )
		{
			for (int i = 0; i < sizeDefs.Count; i++)
			{
				UserItemSizeDef def = (UserItemSizeDef)sizeDefs[i];
				if (def.Name == aName)
				{
					return def;
                }
            }
			return null;
        }

		public AlfaDataSet CreateSizeDefDataSet( IAlfaContext aCntx )
		{
			// The first row is left empty, ahead of one row per size definition that holds its
			// name, with the caption translated for display.
			AlfaDataSet ds = aCntx.CreateDataSet( "", "" );
			ds.AddColumn( "Name", AlfaValueType.String, false );
			ds.AddEmptyRow();
			for (int i = 0; i < sizeDefs.Count; i++)
			{
				UserItemSizeDef def = (UserItemSizeDef)sizeDefs[i];
				AlfaDataSetRow dsr = ds.AddEmptyRow();
				dsr[0].Set( def.Name );
				dsr[0].TranslatedDatum = Tr.TranslateMM( def.Caption );
			}
			ds.SortByColumn( "Name" );
			return ds;
		}

		public void ReadXml( string aDef )
		{
			// An empty definition leaves every default in place.
			if (aDef == "")
				return;
			XmlTextReader reader = null;
			System.IO.StringReader sr = null;

			try
			{
				sr = new System.IO.StringReader( aDef );
				reader = new XmlTextReader( sr );

				// Skips ahead to an element named DiagramInformationFlowDef and lets the private
				// overload consume it; an end tag met at this level stops reading, and the finally
				// block closes both readers on every path, including parse exceptions.
				while ( reader.Read() )
				{
					switch ( reader.NodeType )
					{
						case XmlNodeType.Element:
							{
								if ( reader.Name == "DiagramInformationFlowDef" )
								{
									ReadXml( reader );
								}
								break;
							}
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if ( sr != null )
				{
					sr.Close();
				}
				if ( reader != null )
				{
					reader.Close();
				}
			}
		}

		private void ReadXml( XmlReader reader )
		{
			for ( int i = 0; i < reader.AttributeCount; i++ )
			{
				reader.MoveToAttribute( i );
				if ( reader.Name == "LinkCountDecoration" )
				{
					// An invalid boolean here is not caught, so XmlConvert's FormatException
					// leaves ReadXml; invalid thresholds below are swallowed and keep their
					// defaults.
					bLinkCountDecoration = XmlConvert.ToBoolean( reader.Value );
				}
				else if ( reader.Name == "LinkNumberThreshold" )
				{
					try 
					{
						linkNumberThreshold = XmlConvert.ToInt32( reader.Value );
					}
					catch 
					{}
				}
				else if ( reader.Name == "NodeNumberThreshold" )
				{
					try
					{
						nodeNumberThreshold = XmlConvert.ToInt32( reader.Value );
					}
					catch
					{} 
				}
			}
			// Moves back from the last attribute to the element so that IsEmptyElement and the
			// child loop see the element itself; a self-closing root has no children to read.
			reader.MoveToElement();
			if ( reader.IsEmptyElement )
				return;

			// The first pass sees the root element itself, which matches neither child name;
			// reading stops at the first end tag, so children are read through their attributes,
			// as in <UserItemSizeDef Name="Small" Width="20" Height="10"/>.
			do
			{
				switch ( reader.NodeType )
				{
					case XmlNodeType.Element:
						{
							if ( reader.Name == "InformationFlowClassDef" )
							{
								InformationFlowClassDef classdef = new InformationFlowClassDef();
								classdef.ReadXml( reader );
								classes.Add( classdef );
							}
							else if ( reader.Name == "UserItemSizeDef" )
							{
								UserItemSizeDef sizedef = new UserItemSizeDef();
								sizedef.ReadXml( reader );
								sizeDefs.Add( sizedef );
							}
							break;
						}
					case XmlNodeType.EndElement:
						return;
				}
			}
			while ( reader.Read() );
		}

		public static DiagramInformationFlowDef GetFromDB( IAlfaContext aCntx )
		{
			// Never returns null: without a stored definition the defaults are returned.
			DiagramInformationFlowDef ret = new DiagramInformationFlowDef();
			AlfaXmlObject def = aCntx.ModelSource.ViewManager.GetXmlObjectDef( "DiagramInformationFlowDef" );
			if ( def != null )
			{
				ret.ReadXml( def.XmlDef );
			}
			return ret;
		}

		public static string GetClassProperties( IAlfaContext aCntx, string aClassName )
		{
			// Loads the definition from the model again on each call.
			DiagramInformationFlowDef def = DiagramInformationFlowDef.GetFromDB( aCntx );
			if (def == null)
				return "";
			return def.GetClassProperties( aClassName );
		}
	}


	public class InformationFlowClassDef
	{

		private string className = "";
		private string properties = "";
		/// <summary>
		/// Defaults kept when the XML gives no value or one that fails to parse.
		/// </summary>
		private AlfaDecorationPosition position = AlfaDecorationPosition.Top;
		private Color backColor = System.Drawing.Color.Empty;
		private Color borderColor = System.Drawing.Color.Empty;

		public InformationFlowClassDef()
		{
		}

		public string ClassName
		{
			get {return className; }
		}

		public string Properties
		{
			get { return properties; }
		}

		public AlfaDecorationPosition Position
		{
			get { return position; }
		}

		public Color BackColor
		{
			get { return backColor; }
		}

		public Color BorderColor
		{
			get { return borderColor; }
		}

		public void ReadXml( XmlReader reader )
		{
			for ( int i = 0; i < reader.AttributeCount; i++ )
			{
				reader.MoveToAttribute( i );
				if ( reader.Name == "Properties" )
				{
					properties = reader.Value;
				}
				else if ( reader.Name == "ClassName" )
				{
					className = reader.Value;
				}
				else if ( reader.Name == "Position" )
				{
					try
					{
						// Enum.Parse takes a member name such as Top, case-sensitively; an unknown
						// name keeps the default.
						position = (AlfaDecorationPosition)Enum.Parse( typeof( AlfaDecorationPosition ), reader.Value );
					}
					catch
					{}
				}
				else if ( reader.Name == "BackColor" )
				{
					try
					{
						// ColorTranslator.FromHtml accepts forms such as "#FF0000" or a named
						// color; a value it rejects leaves Color.Empty.
						backColor = ColorTranslator.FromHtml( reader.Value );
					}
					catch
					{}
				}
				else if ( reader.Name == "BorderColor" )
				{
					try
					{
						borderColor = ColorTranslator.FromHtml( reader.Value );
					}
					catch
					{}
				}
			}
			// Puts the reader back on the element so the caller's loop continues from there.
			reader.MoveToElement();
		}
	}

	public class UserItemSizeDef
	{

		private bool bTiny = false;
		private string name = "";
		private string caption = "";
		/// <summary>
		/// Default size of 30 by 15 when Width or Height is missing or not an integer.
		/// </summary>
		private int width = 30;
		private int height = 15;

		public UserItemSizeDef()
		{
		}

		public bool Tiny
		{
			get { return bTiny; }
			set { bTiny = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Caption
		{
			get { return caption; }
			set { caption = value; }
		}


		public int Width
		{
			get { return width; }
			set { width = value; }
		}

		public int Height
		{
			get { return height; }
			set { height = value; }
		}

		/// <summary>
		/// Reads only attributes; unknown ones are ignored, and unparsable numbers or booleans keep
		/// their defaults.
		/// </summary>
		public void ReadXml( XmlReader reader )
		{
			for ( int i = 0; i < reader.AttributeCount; i++ )
			{
				reader.MoveToAttribute( i );
				if ( reader.Name == "Name" )
				{
					name = reader.Value;
				}
				else if ( reader.Name == "Caption" )
				{
					caption = reader.Value;
				}
				else if ( reader.Name == "Width" )
				{
					try
					{
						width = XmlConvert.ToInt32( reader.Value );
					}
					catch
					{}
				}
				else if ( reader.Name == "Height" )
				{
					try
					{
						height = XmlConvert.ToInt32( reader.Value );
					}
					catch
					{}
				}
				else if ( reader.Name == "Tiny" )
				{
					try
					{
						bTiny = XmlConvert.ToBoolean( reader.Value );
					}
					catch
					{}
				}
			}
			reader.MoveToElement();
		}
	}

	/// <summary>
	/// Builds a bar chart with one series per name given to the constructor; items are added
	/// through CreateItem so each has a value slot per series.
	/// </summary>
	public class EasyBarChart
	{
		private string name = "";
		private ArrayList items = new ArrayList();
		private ArrayList series = new ArrayList();

		public EasyBarChart( string aName, AlfaStrArray aSeries )
		{
			this.name = aName;
			series = new ArrayList();
			for( int i = 0; i < aSeries.Count; i++)
			{
				AlfaBarchartSerie aSerie = new AlfaBarchartSerie( aSeries[i] );
				series.Add( aSerie );
			}
		}

		public EasyBarChartItem CreateItem( string aName )
		{
			// The item gets one zero-filled slot per series, in series order.
			EasyBarChartItem item = new EasyBarChartItem( aName, series.Count );
			items.Add( item );
			return item;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public ArrayList Items
		{
			get { return items; }
		}

		/// <summary>
		/// Transposes item values into series: with series Cost and Risk and items A (1, 2) and B
		/// (3, 4), labels become A, B, the Cost series gets 1 then 3, and Risk gets 2 then 4.
		/// </summary>
		public AlfaBarchartGraphics CreateGraphicObject()
		{
			AlfaBarchartGraphics ret = new AlfaBarchartGraphics();
			ret.Header = name;

			AlfaStrArray labels = new AlfaStrArray();
			for( int i = 0; i < items.Count; i++ )
			{
				EasyBarChartItem bcItem = (EasyBarChartItem)items[i];
				labels.Add( bcItem.Name );
				for ( int j = 0; j < series.Count; j++ )
				{
					AlfaBarchartItem barChartItem = new AlfaBarchartItem( bcItem.Values[j] );
					((AlfaBarchartSerie)series[j]).Items.Add( barChartItem );
				}
			}

			ret.BarchartData.Labels = labels;
			for (int i = 0; i < series.Count; i++)
			{
				AlfaBarchartSerie aSerie = (AlfaBarchartSerie)series[i];
				ret.BarchartData.Series.Add( aSerie );
			}

			return ret;
		}
	}

	/// <summary>
	/// A labelled row of values, one per series, with a reference slot beside each value.
	/// </summary>
	public class EasyBarChartItem
	{
		private string name = "";
		private AlfaRealArray values;
		private AlfaRefArray refs;

		/// <summary>
		/// Both arrays start with aCount entries, zeros and empty references, so the setters can
		/// index any position below aCount.
		/// </summary>
		public EasyBarChartItem( string aName, int aCount )
		{
			this.name = aName;
			values = new AlfaRealArray();
			for ( int i = 0; i < aCount; i++ )
			{
				values.Add( 0 );
			}
			refs = new AlfaRefArray();
			for ( int i = 0; i < aCount; i++ )
			{
				refs.Add( AlfaReference.Empty );
			}
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public AlfaRealArray Values
		{
			get { return values; }
		}

		public void SetValue( int iPos, double aVal )
		{
			values[iPos]= aVal;
		}

		public void SumValue( int iPos, double aVal )
		{
			// Adds to the current value: a slot holding 2 becomes 5 after SumValue with 3.
			values[iPos] = (double)values[iPos] + aVal;
		}

		/// <summary>
		/// Also records a reference for that slot, which is kept only inside the item.
		/// </summary>
		public void SetValue( int iPos, double aVal, AlfaReference aRef )
		{
			values[iPos] = aVal;
			refs[iPos] = aRef;
		}
	}
}
