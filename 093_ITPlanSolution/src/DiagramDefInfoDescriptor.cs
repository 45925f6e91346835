/*
 * Describes a diagram report entry for the property grid and supplies pick lists for two of its
 * members. For Name, the grid gets an exclusive, alphabetically sorted list of the visible diagram
 * definition names from ms.DiagramManager. For NavReport, it gets the names of custom reports
 * built on the DiagramViewReport template, in report-manager order. Every other member falls
 * through to the base descriptor.
 */
using QuanoLix;
using PrideRen;
using System;
using static System.ComponentModel.TypeConverter;

namespace ITPlanSolution
{
    public class DiagramDefInfoDescriptor : AlfaObjDescriptor
    {
        public DiagramDefInfoDescriptor(IAlfaPropertyGrid aGrid, DiagramListReportDef.DiagramDefInfo anObject) :
            base(aGrid, anObject, "Report Description", "ITPlanSolution.DiagramDefInfoTemplate,ITPlan")
        {

        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            return base.ChangeMember(md, aVal);
        }

        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "Name")
                return true;

            if (md.Name == "NavReport")
                return true;

            return base.HasMemberCollection(md);
        }

        /// <summary>
        /// Name may only take a listed definition, while the NavReport list is not exclusive and
        /// serves as suggestions rather than a fixed choice.
        /// </summary>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "Name")
                return true;

            if (md.Name == "NavReport")
                return false;

            return base.IsMemberCollectionExclusive(md);
        }

        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "Name")
            {
                AlfaStrArray sa = new AlfaStrArray();

                foreach (AlfaDiagramDescription dDef in ms.DiagramManager.DiagramDefs)
                {
                    if (dDef.Visibility == QuanoLix.Visibility.Visible)
                        sa.Add(dDef.Name);
                }

                sa.Sort();

                return new StandardValuesCollection(sa);
            }
            else if (md.Name == "NavReport")
            {
                AlfaReportManager rm = grid.ModelSource.ReportManager;
                AlfaStrArray sa = new AlfaStrArray();

                for (int i = 0; i < rm.Reports.Count; i++)
                {
                    AlfaCore.AlfaReport r = rm.Reports[i];

                    // Only custom reports whose template is DiagramViewReport qualify as
                    // navigation targets, and this list is left unsorted.
                    if (r.Type == AlfaCore.AlfaReport.Types.Custom && r.Template == "DiagramViewReport")
                    {
                        sa.Add(r.Name);
                    }
                }

                return new StandardValuesCollection(sa);
            }

            return base.GetMemberCollection(md);
        }
    }
}
