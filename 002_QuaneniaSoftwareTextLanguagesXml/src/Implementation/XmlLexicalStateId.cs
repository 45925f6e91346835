using System.ComponentModel;
using System.Reflection;
using QuaneniaSoftware.Text.Lexing.Implementation;

namespace QuaneniaSoftware.Text.Languages.Xml.Implementation;

/// <summary>Represents a set of constants for XML lexical states.</summary>
public class XmlLexicalStateId : LexicalStateIdProviderBase
{
	/// <summary>The default state.</summary>
	public const int Default = 1;

	/// <summary>Inside a start tag.</summary>
	public const int StartTag = 2;

	/// <summary>Inside an attribute value that uses double quotes.</summary>
	public const int StartTagAttributeDoubleQuoteValue = 3;

	/// <summary>Inside an attribute value that uses single quotes.</summary>
	public const int StartTagAttributeSingleQuoteValue = 4;

	/// <summary>Inside an end tag.</summary>
	public const int EndTag = 5;

	/// <summary>A comment.</summary>
	public const int Comment = 6;

	/// <summary>A processing instruction.</summary>
	public const int ProcessingInstruction = 7;

	/// <summary>A document type declaration.</summary>
	public const int DocTypeDeclaration = 8;

	/// <summary>A document type declaration internal subset.</summary>
	public const int DocTypeDeclarationInternalSubset = 9;

	/// <summary>A declaration.</summary>
	public const int Declaration = 10;

	/// <summary>A CDATA section.</summary>
	public const int CDataSection = 11;

	/// <summary>Gets the maximum lexical state id.</summary>
	/// <value>The maximum lexical state id.</value>
	public override int MaxId => CDataSection;

	/// <summary>Gets the minimum lexical state id.</summary>
	/// <value>The minimum lexical state id.</value>
	public override int MinId => Default;

	/// <summary>Indicates whether the provider has an lexical state with the specified id.</summary>
	/// <param name="id">The lexcial state id.</param>
	/// <returns>
	/// <b>true</b> if a lexical state identifier exists for <paramref name="id" />; otherwise, <b>false</b>.
	/// </returns>
	public override bool ContainsId(int id)
	{
		// Ids are contiguous from Default (1) to CDataSection (11), so a range check is enough;
		// adding a state past CDataSection requires MaxId to move with it.
		if (id >= MinId)
		{
			return id <= MaxId;
		}

		return false;
	}

	/// <summary>Returns the description for the specified lexical state.</summary>
	/// <param name="id">The lexical state id.</param>
	/// <returns>The description of the lexical state.</returns>
	public override string GetDescription(int id)
	{
		// Reflection looks up the constant whose value equals the id; only the public static
		// fields declared here are considered, so the lookup works for ids 1 through 11 only.
		FieldInfo[] fields = typeof(XmlLexicalStateId).GetFields(BindingFlags.Static | BindingFlags.Public);
		for (int i = 0; i < fields.Length; i++)
		{
			FieldInfo fieldInfo = fields[i];
			if (id.Equals(fieldInfo.GetValue(null)))
			{
				object[] customAttributes = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), inherit: false);
				if (customAttributes != null && customAttributes.Length != 0)
				{
					// No constant here carries a DescriptionAttribute, so in practice the field
					// name is returned, e.g. "CDataSection" for 11.
					return ((DescriptionAttribute)customAttributes[0]).Description;
				}

				return fieldInfo.Name;
			}
		}

		// An unknown id, such as 0 or 12, yields null rather than throwing.
		return null;
	}

	/// <summary>Returns the identifier for the specified lexical state.</summary>
	/// <param name="id">The lexical state id.</param>
	/// <returns>The identifier of the lexical state.</returns>
	public override string GetKey(int id)
	{
		FieldInfo[] fields = typeof(XmlLexicalStateId).GetFields(BindingFlags.Static | BindingFlags.Public);
		for (int i = 0; i < fields.Length; i++)
		{
			FieldInfo fieldInfo = fields[i];
			if (id.Equals(fieldInfo.GetValue(null)))
			{
				// The key is the constant's field name, so renaming a constant changes the key
				// that callers see.
				return fieldInfo.Name;
			}
		}

		return null;
	}
}
