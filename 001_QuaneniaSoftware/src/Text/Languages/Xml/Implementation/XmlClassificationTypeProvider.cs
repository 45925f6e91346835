using System;
using System.Diagnostics;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.UI.WinForms;
using QuaneniaSoftware.UI.WinForms.Controls;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Languages.Xml;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting.Implementation;
using System.Drawing;
using QuaneniaSoftware.UI.WinForms.Drawing;

namespace QuaneniaSoftware.Text.Languages.Xml.Implementation
{
	/// <summary>Represents a default implementation of <see cref="IXmlClassificationTypeProvider"/> that uses the ambient highlighting style registry.</summary>
	public class XmlClassificationTypeProvider : IXmlClassificationTypeProvider
	{
		/// <summary>
		/// Each cached field starts null and is filled the first time its property is read, so
		/// later reads skip the registry lookup.
		/// </summary>
		private IClassificationType cachedXmlEntity = null;
		private IClassificationType cachedXmlDelimiter = null;
		private IClassificationType cachedXmlName = null;
		private IClassificationType cachedXmlAttribute = null;
		private IClassificationType cachedXmlAttributeValue = null;
		private IClassificationType cachedXmlComment = null;
		private IClassificationType cachedXmlProcessingInstruction = null;
		private IClassificationType cachedXmlDeclaration = null;
		private IClassificationType cachedXmlCDataSection = null;
		/// <summary>
		/// This is fixed at construction, so every type this provider creates goes into the same
		/// registry.
		/// </summary>
		private readonly QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting.IHighlightingStyleRegistry targetRegistry;

		/// <summary>Initializes a new instance of the <see cref="XmlClassificationTypeProvider"/> class.</summary>
		public XmlClassificationTypeProvider() : this(null)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="XmlClassificationTypeProvider"/> class.</summary>
		/// <param name="targetRegistry">The <see cref="QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting.IHighlightingStyleRegistry"/> to which classification types and highlighting styles should be registered.</param>
		/// <remarks>The <paramref name="targetRegistry"/> parameter should be a value from the <see cref="QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.View"/> <see cref="QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.View.HighlightingStyleRegistry"/> property.</remarks>
		public XmlClassificationTypeProvider(QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting.IHighlightingStyleRegistry targetRegistry)
		{
			// A null argument falls back to the ambient registry, so Registry is never null after
			// construction.
			this.targetRegistry = targetRegistry ?? QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting.AmbientHighlightingStyleRegistry.Instance;
		}

		/// <summary>
		/// Sets the light and dark foreground colours for the key, then registers a new type with
		/// an empty highlighting style. The colours are stored in the palettes by key, not in the
		/// style object.
		/// </summary>
		private IClassificationType CreateClassificationType(
			string key,
			string name,
			Color? foregroundColor,
			Color? darkForegroundColor)
		{
			// With no light palette, the light colour goes to the current palette. If both
			// palettes are missing, the colour is dropped without error.
			if (foregroundColor != null)
				(this.Registry.LightColorPalette ?? this.Registry.CurrentColorPalette)?.SetForeground(key, foregroundColor);
			// Without a dark palette, the dark colour is skipped and only the light or current
			// palette is set.
			if (darkForegroundColor != null)
				this.Registry.DarkColorPalette?.SetForeground(key, darkForegroundColor);
			QuaneniaSoftware.Text.Implementation.ClassificationType classificationType = new QuaneniaSoftware.Text.Implementation.ClassificationType(key, name);
			QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting.Implementation.HighlightingStyle highlightingStyle = new QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting.Implementation.HighlightingStyle();
			// Registration comes after the palettes are set, so the style's key already has its
			// colours when it first appears in the registry.
			this.Registry.Register(classificationType, highlightingStyle);
			return classificationType;
		}

		/// <summary>Gets the <see cref="QuaneniaSoftware.Text.IClassificationType"/> for the XML attribute.</summary>
		/// <value>The <see cref="QuaneniaSoftware.Text.IClassificationType"/> for the XML attribute.</value>
		public QuaneniaSoftware.Text.IClassificationType XmlAttribute
		{
			[DebuggerStepThrough]
			get
			{
				// Once a type is cached, this getter never reads the registry again, even if the
				// registry's entry for the key changes later.
				if (this.cachedXmlAttribute != null)
					return this.cachedXmlAttribute;
				string key = "XmlAttribute";
				// An existing registration under this key wins, so colours already set by the host
				// are never overwritten. A new type is created only when the key is missing.
				return this.cachedXmlAttribute = this.Registry.GetClassificationType(key)
					?? this.CreateClassificationType(key, "Xml Attribute",
						(Color)UIColor.FromWebColor("#FF0000"),
						(Color)UIColor.FromWebColor("#9B9BFF"));
			}
		}

