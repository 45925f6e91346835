#define CODE_ANALYSIS

using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

namespace QuaneniaSoftware.Internal {
	/// <summary>
	/// A set of schema elements that belong to a substitution group with a qualified name.
	/// </summary>
	internal class SubstitutionGroup : HashSet<XmlSchemaElement> {
		/// <summary>
		/// Holds the qualified name of the head element that members of this group can replace.
		/// </summary>
		private XmlQualifiedName qName;

		/// <summary>
		/// Initializes a new instance of the <see cref="SubstitutionGroup"/> class.
		/// </summary>
		/// <param name="qName">The fully qualified name of this set.</param>
		public SubstitutionGroup(XmlQualifiedName qName) : base() {
			// The name is fixed at construction; the private setter keeps it unchanged afterward.
			this.GroupName = qName;
		}

		/// <summary>
		/// Gets the fully qualified name of this set.
		/// </summary>
		/// <value>The fully qualified name of this set.</value>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		public XmlQualifiedName GroupName {
			get {
				return this.qName;
			}
			private set {
				this.qName = value;
			}
		}

	}

}
