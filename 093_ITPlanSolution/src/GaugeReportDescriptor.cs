/*
 * Connects a GaugeReportDef to the property grid. The member layout comes from
 * GaugeReportTemplate, TypeDesign gets a fixed drop-down list, and ColorRange and TrendPoints are
 * edited through a collection editor. For those two collections the descriptor gives the editor
 * the definition's live lists, creates new items and their descriptors on request, and copies the
 * edited result back.
 */
using System.Collections;
using System.ComponentModel;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution {
    public class GaugeReportDescriptor : AlfaObjDescriptor, IAlfaCollectionObjDescriptor {

		public GaugeReportDescriptor(IAlfaPropertyGrid aGrid, GaugeReportDef anObject) : 
					 base(aGrid,anObject,"Report Description","ITPlanSolution.GaugeReportTemplate,ITPlan") {
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal) {
            return base.ChangeMember(md, aVal);
        }

        /// <summary>
        /// TypeDesign is the member name given for the Type row in GaugeReportTemplate; the
        /// exclusive flag below restricts that row to the listed values.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md) {
            if (md.Name=="TypeDesign") return true;
            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md) {
            if (md.Name=="TypeDesign") return true;
            return base.IsMemberCollectionExclusive(md);
        }

        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md) {
            AlfaModelSource mdl=AlfaRunTimeEnv.ModelSource;

            if (md.Name=="TypeDesign") {
                // These three names must match GaugeChartType members, because TypeDesign parses
                // the chosen string with Enum.Parse.
                AlfaStrArray aCol=new AlfaStrArray("HalfCircle,FullCircle,Linear",',');
                if (aCol.Count>0) return new TypeConverter.StandardValuesCollection(aCol);
            }
            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// Returns the definition's own lists, not copies; any other property gets an empty list.
        /// </summary>
        public override System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd,System.Collections.IList attrArray) {
            if (pd.Name=="ColorRange") return ((GaugeReportDef)BaseObject).ColorRange.Colors;
            if (pd.Name=="TrendPoints") return ((GaugeReportDef)BaseObject).TrendPoints;
           return new AlfaStrArray();
        }

        /// <summary>
        /// Clears the target list and adds the edited entries in order, so the result equals the
        /// editor's list: three items edited down to two leave exactly those two. Unknown
        /// properties return null.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd,System.Collections.IList resArray) {
            GaugeReportDef rDef = (GaugeReportDef)BaseObject;
            if (pd.Name == "ColorRange") {
                rDef.ColorRange.Colors.Clear();
                for (int i = 0; i < resArray.Count; i++) {
                    rDef.ColorRange.Colors.Add(resArray[i]);
                }
                return rDef.ColorRange;
            }
            else if (pd.Name=="TrendPoints") {
                rDef.TrendPoints.Clear();
                for (int i=0;i<resArray.Count;i++) { rDef.TrendPoints.Add(resArray[i]); }
                return rDef.TrendPoints;
            }
            return null;
        }

        public override bool OwnsValue(AlfaMemberDescriptor md) {
            if (md.Name=="ColorRange") return true;
            if (md.Name=="TrendPoints") return true;
            return base.OwnsValue(md);
        }

        #region IAlfaCollectionObjDescriptor Interface
        /// <summary>
        /// Supplies a blank item when the editor adds an entry; the names match the ColorRange and
        /// TrendPoints rows of the template.
        /// </summary>
        object IAlfaCollectionObjDescriptor.CreatePropertyInstance(AlfaObjPropDescriptor property, IList aCollection) {

            if (property.Name == "ColorRange") return new ChartColorRangeItem();
            if (property.Name=="TrendPoints") return new GaugeChartTrendPoint();
            return null;
        }

        /// <summary>
        /// Picks the descriptor by the object's runtime type so each item is shown with its own
        /// template; any other object gets null.
        /// </summary>
        object IAlfaCollectionObjDescriptor.CreatePropertyObjectDescriptor(IAlfaPropertyGrid aPropGrid, object obj) {

            if (obj is ChartColorRangeItem) {
                return new ChartColorRangeItemDescriptor(aPropGrid, (ChartColorRangeItem)obj);
            }
            if (obj is GaugeChartTrendPoint) {
                return new GaugeChartTrendPointDescriptor(aPropGrid, (GaugeChartTrendPoint)obj);
            }
            return null;
        }

        #endregion
    }
}
