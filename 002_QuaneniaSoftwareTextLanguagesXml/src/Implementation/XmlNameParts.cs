namespace QuaneniaSoftware.Text.Languages.Xml.Implementation;

using System.Collections.Generic;

/// <summary>
/// Splits XML names into prefix and local name and resolves prefixes, for <see cref="ElementContext"/> and <see cref="AttributeContext"/>.
/// </summary>
internal static class XmlNameParts
{
	/// <summary>Splits <c>prefix:local</c>; a name without a colon has an empty prefix.</summary>
	public static void Split(string name, out string prefix, out string localName)
	{
		name ??= string.Empty;
		var index = name.IndexOf(':');
		prefix = index > 0 ? name.Substring(0, index) : string.Empty;
		localName = index > 0 ? name.Substring(index + 1) : name;
	}

	/// <summary>Gets the namespace URI bound to <paramref name="prefix"/> (empty for the default namespace), or an empty string.</summary>
	public static string Resolve(IDictionary<string, string> namespacePrefixMappings, string prefix)
	{
		if ((namespacePrefixMappings != null) && namespacePrefixMappings.TryGetValue(prefix ?? string.Empty, out var uri) && (uri != null))
			return uri;
		return string.Empty;
	}
}
