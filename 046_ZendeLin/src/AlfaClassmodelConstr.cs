using System;
using AlfaCore;

namespace ZendeLin
{
	/// <summary>
	/// Names of meta-model classes that the design templates name in their attributes.
	/// Each constant holds the class name that follows the "Classname" prefix.
	/// </summary>
	public static class AlfaClassmodelConstr
	{
		/// <summary>The class of the design templates (the same name as AlfaClassAttribute.DesignTemplate).</summary>
		public const string ClassnameAlfaDesignTemplate = AlfaClassAttribute.DesignTemplate;
		/// <summary>The class whose methods handle an ADIF export.</summary>
		public const string ClassnameADIF_ExportHandler = "ADIF_ExportHandler";
	}
}
