using System.Collections.Generic;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// The document manager's use cases, kept in the model as the stored XML object "IDocManagerConfig":
	/// &lt;IDocManagerConfig&gt;&lt;UseCase Name=".."&gt;&lt;Folder Name=".." Path=".."/&gt;&lt;/UseCase&gt;&lt;/IDocManagerConfig&gt;.
	/// </summary>
	public class IDocManagerConfig
	{
		public const string XMLTAG = "IDocManagerConfig";

		private readonly AlfaModelSource _ms;

		public IDocManagerConfig(AlfaModelSource ms)
		{
			_ms = ms;
		}

		public List<IDocUseCase> UseCases { get; } = new List<IDocUseCase>();

		/// <summary>
		/// Reads the use cases from the stored XML object; with none stored the list stays empty.
		/// </summary>
		public void Init()
		{
			UseCases.Clear();
			AlfaXmlObject xmlObject = _ms.ViewManager.GetXmlObjectDef(XMLTAG);
			if (xmlObject == null || string.IsNullOrEmpty(xmlObject.XmlDef))
				return;

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xmlObject.XmlDef);
			foreach (XmlElement useCaseElement in doc.DocumentElement.GetElementsByTagName("UseCase"))
			{
				IDocUseCase useCase = new IDocUseCase { Name = useCaseElement.GetAttribute("Name") };
				foreach (XmlElement folderElement in useCaseElement.GetElementsByTagName("Folder"))
					useCase.Folders.Add(new IDocFolder { Name = folderElement.GetAttribute("Name"), Path = folderElement.GetAttribute("Path") });
				UseCases.Add(useCase);
			}
		}
	}
}
