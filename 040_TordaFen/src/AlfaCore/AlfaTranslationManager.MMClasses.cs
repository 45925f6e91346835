using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaTranslationManager
	{
		/// <summary>
		/// The classes that describe the meta-model (filled by AlfaMMInfoGenerator from the class
		/// definitions): their captions, hints and descriptions are the meta-model's own texts and are
		/// translated with it, so the instance translation of data classes leaves them out.
		/// </summary>
		public static readonly AlfaStrArray MMClassesForTranslations = new AlfaStrArray(
			"ALFA_MM_CLASS_INFO,ALFA_MM_STEREOTYPE_INFO,ALFA_MM_PROP_INFO,ALFA_MM_RELATION_INFO,ALFA_MM_ENUM_INFO,ALFA_MM_GENOPS_INFO,ALFA_CS_CLASSSETTINGS_PROP,ALFA_CS_CLASSSETTINGS_GENOPS", ',');
	}
}
