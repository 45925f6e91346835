/*
 * List of report usages with lookups by type, by owner, by report, or by report and owner
 * together. The single-result overloads return the first match or null through List.Find. The
 * overloads that take a target list append every match to it without clearing it first.
 */
using System;
using System.Collections.Generic;

using QuanoLix;

namespace AlfaCore
{
	public class AlfaReportUsageArray : System.Collections.Generic.List<AlfaReportUsage>
	{
		public AlfaReportUsageArray()
		{
		}

		/// <summary>
		/// Returns a new list, which is empty when nothing matches and is never null.
		/// </summary>
		public AlfaReportUsageArray FindByType(AlfaReportUsage.Types aType)
		{
			AlfaReportUsageArray tmp = new AlfaReportUsageArray();
			for(int i=0; i<this.Count; i++)
				if(base[i].Type == aType)
					tmp.Add(base[i]);
			return tmp;
		}

		public AlfaReportUsage FindByOwner(AlfaReference anOwner)
		{
			return Find(repUs => repUs.Owner.Equals(anOwner));
		}

		public void FindByOwner(AlfaReference anOwner, AlfaReportUsageArray trgArray)
		{
			for(int i=0; i<this.Count; i++)
				if(base[i].Owner.Equals(anOwner))
					trgArray.Add(base[i]);
		}

		public AlfaReportUsage FindByReport(AlfaReference aReport)
		{
			return Find(repUs => repUs.Report.Equals(aReport));
		}

		public void FindByReport(AlfaReference aReport, AlfaReportUsageArray trgArray)
		{
			for(int i=0; i<this.Count; i++)
				if(base[i].Report.Equals(aReport))
					trgArray.Add(base[i]);
		}

		public AlfaReportUsage FindByReportAndOwner(AlfaReference aReport, AlfaReference anOwner)
		{
			return Find(repUs => repUs.Report.Equals(aReport) && repUs.Owner.Equals(anOwner));
		}
	}
}
