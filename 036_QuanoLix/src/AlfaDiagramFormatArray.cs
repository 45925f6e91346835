namespace QuanoLix
{
	public partial class AlfaDiagramFormatArray
	{
		/// <summary>
		/// Fills the list with the standard paper formats (portrait, in millimeters), the default
		/// format among them, and last the custom format whose size the user sets.
		/// </summary>
		private void Init()
		{
			Add(new AlfaDiagramFormat("A0 841x1189", 841, 1189));
			Add(new AlfaDiagramFormat("A1 594x841", 594, 841));
			Add(new AlfaDiagramFormat("A2 420x594", 420, 594));
			Add(new AlfaDiagramFormat("A3 297x420", 297, 420));
			Add(new AlfaDiagramFormat(AlfaDiagramFormat.DefaultFormatName, AlfaDiagramFormat.DefaultFormatSize.Width, AlfaDiagramFormat.DefaultFormatSize.Height));
			Add(new AlfaDiagramFormat("A5 148x210", 148, 210));
			Add(new AlfaDiagramFormat(AlfaDiagramFormat.ConvertObsolete("Letter"), 216, 279));
			Add(new AlfaDiagramFormat(AlfaDiagramFormat.ConvertObsolete("Legal"), 216, 356));
			Add(new AlfaDiagramFormat(AlfaDiagramFormat.CustomFormatName, AlfaDiagramFormat.CustomFormatSize.Width, AlfaDiagramFormat.CustomFormatSize.Height));
		}
	}
}
