using System;

namespace QuanoLix
{
	public partial class AlfaExplNodeDef
	{
		private string imageProperties = "";

		/// <summary>
		/// The properties that make up the caption of a node of this class: comma-separated
		/// property names; "" when unset (the class's own image properties are used then).
		/// </summary>
		public string ImageProperties
		{
			get { return imageProperties; }
			set { imageProperties = value ?? ""; }
		}
	}
}
