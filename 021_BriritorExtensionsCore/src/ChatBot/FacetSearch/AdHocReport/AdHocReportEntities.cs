/*
 * Collects named entities of several kinds (classes, stereotypes, class properties, instances,
 * enum values, indicator types and ranges, role types, org units, persons), each kept in its own
 * list on one container. Every entity shares a base with a name, captions, a matched term, a score
 * and a fresh GUID string as its ID; the subclasses add the class, stereotype, enum or table names
 * they carry. After the lists are filled, RemoveSmallerLengthMatches prunes eight of them so that
 * a name found inside a longer name in the same list is dropped.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.Core.ChatBot.FacetSearch.AdHocReport
{
    public class AdHocReportEntities
    {
        /// <summary>
        /// Each list starts empty rather than null, so callers can add to it and the pruning pass
        /// can iterate it without a null check.
        /// </summary>
        public List<AdHocReportClassEntity> ClassEntities { get; set; } = new List<AdHocReportClassEntity>();
        public List<AdHocReportStereotypeEntity> StereotypeEntities { get; set; } = new List<AdHocReportStereotypeEntity>();
        public List<AdHocReportClassPropEntity> ClassPropertyEntities { get; set; } = new List<AdHocReportClassPropEntity>();
        public List<AdHocReportClassInstanceEntity> ClassInstanceEntities { get; set; } = new List<AdHocReportClassInstanceEntity>();
        public List<AdHocReportEnumEntity> EnumEntities { get; set; } = new List<AdHocReportEnumEntity>();
        public List<AdHocReportIndicatorTypeEntity> IndicatorTypeEntities { get; set; } = new List<AdHocReportIndicatorTypeEntity>();

        public List<AdHocReportIndicatorTypeRangeEntity> IndicatorTypeRangeEntities { get; set; } = new List<AdHocReportIndicatorTypeRangeEntity>();
        public List<AdHocReportRoleTypeEntity> RoleTypeEntities { get; set; } = new List<AdHocReportRoleTypeEntity>();
        public List<AdHocReportOrgaUnitEntity> OrgaUnitEntities { get; set; } = new List<AdHocReportOrgaUnitEntity>();
        public List<AdHocReportPersonEntity> PersonEntities { get; set; } = new List<AdHocReportPersonEntity>();

        /// <summary>
        /// Within each pruned list, drops every entity whose Name is a strict substring of another
        /// Name in that list; ClassInstanceEntities and PersonEntities are left as they are.
        /// Contains is an ordinal, case-sensitive match, so "Tool File" removes "Tool" but not
        /// "tool". Two entities with the same name are both kept, because neither is longer. An
        /// empty Name is removed whenever any non-empty name exists, and a null Name on either side
        /// throws. Each list costs about n squared comparisons.
        /// </summary>
        public void RemoveSmallerLengthMatches()
        {
            //Remove the smaller cat entities which are matched by larger classname (for e.g Tool and Tool File)
            AdHocReportClassEntity[] allClassEntities = this.ClassEntities.ToArray();
            // Iterates a snapshot array because the list itself shrinks inside the loop, which
            // would break a foreach over the list.
            for (int i = 0; i < allClassEntities.Length; i++)
            {
                AdHocReportClassEntity entity = allClassEntities[i];
                // Tests against the live list, yet the result does not depend on removal order: if
                // "A" is in "AB" and "AB" is in "ABC", then "ABC" also contains "A", and the
                // longest name of such a chain is never removed.
                if (this.ClassEntities.Any(x => x.Name.Contains(entity.Name) && (x.Name.Length > entity.Name.Length)))
                {
                    // Remove takes out the first element equal to this instance; these classes
                    // don't override Equals, so that is this exact object.
                    this.ClassEntities.Remove(entity);
                }
            }

            // Same pass for stereotypes, comparing only stereotype names with each other and not
            // with class names.
            AdHocReportStereotypeEntity[] allStereotypeEntities = this.StereotypeEntities.ToArray();
            for (int i = 0; i < allStereotypeEntities.Length; i++)
            {
                AdHocReportStereotypeEntity stereotypeEntity = allStereotypeEntities[i];
                if (this.StereotypeEntities.Any(x => x.Name.Contains(stereotypeEntity.Name) && (x.Name.Length > stereotypeEntity.Name.Length)))
                {
                    this.StereotypeEntities.Remove(stereotypeEntity);
                }
            }

            //Remove the smaller prop entities which are matched by larger propname (for e.g. Asset ID and Asset)
            AdHocReportClassPropEntity[] allClassPropEntities = this.ClassPropertyEntities.ToArray();
            for (int i = 0; i < allClassPropEntities.Length; i++)
            {
                AdHocReportClassPropEntity entity = allClassPropEntities[i];
                // "Asset ID" contains "Asset" and is 8 long against 5, so the "Asset" property is
                // removed while "Asset ID" stays.
                if (this.ClassPropertyEntities.Any(x => x.Name.Contains(entity.Name) && (x.Name.Length > entity.Name.Length)))
                {
                    this.ClassPropertyEntities.Remove(entity);
                }
            }

            //Remove the smaller enum entities which are matched by larger enumname
            AdHocReportEnumEntity[] allEnumEntities = this.EnumEntities.ToArray();
            for (int i = 0; i < allEnumEntities.Length; i++)
            {
                AdHocReportEnumEntity enumEntity = allEnumEntities[i];
                if (this.EnumEntities.Any(x => x.Name.Contains(enumEntity.Name) && (x.Name.Length > enumEntity.Name.Length)))
                {
                    this.EnumEntities.Remove(enumEntity);
                }
            }

            //Remove the smaller indicatortype entities which are matched by larger indicatortype
            AdHocReportIndicatorTypeEntity[] allIndicatorTypeEntities = this.IndicatorTypeEntities.ToArray();
            for (int i = 0; i < allIndicatorTypeEntities.Length; i++)
            {
                AdHocReportIndicatorTypeEntity entity = allIndicatorTypeEntities[i];
                if (this.IndicatorTypeEntities.Any(x => x.Name.Contains(entity.Name) && (x.Name.Length > entity.Name.Length)))
                {
                    this.IndicatorTypeEntities.Remove(entity);
                }
            }

            //Remove the smaller indicatortypeRange entities which are matched by larger indicatortypeRange
            AdHocReportIndicatorTypeRangeEntity[] allIndicatorTypeRangeEntities = this.IndicatorTypeRangeEntities.ToArray();
            for (int i = 0; i < allIndicatorTypeRangeEntities.Length; i++)
            {
                AdHocReportIndicatorTypeRangeEntity entity = allIndicatorTypeRangeEntities[i];
                if (this.IndicatorTypeRangeEntities.Any(x => x.Name.Contains(entity.Name) && (x.Name.Length > entity.Name.Length)))
                {
                    this.IndicatorTypeRangeEntities.Remove(entity);
                }
            }

            //Remove the smaller roletype entities which are matched by larger roletype
            AdHocReportRoleTypeEntity[] allRoleTypeEntities = this.RoleTypeEntities.ToArray();
            for (int i = 0; i < allRoleTypeEntities.Length; i++)
            {
                AdHocReportRoleTypeEntity entity = allRoleTypeEntities[i];
                if (this.RoleTypeEntities.Any(x => x.Name.Contains(entity.Name) && (x.Name.Length > entity.Name.Length)))
                {
                    this.RoleTypeEntities.Remove(entity);
                }
            }

            //Remove the smaller orgaunit entities which are matched by larger orgaunit
            AdHocReportOrgaUnitEntity[] allOrgaUnitEntities = this.OrgaUnitEntities.ToArray();
            for (int i = 0; i < allOrgaUnitEntities.Length; i++)
            {
                AdHocReportOrgaUnitEntity entity = allOrgaUnitEntities[i];
                // Org units are the last list pruned; the person list that follows in the property
                // order is not touched here.
                if (this.OrgaUnitEntities.Any(x => x.Name.Contains(entity.Name) && (x.Name.Length > entity.Name.Length)))
                {
                    this.OrgaUnitEntities.Remove(entity);
                }
            }
        }
    }

    /// <summary>
    /// Base for every entity kind; RemoveSmallerLengthMatches relies only on its Name.
    /// </summary>
    public abstract class AdHocReportEntity
    {
        /// <summary>
        /// Set once per instance from a new GUID, so two entities with equal names still have
        /// different IDs.
        /// </summary>
        public string ID { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; }

        public List<string> Captions { get; set; } = new List<string>();
        /// <summary>
        /// MatchedTerm and Score are set by no constructor here and stay null and 0 until assigned.
        /// </summary>
        public string MatchedTerm { get; set; }
        public double Score { get; set; }

        public AdHocReportEntity() { }

        /// <summary>
        /// Runs after the property initializers, so passing null for captions replaces the default
        /// empty list with null.
        /// </summary>
        public AdHocReportEntity(string name, List<string> captions)
        {
            Name = name;
            // Stores the caller's list reference; later changes to that list show through
            // Captions.
            Captions = captions;
        }
    }       
 
    public class AdHocReportClassEntity : AdHocReportEntity
    {
        public string DBTableName { get; set; }

        /// <summary>
        /// Leaves Name null, so an entity built this way must get a name before the pruning pass,
        /// which throws on a null Name.
        /// </summary>
        public AdHocReportClassEntity() { }
        /// <summary>
        /// Chains to the three-argument constructor with a new empty captions list, so both paths
        /// set the name and table name the same way.
        /// </summary>
        public AdHocReportClassEntity(string name, string dbTableName) : this(name, new List<string>(), dbTableName) { }

        public AdHocReportClassEntity(string name, List<string> captions, string dbTableName) : base(name, captions)
        {
            DBTableName = dbTableName;
        }      
    }
       
    public class AdHocReportStereotypeEntity : AdHocReportEntity
    {
        public string ClassName { get; set; }
        public string DBTableName { get; set; }

        /// <summary>
        /// Each instance gets its own new empty captions list, so one stereotype's captions are
        /// never shared with another's.
        /// </summary>
        public AdHocReportStereotypeEntity(string name, string className, string dbTableName) : base(name, new List<string>())
        {
            this.ClassName = className;
            this.DBTableName = dbTableName;
        }

        public AdHocReportStereotypeEntity(string name, List<string> captions, string className, string dbTableName) : base(name, captions)
        {
            this.ClassName = className;
            this.DBTableName = dbTableName;
        }

    }

    public class AdHocReportClassPropEntity : AdHocReportEntity
    {
        /// <summary>
        /// Carries the property's value type as an AlfaValueType, the only field this kind adds to
        /// the base.
        /// </summary>
        public AlfaValueType Type{ get; set; }

        public AdHocReportClassPropEntity(string name, AlfaValueType type) : base(name, new List<string>())
        {
            this.Type = type;
        }

        public AdHocReportClassPropEntity(string name, List<string> captions, AlfaValueType type) : base(name, captions)
        {
            this.Type = type;
        }

    }

    public class AdHocReportClassInstanceEntity : AdHocReportEntity
    {
        public string ClassName { get; set; }
        public string StereotypeName{ get; set; }
        public string DBTableName { get; set; }

        /// <summary>
        /// Like the other parameterless constructors, keeps the default empty captions and leaves
        /// Name and the three names null.
        /// </summary>
        public AdHocReportClassInstanceEntity() { }
        public AdHocReportClassInstanceEntity(string name, string className, string stereotypeName, string dbTableName) : base(name, new List<string>())
        {
            ClassName = className;
            StereotypeName = stereotypeName;
            DBTableName = dbTableName;
        }

        public AdHocReportClassInstanceEntity(string name, List<string> captions, string className, string stereotypeName, string dbTableName) : base(name, captions)
        {
            this.ClassName = className;
            this.StereotypeName = stereotypeName;
            this.DBTableName = dbTableName;
        } 

    }
      
    /// <summary>
    /// Adds no fields; only the list it sits in sets it apart from a role type entity.
    /// </summary>
    public class AdHocReportIndicatorTypeEntity : AdHocReportEntity
    {
        public AdHocReportIndicatorTypeEntity() { }
        public AdHocReportIndicatorTypeEntity(string name) : base(name, new List<string>()) { }

        public AdHocReportIndicatorTypeEntity(string name, List<string> captions) : base(name, captions) { }
    }    

    public class AdHocReportRoleTypeEntity : AdHocReportEntity
    {
        public AdHocReportRoleTypeEntity() { }
        public AdHocReportRoleTypeEntity(string name) : base(name, new List<string>()) { }

        public AdHocReportRoleTypeEntity(string name, List<string> captions) : base(name, captions) { }
    }

    public class AdHocReportEnumEntity : AdHocReportEntity
    {
        /// <summary>
        /// Holds a second name beside the inherited Name; only Name takes part in pruning.
        /// </summary>
        public string EnumName { get; set; }

        public AdHocReportEnumEntity(string name, string enumName) : base(name, new List<string>())
        {
            EnumName = enumName;
        }

        public AdHocReportEnumEntity(string name, List<string> captions, string enumName) : base(name, captions)
        {
            this.EnumName = enumName;
        }

    }

    public class AdHocReportIndicatorTypeRangeEntity : AdHocReportEntity
    {
        /// <summary>
        /// No parameterless constructor, so a name is always passed, though it may still be null.
        /// </summary>
        public AdHocReportIndicatorTypeRangeEntity(string name) : base(name, new List<string>()) { }
        public AdHocReportIndicatorTypeRangeEntity(string name, List<string> captions) : base(name, captions) { }

    }

    public class AdHocReportOrgaUnitEntity : AdHocReportEntity
    {
        public AdHocReportOrgaUnitEntity(string name) : base(name, new List<string>()) { }

        public AdHocReportOrgaUnitEntity(string name, List<string> captions) : base(name, captions) { }
    }

    /// <summary>
    /// Person entities are collected in PersonEntities but are not part of the pruning pass.
    /// </summary>
    public class AdHocReportPersonEntity : AdHocReportEntity
    {
        public AdHocReportPersonEntity(string name) : base(name, new List<string>()) { }

        public AdHocReportPersonEntity(string name, List<string> captions) : base(name, captions) { }

    }

    public class AdHocReportEntitiesDataSource
    {
        public AdHocReportEntitiesDataSource()
        {
        }
    }
}
