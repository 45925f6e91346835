using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// One action of a button: an Action element of the button's ActionsXml, kept as the
	/// attributes of the element (in their order) and its text.
	/// </summary>
	public class ButtonAction
	{
		private readonly List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();
		private string text = "";

		public ButtonAction()
		{
		}

		/// <summary>Copy of anAction, independent of it.</summary>
		public ButtonAction(ButtonAction anAction)
		{
			attributes.AddRange(anAction.attributes);
			text = anAction.text;
		}

		/// <summary>The text of the Action element ("" when it has none).</summary>
		public string Text
		{
			get { return text; }
		}

		/// <summary>
		/// The value of the attribute aName of the Action element (the first one when it is
		/// repeated), or "" when the element has no such attribute.
		/// </summary>
		public string GetAttribute(string aName)
		{
			foreach (KeyValuePair<string, string> attribute in attributes)
			{
				if (attribute.Key == aName)
				{
					return attribute.Value;
				}
			}
			return "";
		}

		/// <summary>
		/// Reads the Action element the reader stands on: its attributes and its text (nested
		/// elements are passed over). The reader is left on the element's end (or on the element
		/// itself when it is empty), so the caller's next Read moves to what follows.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			attributes.Clear();
			text = "";
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					attributes.Add(new KeyValuePair<string, string>(reader.Name, reader.Value));
				}
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
			if (reader.IsEmptyElement)
			{
				return;
			}
			int depth = reader.Depth;
			StringBuilder sb = new StringBuilder();
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
				{
					break;
				}
				if (reader.Depth == depth + 1 && (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA))
				{
					sb.Append(reader.Value);
				}
			}
			text = sb.ToString();
		}
	}
}
