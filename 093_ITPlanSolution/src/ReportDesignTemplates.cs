using System.Linq.Expressions;

using AlfaCore;
using QuanoLix;
using ZendeLin;
 
using System.Drawing.Design;

using PrideRen;

namespace ITPlanSolution
{
	// design template to define a size
	[AlfaClass( "AlfaDesignTemplate" )]
	public class SizeDesignTemplate
	{
		[AlfaDMember( "Width", "Width" )]
		public int Width;

		[AlfaDMember( "Height", "Height" )]
		public int Height;
	}

	// design template to define a 2D distance
	[AlfaClass( "AlfaDesignTemplate" )]
	public class Distance2DDesignTemplate
	{
		/// <summary>
		/// Shown alongside separate horizontal and vertical values; how All combines with them is
		/// left to the user of the template.
		/// </summary>
		[AlfaDMember( "All", "All" )]
		public int All;

		/// <summary>
		/// Caption reads Horizontal while the member name stays Width, so code addresses it as
		/// Width.
		/// </summary>
		[AlfaDMember( "Horizontal", "Width" )]
		public int Width;

		[AlfaDMember( "Vertical", "Height" )]
		public int Height;
	}

	// design template to define a rectange
	[AlfaClass( "AlfaDesignTemplate" )]
	public class RectangleDesignTemplate
	{
		/// <summary>
		/// Captions Left and Top map to the member names X and Y.
		/// </summary>
		[AlfaDMember( "Left", "X" )]
		public int x;
		[AlfaDMember( "Top", "Y" )]
		public int y;
		[AlfaDMember( "Width", "Width" )]
		public int Width;
		[AlfaDMember( "Height", "Height" )]
		public int Height;
	}

	// design template to define the text atttributes of a diagram item
	[AlfaClass( "AlfaDesignTemplate" )]
	public class DiagramItemTextAttributesTemplate : TextAttributesTemplate
	{
		/// <summary>
		/// Held as text rather than a bool, unlike a plain flag.
		/// </summary>
		[AlfaDMember( "Word Wrap", "WordWrap" )]
		public string wordWrap;
	}
}
