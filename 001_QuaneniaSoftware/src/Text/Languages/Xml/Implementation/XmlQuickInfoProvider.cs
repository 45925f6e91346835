namespace QuaneniaSoftware.Text.Languages.Xml.Implementation
{
	using QuaneniaSoftware.Internal;
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor;
	using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt;
	using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// Represents a quick information provider for Xml.
	/// </summary>
	public class XmlQuickInfoProvider : QuickInfoProviderBase
	{
		/// <summary>
		/// Gets a collection of context types supported by this data source.
		/// </summary>
		/// <value>A collection of context types supported by this data source.</value>
		protected override IEnumerable<Type> ContextTypes
		{
			get
			{
				// Only IXmlContext contexts are supported.
				return new Type[]
					{
						typeof(IXmlContext),
					};
			}
		}

		/// <summary>
		/// Gets a context instance for the specified text view and offset.
		/// </summary>
		/// <param name="view">The text view in which the current context should be retrieved.</param>
		/// <param name="offset">The offset for which to retrieve the current context.</param>
		/// <returns>An object representing the current context at the specified position in the specified text view.</returns>
		public override object GetContext(IEditorView view, int offset)
		{
			// The context is resolved by the XML language, and RequestSession below expects an
			// IXmlContext.
			return XmlSyntaxLanguage.GetContextAt(view, offset);
		}

		/// <summary>
		/// Called when an <see cref="IQuickInfoSession"/> is opening.
		/// </summary>
		/// <param name="session">The session that is opening.</param>
		/// <returns>
		/// True if the provider should proceed with the func; otherwise, false.
		/// </returns>
		protected virtual bool OnSessionOpening(IQuickInfoSession session)
		{
			// Returns true by default. Overrides can return false to stop the session, and by then
			// the session content has already been set.
			if (session == null)
				throw new ArgumentNullException(nameof(session));

			return true;
		}

		/// <summary>
		/// Called when a session is requested.
		/// </summary>
		/// <param name="view">The text view in which to request a session.</param>
		/// <param name="context">The context in which a session should be requested.</param>
		/// <returns>
		/// True if a session should be displayed; otherwise, false.
		/// </returns>
		protected override bool RequestSession(IEditorView view, object context)
		{
			if (view == null)
				throw new ArgumentNullException(nameof(view));

			// Check whether the context implements the required interfaces
			IXmlContext xmlContext = context as IXmlContext;
			if (xmlContext != null)
			{
				TextSnapshotRange? snapshotRange = xmlContext.InitializationSnapshotRange;
				// Without an initialization range there is nothing to anchor the tip to, so no
				// session opens.
				if (snapshotRange != null)
				{
					// Create the session
					var session = new QuickInfoSession();
					session.Context = context;

					// Create the content for the context type
					ContentProviderBase contentProvider = null;
					// Only start tags and attribute names produce content. Other context types
					// leave the content null, and no session opens.
					switch (xmlContext.Type)
					{
						case XmlContextType.StartTagName:
							contentProvider = new XmlElementContentProvider(view.HighlightingStyleRegistry, xmlContext);
							break;
						case XmlContextType.StartTagAttributeName:
							contentProvider = new AttributeContentProvider(view.HighlightingStyleRegistry, xmlContext);
							break;
					}

					if (contentProvider != null)
					{
						// The background hint must be set before GetContent builds the content.
						contentProvider.BackgroundColorHint(view.DefaultBackgroundColor);
						session.Content = contentProvider.GetContent();
					}

					// OnSessionOpening runs before the content check, so it is called even when
					// the content is null.
					if ((this.OnSessionOpening(session)) && (session.Content != null))
					{
						// Ensure that the caret is visible when pointer input can't be tracked
						if (!this.CanTrackPointerInput)
							view.Scroller.ScrollToCaret();

						// The tip is anchored to the context's initialization range.
						session.Open(view, (TextRange)snapshotRange.Value);
						return true;
					}
				}
			}

			return false;
		}
	}
}
