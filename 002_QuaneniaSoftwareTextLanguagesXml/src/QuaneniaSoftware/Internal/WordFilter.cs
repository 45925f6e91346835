using System.Collections.Generic;

namespace QuaneniaSoftware.Internal;

/// <summary>Accepts or rejects values according to a declared set of values.</summary>
internal class WordFilter
{
	private enum FilterMode
	{
		Any = 0,
		Excluded = 1,
		Allowed = 2,
	}

	private HashSet<string> values;
	private FilterMode mode;

	private FilterMode GetMode()
	{
		return mode;
	}

	private void SetMode(FilterMode value)
	{
		mode = value;
	}

	/// <summary>
	///  Initializes a new instance of the <see cref="WordFilter" /> class.
	/// </summary>
	public WordFilter(string typeAndRequirement, string? defaultValue)
	{
		values = new HashSet<string>();
		typeAndRequirement = (typeAndRequirement ?? string.Empty).Trim();
		defaultValue = (defaultValue ?? string.Empty).Trim();
		// An empty declaration, or the first recognised keyword, accepts every value.
		if (typeAndRequirement.Length == 0 || typeAndRequirement == StringResources.Qpz(5046))
		{
			SetMode(FilterMode.Any);
			return;
		}

		if (typeAndRequirement == StringResources.Qpz(5060))
		{
			SetMode(FilterMode.Excluded);
			// In Excluded mode only the trimmed default value is rejected; an absent default adds
			// the empty string.
			values.Add(defaultValue);
			return;
		}

		SetMode(FilterMode.Allowed);
		// Each whitespace-separated word becomes an allowed value; two keywords map to the empty
		// string and to the default, and duplicate words collapse in the set.
		string[] array = SplitAtWhitespace(typeAndRequirement);
		foreach (string text in array)
		{
			if (text == StringResources.Qpz(5078))
			{
				values.Add(string.Empty);
			}
			else if (text == StringResources.Qpz(5096))
			{
				values.Add(defaultValue);
			}
			else
			{
				values.Add(text);
			}
		}
	}

	/// <summary>
	///  Splits the specified value at all whitespace chars.
	/// </summary>
	private static string[] SplitAtWhitespace(string value)
	{
		return value.Split(new char[4] { ' ', '\t', '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
	}

	/// <summary>
	///  Returns whether the specified value is accepted.
	/// </summary>
	public bool Matches(string value)
	{
		return GetMode() switch
		{
			FilterMode.Any => true,
			FilterMode.Excluded => !values.Contains(value),
			_ => values.Contains(value),
		};
	}
}
