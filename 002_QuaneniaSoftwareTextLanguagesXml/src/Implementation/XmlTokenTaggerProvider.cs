namespace QuaneniaSoftware.Text.Languages.Xml.Implementation
{
	using System.CodeDom.Compiler;
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.Text.Tagging;
	using QuaneniaSoftware.Text.Tagging.Implementation;
	using QuaneniaSoftware.Text.Utility;

	/// <summary>Represents a provider for <see cref="XmlTokenTagger"/> instances.</summary>
	public class XmlTokenTaggerProvider : TaggerProviderBase<XmlTokenTagger>, ICodeDocumentTaggerProvider
	{

		private IXmlClassificationTypeProvider fClassificationTypeProvider;
		#region Constructors and Destructor
		
		/// <summary>Initializes a new instance of the <see cref="XmlTokenTaggerProvider"/> class.</summary>
		/// <param name="classificationTypeProvider">The classification type provider.</param>
		public XmlTokenTaggerProvider(IXmlClassificationTypeProvider classificationTypeProvider) : base()
		{
			// Rejecting null here keeps every tagger made by the factory from throwing later in
			// its own constructor.
			if (classificationTypeProvider == null)
				throw new System.ArgumentNullException("classificationTypeProvider");
			fClassificationTypeProvider = classificationTypeProvider;
		}
		#endregion
		
		#region Methods
		
		/// <summary>Gets the tagger to use for a document.</summary>
		/// <typeparam name="T">The type of tagger to retrieve.</typeparam>
		/// <param name="document">The document which needs a tagger.</param>
		/// <returns>The <see cref="ITagger{T}"/> specific to the document; otherwise, <c>null</c> if there is no suitable tagger for the document.</returns>
		public ITagger<T> GetTagger<T>(ICodeDocument document) where T : ITag
		{
			// Only requests that an XmlTokenTagger can satisfy get a tagger; any other tag type
			// yields null so other providers can answer.
			if (typeof(ITagger<T>).IsAssignableFrom(typeof(XmlTokenTagger)))
			{
				var factory = new TaggerFactory(this, document);
				// The singleton is keyed by ITagger<ITokenTag> whatever T is, so every compatible
				// request on one document shares the same tagger instance.
				return (ITagger<T>)document.Properties.GetOrCreateSingleton(typeof(ITagger<ITokenTag>), new PropertyDictionary.Creator<XmlTokenTagger>(factory.CreateTagger));
			}
			
			return null;
		}
		#endregion
		
		
		/// <summary>Represents a factory for tagger instances.</summary>
		public class TaggerFactory
		{
			
			#region Private Fields
			
			private ICodeDocument fDocument;
			private XmlTokenTaggerProvider fProvider;
			#endregion
			
			#region Constructors and Destructor
			
			/// <summary>Initializes a new instance of the <see cref="XmlTokenTaggerProvider.TaggerFactory"/> class.</summary>
			/// <param name="provider">The <see cref="XmlTokenTaggerProvider"/> which owns the factory.</param>
			/// <param name="document">The document which needs a tagger.</param>
			internal TaggerFactory(XmlTokenTaggerProvider provider, ICodeDocument document)
			{
				fDocument = document;
				fProvider = provider;
			}
			#endregion
			
			#region Methods
			
			/// <summary>Creates a basic token tagger.</summary>
			/// <returns>The <see cref="XmlTokenTagger"/>.</returns>
			public XmlTokenTagger CreateTagger()
			{
				// Reads the provider's private field directly, so each tagger uses the provider
				// set when this factory's owner was built.
				return new XmlTokenTagger(fDocument, fProvider.fClassificationTypeProvider);
			}
			#endregion
		}
	}
}
