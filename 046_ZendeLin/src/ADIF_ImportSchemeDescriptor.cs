/*
 * Drives property-grid editing of one ADIF import scheme, checks each edit against the sibling
 * schemes and keeps dependent members shown or hidden. The constructor takes the shared scheme
 * array and derives the group list from it. It also builds a sorted category list with a blank
 * first entry; these two lists later feed the Group and Category dropdowns. The Assistant list is
 * instead built again on each request. ChangeMember runs its checks and visibility updates before
 * it hands the value to the base class, so a thrown exception stops the change before the base
 * call. The collection-editor pair copies Items, Workflows and AutoRunDependencies out into plain
 * lists and back into their typed arrays.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace ZendeLin;

public class ADIF_ImportSchemeDescriptor : AlfaObjDescriptor
{
    /// <summary>
    /// Source of the Assistant dropdown, queried on each GetMemberCollection call rather than
    /// cached.
    /// </summary>
    private AlfaAssistantManager astMan;
    /// <summary>
    /// Replaced in the constructor by the caller's array, which may hold this scheme itself; hence
    /// the identity checks in ChangeMember and in the dependency candidate loop.
    /// </summary>
    private ADIF_SchemeArray schemes = new ADIF_SchemeArray();
    private AlfaStrArray groups = new AlfaStrArray();
    private AlfaStrArray cats = new AlfaStrArray();

    public ADIF_ImportSchemeDescriptor(IAlfaPropertyGrid aGrid, ADIF_ImportScheme anObject, ADIF_SchemeArray aSchemes, AlfaAssistantManager astMan) :
         base(aGrid, anObject, "ADIF Import Scheme Description", "ZendeLin.ADIF_ImportSchemeTemplate,ZendeLin")
    {
        schemes = aSchemes;
        // Group choices are the groups already used by the schemes, captured once here.
        groups = schemes.GetAllGroups();
        this.astMan = astMan;

        // Visibility must be set here from the scheme's current values, because ChangeMember only
        // updates AutoRunDependencies and ArgTableName when their controlling members change
        // later.
        SetMemberVisible("DropLogTable", ms.ExpandManager.IsDeveloper);
        SetMemberVisible("AutoRunDependencies", anObject.AutoRun);
        SetMemberVisible("ArgTableName", anObject.ParamBackwardCompatibilityMode);

        cats = MMUseCaseManager.GetAllCategories(ms, MMUseCaseManager.Scopes.ADIF | MMUseCaseManager.Scopes.ADIF);
        // Sorting before the insert keeps the empty entry at index 0, so a blank choice comes
        // first.
        cats.Sort();
        cats.Insert(0, "");
    }

    protected override string GetAssemblyClass()
    {
        return (baseObject as ADIF_ImportScheme).AssemblyClass;
    }

    protected override string GetAssemblyName()
    {
        return (baseObject as ADIF_ImportScheme).AssemblyName;
    }

    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
        ADIF_ImportScheme at = (ADIF_ImportScheme)BaseObject;

        // The uniqueness check skips the scheme itself, so entering its current name again passes,
        // while a name held by any other scheme in the array throws.
        if (md.Name.Equals("Name"))
        {
            MMDesignUtils.CheckName((string)aVal, false, 128);
            object existing = schemes.FindByName((string)aVal);
            if (existing != null && existing != BaseObject)
            {
                throw new Exception(Tr.Translate("Name already exists."));
            }
        }
        else if (md.Name == "Assistant")
        {
            // Once the scheme has assistant entries the assistant is locked, whatever the new
            // value is.
            if (at.HasAssistantEntries())
            {
                throw new Exception(Tr.Translate("The assistant cannot be changed because another assistant has been already used for the ADIF scheme."));
            }
        }
        else if (md.Name.Equals("AutoRun"))
        {
            // AutoRun and ImportDataRequired exclude each other: switching AutoRun on is refused
            // while import data is required, and switching it off is always accepted.
            if (at.ImportDataRequired && (bool)aVal)
            {
                throw new Exception(Tr.Translate("ADIF scheme that requires import data can't be executed as auto-run job."));
            }

            // Visibility follows the requested value, but only after the exclusion check above has
            // passed.
            SetMemberVisible("AutoRunDependencies", (bool)aVal);
        }
        else if (md.Name.Equals("ImportDataRequired"))
        {
            // The other half of the exclusion: while AutoRun is on, any change to
            // ImportDataRequired is refused, including setting it to false.
            if (at.AutoRun)
            {
                throw new Exception(Tr.Translate("ADIF scheme that must be executed as auto-run job can't define import data."));
            }
        }
        else if (md.Name == "ParamBackwardCompatibilityMode")
        {
            SetMemberVisible("ArgTableName", (bool)aVal);
        }

        // Reached only when no check above threw; member names with no branch go straight to the
        // base.
        return base.ChangeMember(md, aVal);
    }

    public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
    {
        ADIF_ImportScheme scheme = (ADIF_ImportScheme)BaseObject;

        // Items and Workflows are copied element by element into a new ArrayList, so the editor
        // gets a separate list rather than the scheme's own array.
        if (pd.Name == "Items")
        {
            ArrayList res = new ArrayList();

            for (int i = 0; i < scheme.Items.Count; i++)
            {
                res.Add(scheme.Items[i]);
            }

            return res;
        }

        if (pd.Name == "Workflows")
        {
            ArrayList res = new ArrayList();
            for (int i = 0; i < scheme.Workflows.Count; i++)
            {
                res.Add(scheme.Workflows[i]);
            }
            return res;
        }

        if (pd.Name == "AutoRunDependencies")
        {
            // attrArray receives the current dependencies, while the returned list holds the
            // candidates: other auto-run import schemes that do not already list this one.
            // Example: with this scheme A, B auto-run and depending on A, and C auto-run with no
            // dependencies, the result is just C.
            attrArray.AddRange(scheme.AutoRunDependencies);

            ArrayList res = new ArrayList();
            foreach (ADIF_Scheme scheme_ in schemes)
            {
                ADIF_ImportScheme importScheme = scheme_ as ADIF_ImportScheme;
                if (importScheme != null && importScheme != scheme && importScheme.AutoRun && !importScheme.AutoRunDependencies.Contains(scheme.Name))
                {
                    res.Add(importScheme.Name);
                }
            }
            return res;
        }

        return new ArrayList();
    }

    public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
    {
        ADIF_ImportScheme scheme = (ADIF_ImportScheme)BaseObject;

        if (pd.Name == "Items")
        {
            // Rebuilds a typed array from the editor's result in the same order; the casts throw
            // if an element is of another type.
            ADIF_IBaseArray res = new ADIF_IBaseArray();

            for (int i = 0; i < resArray.Count; i++)
                res.Add((ADIF_IBase)resArray[i]);

            return res;
        }

        if (pd.Name == "Workflows")
        {
            ADIF_WorkflowEntryArray res = new ADIF_WorkflowEntryArray();
            for (int i = 0; i < resArray.Count; i++)
                res.Add((ADIF_WorkflowEntry)resArray[i]);

            return res;
        }

        if (pd.Name == "AutoRunDependencies")
        {
            // The as cast turns any non-string element into null rather than throwing.
            AlfaStrArray res = new AlfaStrArray();
            for (int i = 0; i < resArray.Count; i++)
                res.Add(resArray[i] as string);

            return res;
        }

        return null;
    }

    public override bool HasMemberCollection(AlfaMemberDescriptor md)
    {
        // Group and Category report a value list here; the lists themselves come from
        // GetMemberCollection.
        if (md.Name == "Group")
        {
            return true;
        }

        if (md.Name == "Category")
        {
            return true;
        }

        return base.HasMemberCollection(md);
    }

    public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
    {
        if (md.Name == "Group")
        {
            return false;
        }

        if (md.Name == "Category")
        {
            return false;
        }

        return base.IsMemberCollectionExclusive(md);
    }

    public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
    {
        if (md.Name == "Group")
        {
           return new TypeConverter.StandardValuesCollection(groups);
        }

        if (md.Name == "Assistant")
        {
            // Only assistants of the AdifImport category are offered, sorted, with a blank entry
            // first.
            AlfaStrArray assistList = astMan.Assistans.GetAllNamesByCategory(AlfaAssistant.Categories.AdifImport);
            assistList.Sort();
            assistList.Insert(0, "");
            return new TypeConverter.StandardValuesCollection(assistList);
        }

        if (md.Name == "Category")
        {
            return new TypeConverter.StandardValuesCollection(cats);
        }

        return base.GetMemberCollection(md);
    }
}
