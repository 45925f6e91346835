using System;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Utility;
using QuaneniaSoftware.Text.Languages.Xml;

namespace QuaneniaSoftware.Text.Languages.Xml
{
	/// <summary>Provides XML-based extension methods for <see cref="ISyntaxLanguage"/> objects.</summary>
	public static class XmlSyntaxLanguageExtensions
	{
		#region XmlEndTagAutoCompleter

		/// <summary>Gets <see cref="IXmlEndTagAutoCompleter"/> associated with the language.</summary>
		/// <param name="language">The <see cref="ISyntaxLanguage"/> that may store a <see cref="IXmlEndTagAutoCompleter"/> value.</param>
		public static IXmlEndTagAutoCompleter GetXmlEndTagAutoCompleter(this ISyntaxLanguage language)
		{
			// A null language has no service store, so it is rejected before any lookup rather
			// than failing inside the call.
			if (language == null)
				throw new ArgumentNullException("language");
			// The result may be null when no end-tag completer has been registered with this
			// language.
			return language.GetService<IXmlEndTagAutoCompleter>();
		}

		/// <summary>Registers <see cref="IXmlEndTagAutoCompleter"/> with the language.</summary>
		/// <param name="language">The <see cref="ISyntaxLanguage"/> that should store the service.</param>
		/// <param name="value">The <see cref="IXmlEndTagAutoCompleter"/> to store.</param>
		public static void RegisterXmlEndTagAutoCompleter(this ISyntaxLanguage language, IXmlEndTagAutoCompleter value)
		{
			if (language == null)
				throw new ArgumentNullException("language");
			// The completer is keyed by its interface type, so registering again replaces the
			// earlier instance for this language.
			language.RegisterService<IXmlEndTagAutoCompleter>(value);
		}

		/// <summary>Unregisters <see cref="IXmlEndTagAutoCompleter"/> from the language.</summary>
		/// <param name="language">The <see cref="ISyntaxLanguage"/> to unregister from.</param>
		public static void UnregisterXmlEndTagAutoCompleter(this ISyntaxLanguage language)
		{
			if (language == null)
				throw new ArgumentNullException("language");
			// This removes only the service stored under the end-tag completer interface; other
			// services on the language stay in place.
			language.UnregisterService<IXmlEndTagAutoCompleter>();
		}

		#endregion
		
		#region XmlSchemaResolver
		
		/// <summary>Gets <see cref="IXmlSchemaResolver"/> associated with the language.</summary>
		/// <param name="language">The <see cref="ISyntaxLanguage"/> that may store a <see cref="IXmlSchemaResolver"/> value.</param>
		public static IXmlSchemaResolver GetXmlSchemaResolver(this ISyntaxLanguage language)
		{
			if (language == null)
				throw new ArgumentNullException("language");
			// Callers must handle a null result when no schema resolver is registered.
			return language.GetService<IXmlSchemaResolver>();
		}

		/// <summary>Registers <see cref="IXmlSchemaResolver"/> with the language.</summary>
		/// <param name="language">The <see cref="ISyntaxLanguage"/> that should store the service.</param>
		/// <param name="value">The <see cref="IXmlSchemaResolver"/> to store.</param>
		public static void RegisterXmlSchemaResolver(this ISyntaxLanguage language, IXmlSchemaResolver value)
		{
			if (language == null)
				throw new ArgumentNullException("language");
			// The resolver is stored under its interface type, so one language holds at most one
			// schema resolver at a time.
			language.RegisterService<IXmlSchemaResolver>(value);
		}

		/// <summary>Unregisters <see cref="IXmlSchemaResolver"/> from the language.</summary>
		/// <param name="language">The <see cref="ISyntaxLanguage"/> to unregister from.</param>
		public static void UnregisterXmlSchemaResolver(this ISyntaxLanguage language)
		{
			if (language == null)
				throw new ArgumentNullException("language");
			language.UnregisterService<IXmlSchemaResolver>();
		}

		#endregion

		#region XmlValidator

		/// <summary>Gets <see cref="IXmlValidator"/> associated with the language.</summary>
		/// <param name="language">The <see cref="ISyntaxLanguage"/> that may store a <see cref="IXmlValidator"/> value.</param>
		public static IXmlValidator GetXmlValidator(this ISyntaxLanguage language)
		{
			if (language == null)
				throw new ArgumentNullException("language");
			// Callers must handle a null result when no validator has been registered for the
			// language.
			return language.GetService<IXmlValidator>();
		}

		/// <summary>Registers <see cref="IXmlValidator"/> with the language.</summary>
		/// <param name="language">The <see cref="ISyntaxLanguage"/> that should store the service.</param>
		/// <param name="value">The <see cref="IXmlValidator"/> to store.</param>
		public static void RegisterXmlValidator(this ISyntaxLanguage language, IXmlValidator value)
		{
			if (language == null)
				throw new ArgumentNullException("language");
			// The validator is stored under its interface type, so registering a second one
			// replaces the first.
			language.RegisterService<IXmlValidator>(value);
		}

		/// <summary>Unregisters <see cref="IXmlValidator"/> from the language.</summary>
		/// <param name="language">The <see cref="ISyntaxLanguage"/> to unregister from.</param>
		public static void UnregisterXmlValidator(this ISyntaxLanguage language)
		{
			if (language == null)
				throw new ArgumentNullException("language");
			language.UnregisterService<IXmlValidator>();
		}

		#endregion
	}
}
