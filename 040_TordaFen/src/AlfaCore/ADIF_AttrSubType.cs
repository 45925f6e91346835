using System;

namespace AlfaCore
{
	/// <summary>
	/// What an ADIF attribute stands for in the meta-model: a plain attribute, a hierarchy
	/// (relation whose back relations are rescanned), an indicator or a role. Stored by name in
	/// the scheme XML (attribute "SubType").
	/// </summary>
	public enum ADIF_AttrSubType
	{
		Attribute,
		Hierarchy,
		Indicator,
		Role,
	}
}
