namespace QuaneniaSoftware.Text.Languages.Xml.Implementation;

/// <summary>
/// An attribute found while an XML context is built: the range of its name.
/// </summary>
public class XmlAttributeInfo
{
	private TextSnapshotRange textRange;

	/// <summary>Gets the range of the attribute name.</summary>
	public TextSnapshotRange GetTextRange()
	{
		return this.textRange;
	}

	/// <summary>Sets the range of the attribute name.</summary>
	public void SetTextRange(TextSnapshotRange value)
	{
		this.textRange = value;
	}
}
