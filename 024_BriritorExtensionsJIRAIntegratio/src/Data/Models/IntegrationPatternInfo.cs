/*
 * Describes an integration pattern as a chain of up to three classes, builds its display string,
 * and supplies the stereotypes and exportable properties each level may use. In architecture-based
 * mode, Level1Class is named "ICTObject" and artifact rules from ICTObjectManager decide which
 * stereotypes pair up. In project-based mode, stereotypes come from the ProjectManager tree,
 * filtered by how deep each subtree reaches. Callers use the context-and-config constructor and
 * then a Create...IntegrationInfo method. The level 1 stereotype query must run before the level 2
 * and 3 queries, because it fills _level2ClassStereotypes or _projectMgr.
 */
using Briritor.Extensions.JIRAIntegration.UIHandlers;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ITPlanSolution;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    public class IntegrationPatternInfo
    {
        /// <summary>
        /// Context handed to ICTObjectManager and ProjectManager; only the two-argument constructor
        /// sets it.
        /// </summary>
        private AlfaCore.IAlfaContext _cntx;
        /// <summary>
        /// Filled by SetPatternString; for example, levels whose captions come out of
        /// Tr.TranslateMM as A and C, with an empty level 2, give "A ➞ NA ➞ C".
        /// </summary>
        private const string IntegrationPatternTemplate = "{0} ➞ {1} ➞ {2}";
        /// <summary>
        /// Source of the permitted standard property names in GetPermittedClassProperties; it stays
        /// null when the parameterless constructor is used.
        /// </summary>
        private JIRAIntegrationConfig _config;
        /// <summary>
        /// Created anew by GetL1ClassStereotypesForProjectBasedIntegration and read by GetMaxDepth
        /// and by the level 2 and level 3 project queries, so those calls depend on the level 1
        /// call coming first.
        /// </summary>
        private ProjectManager _projectMgr;
        public string PattenString { get; set; }
        public AlfaClass Level1Class { get; set; }
        public AlfaClass Level2Class{ get; set; }
        public AlfaClass Level3Class { get; set; }

        /// <summary>
        /// The three Is...Empty checks read Name directly, so the level class itself must be set;
        /// the parameterless constructor ensures this, while the other constructor leaves it to the
        /// Create... methods.
        /// </summary>
        public bool IsLevel1ClassEmpty
        {
            get
            {
                return string.IsNullOrEmpty(Level1Class.Name);
            }
        }
        public bool IsLevel2ClassEmpty
        {
            get
            {
                return string.IsNullOrEmpty(Level2Class.Name);
            }
        }
        public bool IsLevel3ClassEmpty
        {
            get
            {
                 return string.IsNullOrEmpty(Level3Class.Name);
                
            }
        }

        /// <summary>
        /// An exact, case-sensitive match on the class name; the same test chooses the ICT path in
        /// the level 1 and level 2 stereotype queries.
        /// </summary>
        public bool IsArchitectureBased
        {
            get
            {
                return Level1Class.Name.Equals("ICTObject");
            }
        }

        /// <summary>
        /// Minimum subtree depth, as counted by GetMaxDepth, that a project stereotype needs to be
        /// offered at level 1; a value of 0 or 1 lets every stereotype through, since every depth
        /// is at least 1.
        /// </summary>
        public int Level1ProjectStereotypeMinDepth { get; set; }

        /// <summary>
        /// The same filter, applied to the direct children offered at level 2.
        /// </summary>
        public int Level2ProjectStereotypeMinDepth { get; set; }

        /// <summary>
        /// Level 2 stereotypes gathered as a side effect of the level 1 ICT query and handed out as
        /// they are, not copied, by GetLevel2ClassStereotypesForArchBasedIntegration.
        /// </summary>
        private List<AlfaStereotype> _level2ClassStereotypes = new List<AlfaStereotype>();

        /// <summary>
        /// Empty classes keep the Is...Empty checks and SetPatternString from meeting null; context
        /// and config stay null, so the stereotype and property queries need the other constructor.
        /// </summary>
        public IntegrationPatternInfo()
        {
            Level1Class = new AlfaClass();
            Level2Class = new AlfaClass();
            Level3Class = new AlfaClass();
        }

        /// <summary>
        /// The level classes stay null here until a Create...IntegrationInfo method assigns them.
        /// </summary>
        public IntegrationPatternInfo(IAlfaContext cntx, JIRAIntegrationConfig config)
        {
            _cntx = cntx;
            _config = config;
        }

        public void CreateArchBasedIntegrationInfo(AlfaClass level1Class, AlfaClass level2Class, AlfaClass level3Class)
        {
            Level1Class = level1Class;
            Level2Class = level2Class;
            Level3Class = level3Class;
            SetPatternString();
        }

        /// <summary>
        /// A level whose class name is null or empty shows as NA; any other level shows its caption
        /// passed through Tr.TranslateMM.
        /// </summary>
        private void SetPatternString()
        {
            string l1Name = string.IsNullOrEmpty(Level1Class.Name) ? "NA" : Tr.TranslateMM(Level1Class?.Caption);
            string l2Name = string.IsNullOrEmpty(Level2Class.Name) ? "NA" : Tr.TranslateMM(Level2Class?.Caption);
            string l3Name = string.IsNullOrEmpty(Level3Class.Name) ? "NA" : Tr.TranslateMM(Level3Class?.Caption);
            PattenString = string.Format(IntegrationPatternTemplate, l1Name, l2Name, l3Name);
        }
        /// <summary>
        /// Any level 1 class other than ICTObject yields an empty list and leaves
        /// _level2ClassStereotypes untouched.
        /// </summary>
        public List<AlfaStereotype> GetLevel1ClassStereotypesForArchBasedIntegration()
        {
            if (Level1Class.Name.Equals("ICTObject"))
            {
                return GetICTClassStereotypes();
            }
            return new List<AlfaStereotype>();
        }

        private List<AlfaStereotype> GetICTClassStereotypes()
        {
            ICTObjectManager ictObjMgr = new ICTObjectManager(_cntx);
            // Reset on every call, so the level 2 list reflects only the current query.
            _level2ClassStereotypes = new List<AlfaStereotype>();
            // Artifact rules are used only when both the class and the manager have stereotypes;
            // otherwise every level 1 and level 2 stereotype is taken unfiltered.
            if (Level1Class.Stereotypes.Count > 0 && ictObjMgr.Stereotypes.Count > 0)
            {
                return GetICTStereotypesFromICTObjectManager(ictObjMgr);
            } 
            else
            {
                return GetICTStereotypesFromClass();
            }
        }

        private List<AlfaStereotype> GetICTStereotypesFromICTObjectManager(ICTObjectManager mgr)
        {
            List<AlfaStereotype> res = new List<AlfaStereotype>();
            // Without a level 2 class there is nothing to pair, so all level 1 stereotypes are
            // returned and the level 2 list stays empty.
            if (IsLevel2ClassEmpty)
            {
                foreach (AlfaStereotype ictStereotype in Level1Class.Stereotypes)
                {
                  res.Add(ictStereotype);
                }
                return res;
            }
            // Each manager entry is cast to ArtifactStereotype. A rule may allow the whole level 2
            // class or only some of its stereotypes, and duplicates are not removed. Example:
            // manager stereotype A allows the class, and B allows only s2 of the level 2
            // stereotypes s1 and s2. If level 1 has stereotypes named A and B, res becomes A, B
            // and the level 2 list becomes s1, s2, s2.
            foreach (ArtifactStereotype ictStereotype in mgr.Stereotypes)
            {
                if (ictStereotype.IsArtifactAllowed(Level2Class.Name))
                {
                    // Looks up the level 1 stereotype with the same name; a rule with no match on
                    // the level 1 class adds nothing.
                    var ictStereo = Level1Class.Stereotypes.Find(ictStereotype.Name);
                    if (ictStereo != null)
                    {
                        res.Add(ictStereo);
                        foreach (AlfaStereotype s in Level2Class.Stereotypes)
                        {
                            _level2ClassStereotypes.Add(s);
                        }
                    }
                   
                }
                else
                {
                    // Checked per level 2 stereotype; the level 1 match is added once for every
                    // level 2 stereotype that passes.
                    foreach (AlfaStereotype s in Level2Class.Stereotypes)
                    {
                        if (ictStereotype.IsArtifactAllowed(Level2Class.Name, s.Name))
                        {
                            var ictStereo = Level1Class.Stereotypes.Find(ictStereotype.Name);
                            if (ictStereo != null)
                            {
                                res.Add(ictStereo);
                                _level2ClassStereotypes.Add(s);

                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Fallback path that copies both stereotype collections without checking any rule.
        /// </summary>
        private List<AlfaStereotype> GetICTStereotypesFromClass()
        {
            List<AlfaStereotype> res = new List<AlfaStereotype>();
            foreach (AlfaStereotype s in Level1Class.Stereotypes)
            {
                res.Add(s);
            }
            foreach (AlfaStereotype s in Level2Class.Stereotypes)
            {
                _level2ClassStereotypes.Add(s);
            }
            return res;
        }

        /// <summary>
        /// For ICTObject this returns the list built by the last level 1 query, which is empty if
        /// none has run; otherwise it returns a fresh copy of all level 2 stereotypes.
        /// </summary>
        public List<AlfaStereotype> GetLevel2ClassStereotypesForArchBasedIntegration()
        {
            if (Level1Class.Name.Equals("ICTObject"))
            {
                return _level2ClassStereotypes;
            }
            return GetStereotypesForLevel2Class();
        }

        private List<AlfaStereotype> GetStereotypesForLevel2Class()
        {
            List<AlfaStereotype> res = new List<AlfaStereotype>();
            foreach (AlfaStereotype s in Level2Class.Stereotypes)
            {
                res.Add(s);
            }
            return res;
        }

        /// <summary>
        /// Copies every level 3 stereotype, with no filtering in either mode.
        /// </summary>
        public List<AlfaStereotype> GetLevel3ClassStereotypesForArchBasedIntegration()
        {
            List<AlfaStereotype> res = new List<AlfaStereotype>();
            foreach (AlfaStereotype s in Level3Class.Stereotypes)
            {
                 res.Add(s);
            }
            return res;
        }

        public List<ProjectStereotype> GetL1ClassStereotypesForProjectBasedIntegration()
        {
            _projectMgr = new ProjectManager(_cntx);
            // The project manager is rebuilt and initialised on each call, even when level 1 is
            // empty and the result is an empty list.
            _projectMgr.Init();
            if (string.IsNullOrEmpty(Level1Class.Name))
            {
                return new List<ProjectStereotype>();
            }
            return GetStereotypesWithMinDepth(_projectMgr.Roots, Level1ProjectStereotypeMinDepth, true);
        }

        /// <summary>
        /// Wrapper that supplies a new result list to the recursive overload.
        /// </summary>
        private List<ProjectStereotype> GetStereotypesWithMinDepth(ProjectStereotypeArray projectStereotypes, int reqDepth, bool recursive)
        {
            List<ProjectStereotype> stereotypes = new List<ProjectStereotype>();
            GetStereotypesWithMinDepth(projectStereotypes, reqDepth, stereotypes, recursive);
            return stereotypes;
        }

        /// <summary>
        /// Pre-order walk: each stereotype is tested before its children are visited. With
        /// recursive set, a stereotype reachable from more than one parent is added once per path.
        /// A null array ends that branch.
        /// </summary>
        private void GetStereotypesWithMinDepth(ProjectStereotypeArray projectStereotypes, int reqDepth, List<ProjectStereotype> stereotypes, bool recursive)
        {
            if (projectStereotypes == null)
            {
                return;
            }
            foreach (ProjectStereotype projectStereotype in projectStereotypes)
            {
                if(GetMaxDepth(projectStereotype) >= reqDepth)
                {
                    stereotypes.Add(projectStereotype);
                } 
                if (recursive)
                {
                    GetStereotypesWithMinDepth(_projectMgr.GetNextStereotypes(projectStereotype.Name), reqDepth, stereotypes, recursive);
                }
            }          
        }

        /// <summary>
        /// Height of the subtree under a stereotype, counting the stereotype itself. For A with
        /// children B and D, and C under B: C and D give 1, B gives 2 and A gives 3, so a minimum
        /// depth of 2 keeps A and B. A null or empty child array gives 1.
        /// </summary>
        public int GetMaxDepth(ProjectStereotype stereotype)
        {
            var depth = 1;
            int maxChildDepth = 0;
            ProjectStereotypeArray childStereotypes = _projectMgr.GetNextStereotypes(stereotype.Name);
            if (childStereotypes == null)
            {
                return depth;
            }
            foreach (ProjectStereotype s in childStereotypes)
            {
                var childDepth = GetMaxDepth(s);
                if (childDepth > maxChildDepth)
                {
                    maxChildDepth = childDepth;
                }
            }
            return depth + maxChildDepth;

        }

        /// <summary>
        /// Returns the direct children of each named parent, filtered by
        /// Level2ProjectStereotypeMinDepth without descending further. With no parents it falls
        /// back to the level 1 result, using Level1ProjectStereotypeMinDepth. Results follow parent
        /// order and can repeat a child shared by two parents.
        /// </summary>
        public List<ProjectStereotype> GetL2ClassStereotypesForProjectBasedIntegration(AlfaStrArray parentStereotypes)
        {
            List<ProjectStereotype> level2ClassStereotypes = new List<ProjectStereotype>();
            if (parentStereotypes.Count > 0)
            {
                foreach (string parent in parentStereotypes)
                {
                    ProjectStereotypeArray childStereotypes = _projectMgr.GetNextStereotypes(parent);
                    if (childStereotypes != null)
                    {
                        var stereotypes = GetStereotypesWithMinDepth(childStereotypes, Level2ProjectStereotypeMinDepth, false);
                        level2ClassStereotypes.AddRange(stereotypes);
                    }
                }
            }
            else
            {
                return GetStereotypesWithMinDepth(_projectMgr.Roots, Level1ProjectStereotypeMinDepth, true);
            }
            return level2ClassStereotypes;
        }

        /// <summary>
        /// Returns the direct children of each parent with no depth filter; with no parents, it
        /// returns every stereotype the manager knows.
        /// </summary>
        public List<ProjectStereotype> GetL3ClassStereotypesForProjectBasedIntegration(AlfaStrArray parentStereotypes)
        {
            List<ProjectStereotype> level3ClassStereotypes = new List<ProjectStereotype>();
            if (parentStereotypes.Count > 0)
            {
                foreach (string parent in parentStereotypes)
                {
                    ProjectStereotypeArray childStereotypes = _projectMgr.GetNextStereotypes(parent);
                    if (childStereotypes != null)
                    {
                        foreach (ProjectStereotype p in childStereotypes)
                        {
                            level3ClassStereotypes.Add(p);
                        }
                    }
                }
            }
            else
            {
                foreach (ProjectStereotype p in _projectMgr.GetAllStereotypes())
                {
                    level3ClassStereotypes.Add(p);
                }
            }
            return level3ClassStereotypes;
        }

        /// <summary>
        /// Returns the first level with a non-empty class name, checked in the order 1, 2, 3; level
        /// 3 is returned even if its name is empty too.
        /// </summary>
        public AlfaClass GetL1ClassToGetPropertiesFrom()
        {
            if (!string.IsNullOrEmpty(Level1Class.Name))
            {
                return Level1Class;
            }
            else if (!string.IsNullOrEmpty(Level2Class.Name))
            {
                return Level2Class;
            }
            return Level3Class;
        }

        /// <summary>
        /// Returns level 2 if it has a name, otherwise level 3.
        /// </summary>
        public AlfaClass GetL2ClassToGetPropertiesFrom()
        {
            if (!string.IsNullOrEmpty(Level2Class.Name))
            {
                return Level2Class;
            }
            return Level3Class;
        }

        public List<AlfaProperty> GetLevel1PermittedClassProperties()
        {
            AlfaClass classToGetPropertiesFrom = GetL1ClassToGetPropertiesFrom();
            return GetPermittedClassProperties(classToGetPropertiesFrom);
        }

        /// <summary>
        /// Looks up the standard property names allowed for this class name in the export settings,
        /// then filters the class's global properties with them.
        /// </summary>
        public List<AlfaProperty> GetPermittedClassProperties(AlfaClass alfaClass)
        {
            var permittedStdProps = _config.ExportSettings.GetPermittedStdProperties(alfaClass.Name);
            return GetPermittedStdAndPublicStringProperties(alfaClass, permittedStdProps);
        }

        /// <summary>
        /// Keeps only String properties: public ones always, non-public ones only when their name
        /// is an exact entry in permittedStdProps. A non-public string property Foo passes only if
        /// the array contains "Foo"; a listed property of another type never passes.
        /// </summary>
        private List<AlfaProperty> GetPermittedStdAndPublicStringProperties(AlfaClass alfaClass, string[] permittedStdProps)
        {
            List<AlfaProperty> permittedAlfaProperties = new List<AlfaProperty>();

            foreach (AlfaProperty prop in alfaClass.GlobalProperties)
            {
                if (prop.Type == AlfaValueType.String)
                {
                    if (prop.IsPublic)
                    {
                        permittedAlfaProperties.Add(prop);
                    }
                    else
                    {
                        if (permittedStdProps.Length > 0 && permittedStdProps.Contains(prop.Name))
                        {
                            permittedAlfaProperties.Add(prop);
                        }
                    }
                }
            }
            return permittedAlfaProperties;
        }

        public List<AlfaProperty> GetLevel2PermittedClassProperties()
        {
            AlfaClass classToGetPropertiesFrom = GetL2ClassToGetPropertiesFrom();
            return GetPermittedClassProperties(classToGetPropertiesFrom);
        }

        public List<AlfaProperty> GetLevel3PermittedClassProperties() 
        { 
            // Uses Level3Class directly, with no fallback to another level.
            return GetPermittedClassProperties(Level3Class);
        }


        /// <summary>
        /// Both depth limits default to 0, which filters nothing in the project queries.
        /// </summary>
        public void CreateProjectBasedIntegrationInfo(AlfaClass level1Class, AlfaClass level2Class, AlfaClass level3Class,  int level1ProjectStereotypeMinDepth = 0, int level2ProjectStereotypeMinDepth = 0)
        {
            Level1Class = level1Class;
            Level2Class = level2Class;
            Level3Class = level3Class;
            Level1ProjectStereotypeMinDepth = level1ProjectStereotypeMinDepth;
            Level2ProjectStereotypeMinDepth = level2ProjectStereotypeMinDepth;
            SetPatternString();
        }

    }
}
