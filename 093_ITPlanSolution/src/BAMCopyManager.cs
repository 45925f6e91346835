/*
 * Copies a connected set of modeling objects into new instances. The work runs in two phases.
 * First, source references are gathered by queries, and each unmapped one gets an empty instance
 * of the same class, recorded in refHash. Then CopyObjects walks refHash and sends each pair to a
 * per-class routine, which copies properties and passes relations through GetTargetReference. This
 * way, links between copied objects point at the new copies, while links to objects outside the
 * set keep their source reference. Every CreateTargetObjects call must therefore run before
 * CopyObjects.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
  public class BAMCopyManager
  {
    protected IAlfaContext cntx;
    /// <summary>
    /// Maps a source AlfaReference to its target, stored either as an AlfaInstance created by
    /// CreateTargetObjects or as an AlfaReference registered through SetTargetReference. Nothing in
    /// this class removes keys, so mappings from earlier copy calls on the same manager stay and
    /// are copied again by CopyObjects.
    /// </summary>
    protected Hashtable refHash = new Hashtable();

    public BAMCopyManager(IAlfaContext aCntx)
    {
      cntx = aCntx;
    }

    public IAlfaContext Cntx
    {
      get { return cntx; }
    }

    /// <summary>
    /// Copies everything that belongs to the model: the Model-owned classes, attribute values of
    /// the modules and of the model, and the model's presentations and diagrams. The model itself
    /// gets no target instance here, so the BAModel branch of CopyObject runs only if a mapping for
    /// aSourceRef was registered beforehand.
    /// </summary>
    public void CopyModel(AlfaReference aSourceRef, AlfaReference aTargetRef)
    {
      CreateModelTargetObjects("BusinessModule", aSourceRef);
      CreateModelTargetObjects("BusinessModuleConnection", aSourceRef);
      CreateModelTargetObjects("BusinessModuleService", aSourceRef);
      CreateModelTargetObjects("BAMChain", aSourceRef);
      CreateModelTargetObjects("BAMChainSupport", aSourceRef);
      CreateModelTargetObjects("BAMChainConnection", aSourceRef);
      CreateModelTargetObjects("BAMNavRelation", aSourceRef);

      AlfaSql sql = null;
      AlfaRefArray refs = null;

      // Get modules
      sql = new AlfaSql("BusinessModule", "", "");
      sql.Where = "Model Contains " + aSourceRef.ToSqlString();
      refs = Cntx.GetDataSet(sql).GetRowsReferences();
      // The modules were already created by the first CreateModelTargetObjects call, so the null
      // check in CreateTargetObjects skips all of them here; this query mainly supplies the refs
      // used for the attribute-value lookup.
      CreateTargetObjects(refs);

      // Add the Model to the list: Model, Modules, Diagram objects
      refs.Add(aSourceRef);

      // Get attribute values
      sql = new AlfaSql("AttributeValue", "", "");
      // ContainsOR matches rows whose Object is any element of the list, so one query fetches
      // attribute values for all modules and the model.
      sql.Where = "Object ContainsOR " + refs.ToSqlString();
      refs = Cntx.GetDataSet(sql).GetRowsReferences();
      CreateTargetObjects(refs);

      // Get diagrams
      sql = new AlfaSql("BAMPresentation", "Diagram", "");
      sql.Where = "Model Contains " + aSourceRef.ToSqlString();
      AlfaDataSet dataSet = Cntx.GetDataSet(sql);
      refs = dataSet.GetRowsReferences();
      CreateTargetObjects(refs);
      // Presentations are created first; their Diagram column values are then added, with empties
      // and duplicates removed so that each diagram is looked up once.
      refs = dataSet.GetColumnRefArray("Diagram");
      refs.RemoveEmpty();
      refs.RemoveDuplications();
      CreateTargetObjects(refs);

      // Copies every pair in refHash, including pairs left by earlier calls on this manager.
      CopyObjects();
    }

    /// <summary>
    /// The chain is used only as a query key and gets no target here. Its supports and connections
    /// therefore end up relating to the chain's existing mapping, or to the source chain if none is
    /// registered.
    /// </summary>
    public void CopyChain(AlfaReference aSourceRef, AlfaReference aTargetRef)
    {
      AlfaRefArray chainRefs = new AlfaRefArray(aSourceRef);
      AlfaRefArray supportRefs = GetChainSupports(chainRefs);
      AlfaRefArray connRefs = GetChainConnections(chainRefs);
      AlfaRefArray presRefs = GetPresentations(chainRefs);
      // Navigations and diagrams are found from the presentations, so the presentations must be
      // fetched first.
      AlfaRefArray navRefs = GetPresentationNavigations(presRefs);
      AlfaRefArray diagRefs = GetPresentationDiagrams(presRefs);

      CreateTargetObjects(supportRefs);
      CreateTargetObjects(connRefs);
      CreateTargetObjects(presRefs);
      CreateTargetObjects(navRefs);
      CreateTargetObjects(diagRefs);

      CopyObjects();
    }

    /// <summary>
    /// Copies only the navigations and diagrams of the given presentation; the presentation itself
    /// is copied only if a mapping for it already exists.
    /// </summary>
    public void CopyPresentation(AlfaReference aSourceRef, AlfaReference aTargetRef)
    {
      AlfaRefArray presRefs = new AlfaRefArray(aSourceRef);
      AlfaRefArray navRefs = GetPresentationNavigations(presRefs);
      AlfaRefArray diagRefs = GetPresentationDiagrams(presRefs);

      CreateTargetObjects(navRefs);
      CreateTargetObjects(diagRefs);

      CopyObjects();
    }

    protected AlfaRefArray GetPresentations(AlfaRefArray ownerRefs)
    {
      // An empty owner list returns an empty array without issuing a query; the same guard appears
      // in the other Get methods below.
      if (ownerRefs.Count == 0)
        return new AlfaRefArray();

      AlfaSql sql = new AlfaSql("BAMPresentation", "", "");
      sql.Where = "Owner ContainsOR " + ownerRefs.ToSqlString();
      return GetObjectReferences(sql);
    }

    public AlfaRefArray GetChainSupports(AlfaRefArray chainRefs)
    {
      if (chainRefs.Count == 0)
        return new AlfaRefArray();

      AlfaSql sql = new AlfaSql("BAMChainSupport", "", "");
      sql.Where = "Chain ContainsOR " + chainRefs.ToSqlString();
      return GetObjectReferences(sql);
    }

    public AlfaRefArray GetChainConnections(AlfaRefArray chainRefs)
    {
      if (chainRefs.Count == 0)
        return new AlfaRefArray();

      AlfaSql sql = new AlfaSql("BAMChainConnection", "", "");
      sql.Where = "Chain ContainsOR " + chainRefs.ToSqlString();
      return GetObjectReferences(sql);
    }

    protected AlfaRefArray GetPresentationNavigations(AlfaRefArray presRefs)
    {
      if (presRefs.Count == 0)
        return new AlfaRefArray();

      AlfaSql sql = new AlfaSql("BAMNavRelation", "", "");
      sql.Where = "From ContainsOR " + presRefs.ToSqlString();
      return GetObjectReferences(sql);
    }

    protected AlfaRefArray GetPresentationDiagrams(AlfaRefArray presRefs)
    {
      if (presRefs.Count == 0)
        return new AlfaRefArray();

      // Reads just the Diagram column of the given presentation rows. Several presentations can
      // share one diagram, which is why duplicates are removed below.
      AlfaSql sql = new AlfaSelectSql("BAMPresentation", presRefs, "Diagram", "");
      AlfaRefArray diagRefs = Cntx.GetDataSet(sql).GetColumnRefArray("Diagram");
      diagRefs.RemoveEmpty();
      diagRefs.RemoveDuplications();
      return diagRefs;
    }

    protected void CreateModelTargetObjects(string aClassName, AlfaReference aModelRef)
    {
      AlfaSql sql = new AlfaSql(aClassName, "", "");
      sql.Where = "Model Contains " + aModelRef.ToSqlString();
      AlfaRefArray refs = Cntx.GetDataSet(sql).GetRowsReferences();
      CreateTargetObjects(refs);
    }

    /// <summary>
    /// An empty source relation adds nothing. Otherwise the related object is replaced by its copy
    /// when mapped; when it is not mapped, GetTargetReference returns it unchanged, so the target
    /// links to the original object.
    /// </summary>
    public void CopyRelation(AlfaReference aSourceRef, AlfaReference aTargetRef, string aPropName)
    {
      AlfaReference refV = Cntx.GetRefValue(aSourceRef, aPropName);
      if (!refV.IsEmpty)
      {
        refV = GetTargetReference(refV);
        if (!refV.IsEmpty)
          Cntx.AddRelation(aTargetRef, aPropName, refV);
      }
    }

    /// <summary>
    /// Remaps each element on its own and adds one relation per element in source order. Unmapped
    /// elements are linked as they are, and empty elements are skipped.
    /// </summary>
    public void CopyRelationArray(AlfaReference aSourceRef, AlfaReference aTargetRef, string aPropName)
    {
      AlfaRefArray refArrayV = Cntx.GetRefArrayValue(aSourceRef, aPropName);
      for (int i = 0; i < refArrayV.Count; i++)
      {
        AlfaReference refV = refArrayV[i];
        refV = GetTargetReference(refV);
        if (!refV.IsEmpty)
          Cntx.AddRelation(aTargetRef, aPropName, refV);
      }
    }

    /// <summary>
    /// Example: if source R maps to instance I, the result is I.Reference; if R has no entry, R
    /// itself is returned.
    /// </summary>
    public AlfaReference GetTargetReference(AlfaReference aRef)
    {
      AlfaReference targetRef = aRef;
      object copyObj = refHash[aRef];

      if (copyObj != null)
      {
        if (copyObj is AlfaReference)
          targetRef = (AlfaReference)copyObj;
        else if (copyObj is AlfaInstance)
          targetRef = ((AlfaInstance)copyObj).Reference;
      }
      return targetRef;
    }

    /// <summary>
    /// A source can be registered only once. A different target makes CheckTarget throw, and the
    /// same target again reaches Hashtable.Add, which throws on an existing key.
    /// </summary>
    public void SetTargetReference(AlfaReference aSourceRef, AlfaReference aTargetRef)
    {
      CheckTarget(aSourceRef, aTargetRef);
      refHash.Add(aSourceRef, aTargetRef);
    }

    public void SetTargetReference(AlfaReference aSourceRef, AlfaInstance aTargetInst)
    {
      AlfaReference targetRef = aTargetInst.Reference;
      CheckTarget(aSourceRef, targetRef);
      refHash.Add(aSourceRef, aTargetInst);
    }

    /// <summary>
    /// Passes when the source has no entry, or when its entry refers to the same target. Any other
    /// stored value throws AlfaSolutionException.
    /// </summary>
    public void CheckTarget(AlfaReference aSourceRef, AlfaReference aTargetRef)
    {
      object copyObj = refHash[aSourceRef];
      if (copyObj != null)
      {
        if (copyObj is AlfaReference)
        {
          if (!((AlfaReference)copyObj).Equals(aTargetRef))
            throw new AlfaSolutionException(Tr.Translate("Another target reference already exists in copy hash"));
        }
        else if (copyObj is AlfaInstance)
        {
          if (!((AlfaInstance)copyObj).Reference.Equals(aTargetRef))
            throw new AlfaSolutionException(Tr.Translate("Another target reference already exists in copy hash"));
        }
        else
          throw new AlfaSolutionException(string.Format(Tr.Translate("Target object {0} already exists in copy hash"), copyObj.GetType()));
      }
    }

    /// <summary>
    /// bReload selects between GetActualInstances and GetInstances on the model source to fill the
    /// instances for the queried rows.
    /// </summary>
    public AlfaInstRefArray GetObjects(AlfaSql sql, bool bReload)
    {
      AlfaInstRefArray instRefArray = new AlfaInstRefArray(Cntx.GetDataSet(sql).GetRowsReferences());
      if (bReload)
        Cntx.ModelSource.GetActualInstances(instRefArray);
      else
        Cntx.ModelSource.GetInstances(instRefArray);
      return instRefArray;
    }

    public AlfaRefArray GetObjectReferences(AlfaSql sql)
    {
      return Cntx.GetDataSet(sql).GetRowsReferences();
    }

    protected void CreateTargetObjects(AlfaSql sql)
    {
      AlfaRefArray refAry = GetObjectReferences(sql);
      CreateTargetObjects(refAry);
    }

    /// <summary>
    /// Creates one new instance of the source's class for each reference not yet in refHash.
    /// Example: with refs [A, B, A] and A already mapped, only B gets an instance. A class that
    /// cannot be instantiated throws AlfaSolutionException before any later reference is handled.
    /// </summary>
    protected void CreateTargetObjects(AlfaRefArray refs)
    {
      for (int i = 0; i < refs.Count; i++)
      {
        AlfaReference refV = refs[i];
        if (refHash[refV] == null)
        {
          string clsName = cntx.GetClassName(refV);
          AlfaInstance inst = Cntx.CreateInstance(clsName);
          if (inst == null)
            throw new AlfaSolutionException(String.Format(Tr.Translate("Class has not been found: '{0}'."), clsName));
          refHash.Add(refV, inst);
        }
      }
    }

    /// <summary>
    /// Hashtable enumeration order is unspecified, so the copy routines can rely only on the
    /// mapping being complete, not on other objects having been copied. The routines only read
    /// refHash, which matters because the enumerator would fail if the table changed during the
    /// loop. Values of any other type are skipped.
    /// </summary>
    protected void CopyObjects()
    {
      IDictionaryEnumerator enumerator = refHash.GetEnumerator();
      while (enumerator.MoveNext())
      {
        AlfaReference sourceRef = (AlfaReference)enumerator.Key;
        object targetObj = enumerator.Value;
        AlfaReference targetRef = null;
        if (targetObj is AlfaInstance)
          targetRef = ((AlfaInstance)targetObj).Reference;
        else if (targetObj is AlfaReference)
          targetRef = (AlfaReference)targetObj;
        if (targetRef != null)
          CopyObject(sourceRef, targetRef);
      }
    }

    /// <summary>
    /// An unknown class id is skipped silently. Classes not listed are copied as diagrams only when
    /// they descend from USERPROJECT, and are otherwise ignored.
    /// </summary>
    protected void CopyObject(AlfaReference aSourceRef, AlfaReference aTargetRef)
    {
      AlfaClass cls = Cntx.FindClassById(aSourceRef.ClassId);
      if (cls == null)
        return;

      switch (cls.Name)
      {
        case "BAModel":
          CopyModelObject(aSourceRef, aTargetRef);
          break;
        case "BusinessModule":
          CopyModuleObject(aSourceRef, aTargetRef);
          break;
        case "BusinessModuleConnection":
          CopyModuleConnectionObject(aSourceRef, aTargetRef);
          break;
        case "BusinessModuleService":
          CopyServiceObject(aSourceRef, aTargetRef);
          break;
        case "BAMChain":
          CopyChainObject(aSourceRef, aTargetRef);
          break;
        case "BAMChainSupport":
          CopyChainSupportObject(aSourceRef, aTargetRef);
          break;
        case "BAMChainConnection":
          CopyChainConnectionObject(aSourceRef, aTargetRef);
          break;
        case "BAMPresentation":
          CopyPresentationObject(aSourceRef, aTargetRef);
          break;
        case "BAMNavRelation":
          CopyPresNavigationObject(aSourceRef, aTargetRef);
          break;
        case "AttributeValue":
          CopyAttributeValueObject(aSourceRef, aTargetRef);
          break;
        default:
          if (cls.HasParent("USERPROJECT"))
            CopyDiagramObject(aSourceRef, aTargetRef);
          break;
      }
    }

    /// <summary>
    /// BaseModel links the copy back to the source model itself, not to a mapped reference.
    /// </summary>
    public void CopyModelObject(AlfaReference aSourceRef, AlfaReference aTargetRef)
    {
      ArtifactManager aman = SolutionFactory.CreateArtifactManager(Cntx);
      aman.CopyArtifactProperties(aSourceRef, aTargetRef, false);
      Cntx.CopyInstance(aSourceRef, aTargetRef, "ModuleMandatoryAttrs");
      cntx.AddRelation(aTargetRef, "BaseModel", aSourceRef);
    }

    public void CopyModuleObject(AlfaReference aSourceRef, AlfaReference aTargetRef)
    {
      ArtifactManager aman = SolutionFactory.CreateArtifactManager(Cntx);
      aman.CopyArtifactProperties(aSourceRef, aTargetRef, false);
      // Parent and Model are remapped, so a copied module hangs under the copied parent and model
      // when those are in refHash. BaseModule always points at the source module.
      Cntx.CopyInstance(aSourceRef, aTargetRef, "LevelID,LevelIDNum");
      CopyRelation(aSourceRef, aTargetRef, "Parent");
      cntx.AddRelation(aTargetRef, "BaseModule", aSourceRef);
      CopyRelation(aSourceRef, aTargetRef, "Model");
    }

    /// <summary>
    /// All six relations pass through the mapping, so a connection between copied modules links the
    /// copies.
    /// </summary>
    public void CopyModuleConnectionObject(AlfaReference aSourceRef, AlfaReference aTargetRef)
    {
      ArtifactManager aman = SolutionFactory.CreateArtifactManager(Cntx);
      aman.CopyArtifactProperties(aSourceRef, aTargetRef, false);
      CopyRelation(aSourceRef, aTargetRef, "From");
      CopyRelation(aSourceRef, aTargetRef, "To");
      CopyRelation(aSourceRef, aTargetRef, "FromService");
      CopyRelation(aSourceRef, aTargetRef, "ToService");
      CopyRelation(aSourceRef, aTargetRef, "Function");
      CopyRelation(aSourceRef, aTargetRef, "Model");
    }

    public void CopyServiceObject(AlfaReference aSourceRef, AlfaReference aTargetRef)
    {
      ArtifactManager aman = SolutionFactory.CreateArtifactManager(Cntx);
      aman.CopyArtifactProperties(aSourceRef, aTargetRef, false);
      Cntx.CopyInstance(aSourceRef, aTargetRef, "Caption");
      CopyRelation(aSourceRef, aTargetRef, "Function");
      CopyRelation(aSourceRef, aTargetRef, "Requester");
      CopyRelation(aSourceRef, aTargetRef, "Offeror");
      CopyRelation(aSourceRef, aTargetRef, "Category");
      CopyRelation(aSourceRef, aTargetRef, "Model");
    }

    public void CopyChainConnectionObject(AlfaReference aSourceRef, AlfaReference aTargetRef)
    {
      // Named properties are copied first, then the instance's public properties, followed by the
      // remapped relations.
      Cntx.CopyInstance(aSourceRef, aTargetRef, "Description");
      Cntx.CopyInstancePublicProperties(aSourceRef, aTargetRef);
      CopyRelation(aSourceRef, aTargetRef, "From");
      CopyRelation(aSourceRef, aTargetRef, "To");
      CopyRelation(aSourceRef, aTargetRef, "Chain");
      CopyRelation(aSourceRef, aTargetRef, "Model");
    }

    public void CopyChainSupportObject(AlfaReference aSourceRef, AlfaReference aTargetRef)
    {
      Cntx.CopyInstance(aSourceRef, aTargetRef, "Description");
      Cntx.CopyInstancePublicProperties(aSourceRef, aTargetRef);
      CopyRelation(aSourceRef, aTargetRef, "Service");
      CopyRelation(aSourceRef, aTargetRef, "Process");
      CopyRelation(aSourceRef, aTargetRef, "Chain");
      CopyRelation(aSourceRef, aTargetRef, "Model");
    }

    public void CopyChainObject(AlfaReference aSourceRef, AlfaReference aTargetRef)
    {
      ArtifactManager aman = SolutionFactory.CreateArtifactManager(Cntx);
      aman.CopyArtifactProperties(aSourceRef, aTargetRef, false);
      CopyRelation(aSourceRef, aTargetRef, "Model");
      CopyRelation(aSourceRef, aTargetRef, "Process");
    }

    public void CopyPresentationObject(AlfaReference aSourceRef, AlfaReference aTargetRef)
    {
      // Diagram is remapped, so the copy points at the copied diagram when CopyModel, CopyChain or
      // CopyPresentation created one.
      Cntx.CopyInstance(aSourceRef, aTargetRef, "Name,Description,Type,GenData");
      Cntx.CopyInstance(aSourceRef, aTargetRef, "Primary");
      Cntx.CopyInstancePublicProperties(aSourceRef, aTargetRef);
      CopyRelation(aSourceRef, aTargetRef, "Owner");
      CopyRelation(aSourceRef, aTargetRef, "Model");
      CopyRelation(aSourceRef, aTargetRef, "Diagram");
    }

    public void CopyPresNavigationObject(AlfaReference aSourceRef, AlfaReference aTargetRef)
    {
      Cntx.CopyInstancePublicProperties(aSourceRef, aTargetRef);
      CopyRelation(aSourceRef, aTargetRef, "From");
      CopyRelation(aSourceRef, aTargetRef, "To");
      CopyRelation(aSourceRef, aTargetRef, "Context");
      CopyRelation(aSourceRef, aTargetRef, "Model");
      // ContextGrow is copied after the relations, as a plain property.
      Cntx.CopyInstance(aSourceRef, aTargetRef, "ContextGrow");
    }

    public void CopyDiagramObject(AlfaReference aSourceRef, AlfaReference aTargetRef)
    {
      AlfaModelSource source = Cntx.ModelSource;
      // The loaded source diagram is retargeted to aTargetRef before saving, so the save writes
      // the target diagram and leaves the source unchanged.
      AlfaDiagram srcDiag = source.DiagramManager.LoadRuntimeDiagram(aSourceRef, source);
      srcDiag.Reference = aTargetRef;
      srcDiag.Modified = true;

      for (int i = 0; i < srcDiag.Objects.Count; i++)
      {
        AlfaDiagramObject diagObj = srcDiag.Objects[i];
        // Clearing each object's own reference lets it be saved as a new object of the target
        // diagram. ObjRef is remapped so that shapes point at copied model objects.
        diagObj.Reference = AlfaReference.Empty;
        diagObj.Modified = true;
        if (!diagObj.ObjRef.IsEmpty)
          diagObj.ObjRef = GetTargetReference(diagObj.ObjRef);
      }
      source.DiagramManager.SaveRuntimeDiagram(srcDiag, source);

      // MASTEROBJECT follows the same remapping as the other relations.
      CopyRelation(aSourceRef, aTargetRef, "MASTEROBJECT");
    }

    public void CopyAttributeValueObject(AlfaReference aSourceRef, AlfaReference aTargetRef)
    {
      Cntx.CopyInstance(aSourceRef, aTargetRef, "TextValue,NumValue,DateValue");
      Cntx.CopyInstancePublicProperties(aSourceRef, aTargetRef);
      CopyRelation(aSourceRef, aTargetRef, "RefValue");
      CopyRelationArray(aSourceRef, aTargetRef, "RefArrayValue");
      CopyRelation(aSourceRef, aTargetRef, "AttrDef");
      // Object is remapped, so the copied value is attached to the copy of its owner when that
      // owner was copied too.
      CopyRelation(aSourceRef, aTargetRef, "Object");
    }
  }
}
