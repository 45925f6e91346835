namespace QuaneniaSoftware.Text.Languages.Xml.Implementation
{
	using System.CodeDom.Compiler;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;
	using QuaneniaSoftware.Text.Tagging;
	using QuaneniaSoftware.Text.Tagging.Implementation;
	
	/// <summary>Represents a token tagger that can quickly provide tokens to classify document content without full parsing.</summary>
	public class XmlTokenTagger : TokenTagger
	{
		#region Private Fields
		
		/// <summary>
		/// Set once in the constructor and never null afterwards.
		/// </summary>
		private IXmlClassificationTypeProvider fClassificationTypeProvider;
		#endregion
		
		#region Constructors and Destructor
		
		/// <summary>Initializes a new instance of the <see cref="XmlTokenTagger"/> class.</summary>
		/// <param name="document">The document.</param>
		/// <param name="classificationTypeProvider">A classification type provider.</param>
		public XmlTokenTagger(ICodeDocument document, IXmlClassificationTypeProvider classificationTypeProvider) : base(document)
		{
			// A tagger without a provider could not classify anything, so a null provider is
			// rejected at construction rather than on first use.
			if (classificationTypeProvider == null)
				throw new System.ArgumentNullException("classificationTypeProvider");
			fClassificationTypeProvider = classificationTypeProvider;
		}
		#endregion
		
		#region Properties
		
		/// <summary>Gets the classification type provider.</summary>
		/// <value>The classification type provider.</value>
		public IXmlClassificationTypeProvider ClassificationTypeProvider
		{
			get
			{
				return fClassificationTypeProvider;
			}
		}
		#endregion
		
	}
}
