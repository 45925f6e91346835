/*
 * Keeps the stacks of an owner object (an Application, a Component or a StandardPlatform) and the
 * stack elements, stack items, deployments and deployment elements that hang off them, all read
 * and written through an IAlfaContext. Small query helpers return data sets, and the create,
 * rescan and exclusion methods build on them, writing new instances with CreateInstance and
 * PutValue. Derived rows point back to the row they came from through a Base reference, and this
 * link is how sub stacks and upgrades find their counterparts later. RescanObjectStack picks the
 * rescan kind: an UpgradeTo reference wins, then a Parent, otherwise the stack is treated as a top
 * stack. Object state is pushed down to elements and items by native SQL run straight on the
 * database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
namespace ITPlanSolution
{
  /// <summary>
  /// Has only static members and keeps no state of its own apart from PackageNames, so every method
  /// works only on the context and references passed to it.
  /// </summary>
  public class StackManager
  {
    /// <summary>
    /// Built once from a comma-separated list, with ',' as the separator; it is shared by all
    /// callers for the life of the application domain.
    /// </summary>
    public static QuanoLix.AlfaStrArray PackageNames = new QuanoLix.AlfaStrArray("A,B,C,D", ',');
    
    //------------------------- DATA SETS -------------------------
    public static AlfaDataSet GetObjectAllStacksDataSet(IAlfaContext aCntx, QuanoLix.AlfaReference anObjRef)
    {
      // The third argument lists Name,Version, the same two columns that FormatStackDataSet keeps
      // for list display.
      AlfaSql sql = new AlfaSql("Stack", "Name,Version,StartDate,EndDate,ObjectState", "Name,Version");
      // The filter is written in prefix form, where (AND ...) joins every condition inside it;
      // UpgradeTo IS NULL leaves out upgrade stacks, which CreateStackUpgrade marks by setting
      // UpgradeTo.
      sql.Where = "(AND UpgradeTo IS NULL Owner Contains '" + anObjRef + "')";
      return aCntx.GetDataSet(sql);
    }

    public static AlfaDataSet GetObjectStacksDataSet(IAlfaContext aCntx, QuanoLix.AlfaReference anObjRef)
    {
      // Parent is fetched here only so the loop below can find rows whose parent is also in the
      // result.
      AlfaSql sql = new AlfaSql("Stack", "Name,Version,StartDate,EndDate,ObjectState,Parent", "Name,Version");
      sql.Where = "(AND UpgradeTo IS NULL Owner Contains '" + anObjRef + "')";
      AlfaDataSet ds = aCntx.GetDataSet(sql);
      // The table is keyed by the child reference and holds the child row, so every nested child
      // of the same parent is kept.
      System.Collections.Hashtable ht = new System.Collections.Hashtable();
      // Removal is put off until after this scan so the row indexes stay valid while it runs.
      // Example: A has no parent, B's parent is A and C's parent is B; B and C are collected and
      // removed, and only A is returned.
      for (int i = 0; i < ds.Count; i++)
      {
        QuanoLix.AlfaReference par = ds.GetReference(i, "Parent");
        // A row is collected only when its Parent is itself a row of this result; a stack whose
        // parent belongs to another owner or is an upgrade stays in the list.
        if (ds.Rows.IndexOf(par) != -1)
          ht[ds[i].Reference] = ds[i];
      }
      IDictionaryEnumerator pos = ht.GetEnumerator();
      while (pos.MoveNext())
      {
        AlfaDataSetRow row = (AlfaDataSetRow)pos.Value;
        // Rows are removed by object, so the order the hashtable returns them in does not matter.
        ds.Rows.RemoveObject(row);
      }
      return ds;
    }

    public static AlfaDataSet GetObjectRootStacksDataSet(IAlfaContext aCntx, QuanoLix.AlfaReference anObjRef)
    {
      AlfaSql sql = new AlfaSql("Stack", "Name,Version,StartDate,EndDate,ObjectState", "Name,Version");
      // Unlike GetObjectStacksDataSet, this filters roots in the query itself with Parent IS NULL,
      // so a child whose parent is missing from the result is still not returned.
      sql.Where = "(AND Parent IS NULL UpgradeTo IS NULL Owner Contains '" + anObjRef + "')";
      return aCntx.GetDataSet(sql);
    }

    public static AlfaDataSet GetStackSubStacksDataSet(IAlfaContext aCntx, QuanoLix.AlfaReference aStackRef)
    {
      AlfaSql sql = new AlfaSql("Stack", "Name,Version,StartDate,EndDate,ObjectState", "Name,Version");
      // Returns every direct child, upgrade stacks included, since there is no UpgradeTo condition
      // here.
      sql.Where = "Parent Contains '" + aStackRef + "'";
      return aCntx.GetDataSet(sql);
    }

    public static AlfaDataSet GetStackDeploymentsDataSet(IAlfaContext aCntx, QuanoLix.AlfaReference aStackRef)
    {
      AlfaSql sql = new AlfaSql("Deployment", "Name,StartDate,EndDate,ObjectState", "Name");
      sql.Where = "Stack Contains '" + aStackRef + "'";
      return aCntx.GetDataSet(sql);
    }

    /// <summary>
    /// This overload fetches fewer columns and uses Stack = rather than Contains. It has no
    /// exclusion filter, so callers such as CreateSubStack must check IsExcluded themselves.
    /// </summary>
    public static AlfaDataSet GetStackElements(IAlfaContext aCntx, QuanoLix.AlfaReference aStack)
    {
      string columns = "Component,ComponentStack,Name,IsExcluded,Base";
      AlfaSql sql = new AlfaSql("StackElement", columns);
      sql.Where = "Stack = '" + aStack + "'";
      return aCntx.GetDataSet(sql);
    }

    public static AlfaDataSet GetStackItems(IAlfaContext aCntx, QuanoLix.AlfaReference aStack)
    {
      string columns = "Component,ComponentStack,Name,IsExcluded,Base";
      AlfaSql sql = new AlfaSql("StackItem", columns);
      sql.Where = "Stack = '" + aStack + "'";
      return aCntx.GetDataSet(sql);
    }

    //------------------------- GUI METHODS -------------------------
    //format stack for lists
    public static void FormatStackDataSet(AlfaDataSet ds)
    {
      // Marks non-empty versions for display: "3" becomes "# 3", while an empty version is left
      // blank so no lone "# " appears.
      for (int i = 0; i < ds.Count; i++)
      {
        string version = ds.GetString(i, "Version");
        if (version != "")
          ds.SetValue(i, "Version", "# " + version);
      }
      // Walks backwards because RemoveColumn(i) shifts the later columns down, and a forward loop
      // would skip the one after each removal.
      for (int i = ds.Columns.Count - 1; i >= 0; i--)
      {
        if (ds.Columns[i] != "Name" & ds.Columns[i] != "Version")
        {
          // The column leaves the sort list first so the data set never sorts on a column it no
          // longer holds.
          ds.SortColumns.Remove(ds.Columns[i]); //remove from sort columns
          ds.RemoveColumn(i);
        }
      }
    }

    //------------------------- CREATE -------------------------
    public static void CreateComponentStack(IAlfaContext aCntx, QuanoLix.AlfaReference anObjRef, QuanoLix.AlfaReference aStackRef)
    {
      // Loading the owner as a data set doubles as an existence check: if the owner has no row,
      // the stack is left untouched.
      AlfaDataSet ds = aCntx.GetDataSet(anObjRef, "Name,Version,StartDate,EndDate,ObjectState", "");
      if (ds.Count == 0)
        return;
      aCntx.AddRelation(aStackRef, "Owner", anObjRef);
      AlfaInstance stackInst = aCntx.GetInstance(aStackRef);
      // Builds a name such as "Billing v.2" from the owner's Name and Version with " v." between
      // them.
      stackInst.PutValue("Name", ds.GetCombinedString(0, "Name,Version", " v.", true));
      stackInst.PutValue("StartDate", ds.GetDate(0, "StartDate"));
      stackInst.PutValue("EndDate", ds.GetDate(0, "EndDate"));
      string className = aCntx.GetClassName(anObjRef);
      AlfaCore.AlfaRefArray compArray = new AlfaCore.AlfaRefArray();
      QuanoLix.AlfaReference platform = QuanoLix.AlfaReference.Empty;
      // Only the three class names below give components and a platform. For any other owner class
      // both stay empty, so the stack gets its owner, name and dates but no elements.
      switch (className)
      {
        case "Application":
        case "Component":
          compArray = ApplicationManager.GetPlatformComponents(aCntx, anObjRef);
          platform = aCntx.GetRefValue(anObjRef, "Platform");
          break;
        case "StandardPlatform":
          compArray = StandardPlatformManager.GetPlatformElements(aCntx, anObjRef);
          // A standard platform is its own platform, so its ConsistsOf list is copied in below as
          // well.
          platform = anObjRef;
          break;
      }
      // One StackElement is created per row returned here, and the row's own reference becomes the
      // element's Component.
      AlfaDataSet ds1 = aCntx.GetDataSet(compArray, "Component,Standard", "");
      for (int i = 0; i < ds1.Count; i++)
      {
        AlfaInstance inst = aCntx.CreateInstance("StackElement");
        inst.PutValue("Component", ds1[i].Reference);
        inst.PutValue("Stack", aStackRef);
      }
      // Platform members are added after the components with no check for duplicates, so a
      // reference found in both lists gives two elements.
      if (!platform.IsEmpty)
      {
        AlfaCore.AlfaRefArray arr = aCntx.GetRefArrayValue(platform, "ConsistsOf");
        for (int i = 0; i < arr.Count; i++)
        {
          AlfaInstance inst = aCntx.CreateInstance("StackElement");
          inst.PutValue("Component", arr[i]);
          inst.PutValue("Stack", aStackRef);
        }
      }
    }

    //from parent
    public static void CreateSubStack(IAlfaContext aCntx, QuanoLix.AlfaReference aStack, QuanoLix.AlfaReference aSubStack)
    {
      AlfaInstance stack = aCntx.GetInstance(aStack);
      AlfaInstance subStack = aCntx.GetInstance(aSubStack);
      ArtifactManager artifMgr = SolutionFactory.CreateArtifactManager(aCntx);
      // Artifact properties are copied before CopyInstance so the explicit Owner, Name, Version,
      // dates and state from the parent are written last.
      artifMgr.CopyArtifactProperties(stack, subStack, true);
      aCntx.ModelSource.CopyInstance(stack, subStack, "Owner,Name,Version,StartDate,EndDate,ObjectState");
      // Setting Parent is what later makes RescanObjectStack send this stack to RescanSubStack.
      subStack.PutValue("Parent", aStack);
      AlfaDataSet ds = StackManager.GetStackElements(aCntx, aStack);
      // Elements the parent has excluded are not carried down. Each copy gets Base set to its
      // source element, and RescanSubStack uses that link to match and prune.
      for (int i = 0; i < ds.Count; i++)
      {
        AlfaInstance elementInst = aCntx.GetInstance(ds[i].Reference);
        // The null check skips rows whose instance can no longer be loaded, instead of failing
        // part way through the copy.
        if (elementInst != null && !aCntx.GetBoolValue(elementInst, "IsExcluded"))
        {
          AlfaInstance inst = aCntx.CreateInstance("StackElement");
          artifMgr.CopyAttachments(elementInst, inst);
          aCntx.ModelSource.CopyInstance(elementInst, inst,
            "Component,ComponentStack,Description");
          inst.PutValue("Stack", aSubStack);
          inst.PutValue("Base", elementInst);
        }
      }
      // Items are copied the same way as elements, except that Name is copied too, since items
      // carry their own name.
      ds = StackManager.GetStackItems(aCntx, aStack);
      for (int i = 0; i < ds.Count; i++)
      {
        AlfaInstance elementInst = aCntx.GetInstance(ds[i].Reference);
        if (elementInst != null && !aCntx.GetBoolValue(elementInst, "IsExcluded"))
        {
          AlfaInstance inst = aCntx.CreateInstance("StackItem");
          artifMgr.CopyAttachments(elementInst, inst);
          aCntx.ModelSource.CopyInstance(elementInst, inst,
            "Name,Component,ComponentStack,Description");
          inst.PutValue("Stack", aSubStack);
          inst.PutValue("Base", elementInst);
        }
      }
    }

    public static void CreateStackUpgrade(IAlfaContext aCntx, QuanoLix.AlfaReference fromStack, QuanoLix.AlfaReference toStack, QuanoLix.AlfaReference newStack)
    {
      AlfaInstance fromInst = aCntx.GetInstance(fromStack);
      AlfaInstance toInst = aCntx.GetInstance(toStack);
      AlfaInstance newInst = aCntx.GetInstance(newStack);
      // The state is read before the CopyInstance below overwrites ObjectState from the target, so
      // the rows created later get the value the new stack held on entry.
      string state = aCntx.GetStrValue(newInst, "ObjectState");
      if (fromInst == null || toInst == null || newInst == null)
        return;
      // The upgrade takes owner, dates and state from the target stack, not the source.
      aCntx.ModelSource.CopyInstance(toInst, newInst, "Owner,StartDate,EndDate,ObjectState");
      ArtifactManager artifMgr = SolutionFactory.CreateArtifactManager(aCntx);
      artifMgr.CopyArtifactProperties(toInst, newInst, true);
      // Example: from "Core" version 1 to "Core" version 2 gives the name "Upgrade Core #1 -->
      // Core #2".
      string name = "Upgrade " + aCntx.GetStrValue(fromInst, "Name") + " #" + aCntx.GetStrValue(fromInst, "Version") +
        " --> " + aCntx.GetStrValue(toInst, "Name") + " #" + aCntx.GetStrValue(toInst, "Version");
      newInst.PutValue("Name", name);
      ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(aCntx, newInst);
      // UpgradeTo marks this stack as an upgrade: the owner stack queries leave it out, and
      // RescanObjectStack sends it to RescanUpgradeStack.
      aCntx.ModelSource.AddRelation(newInst, "UpgradeTo", toInst);
      aCntx.ModelSource.AddRelation(newInst, "UpgradeFrom", fromInst);
      // Passing false leaves out excluded rows, so only included elements of both stacks are
      // compared.
      AlfaDataSet fromArray = StackManager.GetStackElements(aCntx, fromStack, false);
      AlfaDataSet toArray = StackManager.GetStackElements(aCntx, toStack, false);
      // Only target elements are walked, so something dropped between the source and the target
      // does not appear in the upgrade.
      for (int i = 0; i < toArray.Count; i++)
      {
        QuanoLix.AlfaReference compRef = toArray.GetReference(i, "Component");
        QuanoLix.AlfaReference compStack = toArray.GetReference(i, "ComponentStack");
        // Matching is by Component, and FindRowByValue takes the first source row holding that
        // component.
        AlfaDataSetRow fromArrayRow = fromArray.FindRowByValue("Component", compRef);
        bool stackIsDifferent = false;
        if (fromArrayRow != null)
        {
          int ind = fromArray.Rows.IndexOfObject(fromArrayRow);
          QuanoLix.AlfaReference fromCompStack = fromArray.GetReference(ind, "ComponentStack");
          // A stack change counts only when both sides name a component stack. Example: source S1
          // and target S2 is a change, while source empty and target S2 is not.
          if (!fromCompStack.IsEmpty && !compStack.IsEmpty && !fromCompStack.Equals(compStack))
            stackIsDifferent = true;
        }
        // or the component does not exist in the source stack
        // or the source component stack differ from the target component stack
        if (fromArrayRow == null || stackIsDifferent)
        {
          AlfaInstance elementInst = aCntx.GetInstance(toArray[i].Reference);
          if (elementInst != null)
          {
            AlfaInstance inst = aCntx.CreateInstance("StackElement");
            artifMgr.CopyAttachments(elementInst, inst);
            aCntx.ModelSource.CopyInstance(elementInst, inst,
              "Component,ComponentStack,Description");
            // Each copied element links to the upgrade stack and keeps Base pointing at its target
            // element; RescanUpgradeStack deletes and rebuilds these rows.
            aCntx.AddRelation(inst.Reference, "Stack", newStack);
            inst.PutValue("ObjectState", state);
            aCntx.ModelSource.AddRelation(inst, "Base", elementInst);
          }
        }
      }

      AlfaDataSet fromItemArray = StackManager.GetStackItems(aCntx, fromStack, false);
      AlfaDataSet toItemArray = StackManager.GetStackItems(aCntx, toStack, false);
      AlfaDataSet newItemArray = StackManager.GetStackItems(aCntx, newStack, false);
      // Items follow the same rule as elements: copied when the component is missing from the
      // source or both sides name different component stacks.
      for (int i = 0; i < toItemArray.Count; i++)
      {
        QuanoLix.AlfaReference rowRef = toItemArray.GetReference(i, "Component");
        QuanoLix.AlfaReference compStack = toItemArray.GetReference(i, "ComponentStack");
        AlfaDataSetRow fromItemRow = fromItemArray.FindRowByValue("Component", rowRef);
        bool stackIsDifferent = false;
        if (fromItemRow != null)
        {
          int ind = fromItemArray.Rows.IndexOfObject(fromItemRow);
          QuanoLix.AlfaReference fromCompStack = fromItemArray.GetReference(ind, "ComponentStack");
          if (!fromCompStack.IsEmpty && !compStack.IsEmpty && !fromCompStack.Equals(compStack))
            stackIsDifferent = true;
        }
        // or the stack item does not exist in the source stack
        // or the source component stack of the artifact differs from the target component stack
        if (fromItemRow == null || stackIsDifferent)
        {
          AlfaInstance itemInst = aCntx.GetInstance(toItemArray[i].Reference);
          if (itemInst != null)
          {
            AlfaInstance inst = aCntx.CreateInstance("StackItem");
            artifMgr.CopyAttachments(itemInst, inst);
            aCntx.ModelSource.CopyInstance(itemInst, inst,
              "Name,Component,ComponentStack,Description");
            aCntx.AddRelation(inst.Reference, "Stack", newStack);
            inst.PutValue("ObjectState", state);
            aCntx.ModelSource.AddRelation(inst, "Base", itemInst);
          }
        }
      }
    }

    public static void CreateStackDeployment(IAlfaContext aCntx, QuanoLix.AlfaReference aStack, QuanoLix.AlfaReference aDeplRef)
    {
      // Owner is read from the stack so that the deployment and all its elements point at the
      // stack's owner object.
      AlfaDataSet ds = aCntx.GetDataSet(aStack, "Name,Version,Owner", "");
      if (ds.Count == 0)
        return;
      QuanoLix.AlfaReference owner = ds.GetReference(0, "Owner");
      aCntx.CopyInstance(aStack, aDeplRef, "StartDate,EndDate");
      // The deployment name joins Name and Version with " #", for example "Core #2".
      string name = ds.GetCombinedString(0, "Name,Version", " #", true);
      aCntx.PutValue(aDeplRef, "Name", name);
      aCntx.PutValue(aDeplRef, "Stack", aStack);
      aCntx.PutValue(aDeplRef, "Object", owner);

      AlfaDataSet elementsDS = StackManager.GetStackElements(aCntx, aStack, false);
      AlfaDataSet itemsDS = StackManager.GetStackItems(aCntx, aStack, false);
      // Items are appended to the elements, so the loop below makes one deployment element per
      // included element or item.
      elementsDS.AddDataSet(itemsDS, false);
      AlfaCore.AlfaRefArray array1 = elementsDS.GetColumnRefArray("Component");
      // Components and component stacks are loaded once here so that each deployment element can
      // find its label by row lookup instead of a query of its own.
      AlfaDataSet ds1 = aCntx.GetDataSet(array1, "Name,Version", ""); //components
      array1 = elementsDS.GetColumnRefArray("ComponentStack");
      AlfaDataSet ds2 = aCntx.GetDataSet(array1, "Name,Version", ""); //component stacks

      // The owner gets a deployment element of its own first; the stack's elements follow.
      CreateDeploymentElementFromStack(aCntx, aDeplRef, owner, ds); //deployment self

      for (int i = 0; i < elementsDS.Count; i++)
      {
        // The returned instance is not used, and a null return for an element that cannot be
        // loaded simply skips that element.
        CreateDeploymentElementFromStackElements(aCntx, aDeplRef, owner, elementsDS[i].Reference, ds1, ds2);
      }
    }

    //for deployment self
    public static AlfaInstance CreateDeploymentElementFromStack(IAlfaContext aCntx,
      QuanoLix.AlfaReference aDeplRef, QuanoLix.AlfaReference anOwner, AlfaDataSet dsStack)
    {
      // Needs dsStack to hold at least one row, because row 0 gives the name;
      // CreateStackDeployment makes sure of this by returning when the stack is not found.
      AlfaInstance inst = aCntx.CreateInstance("DeploymentElement");
      inst.PutValue("Deployment", aDeplRef);
      inst.PutValue("Object", anOwner);
      // The owner is stored as both Object and Component, which tells this entry apart from the
      // per-element ones that take Component from a stack element.
      inst.PutValue("Component", anOwner);
      inst.PutValue("Name", dsStack.GetCombinedString(0, "Name,Version", " ", true));
      return inst;
    }

    //for deployment elements
    public static AlfaInstance CreateDeploymentElementFromStackElements(IAlfaContext aCntx,
      QuanoLix.AlfaReference aDeplRef, QuanoLix.AlfaReference anOwner, QuanoLix.AlfaReference aStackElement, 
      AlfaDataSet dsComps, AlfaDataSet dsCompStacks)
    {
      AlfaInstance element = aCntx.GetInstance(aStackElement);
      if (element == null)
        return null;
      AlfaInstance inst = aCntx.CreateInstance("DeploymentElement");
      // The copied Name stays only when neither lookup below finds a row; otherwise it is replaced
      // by the built label.
      aCntx.ModelSource.CopyInstance(element, inst, "Name,Component,ComponentStack");
      inst.PutValue("Deployment", aDeplRef);
      inst.PutValue("StackElement", element.Reference);
      inst.PutValue("Object", anOwner);
      string s = "";
      QuanoLix.AlfaReference r = aCntx.GetRefValue(inst, "Component");
      int ind = dsComps.Rows.IndexOf(r);
      // Example: component "Api" v "3" in stack "Base" #"1" gives "Component: Api v.3  Stack: Base
      // #1"; the two spaces before Stack come from the literal.
      if (ind != -1) s = "Component: " + dsComps.GetCombinedString(ind, "Name,Version", " v.", true);
      r = aCntx.GetRefValue(inst, "ComponentStack");
      ind = dsCompStacks.Rows.IndexOf(r);
      if (ind != -1) s += "  Stack: " + dsCompStacks.GetCombinedString(ind, "Name,Version", " #", true);
      if (s != "") inst.PutValue("Name", s);
      return inst;
    }

    //---------------------------- OPERATIONS ----------------------------
    //--------------------------- DELETION CHECK -------------------------
    public static void CanDeleteStackItem(IAlfaContext aCntx, QuanoLix.AlfaReference anItemRef)
    {
      // Guards deletion by throwing; returning normally means the item may be deleted. Only items
      // with no Base, those added straight to this stack, pass.
      if (!aCntx.GetRefValue(anItemRef, "Base").IsEmpty) //inherited from its base
        throw new QuanoLix.AlfaSolutionException(SolTr.Translate("The item is inherited from the parent stack and therefore cannot be deleted.") 
          + "\r\n" + SolTr.Translate("This item can be only excluded from the stack."));
    }

    //--------------------------- CREATE FROM COMPONENTS -----------------
    public static void CreateStackItemFromComponent(IAlfaContext aCntx, QuanoLix.AlfaReference aStackRef, QuanoLix.AlfaReference aCompRef, QuanoLix.AlfaReference anElementRef)
    {
      // A component with no row leaves the new item unnamed and unlinked.
      AlfaDataSet ds = aCntx.GetDataSet(aCompRef, "Name,Version", "");
      if (ds.Count == 0)
        return;
      // The item name follows the pattern "Name v.Version", the same pattern
      // ChangeReferenceComponent uses when the component is later swapped.
      string str = ds.GetCombinedString(0, "Name,Version", " v.", true);
      aCntx.PutValue(anElementRef, "Name", str);
      aCntx.AddRelation(anElementRef, "Component", aCompRef);
      aCntx.AddRelation(anElementRef, "Stack", aStackRef);
    }

    public static void CreateStackElementFromComponent(IAlfaContext aCntx, QuanoLix.AlfaReference aStackRef, QuanoLix.AlfaReference aCompRef, QuanoLix.AlfaReference anElementRef)
    {
      // A platform element may only go into a stack whose owner is that element's own platform;
      // the check applies to no other component class.
      if (aCntx.GetClassName(aCompRef) == "PlatformElement")
      {
        QuanoLix.AlfaReference owner = aCntx.GetRefValue(aStackRef, "Owner");
        QuanoLix.AlfaReference platform = aCntx.GetRefValue(aCompRef, "Platform");
        if (!owner.Equals(platform))
          throw new QuanoLix.AlfaSolutionException(SolTr.Translate("You may not include a component from another platform in the stack."));
      }
      // After the platform check, the component must still load as a row, or the element is left
      // without Component and Stack.
      AlfaDataSet ds = aCntx.GetDataSet(aCompRef, "Component", "");
      if (ds.Count == 0)
        return;
      AlfaInstance aStackElementInstance = aCntx.GetInstanceForUpdate(anElementRef);
      aStackElementInstance.PutValue("Component", aCompRef);
      aStackElementInstance.PutValue("Stack", aStackRef);
    }

    public static void CreateStackElementFromPlatform(IAlfaContext aCntx, QuanoLix.AlfaReference aStackRef, QuanoLix.AlfaReference aPlatformRef, QuanoLix.AlfaReference anElementRef)
    {
      // Unlike CreateStackElementFromComponent, this does no ownership or existence check.
      AlfaInstance aStackElementInstance = aCntx.GetInstanceForUpdate(anElementRef);
      aStackElementInstance.PutValue("Component", aPlatformRef);
      aStackElementInstance.PutValue("Stack", aStackRef);
    }

    //-------------------------- RESCAN -------------
    public static string RescanObjectStack(IAlfaContext aCntx, QuanoLix.AlfaReference aStackRef)
    {
      // Owner, Parent and the upgrade links are read in one call so the dispatch below needs no
      // further lookups.
      AlfaDataSet ds = aCntx.GetDataSet(aStackRef, "Owner,Parent,UpgradeFrom,UpgradeTo,ObjectState", "");
      if (ds.Count == 0) return SolTr.Translate("The stack has not been found.");
      QuanoLix.AlfaReference owner = ds.GetReference(0, "Owner");
      QuanoLix.AlfaReference parent = ds.GetReference(0, "Parent");
      QuanoLix.AlfaReference fromStack = ds.GetReference(0, "UpgradeFrom");
      QuanoLix.AlfaReference toStack = ds.GetReference(0, "UpgradeTo");
      string state = ds.GetString(0, "ObjectState");
      // The order sets the priority: a stack that has both UpgradeTo and Parent is rescanned as an
      // upgrade.
      if (!toStack.IsEmpty)
        return RescanUpgradeStack(aCntx, owner, aStackRef, fromStack, toStack, state);
      else if (!parent.IsEmpty)
        return RescanSubStack(aCntx, owner, parent, aStackRef, state);
      else
        return RescanTopStack(aCntx, owner, aStackRef, state);
    }

    // if Stack is the top stack of a component stack
    // re-scan the stack taking the stack of this component
    public static string RescanTopStack(IAlfaContext aCntx,
      QuanoLix.AlfaReference anObjRef, QuanoLix.AlfaReference aStackRef, 
      string anObjectState)
    {
      int created = 0, deleted = 0;
      string className = aCntx.GetClassName(anObjRef);
      AlfaCore.AlfaRefArray compArray = new AlfaCore.AlfaRefArray();
      AlfaCore.AlfaRefArray platArray = new AlfaCore.AlfaRefArray();
      // Builds the expected contents from the owner. Application and Component take their platform
      // components plus the platform's ConsistsOf; StandardPlatform takes its own elements and
      // members; other classes leave both lists empty.
      switch (className)
      {
        case "Application":
        case "Component":
          compArray = ApplicationManager.GetPlatformComponents(aCntx, anObjRef);
          QuanoLix.AlfaReference platform = aCntx.GetRefValue(anObjRef, "Platform");
          if (!platform.IsEmpty)
            platArray = aCntx.GetRefArrayValue(platform, "ConsistsOf");
          break;
        case "StandardPlatform":
          compArray = StandardPlatformManager.GetPlatformElements(aCntx, anObjRef);
          platArray = aCntx.GetRefArrayValue(anObjRef, "ConsistsOf");
          break;
      }
      // platform components
      AlfaDataSet ds1 = aCntx.GetDataSet(compArray, "Component", "");
      // Passing true takes excluded rows too, so an element the user excluded is neither deleted
      // while still expected nor created again.
      AlfaDataSet compElements = StackManager.GetStackComponentElements(aCntx, aStackRef, true);//stack components
      AlfaDataSet platElements = StackManager.GetStackPlatformElements(aCntx, aStackRef, true);//stack standard
      // Walks backwards so RemoveAt(i) does not shift rows still to be visited, and deleted rows
      // leave the data set so the create pass below cannot match them.
      for (int i = compElements.Count - 1; i >= 0; i--)
      {
        QuanoLix.AlfaReference r = compElements.GetReference(i, "Component");
        if (compArray.IndexOf(r) == -1)
        {
          aCntx.DeleteInstance(compElements[i].Reference);
          compElements.Rows.RemoveAt(i);
          deleted++;
        }
      }
      //for standards:
      for (int i = platElements.Count - 1; i >= 0; i--)
      {
        QuanoLix.AlfaReference r = platElements.GetReference(i, "Component");
        if (platArray.IndexOf(r) == -1)
        {
          aCntx.DeleteInstance(platElements[i].Reference);
          platElements.Rows.RemoveAt(i);
          deleted++;
        }
      }
      //for components
      for (int i = 0; i < ds1.Count; i++)
      {
        // The component elements are looked up by each platform-component row's reference, which
        // is what the stack's elements hold in Component.
        AlfaDataSetRow compElementRow = compElements.FindRowByValue("Component", ds1[i].Reference);
        if (compElementRow == null)
        {
          AlfaInstance inst = aCntx.CreateInstance("StackElement");
          // New elements start excluded, so a rescan shows new platform content in the stack
          // without including it.
          inst.PutValue("IsExcluded", true);
          inst.PutValue("Component", ds1[i].Reference);
          inst.PutValue("Stack", aStackRef);
          inst.PutValue("ObjectState", anObjectState);
          created++;
        }
      }
      //for standards:
      for (int i = 0; i < platArray.Count; i++)
      {
        AlfaDataSetRow platElementRow = platElements.FindRowByValue("Component", platArray[i]);
        if (platElementRow == null)
        {
          AlfaInstance inst = aCntx.CreateInstance("StackElement");
          inst.PutValue("IsExcluded", true);
          inst.PutValue("Component", platArray[i]);
          inst.PutValue("Stack", aStackRef);
          inst.PutValue("ObjectState", anObjectState);
          created++;
        }
      }
      string s = "";
      // Example: 2 created and 1 deleted gives both messages on two lines; with no change the
      // single "no difference" message is returned.
      if (created != 0) s += string.Format(SolTr.Translate("{0} stack elements have been created."), created);
      if (deleted != 0)
      {
        if (s != "") s += "\r\n";
        s += string.Format(SolTr.Translate("{0} stack elements have been deleted."), deleted);
      }
      if (s == "") s = SolTr.Translate("There is no difference between the stack and the platform.");
      return s;
    }

    //aStack is a sub stack. rescan it againts its parent
    public static string RescanSubStack(IAlfaContext aCntx, 
      QuanoLix.AlfaReference anObjRef, QuanoLix.AlfaReference aStack, QuanoLix.AlfaReference aSubStack,
      string anObjectState)
    {
      int created = 0, deleted = 0;
      ArtifactManager artifMgr = SolutionFactory.CreateArtifactManager(aCntx);
      string className = aCntx.GetClassName(anObjRef);
      AlfaCore.AlfaRefArray compArray = new AlfaCore.AlfaRefArray();
      AlfaCore.AlfaRefArray platArray = new AlfaCore.AlfaRefArray();
      switch (className)
      {
        case "Application":
        case "Component":
          compArray = ApplicationManager.GetPlatformComponents(aCntx, anObjRef);
          break;
        case "StandardPlatform":
          compArray = StandardPlatformManager.GetPlatformElements(aCntx, anObjRef);
          platArray = aCntx.GetRefArrayValue(anObjRef, "ConsistsOf");
          break;
      }
      // These two-argument queries take excluded rows too; the loops below skip excluded parent
      // rows themselves.
      AlfaDataSet elementsDS = StackManager.GetStackElements(aCntx, aStack); //stack components
      AlfaDataSet itemsDS = StackManager.GetStackItems(aCntx, aStack); //stack standards
      AlfaDataSet subElementsDS = StackManager.GetStackElements(aCntx, aSubStack); //stack components
      AlfaDataSet subItemsDS = StackManager.GetStackItems(aCntx, aSubStack); //stack standards
      // A sub stack element survives only if its Base is a parent element that is not excluded.
      // Example: parent P1 included and P2 excluded; sub rows based on P2 are deleted and those
      // based on P1 are kept.
      for (int i = subElementsDS.Count - 1; i >= 0; i--)
      {
        QuanoLix.AlfaReference baseRef = subElementsDS.GetReference(i, "Base");
        bool found = false;
        for (int j = 0; j < elementsDS.Count; j++)
        {
          if (!elementsDS.GetBool(j, "IsExcluded"))
          {
            if (elementsDS[j].Reference.Equals(baseRef))
            {
              found = true;
              break;
            }
          }
        }
        if (!found)
        {
          aCntx.DeleteInstance(subElementsDS[i].Reference);
          subElementsDS.Rows.RemoveAt(i);
          deleted++;
        }
      }
      // process first Components, and only they
      for (int i = 0; i < elementsDS.Count; i++)
      {
        if (elementsDS.GetBool(i, "IsExcluded"))
          continue;
        QuanoLix.AlfaReference rr = elementsDS[i].Reference;
        AlfaDataSetRow subElementRow = subElementsDS.FindRowByValue("Base", rr);
        if (subElementRow == null) // not found
        {
          AlfaInstance elementInst = aCntx.GetInstance(rr);
          if (elementInst != null)
          {
            AlfaInstance inst = aCntx.CreateInstance("StackElement");
            inst.PutValue("IsExcluded", true);
            inst.PutValue("Base", elementInst.Reference);
            inst.PutValue("Stack", aSubStack);
            inst.PutValue("ObjectState", anObjectState);
            artifMgr.CopyAttachments(elementInst, inst);
            aCntx.ModelSource.CopyInstance(elementInst, inst,
              "Component,ComponentStack,Description");
            created++;
          }
        }
      }
      // process Standards
      for (int i = subItemsDS.Count - 1; i >= 0; i--)
      {
        QuanoLix.AlfaReference itemRef = subItemsDS.GetReference(i, "Base");
        // Items with no Base were added straight to the sub stack and are never deleted here; only
        // inherited items are checked against the parent.
        if (!itemRef.IsEmpty)
        {
          bool found = false;
          for (int j = 0; j < itemsDS.Count; j++)
          {
            if (!itemsDS.GetBool(j, "IsExcluded"))
            {
              if (itemsDS[j].Reference.Equals(itemRef))
              {
                found = true;
                break;
              }
            }
          }
          if (!found)
          {
            aCntx.DeleteInstance(subItemsDS[i].Reference);
            subItemsDS.Rows.RemoveAt(i);
            deleted++;
          }
        }
      }
      // Missing inherited items are created the same way as elements, excluded and carrying their
      // own Name.
      for (int i = 0; i < itemsDS.Count; i++)
      {
        if (itemsDS.GetBool(i, "IsExcluded"))
          continue;
        QuanoLix.AlfaReference rr = itemsDS[i].Reference;
        AlfaDataSetRow subItemRow = subItemsDS.FindRowByValue("Base", rr);
        if (subItemRow == null) // not found
        {
          AlfaInstance itemInst = aCntx.GetInstance(rr);
          if (itemInst != null)
          {
            AlfaInstance inst = aCntx.CreateInstance("StackItem");
            inst.PutValue("IsExcluded", true);
            inst.PutValue("Base", itemInst.Reference);
            inst.PutValue("Stack", aSubStack);
            inst.PutValue("ObjectState", anObjectState);
            artifMgr.CopyAttachments(itemInst, inst);
            aCntx.ModelSource.CopyInstance(itemInst, inst,
              "Name,Component,ComponentStack,Description");
            created++;
          }
        }
      }

      string s = "";
      if (created != 0) s += string.Format(SolTr.Translate("{0} stack elements have been created."), created);
      if (deleted != 0)
      {
        if (s != "") s += "\r\n";
        s += string.Format(SolTr.Translate("{0} stack elements have been deleted."), deleted);
      }
      // The message texts and order are the same as in RescanTopStack.
      if (s == "") s = SolTr.Translate("There is no difference between the stack and the platform.");
      return s;
    }

    //aStack is a stack upgrade. rescan it 
    public static string RescanUpgradeStack(IAlfaContext aCntx, QuanoLix.AlfaReference anObjRef, 
      QuanoLix.AlfaReference aStack, QuanoLix.AlfaReference aFromStack, QuanoLix.AlfaReference aToStack, string anObjectState)
    {
      // first, delete existing elements and items
      AlfaDataSet ds = StackManager.GetStackElements(aCntx, aStack, true);
      // Everything is deleted, excluded rows included, because CreateStackUpgrade rebuilds the
      // element set from the source and target stacks.
      int deleted = ds.Count;
      for (int i = 0; i < ds.Count; i++)
      {
        aCntx.DeleteInstance(ds[i].Reference);
      }
      ds = StackManager.GetStackItems(aCntx, aStack, true);
      deleted += ds.Count;
      for (int i = 0; i < ds.Count; i++)
      {
        // Only items copied from the target, which carry a Base, are deleted; items added straight
        // to the upgrade stay and CreateStackUpgrade adds the copies back beside them.
        if (!ds.GetReference(i, "Base").IsEmpty)
        {
          aCntx.DeleteInstance(ds[i].Reference);
        }
      }
      //recreate the upgrade
      CreateStackUpgrade(aCntx, aFromStack, aToStack, aStack);
      return SolTr.Translate("Upgrade has been rescanned.");
    }

    //------------- AUXILIARY ------------
    public static AlfaDataSet GetStackElements(IAlfaContext aCntx, QuanoLix.AlfaReference aStack, bool bIgnoreExcluded)
    {
      string columns = "Name,Stack,Component,ComponentStack,Description,IsExcluded,Base,ObjectState";
      AlfaSql sql = new AlfaSql("StackElement", columns);
      // The clause opens here and is closed after the optional filter, giving either "(AND Stack
      // Contains 'ref')" or the same clause with the exclusion condition inside it.
      sql.Where = "(AND Stack Contains '" + aStack + "'";
      if (!bIgnoreExcluded)
        sql.Where += " (OR IsExcluded = 0 IsExcluded IS NULL)";
      sql.Where += ")";
      return aCntx.GetDataSet(sql);
    }

    /// <summary>
    /// True for bIgnoreExcluded means the exclusion flag is ignored and excluded rows are returned
    /// too.
    /// </summary>
    public static AlfaDataSet GetStackComponentElements(IAlfaContext aCntx, QuanoLix.AlfaReference aStack, bool bIgnoreExcluded)
    {
      int compID = aCntx.GetClassId("LocalComponent");
      int platID = aCntx.GetClassId("PlatformElement");
      string columns = "Name,Stack,Component,ComponentStack,Description,IsExcluded,Base,ObjectState";
      AlfaSql sql = new AlfaSql("StackElement", columns);
      // Keeps only elements whose Component is of the LocalComponent or PlatformElement class.
      // RescanTopStack compares these against the owner's platform components.
      sql.Where = "(AND Stack Contains '" + aStack + "' (OR Component TypeOf '" + compID + "' Component TypeOf '" + platID + "')"; //comps + platforms
      if (!bIgnoreExcluded)
        sql.Where += " (OR IsExcluded = 0 IsExcluded IS NULL)";
      sql.Where += ")";
      return aCntx.GetDataSet(sql);
    }

    public static AlfaDataSet GetStackPlatformElements(IAlfaContext aCntx, QuanoLix.AlfaReference aStack, bool bIgnoreExcluded)
    {
      int stpID = aCntx.GetClassId("StandardPlatform");
      string columns = "Name,Stack,Component,ComponentStack,Description,IsExcluded,Base,ObjectState";
      AlfaSql sql = new AlfaSql("StackElement", columns);
      // Keeps only elements whose Component is a StandardPlatform; RescanTopStack compares these
      // against ConsistsOf.
      sql.Where = "(AND Stack Contains '" + aStack + "' Component TypeOf '" + stpID + "'";
      if (!bIgnoreExcluded)
        sql.Where += " (OR IsExcluded = 0 IsExcluded IS NULL)";
      sql.Where += ")";
      return aCntx.GetDataSet(sql);
    }

    public static AlfaDataSet GetStackItems(IAlfaContext aCntx, QuanoLix.AlfaReference aStack, bool bIgnoreExcluded)
    {
      string columns = "Name,Stack,Component,ComponentStack,Description,IsExcluded,Base,ObjectState";
      AlfaSql sql = new AlfaSql("StackItem", columns);
      sql.Where = "Stack Contains '" + aStack + "'";
      if (!bIgnoreExcluded)
        sql.Where = "(AND " + sql.Where + " (OR IsExcluded = 0 IsExcluded IS NULL))";
      return aCntx.GetDataSet(sql);
    }

    //------------- SET EXCLUDED FLAG (Remove() ) ------------
    public static void SetExcludedFlag(IAlfaContext aCntx, QuanoLix.AlfaReference aStack,
      AlfaCore.AlfaRefArray anArray, bool aFlag)
    {
      // The two-argument query returns excluded rows too, which lets the flag be turned back on as
      // well as off.
      AlfaDataSet ds = StackManager.GetStackElements(aCntx, aStack);
      for (int i = 0; i < ds.Count; i++)
      {
        // Only rows whose reference is in anArray change, and rows that already hold aFlag are
        // skipped so no needless update is written.
        if (anArray.IndexOf(ds[i].Reference) != -1)
        {
          if (ds.GetBool(i, "IsExcluded") != aFlag) //if flag was changed
          {
            AlfaInstance element = aCntx.GetInstanceForUpdate(ds[i].Reference);
            if (element != null)
              element.PutValue("IsExcluded", aFlag);
          }
        }
      }
      ds = StackManager.GetStackItems(aCntx, aStack);
      // The parent is read once for the whole item loop, since it belongs to the stack and not to
      // each item.
      QuanoLix.AlfaReference parent = aCntx.GetRefValue(aStack, "Parent");
      for (int i = 0; i < ds.Count; i++)
      {
        if (anArray.IndexOf(ds[i].Reference) != -1)
        {
          if (ds.GetBool(i, "IsExcluded") != aFlag) //if flag was changed
          {
            QuanoLix.AlfaReference itemBase = ds.GetReference(i, "Base");
            if (!parent.IsEmpty && !itemBase.IsEmpty) //skip direct items of root stack
            {
              AlfaInstance item = aCntx.GetInstanceForUpdate(ds[i].Reference);
              if (item != null)
                item.PutValue("IsExcluded", aFlag);
            }
          }
        }
      }
    }

    public static void SetExcludedFlagForAll(IAlfaContext aCntx, QuanoLix.AlfaReference aStack, bool aFlag)
    {
      // The same rule as SetExcludedFlag, applied to every element and item of the stack and not
      // to a chosen set.
      AlfaDataSet ds = StackManager.GetStackElements(aCntx, aStack);
      for (int i = 0; i < ds.Count; i++)
      {
        if (ds.GetBool(i, "IsExcluded") != aFlag) //if flag was changed
        {
          AlfaInstance element = aCntx.GetInstanceForUpdate(ds[i].Reference);
          if (element != null)
            element.PutValue("IsExcluded", aFlag);
        }
      }
      ds = StackManager.GetStackItems(aCntx, aStack);
      QuanoLix.AlfaReference parent = aCntx.GetRefValue(aStack, "Parent");
      for (int i = 0; i < ds.Count; i++)
      {
        if (ds.GetBool(i, "IsExcluded") != aFlag) //if flag was changed
        {
          QuanoLix.AlfaReference itemBase = ds.GetReference(i, "Base");
          if (!parent.IsEmpty && !itemBase.IsEmpty) //skip direct items of root stack
          {
            AlfaInstance item = aCntx.GetInstanceForUpdate(ds[i].Reference);
            if (item != null)
              item.PutValue("IsExcluded", aFlag);
          }
        }
      }
    }

    //================== Object State ==================
    public static void UpdateObjectState(IAlfaContext aCntx, QuanoLix.AlfaReference aStackRef) //Afer stack upgrade
    {
      AlfaNativeSql aSql = new AlfaNativeSql(
      GetUpdateObjectStateSQLString("STACKELEMENT", aStackRef));
      // Both updates run as native statements on the database, first for elements, then for items.
      aSql.ExecutionType = AQLExecutionType.DBMS;
      aCntx.ModelSource.ExecuteCommandSql(aSql);
      aSql = new AlfaNativeSql(
      GetUpdateObjectStateSQLString("STACKITEM", aStackRef));
      aSql.ExecutionType = AQLExecutionType.DBMS;
      aCntx.ModelSource.ExecuteCommandSql(aSql);
    }

    public static string GetUpdateObjectStateSQLString(string aTableName, QuanoLix.AlfaReference aStackRef)
    {
      // Example for STACKITEM: "UPDATE STACKITEM SET OBJECTSTATE = (SELECT OBJECTSTATE FROM STACK
      // WHERE STACK.REFSTR = x) WHERE STACKITEM.STACK = x", where x is the reference's
      // ToSqlString(). The table name is put in as given.
      return string.Format("UPDATE {0} SET OBJECTSTATE = (SELECT OBJECTSTATE FROM STACK WHERE STACK.REFSTR = {1}) " +
        "WHERE {0}.STACK = {1}", aTableName, aStackRef.ToSqlString());
    }

    //Change reference component for the stack item
    public static void ChangeReferenceComponent(AlfaInstance anItem, AlfaInstance aNewRefComp)
    {
      // The component and the item must hold Name and Version as AlfaStrValue; otherwise the as
      // casts give null and the reads below throw NullReferenceException.
      anItem.PutValue("Component", aNewRefComp.Reference);
      AlfaStrValue compNameVal = aNewRefComp.GetValue("Name") as AlfaStrValue;
      AlfaStrValue compVerVal = aNewRefComp.GetValue("Version") as AlfaStrValue;
      AlfaStrValue itemNameVal = anItem.GetValue("Name") as AlfaStrValue;
      // Example: component "Server" with version "2" gives "Server v.2", while an undefined or
      // empty version gives just "Server".
      string ver = compVerVal.Defined() ? compVerVal.Datum : "";
      if (ver != "") ver = " v." + ver;
      itemNameVal.Datum = compNameVal.Datum + ver;
      // A component with no translations clears the item's translations so no stale translated
      // name is left.
      if (compNameVal.TranslatedDatum == null)
      {
        itemNameVal.TranslatedDatum = null;
        return;
      }
      // Each translation is copied into a new array so the item does not share the component's
      // array. Translated data of any other type leaves the item's translations as they were.
      if (compNameVal.TranslatedDatum is AlfaTrValueArray)
      {
        AlfaTrValueArray arr1 = compNameVal.TranslatedDatum as AlfaTrValueArray;
        AlfaTrValueArray arrVal = new AlfaTrValueArray();
        foreach (AlfaTrValue val in arr1)
        {
          AlfaTrValue valNew = new AlfaTrValue(val.Datum, val.CultureID);
          arrVal.Add(valNew);
        }
        itemNameVal.TranslatedDatum = arrVal;
      }
    }
  }
}
