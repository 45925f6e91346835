/*
 * Ties an owner reference to a report reference under one of three usage types, and each entry
 * carries its own reference. All references start as AlfaReference.Empty, and the type starts as
 * Personal, the enum's zero member.
 */
using System;

using QuanoLix;

namespace AlfaCore
{
	public class AlfaReportUsage
	{
		public const string CLASS_REPORTUSAGE = "ALFA_REPORTUSAGE";

		public AlfaReportUsage()
		{
		}

		protected AlfaReportUsage.Types type;
		protected AlfaReference reference = AlfaReference.Empty;
		protected AlfaReference owner = AlfaReference.Empty;
		protected AlfaReference report = AlfaReference.Empty;

		public AlfaReference Reference
		{
			get
			{
				return this.reference;
			}
			set
			{
				this.reference = value;
			}
		}

		public AlfaReference Owner
		{
			get
			{
				return this.owner;
			}
			set
			{
				this.owner = value;
			}
		}

		public AlfaReference Report
		{
			get
			{
				return this.report;
			}
			set
			{
				this.report = value;
			}
		}

		public AlfaReportUsage.Types Type
		{
			get
			{
				return this.type;
			}
			set
			{
				this.type = value;
			}
		}
		/// <summary>
		/// The values are fixed explicitly at 0, 1 and 2, so reordering the members does not change
		/// their numbers.
		/// </summary>
		public enum Types
		{
            /// <summary>
            /// Acest report este propriu paginii.
            /// </summary>
			Personal	= 0,
            /// <summary>
            /// Ne da voie sa listam intr-o pagina multe rapoarte, de tipuri diferite.
            /// </summary>
			Included	= 1,
			Excluded	= 2,
		}
	}
}
