using System;

namespace QuanoLix
{
	/// <summary>
	/// One stored configuration of a definition that has several (IDefMultipleConfigurable): a copy of
	/// the definition's serialized content, read and written through DefConfig under its own XML tag.
	/// </summary>
	public interface IDefConfig : IAlfaXmlSerializable
	{
	}
}