		/// <summary>Gets the <see cref="QuaneniaSoftware.Text.IClassificationType"/> for the XML attribute value.</summary>
		/// <value>The <see cref="QuaneniaSoftware.Text.IClassificationType"/> for the XML attribute value.</value>
		public QuaneniaSoftware.Text.IClassificationType XmlAttributeValue
		{
			[DebuggerStepThrough]
			get
			{
				if (this.cachedXmlAttributeValue != null)
					return this.cachedXmlAttributeValue;
				string key = "XmlAttributeValue";
				return this.cachedXmlAttributeValue = this.Registry.GetClassificationType(key)
					?? this.CreateClassificationType(key, "Xml Attribute Value",
						(Color)UIColor.FromWebColor("#0000FF"),
						(Color)UIColor.FromWebColor("#1FCBFF"));
			}
		}

		/// <summary>Gets the <see cref="QuaneniaSoftware.Text.IClassificationType"/> for the XML character data section.</summary>
		/// <value>The <see cref="QuaneniaSoftware.Text.IClassificationType"/> for the XML character data section.</value>
		public QuaneniaSoftware.Text.IClassificationType XmlCDataSection
		{
			[DebuggerStepThrough]
			get
			{
				// This has the same lookup-then-create rule as the other getters, written as one
				// expression. The key literal appears twice and both must stay equal.
				return this.cachedXmlCDataSection ?? (this.cachedXmlCDataSection = this.Registry.GetClassificationType("XmlCDataSection") ?? this.CreateClassificationType(
					"XmlCDataSection",
					"Xml CData Section",
					(Color)UIColor.FromWebColor("#336699"),
					(Color)UIColor.FromWebColor("#82B5E8")
					));
			}
		}

		/// <summary>Gets the <see cref="QuaneniaSoftware.Text.IClassificationType"/> for the XML comment.</summary>
		/// <value>The <see cref="QuaneniaSoftware.Text.IClassificationType"/> for the XML comment.</value>
		public QuaneniaSoftware.Text.IClassificationType XmlComment
		{
			[DebuggerStepThrough]
			get
			{
				if (this.cachedXmlComment != null)
					return this.cachedXmlComment;
				string key = "XmlComment";
				return this.cachedXmlComment = this.Registry.GetClassificationType(key)
					?? this.CreateClassificationType(key, "Xml Comment",
						(Color)UIColor.FromWebColor("#008000"),
						(Color)UIColor.FromWebColor("#8DC05F"));
			}
		}

		/// <summary>Gets the <see cref="QuaneniaSoftware.Text.IClassificationType"/> for the XML declaration.</summary>
		/// <value>The <see cref="QuaneniaSoftware.Text.IClassificationType"/> for the XML declaration.</value>
		public QuaneniaSoftware.Text.IClassificationType XmlDeclaration
		{
			[DebuggerStepThrough]
			get
			{
				// Both occurrences of the key literal must match, or the lookup would miss and a
				// second type would be created each time the cache is empty.
				return this.cachedXmlDeclaration ?? (this.cachedXmlDeclaration = this.Registry.GetClassificationType("XmlDeclaration") ?? this.CreateClassificationType(
					"XmlDeclaration",
					"Xml Declaration",
					(Color)UIColor.FromWebColor("#FF00FF"),
					(Color)UIColor.FromWebColor("#FF69FF")
					));
			}
		}

		/// <summary>Gets the <see cref="QuaneniaSoftware.Text.IClassificationType"/> for the XML delimiter.</summary>
		/// <value>The <see cref="QuaneniaSoftware.Text.IClassificationType"/> for the XML delimiter.</value>
		public QuaneniaSoftware.Text.IClassificationType XmlDelimiter
		{
			[DebuggerStepThrough]
			get
			{
				if (this.cachedXmlDelimiter != null)
					return this.cachedXmlDelimiter;
				string key = "XmlDelimiter";
				return this.cachedXmlDelimiter = this.Registry.GetClassificationType(key)
					?? this.CreateClassificationType(key, "Xml Delimiter",
						(Color)UIColor.FromWebColor("#0000FF"),
						(Color)UIColor.FromWebColor("#336699"));
			}
		}

