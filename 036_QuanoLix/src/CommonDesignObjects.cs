/*
 * AlfaDiagramFormat holds a named page size: width, height, unit and a landscape flag, all
 * serialised through DataContract. AlfaDiagramFormatArray is a typed ArrayList of these formats.
 * It can look a format up by exact name, build a copy that leaves out the custom-format entry, and
 * collect the names in order. The public constructors call Init. The private constructor called
 * with true skips Init, and StandardFormats uses it so the filtered list starts empty.
 */
using System.Runtime.Serialization;
using MibeNor;
using QuanoLix.Utilities;

namespace QuanoLix
{
	/// <summary>
	/// With the help of this object
	/// the format of diagram, displayed on the computer's display, is defined.
	/// </summary>
	[DataContract] 
	public class AlfaDiagramFormat
	{
		//Fields--------------------
		[DataMember]
		private string name;

		[DataMember]
		private bool bLandscape;

		[DataMember]
		private System.Drawing.Size size = new System.Drawing.Size(0, 0);

		[DataMember] 
		private AlfaDiagramFormatSizeUnit unit = AlfaDiagramFormatSizeUnit.Millimeter;

		//Constants-------------------
		public static readonly string DefaultFormatName = "A4 210x297";
		public static readonly System.Drawing.Size DefaultFormatSize = new System.Drawing.Size(210,297);

		public static readonly string CustomFormatName = "Custom Format";
		public static readonly System.Drawing.Size CustomFormatSize = new System.Drawing.Size(300,300);

		//Methods----------------

		public AlfaDiagramFormat( string aName, int aWidth, int aHeight )
		{
			name = aName;
			size = new System.Drawing.Size(aWidth,aHeight);
			// Landscape is worked out only here, as width strictly greater than height. So 297x210
			// gives true, while 210x297 and the square 300x300 give false. Later changes through
			// Size, Width or Height do not update it.
			bLandscape = size.Width > size.Height;
		}
		public AlfaDiagramFormat( string aName, int aWidth, int aHeight, AlfaDiagramFormatSizeUnit anUnit )
		{
			name = aName;
			size = new System.Drawing.Size(aWidth,aHeight);
			unit = anUnit;
			// Same landscape rule as the other constructor; only the unit differs from the
			// Millimeter default.
			bLandscape = size.Width > size.Height;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		public System.Drawing.Size Size
		{
			get { return size; }
			set { size = value; }
		}
		public int Width
		{
			get { return size.Width; }
			// Size is a struct held directly in the field, so this writes into the stored value
			// rather than into a copy.
			set { size.Width = value; }
		}
		public int Height
		{
			get { return size.Height; }
			set { size.Height = value; }
		}
		public AlfaDiagramFormatSizeUnit Unit
		{
			get { return unit; }
			set { unit = value; }
		}
		public bool Landscape
		{
			get { return bLandscape; }
			set { bLandscape = value; }
		}

		/// <summary>
		/// Maps the two legacy names "Letter" and "Legal" to their current display names, which
		/// include the inch dimensions. Any other string, null included, comes back unchanged.
		/// </summary>
		public static string ConvertObsolete(string aFormat)
		{
			switch (aFormat)
			{
				case "Letter":
					return "Letter (8.5\" x 11\")";

				case "Legal":
					return "Legal (8.5\" x 14\")";
			}
			return aFormat;
		}
	}

	/// <summary>
	/// With the help of this object
	/// the format of diagram, displayed on the computer's display, is defined.
	/// </summary>
	public partial class AlfaDiagramFormatArray : System.Collections.ArrayList
	{
		public AlfaDiagramFormatArray( )
		{
			Init();
		}
		public AlfaDiagramFormatArray( int capacity )
			: base(capacity)
		{
			Init();
		}
		/// <summary>
		/// With false this behaves like the default constructor; with true the list starts with no
		/// entries.
		/// </summary>
		private AlfaDiagramFormatArray(bool bEmpty)
		{
			if( !bEmpty ) Init();
		}

		public AlfaDiagramFormat this[int index]
		{
			get { return (AlfaDiagramFormat)(base[index]); }
			set { base[index] = value; }
		}

		/// <summary>
		/// Builds a new list on each call holding the same format objects, minus any whose Name
		/// equals CustomFormatName exactly. This list itself is not changed.
		/// </summary>
		public AlfaDiagramFormatArray StandardFormats
		{
			get
			{
				AlfaDiagramFormatArray list = new AlfaDiagramFormatArray(true);
				for( int i = 0; i < Count; i++ )
				{
					AlfaDiagramFormat format = this[i];
					if( format.Name != AlfaDiagramFormat.CustomFormatName )
						list.Add(format);
				}
				return list;
			}
		}

		/// <summary>
		/// Linear, case-sensitive search. If names repeat, the first match wins; if none matches,
		/// the result is null.
		/// </summary>
		public AlfaDiagramFormat FindByName( string aName )
		{
			AlfaDiagramFormat result = null;

			for( int i = 0; i < Count ;i++ )
			{
				AlfaDiagramFormat format = this[i];
				if( format.Name == aName )
				{
					result = format;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Names come out in list order, with duplicates kept.
		/// </summary>
		public AlfaStrArray GetNames()
		{
			AlfaStrArray array = new AlfaStrArray();
			// The cast makes this call List<string>.Add itself, not any Add declared on
			// TorlafenStrArray.
			for ( int i = 0; i < Count; i++ ) ((System.Collections.Generic.List<string>)array).Add( this[i].Name );
			return array;
		}
	}


}
