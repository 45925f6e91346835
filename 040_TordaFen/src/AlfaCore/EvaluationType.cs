/*
 * Holds one evaluation type as loaded from the data store: its reference, display and technical
 * names, assembly name and class, private and global flags, icons, group widget name and a list of
 * indicator types. ReadFromReference resolves the class name of a reference, selects the columns
 * in SqlAttributes and hands the first row to SetAttributes, which copies each column into a
 * field, including the inherited name, NameInvariant, iconGroup and icon settings. The indicator
 * type list is not filled from that row; the two lookup methods search whatever list has been
 * assigned.
 */
using System;

using QuanoLix;

namespace AlfaCore
{
    public class EvaluationType : IndicatorVisualization
    {
        /// <summary>
        /// Column list for the select in ReadFromReference; each entry matches one of the property
        /// name constants read in SetAttributes, so a new column must be added in both places.
        /// </summary>
        public static string SqlAttributes =
            string.Join(",", new string[]{"Name", "Description", "TechnicalName", "AssemblyName", "AssemblyClass", "Private", "IconGroup", "Icons", "IsGlobal", "AddToContentRepository", "GroupWidgetName"});

        public const string ClassName = "EvaluationType";
        public const string IndicatorTypesPropertyName = "Indicators";
        public const string NamePropertyName = "Name";
        public const string DescriptionPropertyName = "Description";
        public const string TechnicalNamePropertyName = "TechnicalName";
        public const string AssemblyNamePropertyName = "AssemblyName";
        public const string AssemblyClassPropertyName = "AssemblyClass";
        public const string PrivatePropertyName = "Private";
        public const string IconGroupPropertyName = "IconGroup";
        public const string IconsPropertyName = "Icons";
        public const string IsGlobalPropertyName = "IsGlobal";
        public const string AddToContentRepositoryPropertyName = "AddToContentRepository";
        public const string GroupWidgetNamePropertyName = "GroupWidgetName";
        /// <summary>
        /// Stays Empty until set by the reference constructor, the Reference setter or
        /// SetAttributes.
        /// </summary>
        protected AlfaReference reference = AlfaReference.Empty;
        protected string techName = "";
        protected IndicatorTypeArray indicatorTypes = new IndicatorTypeArray();
        protected bool bPrivate = false;
        public bool IsGlobal { get; set; } = false;
        public bool AddToContentRepository { get; set; } = false;
        public string GroupWidgetName { get; set; } = string.Empty;
        protected string asmName = "";
        protected string asmClass = "";
        protected string comments = "";
        public EvaluationType() : base()
        {
        }

        public EvaluationType(AlfaReference aRef) : base()
        {
            reference = aRef;
        }

         public string TechName { get { return techName; } set { techName = value; } }
         public string Comments { get { return comments; } set { comments = value; } }
         public IndicatorTypeArray IndicatorTypes
         {
             get { return indicatorTypes; }
             set { indicatorTypes = value; }
         }

        public bool Private { get { return bPrivate; } set { bPrivate = value; } }
        public AlfaReference Reference { get { return reference; } set { reference = value; } }

        public void SetAttributes(AlfaDataSet ds, int iRow)
        {
            // Reference comes from the row itself rather than from a column in SqlAttributes.
            reference = ds[iRow].Reference;

            // The name column is read twice: once through the default GetString overload into the
            // inherited name field and once with false as the extra argument into NameInvariant.
            name = ds.GetString(iRow, NamePropertyName);
            NameInvariant = ds.GetString(iRow, NamePropertyName, false);
            techName = ds.GetString(iRow, TechnicalNamePropertyName);
            bPrivate = ds.GetBool(iRow, PrivatePropertyName);
            asmName = ds.GetString(iRow, AssemblyNamePropertyName);
            asmClass = ds.GetString(iRow, AssemblyClassPropertyName);
            iconGroup = ds.GetString(iRow, IconGroupPropertyName);
            // The Description column is stored in comments and exposed through the Comments
            // property.
            comments = ds.GetString(iRow, DescriptionPropertyName);

            string sIcons = ds.GetString(iRow, IconsPropertyName);
            // The raw icons text is parsed by the inherited SetIconsFromText rather than stored as
            // is.
            SetIconsFromText(sIcons);

            IsGlobal = ds.GetBool(iRow, IsGlobalPropertyName);
            AddToContentRepository = ds.GetBool(iRow, AddToContentRepositoryPropertyName);

            GroupWidgetName = ds.GetString(iRow, GroupWidgetNamePropertyName, false);
        }

        public void ReadFromReference(IAlfaContext aCntx, AlfaReference aRef)
        {
            string sCl = aCntx.GetClassName(aRef);

            // An empty class name means the reference could not be resolved; the method returns
            // and leaves every field unchanged.
            if (sCl == "") return;

            AlfaSql sql = new AlfaSelectSql(sCl, aRef, EvaluationType.SqlAttributes, "");

            AlfaDataSet ads = aCntx.GetDataSet(sql);

            // With no rows the object keeps its previous values; with several rows only row 0 is
            // used.
            if (ads.Count == 0) return;

            SetAttributes(ads, 0);
        }

        

        /// <summary>
        /// References are returned in the same order as indicatorTypes, so positions match
        /// GetIndicatorTypeIndex.
        /// </summary>
        public AlfaRefArray GetIndicatorTypeReferences() 
        { 
            AlfaRefArray ar = new AlfaRefArray();
            for (int i = 0; i < indicatorTypes.Count; i++)
                ar.Add(indicatorTypes[i].Reference);

            return ar;
        }

        /// <summary>
        /// Returns the position of the first indicator type whose reference Equals aRef, or -1 when
        /// none does.
        /// </summary>
        public int GetIndicatorTypeIndex(AlfaReference aRef) 
        {
            for (int i = 0; i < indicatorTypes.Count; i++)
                if (indicatorTypes[i].Reference.Equals(aRef)) return i;

            return -1;
        }
    }
}
