/*
 * Manages Feature stereotypes on top of the solution stereotype manager and loads feature trees
 * for a reference. Available classes start from a default list on Init, which an XML attribute can
 * override. Stereotype helpers resolve captions, colors and an expand flag, falling back to plain
 * values when a class or stereotype is missing. LoadFeatureStructure builds the roots and lets
 * each FeatureNode load its own subtree.
 */
using AlfaCore;
using QuanoLix;
using System;
using System.Drawing;
using System.Xml;

namespace ITPlanSolution
{
    /// <summary>
    /// Summary description for FeatureManager.
    /// </summary>
    public class FeatureManager : SolutionStereotypeManager
    {
        /// <summary>
        /// Comma list that Init parses into availableClasses.
        /// </summary>
        protected string				defClassList = "Application";
        protected AlfaStrArray			availableClasses = new AlfaStrArray("Application");


        public FeatureManager(IAlfaContext aCntx) : base(aCntx)
        {
            xmlObjectName				= "FeatureManager";
            xmlObjectTag				= "FeatureManager";
            // Feature class looked up by name when the manager is built.
            baseClass					= Cntx.FindClassByName("Feature");
        }

        public AlfaStrArray AvailableClasses
        {
            get
            {
                return availableClasses;
            }
        }

        /// <summary>
        /// Resets the available classes from the default before base initialization, so any XML
        /// attribute read later can replace them.
        /// </summary>
        public override void Init()
        {
            availableClasses	= AlfaStrArray.FromCommaString(defClassList);
            base.Init();
        }

        /// <summary>
        /// Reads only the AvailableClasses attribute; a blank or whitespace value keeps the current
        /// list.
        /// </summary>
        protected override void ReadAttributes(XmlTextReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if(reader.Name=="AvailableClasses")
                {
                    string val			= reader.Value.Trim();
                    if(val!="")
                        availableClasses= new AlfaStrArray(val,',');
                }
            }
        }


        /// <summary>
        /// False when the stereotype is unknown; otherwise the stereotype's RDS_Expand property
        /// decides.
        /// </summary>
        public bool IsRDSExpand(string aStereotype)
        {
            ArtifactStereotype stereotype	= stereotypes.Find(aStereotype,false);
            return (stereotype!=null) && stereotype.GetBoolProperty("RDS_Expand");
        }

        /// <summary>
        /// Returns the stereotype name itself if the Feature class or the stereotype can't be
        /// found, else the translated caption.
        /// </summary>
        public string GetStereotypeCaption(string aStereotypeName)
        {
            AlfaClass aClass			= Cntx.ModelSource.FindClassByName("Feature");
            if(aClass == null)
                return aStereotypeName;

            AlfaStereotype aStereotype	= aClass.Stereotypes.Find(aStereotypeName);
            if(aStereotype == null)
                return aStereotypeName;

            return Tr.TranslateMM(aStereotype.Caption);
        }

        /// <summary>
        /// Picks the stereotype's own back color first, then the solution color stored under
        /// "Feature:" plus the stereotype name, e.g. "Feature:Epic"; an unknown stereotype or no
        /// color at either level gives Beige.
        /// </summary>
        public Color GetStereotypeBackColor(string aStereotype)
        {
            ArtifactStereotype stereotype	= stereotypes.Find(aStereotype,false);
            if(stereotype != null)
            {
                if(stereotype.BackColor == Color.Empty)
                {
                    Color clr			= Cntx.ModelSource.Solution.GetClassBackgroundColor("Feature:" + aStereotype);
                    if(clr != Color.Empty)
                        return clr;
                }
                else return stereotype.BackColor;
            }
            return Color.Beige;
        }

        /// <summary>
        /// Empty string when the reference's class is unknown or has no stereotypes; otherwise the
        /// class maps the index to a name.
        /// </summary>
        public string GetStereotypeName(AlfaReference aRef,int iStereotype)
        {
            AlfaClass aClass	= Cntx.FindClassById(aRef.ClassId);
            if(aClass==null) 
                return "";

            if(!aClass.HasStereotypes) 
                return "";

            return aClass.GetStereotypeName(iStereotype);
        }

        /// <summary>
        /// A Feature reference gives a one-item list holding that feature with its full subtree.
        /// Any other reference gives every feature whose Object contains it and which belongs to no
        /// parent feature, each loaded with its subtree. A missing feature gives an empty list.
        /// </summary>
        public FeatureNodeArray LoadFeatureStructure(AlfaReference aRef)
        {
            FeatureNodeArray tmp	= new FeatureNodeArray();

            string className		= Cntx.GetClassName(aRef);
            if(className == "Feature") 
            {
                AlfaSql sqlQuery	= new AlfaSelectSql("Feature",aRef,
                                                                  "Name,Stereotype,Status,EstimatedCompletionDate,TargetCompletionDate,BelongsTo,Object","Name");
                AlfaDataSet ds		= Cntx.GetDataSet(sqlQuery);
                if(!AlfaDataSet.IsNullOrEmpty(ds))
                {
                    FeatureNode node= new FeatureNode();
                    node.Fill(ds,0);
                    tmp.Add(node);
                    node.CreateChildNodes(Cntx);
                }
                return tmp;
            }

            AlfaSql sql2Query		= new AlfaSql("Feature","Name,Stereotype,Status,EstimatedCompletionDate,TargetCompletionDate,BelongsTo,Object","Name");
            // Prefix condition: both terms must hold, so only top-level features of the given
            // object become roots.
            sql2Query.Where			= "(AND Object Contains " + aRef.ToSqlString() + " BelongsTo IS NULL )";

            AlfaDataSet ds2			= Cntx.GetDataSet(sql2Query);
            for(int i=0;i<ds2.Count;i++)
            {
                FeatureNode node	= new FeatureNode();
                node.Fill(ds2,i);
                tmp.Add(node);
                node.CreateChildNodes(Cntx);
            }
            return tmp;
        }
    }
}
