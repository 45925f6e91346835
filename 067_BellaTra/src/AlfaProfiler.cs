/*
 * Loads and saves a profiler configuration as XML: a root element whose child Options elements are
 * each parsed into a BellaTra.Options object and collected in a list. Reading from a file walks
 * each top-level element through a subtree reader into the list reader, and writing builds the
 * whole document in memory and returns it as a string. PrfUseCase holds one use case and maps its
 * properties to and from the attributes of a UseCase element.
 */
using System;
using QuanoLix;
using System.Xml;
using System.Collections;
using BellaTra;
using System.IO;
using System.Text;

namespace BellaTra
{
	public class PrfUseCase  
	{
		public int UseCaseID = -1;

		public double averTime;

		private string name = "";
		private string profile = "";

		public TimeSpan lastTime = new TimeSpan( 0 );
		public TimeSpan maxTime = new TimeSpan( 0 );
		public TimeSpan minTime = new TimeSpan( 0 );

		private int _category;
	
		private string _bookmark = "";
		private string _comments = "";

		public int iAccess;
		public int iSkiped;
		public double totalTime;
		
		private int _frequency = 1;
	
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				name = value;
			}
		}

		public int Category
		{
			get
			{
				return this._category;
			}
			set
			{
				this._category = value;
			}
		}

		public string Profile
		{
			get
			{
				return this.profile;
			}
			set
			{
				this.profile = value;
			}
		}

		public string Bookmark
		{
			get
			{
				return this._bookmark;
			}
			set
			{
				this._bookmark = value;
			}
		}

		public int Frequency
		{
			get
			{
				return this._frequency;
			}
			set
			{
				this._frequency = value;
			}
		}

		public string Comments
		{
			get
			{
				return this._comments;
			}
			set
			{
				this._comments = value;
			}
		}

		/// <summary>
		/// Copies known attributes into fields and ignores the rest; Category and Frequency must be
		/// integer text or XmlConvert throws.
		/// </summary>
		public void ReadXml( XmlReader reader )
		{
			if ( !reader.HasAttributes )
				return;

			for ( int i = 0; i < reader.AttributeCount; i++ )
			{
				reader.MoveToAttribute( i );

				if ( reader.Name == "Name" )
				{
					this.name = reader.Value;
				}
				else
					if ( reader.Name == "Profile" )
					{
						this.profile = reader.Value;
					}
					else
						if ( reader.Name == "Comments" )
						{
							this._comments = reader.Value;
						}
						else
							if ( reader.Name == "Category" )
							{
								this._category = XmlConvert.ToInt32( reader.Value );
							}
							else
								if ( reader.Name == "Frequency" )
								{
									this._frequency = XmlConvert.ToInt32( reader.Value );
								}
								else
									if ( reader.Name == "Bookmark" )
									{
										this._bookmark = reader.Value;
									}
			}

			// Puts the reader back on the element so the caller can continue reading from it.
			reader.MoveToElement();
		}

		/// <summary>
		/// Writes Name, Bookmark, Frequency and Category only, so Profile and Comments read by
		/// ReadXml are not written back here.
		/// </summary>
		internal void WriteXml( AlfaXmlWriter xmlWriter )
		{
			xmlWriter.WriteStartElement( "UseCase" );
			xmlWriter.WriteAttributeString( "Name", this.Name );
			xmlWriter.WriteAttributeString( "Bookmark", this._bookmark );
			xmlWriter.WriteAttributeString( "Frequency", this._frequency.ToString() );
			xmlWriter.WriteAttributeString( "Category", this._category.ToString() );
			xmlWriter.WriteEndElement();
			xmlWriter.WriteRaw( "\r\n" );
		}
	}
	
	public class Profiler
	{
		/// <summary>
		/// Holds BellaTra.Options items; WriteXml casts each entry, so any other type there throws
		/// InvalidCastException.
		/// </summary>
		private ArrayList _Options = new ArrayList();
		
		public ArrayList Options
		{
			get
			{
				return this._Options;
			}
			set
			{
				this._Options = value;
			}
		}

		/// <summary>
		/// Replaces the list with the Options children of the element the first Read lands on; an
		/// empty root leaves the list empty.
		/// </summary>
		public void ReadXml( XmlReader reader )
		{
			this._Options.Clear();

			if ( !reader.Read() || reader.IsEmptyElement )
			{
				return;
			}

			// Reading stops at the first end-element tag this loop meets, so Options.ReadXml
			// decides how far the reader moves inside each Options element.
			while ( reader.Read() )
			{
				switch ( reader.NodeType )
				{
					case XmlNodeType.Element:

						if ( reader.Name == "Options" )
						{
							BellaTra.Options o = new BellaTra.Options();
							o.ReadXml( reader );
							this._Options.Add( o );
						}


						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		/// <summary>
		/// A name that does not exist relative to the working directory is retried under the
		/// application's base directory.
		/// </summary>
		public void ReadXml( string aFileName )
		{
			XmlTextReader xmlReader = null;

			try
			{
				FileInfo fi = new FileInfo( aFileName );
				if ( !fi.Exists )
				{
					aFileName = AppDomain.CurrentDomain.BaseDirectory + aFileName;
				}

				xmlReader = new XmlTextReader( aFileName );
				// With no resolver, external DTDs and entities referenced by the file are not
				// fetched.
				xmlReader.XmlResolver = null;
				while ( xmlReader.Read() )
				{
					switch ( xmlReader.NodeType )
					{
						case XmlNodeType.Element:
							// Each subtree reader starts before its element, which matches the
							// initial Read in the overload above.
							using ( XmlReader subtree = xmlReader.ReadSubtree() )
							{
								this.ReadXml( subtree );
							}
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if ( xmlReader != null )
				{
					xmlReader.Close();
				}
			}
		}

		private static bool ParseConfiguration()
		{
			return true;
		}

		/// <summary>
		/// Writes the document as UTF-16 into a memory stream and decodes it back with the same
		/// encoding.
		/// </summary>
		public string WriteXml()
		{
			MemoryStream ms = new MemoryStream( 1024 );
			AlfaXmlWriter xmlWriter = new AlfaXmlWriter( ms, Encoding.Unicode );

			if ( ParseConfiguration() )
			{
				xmlWriter.WriteStartElement( "Profiler" );
				foreach ( object o in _Options )
				{
					((BellaTra.Options)o).WriteXml( xmlWriter );
				}
				xmlWriter.WriteEndElement();
 			}
			else
            {
				xmlWriter.WriteStartElement( "Profiler" );
				xmlWriter.WriteEndElement();

			}

			xmlWriter.Flush();

			// Rewinds the stream after flushing, since reading would otherwise start at its end
			// and return an empty string.
			ms.Position = 0;
			string report = new StreamReader( ms, Encoding.Unicode ).ReadToEnd();
			xmlWriter.Close();
			return report;
		}
	}
}