		/// <summary>Gets the <see cref="QuaneniaSoftware.Text.IClassificationType"/> for the XML entity.</summary>
		/// <value>The <see cref="QuaneniaSoftware.Text.IClassificationType"/> for the XML entity.</value>
		public QuaneniaSoftware.Text.IClassificationType XmlEntity
		{
			[DebuggerStepThrough]
			get
			{
				if (this.cachedXmlEntity != null)
					return this.cachedXmlEntity;
				string key = "XmlEntity";
				// The entity colours match the attribute colours in both themes, so the two token
				// kinds look the same.
				return this.cachedXmlEntity = this.Registry.GetClassificationType(key)
					?? this.CreateClassificationType(key, "Xml Entity",
						(Color)UIColor.FromWebColor("#FF0000"),
						(Color)UIColor.FromWebColor("#9B9BFF"));
			}
		}

		/// <summary>Gets the <see cref="QuaneniaSoftware.Text.IClassificationType"/> for the XML name.</summary>
		/// <value>The <see cref="QuaneniaSoftware.Text.IClassificationType"/> for the XML name.</value>
		public QuaneniaSoftware.Text.IClassificationType XmlName
		{
			[DebuggerStepThrough]
			get
			{
				if (this.cachedXmlName != null)
					return this.cachedXmlName;
				string key = "XmlName";
				return this.cachedXmlName = this.Registry.GetClassificationType(key)
					?? this.CreateClassificationType(key, "Xml Name",
						(Color)UIColor.FromWebColor("#A31515"), 
						(Color)UIColor.FromWebColor("#E24269"));
			}
		}

		/// <summary>Gets the <see cref="QuaneniaSoftware.Text.IClassificationType"/> for the XML processing instruction.</summary>
		/// <value>The <see cref="QuaneniaSoftware.Text.IClassificationType"/> for the XML processing instruction.</value>
		public QuaneniaSoftware.Text.IClassificationType XmlProcessingInstruction
		{
			[DebuggerStepThrough]
			get
			{
				string key = "XmlProcessingInstruction";

				// This has the same caching rule as the other getters, with the null test
				// inverted.
				if (this.cachedXmlProcessingInstruction == null)
					return this.cachedXmlProcessingInstruction = this.Registry.GetClassificationType(key)
						?? this.CreateClassificationType(key, "Xml Processing Instruction",
							(Color)UIColor.FromWebColor("#336699"),
							(Color)UIColor.FromWebColor("#1FCBFF"));
				return this.cachedXmlProcessingInstruction;
			}
		}

		/// <summary>Gets the <see cref="QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting.IHighlightingStyleRegistry"/> to which the classification types are registered.</summary>
		/// <value>The <see cref="QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting.IHighlightingStyleRegistry"/> to which the classification types are registered.</value>
		public QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting.IHighlightingStyleRegistry Registry
		{
			[DebuggerStepThrough]
			get
			{
				return this.targetRegistry;
			}
		}

		/// <summary>Registers all native <see cref="QuaneniaSoftware.Text.IClassificationType"/> to the current <see cref="Registry"/>.</summary>
		/// <returns>A list of registered <see cref="QuaneniaSoftware.Text.IClassificationType"/> objects.</returns>
		/// <remarks>This should be used during early-initialization of an editor-specific classification type provider while the <see cref="QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting.IHighlightingStyleRegistry"/> interface is used to finalize registry settings.</remarks>
		public IEnumerable<IClassificationType> RegisterAll()
		{
			// Reading each property forces its lookup or creation, so afterwards all nine types
			// are in the registry. The array order is the order of the returned list.
			return new IClassificationType[]
			{
				this.XmlAttribute,
				this.XmlAttributeValue,
				this.XmlCDataSection,
				this.XmlComment,
				this.XmlDeclaration,
				this.XmlDelimiter,
				this.XmlEntity,
				this.XmlName,
				this.XmlProcessingInstruction,
			};
		}
	}
}
