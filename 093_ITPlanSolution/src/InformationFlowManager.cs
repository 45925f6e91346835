/*
 * Creates, names, copies, validates and lists information-flow instances. Each flow links a From
 * and a To object and records their owners in FromOwner and ToOwner; a local-component endpoint is
 * replaced there by its Owner. Creation runs through CreateInformationFlow, which checks the
 * owners' states and dates, sets ObjectState and then calls FillInformationFlow to write the
 * relations and derive Name and dates. The copy methods copy property groups, then rebuild the
 * typed Source/Target interface systems with CopyIFInterfaceInfo and the untyped intermediate
 * chain with CopyInterfaceSystems, sharing one Hashtable that maps old references to their
 * replacements. Data-set helpers build display names in bulk, and the nested InterfaceObject
 * carries one typed interface system between reads and writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using QuanoLix;
using QuanoLix.Cryptography;

using AlfaCore;

using ZendeLin;


using ObdaLix;

using PrideRen;

using MibeNor;

namespace ITPlanSolution
{
  /// <summary>
  /// Nearly every member is static and takes its context as a parameter. Only
  /// CreateInterfaceSystem(AlfaInstance, AlfaReference), CreateIncomingInformationFlow and
  /// CreateOutgoingInformationFlow are instance methods, and they use the Cntx member that this
  /// class inherits.
  /// </summary>
  public class InformationFlowManager : SolutionManager
  {
    public InformationFlowManager()
        : base()
    {
    }

    /// <summary>
    /// Hands the context to the base class. The instance creation methods then reach it as Cntx.
    /// </summary>
    public InformationFlowManager(IAlfaContext aCntx)
        : base(aCntx)
    {
    }

    /// <summary>
    /// These two values are written to InterfaceSystem.InterfaceType for the typed end systems of a
    /// flow, and they are matched again when those systems are read back. Intermediate interface
    /// systems leave InterfaceType empty, which is why several queries filter on "InterfaceType IS
    /// NULL".
    /// </summary>
    public const string SourceInterface = "Source";
    public const string TargetInterface = "Target";

    #region General methods
    /// <summary>
    /// Uses exact, case-sensitive equality. A null or any other string returns false.
    /// </summary>
    public static bool IsSourceOrTargetInterface(string aType)
    {
      if (aType == SourceInterface || aType == TargetInterface)
        return true;
      return false;
    }
    /// <summary>
    /// Lighter copy than FullCopy: it leaves out ObjectState, the SourceInterface/TargetInterface
    /// relations and From/To/owners/TargetService. It passes no reference map, so copied interface
    /// systems keep pointing at the same systems and components as the source.
    /// </summary>
    public static void Copy(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst)
    {
      AlfaModelSource modelSource = ((AlfaContext)aCntx).ModelSource;
      ArtifactManager.CopyArtifactProperties(aCntx, fromInst, toInst, true);
      // BaseID is copied here, so the fallback at the end of the method only applies when the
      // source had no BaseID either. In that case the copy's BaseID becomes the source's own
      // reference string.
      modelSource.CopyInstance(fromInst, toInst, "BaseID,ShortName,Version,Description,NameSuffix");
      modelSource.CopyInstance(fromInst, toInst, "StartDate,EndDate");
      
      modelSource.CopyInstance(fromInst, toInst, "ConnectionType,ConnectionMethod,ConnectionFrequency,ConnectionDataFormat");
      modelSource.CopyInstance(fromInst, toInst, "Data");
      // The typed Source/Target interface systems are rebuilt before the intermediate chain. Both
      // calls read the source flow's relations through the context.
      CopyIFInterfaceInfo(aCntx, fromInst.Reference, toInst.Reference, null);
      // The three-argument overload creates a fresh Hashtable internally and does not set Base on
      // the new systems.
      CopyInterfaceSystems(aCntx, fromInst.Reference, toInst.Reference);
      if (aCntx.GetStrValue(toInst, "BaseID") == "")
      {
        aCntx.PutValue(toInst, "BaseID", fromInst.Reference.ToString());
      }
    }
    /// <summary>
    /// Loads the source read-only and the target for update. Either missing instance raises an
    /// exception before anything is written, so a failed lookup leaves the target untouched.
    /// </summary>
    public static void CreateAsCopy(IAlfaContext aCntx, AlfaReference aFromRef, AlfaReference aToRef)
    {
      AlfaInstance fromInst = aCntx.GetInstance(aFromRef);
      AlfaInstance toInst = aCntx.GetInstanceForUpdate(aToRef);
      if (fromInst == null)
      {
        throw new AlfaSolutionException(SolTr.Translate("The source information flow has not been found."));
      }
      if (toInst == null)
      {
        throw new AlfaSolutionException(SolTr.Translate("The target information flow has not been found."));
      }
      CreateAsCopy(aCntx, fromInst, toInst, null);
    }
    /// <summary>
    /// A full copy followed by resetting the release status, so the copy does not inherit the
    /// source's release state. aHash may be null; the calls below then proceed without a shared
    /// map.
    /// </summary>
    public static void CreateAsCopy(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst, Hashtable aHash)
    {
      FullCopy(aCntx, fromInst, toInst, aHash);
      ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(aCntx, toInst);
    }
    /// <summary>
    /// Reference-based entry point with the same not-found checks as CreateAsCopy. It copies
    /// without a reference map.
    /// </summary>
    public static void FullCopy(IAlfaContext aCntx, AlfaReference aFromRef, AlfaReference aToRef)
    {
      AlfaInstance fromInst = aCntx.GetInstance(aFromRef);
      AlfaInstance toInst = aCntx.GetInstanceForUpdate(aToRef);
      if (fromInst == null)
      {
        throw new AlfaSolutionException(SolTr.Translate("The source information flow has not been found."));
      }
      if (toInst == null)
      {
        throw new AlfaSolutionException(SolTr.Translate("The target information flow has not been found."));
      }
      FullCopy(aCntx, fromInst, toInst);
    }
    public static void FullCopy(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst)
    {
      FullCopy(aCntx, fromInst, toInst, null);
    }
    /// <summary>
    /// Copies everything Copy does, plus ObjectState, the interface component relations, From/To,
    /// both owners and TargetService. aHash is forwarded to both interface-system steps, so a
    /// caller copying many objects together can redirect references to the new copies.
    /// </summary>
    public static void FullCopy(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst, Hashtable aHash)
    {
      AlfaModelSource modelSource = ((AlfaContext)aCntx).ModelSource;
      ArtifactManager.CopyArtifactProperties(aCntx, fromInst, toInst, true);
      modelSource.CopyInstance(fromInst, toInst, "BaseID,ShortName,Version,Description,NameSuffix");
      modelSource.CopyInstance(fromInst, toInst, "StartDate,EndDate,ObjectState");
      modelSource.CopyInstance(fromInst, toInst, "ConnectionType,ConnectionMethod,ConnectionFrequency,ConnectionDataFormat");
      modelSource.CopyInstance(fromInst, toInst, "Data,SourceInterface,TargetInterface");
      modelSource.CopyInstance(fromInst, toInst, "From,FromOwner,To,ToOwner,TargetService");
      CopyIFInterfaceInfo(aCntx, fromInst.Reference, toInst.Reference, aHash);
      // bSetBase is false, so the new intermediate systems get no Base back-reference to the ones
      // they were copied from.
      CopyInterfaceSystems(aCntx, fromInst.Reference, toInst.Reference, aHash, false);
    }
    /// <summary>
    /// Rewires a copied connection to copied endpoints. Each of From, FromOwner, To and ToOwner is
    /// looked up in aHash; a mapped value replaces it, otherwise the original reference is kept.
    /// aHash is indexed directly, so it must not be null here. For example, with aHash[A] = A', a
    /// source From of A gives the copy From = A', while an unmapped To of B stays B.
    /// </summary>
    public static void CopyFromToObjects(IAlfaContext aCntx, AlfaInstance fromCon, AlfaInstance toCon, Hashtable aHash)
    {
      AlfaReference refFrom = aCntx.GetRefValue(fromCon, "From");
      AlfaReference refGet = (AlfaReference)aHash[refFrom];
      if (refGet != null)
        toCon.PutValue("From", refGet);
      else
        toCon.PutValue("From", refFrom);

      refFrom = aCntx.GetRefValue(fromCon, "FromOwner");
      refGet = (AlfaReference)aHash[refFrom];
      if (refGet != null)
        toCon.PutValue("FromOwner", refGet);
      else
        toCon.PutValue("FromOwner", refFrom);

      refFrom = aCntx.GetRefValue(fromCon, "To");
      refGet = (AlfaReference)aHash[refFrom];
      if (refGet != null)
        toCon.PutValue("To", refGet);
      else
        toCon.PutValue("To", refFrom);

      refFrom = aCntx.GetRefValue(fromCon, "ToOwner");
      refGet = (AlfaReference)aHash[refFrom];
      if (refGet != null)
        toCon.PutValue("ToOwner", refGet);
      else
        toCon.PutValue("ToOwner", refFrom);
      
      // The interface information runs after the four endpoint relations are set and uses the same
      // map.
      CopyIFInterfaceInfo(aCntx, fromCon.Reference, toCon.Reference, aHash);

      // TargetService is not shared with the source. A new IFTargetService instance is created for
      // the copy, pointing back at toCon, with its Service mapped through aHash.
      refFrom = aCntx.GetRefValue(fromCon, "TargetService");
      if (!refFrom.IsEmpty)
      {
        AlfaInstance fromTargService = aCntx.GetInstance(refFrom);
        if (fromTargService != null)
        {
          refFrom = aCntx.GetRefValue(fromTargService, "Service");
          refGet = (AlfaReference)aHash[refFrom];
          if (refGet != null)
            refFrom = refGet;
          AlfaInstance toTargService = aCntx.CreateInstance("IFTargetService");
          toTargService.PutValue("InformationFlow", toCon.Reference);
          toTargService.PutValue("Service", refFrom);
          toCon.PutValue("TargetService", toTargService.Reference);
          // Operations are added as they stand, without passing through aHash.
          AlfaRefArray refOps = aCntx.GetRefArrayValue(fromTargService, "Operations");
          for (int nCount = 0; nCount < refOps.Count; nCount++)
          {
            aCntx.AddRelation(toTargService.Reference, "Operations", refOps[nCount]);
          }
        }
      }
    }

    /// <summary>
    /// Owner rule for each side: a local-component endpoint contributes its Owner, and nothing is
    /// written if that Owner is empty. Any other endpoint is its own owner. For example, From = a
    /// local component owned by application X gives FromOwner = X, while From = application X
    /// directly also gives FromOwner = X.
    /// </summary>
    public static void SetOwnerInfo(IAlfaContext aCntx, AlfaReference aConRef, AlfaReference aFromRef, AlfaReference aToRef)
    {
      if (aCntx.GetClassName(aFromRef) == TrConstants.LocalComponent)
      {
        AlfaReference from = aCntx.GetRefValue(aFromRef, TrConstants.Owner);

        if (!from.IsEmpty)
        {
          aCntx.AddRelation(aConRef, "FromOwner", from);
        }
      }
      else
      {
        aCntx.AddRelation(aConRef, "FromOwner", aFromRef);
      }

      if (aCntx.GetClassName(aToRef) == TrConstants.LocalComponent)
      {
        AlfaReference to = aCntx.GetRefValue(aToRef, TrConstants.Owner);

        if (!to.IsEmpty)
        {
          aCntx.AddRelation(aConRef, "ToOwner", to);
        }
      }
      else
      {
        aCntx.AddRelation(aConRef, "ToOwner", aToRef);
      }
    }




    /// <summary>
    /// Same owner rule as the reference overload, but it also stores the owners on anIFObject. A
    /// caller can then use them without reading them back from the context. When a local component
    /// has no Owner, the object's owner field is left as it was.
    /// </summary>
    public static void SetOwnerInfo(IAlfaContext aCntx, InformationFlowObject anIFObject)
    {
      AlfaReference reference = anIFObject.Reference;
      AlfaReference from = anIFObject.From;
      AlfaReference to = anIFObject.To;

      if (aCntx.GetClassName(from) == TrConstants.LocalComponent)
      {
        AlfaReference refOwner = aCntx.GetRefValue(from, TrConstants.Owner);

        if (!refOwner.IsEmpty)
        {
          aCntx.AddRelation(reference, "FromOwner", refOwner);
          anIFObject.FromOwner = refOwner;
        }
      }
      else
      {
        aCntx.AddRelation(reference, "FromOwner", from);
        anIFObject.FromOwner = from;
      }

      if (aCntx.GetClassName(to) == TrConstants.LocalComponent)
      {
        AlfaReference refOwner = aCntx.GetRefValue(to, TrConstants.Owner);

        if (!refOwner.IsEmpty)
        {
          aCntx.AddRelation(reference, "ToOwner", refOwner);
          anIFObject.ToOwner = refOwner;
        }
      }
      else
      {
        aCntx.AddRelation(reference, "ToOwner", to);
        anIFObject.ToOwner = to;
      }
    }

    /// <summary>
    /// Joins up to four values with no separator, skipping null arguments, and keeps per-culture
    /// translations through GetCombinedString. CreateName uses it to wrap a part as " (" + name +
    /// ")".
    /// </summary>
    private static AlfaStrValue AppendValues(AlfaValue aVal1, AlfaValue aVal2, AlfaValue aVal3, AlfaValue aVal4, AlfaIntArray supCult)
    {
      AlfaValArray array = new AlfaValArray();
      if (aVal1 != null) array.Add(aVal1);
      if (aVal2 != null) array.Add(aVal2);
      if (aVal3 != null) array.Add(aVal3);
      if (aVal4 != null) array.Add(aVal4);

      return GetCombinedString(array, "", supCult);
    }
    private static AlfaStrValue AppendValue(AlfaValue aVal1, AlfaValue aVal2, AlfaIntArray supCult)
    {
      AlfaValArray array = new AlfaValArray();
      if (aVal1 != null) array.Add(aVal1);
      if (aVal2 != null) array.Add(aVal2);

      return GetCombinedString(array, "", supCult);
    }

    /// <summary>
    /// Builds one multi-culture string value. Datum joins the defined values with aSep. For each
    /// culture in supCult, a parallel string is joined from each value's translation, using its
    /// Datum only when that is non-empty and the value's main text otherwise. For example, values
    /// "CRM" and "2.0" with sep " ", where "CRM" has a translation "KRM" in one culture, give Datum
    /// "CRM 2.0" and that culture "KRM 2.0". An empty input array returns an empty, undefined
    /// value.
    /// </summary>
    private static AlfaStrValue GetCombinedString(AlfaValArray values, string aSep, AlfaIntArray supCult)
    {
      if (values.Count == 0)
      {
        return new AlfaStrValue();
      }
      AlfaStrValue value = new AlfaStrValue();
      AlfaTrValueArray translations = new AlfaTrValueArray();
      for (int nCount = 0; nCount < supCult.Count; nCount++)
      {
        // One accumulator per supported culture, all starting empty. FindByCulture below finds the
        // accumulator for each value's culture.
        AlfaTrValue aVal = new AlfaTrValue("", supCult[nCount]);
        translations.Add(aVal);
      }

      string dataStr = "";
      for (int nCount = 0; nCount < values.Count; nCount++)
      {
        string valStr = "";

        // An undefined value adds nothing to Datum. valStr stays "", so for that value a culture
        // receives text only if the value carries its own translation.
        if (values[nCount].Defined())
        {
          valStr = values[nCount].ToString();
          if (dataStr != "")
            dataStr += aSep;
          dataStr += valStr;
        }

        for (int nTr = 0; nTr < supCult.Count; nTr++)
        {
          AlfaTrValue mainTr = translations.FindByCulture(supCult[nTr]);
          AlfaTrValue tmpTr = values[nCount].GetTranslation(supCult[nTr]);
          string tmpStr = valStr;
          if (tmpTr != null)
          {
            if (tmpTr.Datum != "")
            {
              tmpStr = tmpTr.Datum;
            }
          }
          if (tmpStr != "")
          {
            if (mainTr.Datum != "")
              mainTr.Datum += aSep;
            mainTr.Datum += tmpStr;
          }
        }
      }

      if (dataStr != "")
      {
        value.Datum = dataStr;
      }

      if (translations.Count > 0)
      {
        // Runs backwards so that RemoveAt does not shift entries that have not been checked yet.
        // Cultures that ended up empty are dropped, and TranslatedDatum is only set when at least
        // one culture has text.
        for (int nTr = translations.Count - 1; nTr >= 0; nTr--)
        {
          if (String.IsNullOrEmpty(translations[nTr].Datum))
          {
            translations.RemoveAt(nTr);
          }
        }
      }
      if (translations.Count > 0)
      {
        value.TranslatedDatum = translations;
      }

      return value;
    }

    /// <summary>
    /// Composes the flow name as "FromOwner (From) &gt;&gt; ToOwner (To) Suffix", where each object
    /// contributes "Name Version" and the parenthesised part appears only when the endpoint differs
    /// from its owner. For example, From = component "Web 1.0" owned by "Shop 2.1" and To =
    /// application "ERP 5" give "Shop 2.1 (Web 1.0) &gt;&gt; ERP 5". A NameSuffix of "Test" would
    /// make that "Shop 2.1 (Web 1.0) &gt;&gt; ERP 5 Test". The result is multi-culture.
    /// </summary>
    public static void CreateName(IAlfaContext aCntx, AlfaInstance anInst)
    {
      AlfaIntArray supCult = aCntx.ModelSource.SourceManager.MultiCultureManager.DataCultures;

      AlfaStrArray nameProps = new AlfaStrArray("Name,Version", ',');
      AlfaReference refFrom = aCntx.GetRefValue(anInst, "From");
      AlfaReference refFromO = aCntx.GetRefValue(anInst, "FromOwner");
      AlfaReference refTo = aCntx.GetRefValue(anInst, "To");
      AlfaReference refToO = aCntx.GetRefValue(anInst, "ToOwner");
      AlfaRefArray nameRefs = new AlfaRefArray();
      nameRefs.Adjoin(refFrom);
      nameRefs.Adjoin(refFromO);
      nameRefs.Adjoin(refTo);
      nameRefs.Adjoin(refToO);
      AlfaStrValue strOp = new AlfaStrValue(" (");
      AlfaStrValue strCl = new AlfaStrValue(")");
      // Loads all four endpoint instances in a single batch call. Each is then found by IndexOf,
      // and a reference that was not found is simply left out of the name.
      AlfaInstRefArray instRefs = new AlfaInstRefArray(nameRefs);
      aCntx.ModelSource.GetInstances(instRefs);
      AlfaStrValue newName = new AlfaStrValue();

      int aIndex = instRefs.IndexOf(refFromO);
      if (aIndex != -1 && instRefs[aIndex].Instance != null)
      {
        newName = GetCombinedString(instRefs[aIndex].Instance.GetValues(nameProps), " ", supCult);
      }
      if (!refFromO.Equals(refFrom))
      {
        aIndex = instRefs.IndexOf(refFrom);
        if (aIndex != -1 && instRefs[aIndex].Instance != null)
        {
          AlfaStrValue fromName = GetCombinedString(instRefs[aIndex].Instance.GetValues(nameProps), " ", supCult);
          newName = AppendValues(newName, strOp, fromName, strCl, supCult);
        }
      }
      // The " >> " separator is always added, even if neither source name could be resolved.
      newName = AppendValue(newName, new AlfaStrValue(" >> "), supCult);
      aIndex = instRefs.IndexOf(refToO);
      if (aIndex != -1 && instRefs[aIndex].Instance != null)
      {
        AlfaStrValue toName = GetCombinedString(instRefs[aIndex].Instance.GetValues(nameProps), " ", supCult);
        newName = AppendValue(newName, toName, supCult);
      }
      if (!refToO.Equals(refTo))
      {
        aIndex = instRefs.IndexOf(refTo);
        if (aIndex != -1 && instRefs[aIndex].Instance != null)
        {
          AlfaStrValue toName = GetCombinedString(instRefs[aIndex].Instance.GetValues(nameProps), " ", supCult);
          newName = AppendValues(newName, strOp, toName, strCl, supCult);
        }
      }
      // The suffix is joined with a single space and may bring its own translations.
      AlfaValue suffix = aCntx.GetValue(anInst, "NameSuffix");
      if (suffix.Defined())
      {
        newName = AppendValues(newName, new AlfaStrValue(" "), suffix, null, supCult);

      }
      anInst.PutValue("Name", newName);
    }

    /// <summary>
    /// Derives the flow's dates from its two owners. Owners without a row keep DateTime.MinValue,
    /// which counts as undefined. If the periods overlap, the flow gets the overlap. For example,
    /// owner A spanning days 10 to 50 and owner B spanning days 30 to 80 give the flow days 30 to
    /// 50.
    /// </summary>
    public static void CreateStartEndDates(IAlfaContext aCntx, AlfaInstance anInst)
    {
      AlfaReference from = aCntx.GetRefValue(anInst, "FromOwner");
      AlfaReference to = aCntx.GetRefValue(anInst, "ToOwner");

      AlfaRefArray objRefs = new AlfaRefArray();
      objRefs.Adjoin(from);
      objRefs.Adjoin(to);
      // Reads the transactional data set, so values changed in the current transaction are
      // expected to be seen.
      AlfaDataSet dsTmp = aCntx.GetTransactionalDataSet(objRefs, "StartDate,EndDate", "");
      DateTime sdt1 = DateTime.MinValue, edt1 = DateTime.MinValue;
      DateTime sdt2 = DateTime.MinValue, edt2 = DateTime.MinValue;

      DateTime tmstdt = DateTime.MinValue, tmendt = DateTime.MinValue;

      int rInd = dsTmp.Rows.IndexOf(from);
      if (rInd != -1)
      {
        sdt1 = dsTmp.GetDate(rInd, "StartDate");
        edt1 = dsTmp.GetDate(rInd, "EndDate");
      }
      rInd = dsTmp.Rows.IndexOf(to);
      if (rInd != -1)
      {
        sdt2 = dsTmp.GetDate(rInd, "StartDate");
        edt2 = dsTmp.GetDate(rInd, "EndDate");
      }

      if (DateTimeUtil.HasIntersection(sdt1, edt1, sdt2, edt2))
      {
        tmstdt = DateTimeUtil.Max(sdt1, sdt2);
        tmendt = DateTimeUtil.Min(edt1, edt2);
      }
      else
      {
        // No overlap: the flow spans from the earliest defined start to the latest defined end.
        // For example, A spanning days 10 to 20 and B spanning days 30 to 40 give days 10 to 40.
        // If one side's bound is undefined, the other side's bound is used unchanged.
        if (sdt1 == DateTime.MinValue)
        {
          tmstdt = sdt2;
        }
        else
        {
          if (sdt2 == DateTime.MinValue)
            tmstdt = sdt1;
          else
            tmstdt = DateTimeUtil.Min(sdt1, sdt2);
        }

        if (edt1 == DateTime.MinValue)
          tmendt = edt2;
        else
        {
          if (edt2 == DateTime.MinValue)
            tmendt = edt1;
          else
            tmendt = DateTimeUtil.Max(edt1, edt2);
        }
      }
      anInst.PutValue("StartDate", tmstdt);
      anInst.PutValue("EndDate", tmendt);
    }

    /// <summary>
    /// Validates an existing flow against its owners. The data set must return exactly two rows,
    /// and row 0 is read as FromOwner and row 1 as ToOwner. An active flow requires both owners to
    /// be active; for other states the state check passes.
    /// </summary>
    public static void CheckDatesAndState(IAlfaContext aCntx, AlfaInstance anInst)
    {
      AlfaUserSettings userSettings = aCntx.ModelSource.User.UserSettings;

      AlfaReference from = aCntx.GetRefValue(anInst, "FromOwner");
      AlfaReference to = aCntx.GetRefValue(anInst, "ToOwner");

      AlfaRefArray objRefs = new AlfaRefArray();
      objRefs.Add(from);
      objRefs.Add(to);
      AlfaDataSet dsTmp = aCntx.GetTransactionalDataSet(objRefs, "StartDate,EndDate,ObjectState", "");
      if (dsTmp.Count != 2)
      {
        throw new AlfaSolutionException(SolTr.Translate("The source object or target object does not exist."));
      }
      string infState = aCntx.GetStrValue(anInst, "ObjectState");
      string fromState = dsTmp.GetString(0, "ObjectState");
      string toState = dsTmp.GetString(1, "ObjectState");
      string activeState = ObjectStateManager.GetActiveStateName(aCntx);
      string planState = ObjectStateManager.GetPlanStateName(aCntx);
      string retState = ObjectStateManager.GetRetiredStateName(aCntx);

      if (infState.Equals(activeState))
      {
        if (!fromState.Equals(activeState) || !toState.Equals(activeState))
        {
          throw new AlfaSolutionException(string.Format(SolTr.Translate("Information flow cannot be {0} because the source and/or target object is not {0}."), activeState));
        }
      }

      DateTime fromStDate = dsTmp.GetDate(0, "StartDate");
      DateTime fromEnDate = dsTmp.GetDate(0, "EndDate");
      DateTime toStDate = dsTmp.GetDate(1, "StartDate");
      DateTime toEnDate = dsTmp.GetDate(1, "EndDate");

      // If any owner date is undefined, the date checks are skipped entirely, even when validation
      // is switched on.
      if (fromStDate == DateTime.MinValue || fromEnDate == DateTime.MinValue || toStDate == DateTime.MinValue || toEnDate == DateTime.MinValue)
        return;

      if (userSettings.ValidateIFlowDates)
      {
        // Computes the overlap as the later start and the earlier end. The flow start must then
        // lie in [overlap start, overlap end) and the flow end in (overlap start, overlap end].
        // For example, with an overlap of days 30 to 50, a start of 30 passes and a start of 50
        // fails, while an end of 50 passes and an end of 30 fails. An undefined flow start reads
        // as MinValue and therefore fails the start check.
        DateTime tmstdt = toStDate, tmendt = toEnDate;
        if (fromStDate > toStDate)
          tmstdt = fromStDate;
        if (fromEnDate < toEnDate)
          tmendt = fromEnDate;
        if (tmstdt > tmendt)
        {
          throw new AlfaSolutionException(SolTr.Translate("The start date/end date of the information flow's source and target objects do not intersect. ") +
            SolTr.Translate("To disable the validation of information flows, change the Validate Information Flow Dates attribute in your user settings."));
        }
        DateTime st = aCntx.GetDateTimeValue(anInst, "StartDate");
        DateTime en = aCntx.GetDateTimeValue(anInst, "EndDate");
        if (st < tmstdt || st >= tmendt)
        {
          throw new AlfaSolutionException(SolTr.Translate("The start date of the information flow does not correspond to the start date of the source/target object. ") +
             SolTr.Translate("To disable the validation of information flows, change the Validate Information Flow Dates attribute in your user settings."));
        }

        if (en <= tmstdt || en > tmendt)
        {
          throw new AlfaSolutionException(SolTr.Translate("The end date of the information flow does not correspond to the end date of the source/target object. ") +
             SolTr.Translate("To disable the validation of information flows, change the Validate Information Flow Dates attribute in your user settings."));
        }
      }
    }
    /// <summary>
    /// Same date validation as CheckDatesAndState, without the state check. The same skip applies
    /// when any owner date is undefined.
    /// </summary>
    public static void CheckStartEndDates(IAlfaContext aCntx, AlfaInstance anInst)
    {
      AlfaReference from = aCntx.GetRefValue(anInst, "FromOwner");
      AlfaReference to = aCntx.GetRefValue(anInst, "ToOwner");

      AlfaRefArray objRefs = new AlfaRefArray();
      objRefs.Add(from);
      objRefs.Add(to);
      AlfaDataSet dsTmp = aCntx.GetTransactionalDataSet(objRefs, "StartDate,EndDate", "");
      if (dsTmp.Count != 2)
      {
        throw new AlfaSolutionException(SolTr.Translate("The source object or target object does not exist."));
      }

      DateTime fromStDate = dsTmp.GetDate(0, "StartDate");
      DateTime fromEnDate = dsTmp.GetDate(0, "EndDate");
      DateTime toStDate = dsTmp.GetDate(1, "StartDate");
      DateTime toEnDate = dsTmp.GetDate(1, "EndDate");

      if (fromStDate == DateTime.MinValue || fromEnDate == DateTime.MinValue || toStDate == DateTime.MinValue || toEnDate == DateTime.MinValue)
        return;

      if (aCntx.ModelSource.User.UserSettings.ValidateIFlowDates)
      {
        DateTime tmstdt = toStDate, tmendt = toEnDate;
        if (fromStDate > toStDate)
          tmstdt = fromStDate;
        if (fromEnDate < toEnDate)
          tmendt = fromEnDate;
        if (tmstdt > tmendt)
        {
          throw new AlfaSolutionException(SolTr.Translate("The start/end dates of the information flow's source and target objects do not intersect. ") +
            SolTr.Translate("To disable the validation of information flows, change the Validate Information Flow Dates attribute in your user settings."));
        }
        DateTime st = aCntx.GetDateTimeValue(anInst, "StartDate");
        DateTime en = aCntx.GetDateTimeValue(anInst, "EndDate");
        if (st < tmstdt || st >= tmendt)
        {
          throw new AlfaSolutionException(SolTr.Translate("The start date of the information flow does not correspond to the start date of the source/target object. ") +
             SolTr.Translate("To disable the validation of information flows, change the Validate Information Flow Dates attribute in your user settings."));
        }

        if (en <= tmstdt || en > tmendt)
        {
          throw new AlfaSolutionException(SolTr.Translate("The end date of the information flow does not correspond to the end date of the source/target object. ") +
             SolTr.Translate("To disable the validation of information flows, change the Validate Information Flow Dates attribute in your user settings."));
        }
      }
    }
    #endregion

    #region Creation methods
    /// <summary>
    /// Appends a new intermediate interface system to the end of the flow's chain. The query
    /// left-joins the flow with its interface systems, so every row carries the flow's owners. The
    /// new system always gets Successor = ToOwner. If the flow has no systems yet, the new one
    /// follows FromOwner directly.
    /// </summary>
    public void CreateInterfaceSystem(AlfaInstance newSysInst, AlfaReference ifRef)
    {
      AlfaSql sql = new AlfaSql("InformationFlow", "InformationFlow.FromOwner,InformationFlow.ToOwner,InterfaceSystem.REFSTR,InterfaceSystem.Successor", "InterfaceSystem.REFSTR");
      sql.Where = "InformationFlow.REFSTR = " + ifRef.ToSqlString();
      sql.Join = "LeftJoin InterfaceSystem ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR";
      AlfaDataSet dsTmp = Cntx.GetDataSet(sql);
      if (AlfaDataSet.IsNullOrEmpty(dsTmp))
      {
        throw new AlfaSolutionException(SolTr.Translate("Information Flow not found"));
      }

      AlfaReference toInst = newSysInst.Reference;
      AlfaReference from = dsTmp.GetReference(0, "InformationFlow.FromOwner");
      AlfaReference to = dsTmp.GetReference(0, "InformationFlow.ToOwner");
      AlfaReference post = dsTmp.GetReference(0, "InterfaceSystem.REFSTR");
      Cntx.AddRelation(toInst, "InformationFlow", ifRef);
      Cntx.AddRelation(toInst, "Successor", to);
      if (post.IsEmpty)
      {
        Cntx.AddRelation(toInst, "Predecessor", from);
      }
      else
      {
        // Looks for the existing system whose Successor is ToOwner, which is the current tail. The
        // new system is inserted after it. For example, FromOwner → S1 → ToOwner becomes FromOwner
        // → S1 → S2 → ToOwner, with S1.Successor set to S2.
        for (int nCount = 0; nCount < dsTmp.Count; nCount++)
        {
          post = dsTmp.GetReference(nCount, "InterfaceSystem.REFSTR");
          if (post.IsEmpty)
            continue;
          AlfaReference next = dsTmp.GetReference(nCount, "InterfaceSystem.Successor");
          if (next.Equals(to))
          {
            break;
          }
        }
        Cntx.AddRelation(toInst, "Predecessor", post);
        Cntx.AddRelation(post, "Successor", toInst);
      }
    }
    /// <summary>
    /// Seeds a new flow that ends at aToRef. No local-component resolution is done here: To and
    /// ToOwner are the same object. Name, dates and state are copied from that object. An empty or
    /// non-existent target makes the method return without changes.
    /// </summary>
    public void CreateIncomingInformationFlow(AlfaInstance ifInst, AlfaReference aToRef)
    {
      if (AlfaReference.IsNullOrEmpty(aToRef) || Cntx.GetInstance(aToRef) == null)
        return;
      Cntx.AddRelation(ifInst.Reference, "ToOwner", aToRef);
      Cntx.AddRelation(ifInst.Reference, "To", aToRef);
      Cntx.CopyInstance(aToRef, ifInst.Reference, "Name,StartDate,EndDate,ObjectState");
    }
    /// <summary>
    /// Mirror of CreateIncomingInformationFlow for the source side. It sets From and FromOwner to
    /// aFromRef and copies Name, dates and state from it.
    /// </summary>
    public void CreateOutgoingInformationFlow(AlfaInstance ifInst, AlfaReference aFromRef)
    {
      if (AlfaReference.IsNullOrEmpty(aFromRef) || Cntx.GetInstance(aFromRef) == null)
        return;
      Cntx.AddRelation(ifInst.Reference, "FromOwner", aFromRef);
      Cntx.AddRelation(ifInst.Reference, "From", aFromRef);
      Cntx.CopyInstance(aFromRef, ifInst.Reference, "Name,StartDate,EndDate,ObjectState");
    }
    /// <summary>
    /// Main creation path. It resolves both owners, keeps only owners whose class is allowed,
    /// rejects retired owners, checks dates if the user setting asks for it, sets ObjectState, and
    /// then fills relations, name, version, BaseID and dates.
    /// </summary>
    public static void CreateInformationFlow(IAlfaContext aCntx, AlfaInstance ifInst, AlfaReference aFromRef, AlfaReference aToRef)
    {
      
      AlfaReference from = aFromRef;
      AlfaReference to = aToRef;
      AlfaRefArray objRefs = new AlfaRefArray();
      if (aCntx.GetClassName(aFromRef) == TrConstants.LocalComponent)
      {
        from = aCntx.GetRefValue(aFromRef, TrConstants.Owner);
      }
      if (aCntx.GetClassName(aToRef) == TrConstants.LocalComponent)
      {
        to = aCntx.GetRefValue(aToRef, TrConstants.Owner);
      }
      if (!from.IsEmpty)
      {
        objRefs.Add(from);
      }
      if (!to.IsEmpty)
      {
        objRefs.Add(to);
      }

      try
      {
        // The classes allowed as owners come from the type info of the FromOwner and ToOwner
        // properties, merged without duplicates. When neither property lists classes, an owner's
        // class passes only if its global property list text contains StartDate, EndDate and
        // ObjectState. That is a substring test on the text.
        AlfaStrArray owChkProps = new AlfaStrArray();
        AlfaStrArray fromOProps = ifInst.Class.GetProperty("FromOwner").TypeInfo;
        if (fromOProps != null && fromOProps.Count > 0)
        {
          owChkProps = new AlfaStrArray(fromOProps);
        }
        AlfaStrArray toOProps = ifInst.Class.GetProperty("ToOwner").TypeInfo;
        if (toOProps != null && toOProps.Count > 0)
        {
          AlfaStrArray props = new AlfaStrArray(toOProps);
          owChkProps.Adjoin(props);
        }
        owChkProps.RemoveDuplications();
        int nCount = objRefs.Count;
        // Walks backwards so that RemoveAt does not skip the next entry.
        while (nCount > 0)
        {
          nCount--;
          AlfaReference tmpRef = objRefs[nCount];
          bool passed = false;
          if (!AlfaReference.IsNullOrEmpty(tmpRef))
          {
            AlfaClass cls = aCntx.FindClassById(tmpRef.ClassId);
            if (cls != null)
            {
              if (owChkProps == null || owChkProps.Count == 0)
              {
                string props = cls.GlobalProperties.ToString();
                if (props.Contains("StartDate") && props.Contains("EndDate") && props.Contains("ObjectState"))
                {
                  passed = true;
                }
              }
              else
              {
                if (owChkProps.Contains(cls.Name))
                {
                  passed = true;
                }
              }
            }
          }
          if (!passed)
          {
            objRefs.RemoveAt(nCount);
          }
        }
      }
      catch (Exception ex)
      {
        // Errors while filtering are only logged, and processing continues with whatever the list
        // holds at that point. The two-row check below then decides whether creation proceeds.
        LogHelper.WriteDebug(LogSubjects.Application | LogSubjects.General, ex.Message, ex);
      }
      AlfaDataSet dsTmp = aCntx.GetDataSet(objRefs, "StartDate,EndDate,ObjectState", "");
      // Exactly two owner rows must be found, read as source in row 0 and target in row 1. A
      // missing, empty or filtered-out owner ends creation here.
      if (dsTmp.Count != 2)
      {
        throw new AlfaSolutionException(SolTr.Translate("Cannot find the source/target of the information flow."));
      }
      DateTime fromStDate = dsTmp.GetDate(0, "StartDate");
      DateTime fromEnDate = dsTmp.GetDate(0, "EndDate");
      string fromState = dsTmp.GetString(0, "ObjectState", false);
      DateTime toStDate = dsTmp.GetDate(1, "StartDate");
      DateTime toEnDate = dsTmp.GetDate(1, "EndDate");
      string toState = dsTmp.GetString(1, "ObjectState", false);
      string activeState = ObjectStateManager.GetActiveStateName(aCntx);
      string planState = ObjectStateManager.GetPlanStateName(aCntx);
      string retState = ObjectStateManager.GetRetiredStateName(aCntx);

      if (fromState == retState || toState == retState)
      {
        throw new AlfaSolutionException(string.Format(SolTr.Translate("Cannot create an information flow from/to objects in state {0}."), Tr.TranslateMM(retState)));
      }
      
      if (aCntx.ModelSource.User.UserSettings.ValidateIFlowDates)
      {
        // check for defined start/end dates
        if (fromStDate == DateTime.MinValue || fromEnDate == DateTime.MinValue || toStDate == DateTime.MinValue || toEnDate == DateTime.MinValue)
        {
          throw new AlfaSolutionException(SolTr.Translate("An information flow cannot be created if the source/target object has an undefined start/end date."));
        }

        if (!DateTimeUtil.HasIntersection(fromStDate, fromEnDate, toStDate, toEnDate))
        {
          throw new AlfaSolutionException(SolTr.Translate("The start/end dates of the information flow's source and target objects do not intersect. ") +
            SolTr.Translate("To disable the validation of information flows, change the Validate Information Flow Dates attribute in your user settings."));
        }

      }
      // The flow becomes active only when both owners are active. Any other combination, such as
      // active with planned, puts it in the plan state.
      if (fromState == activeState && fromState == toState)
      {
        ifInst.PutValue("ObjectState", activeState);
      }
      else
      {
        // in plan
        ifInst.PutValue("ObjectState", planState);
      }

      // The original endpoint references are passed on, so From/To may still be local components
      // while the owners are resolved again inside.
      FillInformationFlow(aCntx, aFromRef, aToRef, ifInst);
    }

    /// <summary>
    /// The steps run in this order because CreateName reads From, To and both owners, and
    /// CreateStartEndDates reads both owners. Both therefore need the relations added above.
    /// Version starts at "1.0" and BaseID is the flow's own reference string.
    /// </summary>
    public static void FillInformationFlow(IAlfaContext aCntx, AlfaReference aFromRef, AlfaReference aToRef, AlfaInstance anInst)
    {
      if (aCntx.GetClassName(aFromRef) == TrConstants.LocalComponent)
      {
        AlfaReference from = aCntx.GetRefValue(aFromRef, TrConstants.Owner);

        if (!from.IsEmpty)
        {
          aCntx.AddRelation(anInst.Reference, "FromOwner", from);
        }
      }
      else
      {
        aCntx.AddRelation(anInst.Reference, "FromOwner", aFromRef);
      }

      if (aCntx.GetClassName(aToRef) == TrConstants.LocalComponent)
      {
        AlfaReference to = aCntx.GetRefValue(aToRef, TrConstants.Owner);

        if (!to.IsEmpty)
        {
          aCntx.AddRelation(anInst.Reference, "ToOwner", to);
        }
      }
      else
      {
        aCntx.AddRelation(anInst.Reference, "ToOwner", aToRef);
      }
      aCntx.AddRelation(anInst.Reference, "From", aFromRef);
      aCntx.AddRelation(anInst.Reference, "To", aToRef);

      CreateName(aCntx, anInst);
      aCntx.PutValue(anInst, "Version", "1.0");

      aCntx.PutValue(anInst, "BaseID", anInst.Reference.ToString());
      CreateStartEndDates(aCntx, anInst);
    }
    #endregion

    #region Connection dataset
    /// <summary>
    /// Adds three report columns to a connection data set: the connection type name, the business
    /// data as "Name v.Version" entries, and the roles as "Responsible RoleType" entries for both
    /// persons and org units. The class name is taken from the first row, so every row is expected
    /// to be of that class. Four queries cover all rows at once through a CONTAINSOR filter on
    /// their references.
    /// </summary>
    public static void AddReportInformationToConnectionDataSet(IAlfaContext aCntx, AlfaDataSet ds)
    {
      if (AlfaDataSet.IsNullOrEmpty(ds))
        return;
      string refs = ds.GetRowsReferences().ToCommaString();
      string className = aCntx.GetClassName(ds[0].Reference);
      AlfaSql sql = new AlfaSql(className, TrConstants.ConnectionType + "." + TrConstants.Name);
      sql.Join = "INNERJOIN ConnectionType ON " + className + ".ConnectionType = ConnectionType.REFSTR";
      sql.Where = className + ".REFSTR CONTAINSOR '" + refs + "'";
      AlfaDataSet dsType = aCntx.GetDataSet(sql);
      sql = new AlfaSql(className, "BusinessData.Name,BusinessData.Version", "BusinessData.Name,BusinessData.Version");
      sql.Join = "INNERJOIN BusinessData ON " + className + ".Data = BusinessData.REFSTR";
      sql.Where = className + ".REFSTR CONTAINSOR '" + refs + "'";
      AlfaDataSet dsBData = aCntx.GetDataSet(sql);
      sql = new AlfaSql(className, "RoleType.Name,Person.Name,", "Person.Name");
      sql.Join = "INNERJOIN Role ON Role.Object = " + className + ".REFSTR\r\n" +
        "INNERJOIN RoleType ON Role.RoleType = RoleType.REFSTR\r\n" +
        "INNERJOIN Person ON Role.Responsible = Person.REFSTR";
      sql.Where = className + ".REFSTR CONTAINSOR '" + refs + "'";
      AlfaDataSet dsPers = aCntx.GetDataSet(sql);
      sql = new AlfaSql(className, "RoleType.Name,OrgaUnit.Name,", "OrgaUnit.Name");
      sql.Join = "INNERJOIN Role ON Role.Object = " + className + ".REFSTR\r\n" +
        "INNERJOIN RoleType ON Role.RoleType = RoleType.REFSTR\r\n" +
        "INNERJOIN OrgaUnit ON Role.Responsible = OrgaUnit.REFSTR";
      sql.Where = className + ".REFSTR CONTAINSOR '" + refs + "'";
      AlfaDataSet dsOrg = aCntx.GetDataSet(sql);

      ds.AddColumn(TrConstants.ConnectionType + "." + TrConstants.Name, AlfaValueType.String, true);
      // Matches by row reference. Rows with no connection type keep an empty cell.
      for (int nCount = 0; nCount < ds.Count; nCount++)
      {
        AlfaReference refOC = ds[nCount].Reference;
        int refIndex = dsType.Rows.IndexOf(refOC);
        if (refIndex != -1)
        {
          ds.PutValue(nCount, TrConstants.ConnectionType + "." + TrConstants.Name, dsType.GetString(refIndex, TrConstants.ConnectionType + "." + TrConstants.Name));
        }
      }
      ds.AddColumn("Data.Name", AlfaValueType.Text, false);
      for (int nCount = 0; nCount < ds.Count; nCount++)
      {
        AlfaReference refOC = ds[nCount].Reference;
        AlfaStrArray strArr = new AlfaStrArray();
        // Scans all business-data rows for each connection row, so several data objects collect
        // into one text cell. For example, "Orders" version "3" becomes "Orders v.3".
        for (int nBData = 0; nBData < dsBData.Count; nBData++)
        {
          if (refOC.Equals(dsBData[nBData].Reference))
          {
            strArr.Adjoin(dsBData.GetCombinedString(nBData, "BusinessData.Name,BusinessData.Version", " v.", true));
          }
        }
        if (strArr.Count != 0)
        {
          ds.PutValue(nCount, "Data.Name", strArr.ToText());
        }
      }
      ds.AddColumn("Roles.Name", AlfaValueType.Text, false);
      for (int nCount = 0; nCount < ds.Count; nCount++)
      {
        AlfaReference refOC = ds[nCount].Reference;
        AlfaStrArray strArr = new AlfaStrArray();
        for (int nPers = 0; nPers < dsPers.Count; nPers++)
        {
          if (refOC.Equals(dsPers[nPers].Reference))
          {
            strArr.Adjoin(dsPers.GetCombinedString(nPers, "Person.Name,RoleType.Name", " ", true));
          }
        }
        // Person roles come first and org-unit roles after them in the same list. The cell is
        // written only when at least one role matched.
        for (int nOrg = 0; nOrg < dsOrg.Count; nOrg++)
        {
          if (refOC.Equals(dsOrg[nOrg].Reference))
          {
            strArr.Adjoin(dsOrg.GetCombinedString(nOrg, "OrgaUnit.Name,RoleType.Name", " ", true));
          }
        }
        if (strArr.Count != 0)
        {
          ds.PutValue(nCount, "Roles.Name", strArr.ToText());
        }
      }
    }

    /// <summary>
    /// Rewrites the Name column of every row with the same layout as CreateName, as plain
    /// single-language text. NameSuffix is taken from dsCons when it has that column; otherwise one
    /// extra query fetches it. The names of all endpoints come from one query.
    /// </summary>
    public static AlfaDataSet ReviseConnectionDataSet(IAlfaContext aCntx, AlfaDataSet dsCons)
    {
      AlfaDataSet dsAddInfo = null;
      if (dsCons.GetColIndex("NameSuffix") != -1)
      {
        dsAddInfo = dsCons;
      }
      else
      {
        AlfaRefArray refs = dsCons.GetRowsReferences();
        refs.RemoveDuplications();
        dsAddInfo = aCntx.GetDataSet(refs, "NameSuffix", "");
      }

      AlfaRefArray propRefs = dsCons.GetColumnRefArray("From");
      propRefs.Adjoin(dsCons.GetColumnRefArray("FromOwner"));
      propRefs.Adjoin(dsCons.GetColumnRefArray("To"));
      propRefs.Adjoin(dsCons.GetColumnRefArray("ToOwner"));
      AlfaDataSet dsProps = aCntx.GetDataSet(propRefs, "Name,Version", "");
      for (int nCount = 0; nCount < dsCons.Count; nCount++)
      {
        string compName = "";
        AlfaReference owRef = dsCons.GetReference(nCount, "FromOwner");
        AlfaReference fromRef = dsCons.GetReference(nCount, "From");
        int rGet = dsProps.Rows.IndexOf(owRef);
        if (rGet != -1)
        {
          compName = dsProps.GetCombinedString(rGet, "Name,Version", " ", true);
        }
        if (!fromRef.Equals(owRef))
        {
          rGet = dsProps.Rows.IndexOf(fromRef);
          if (rGet != -1)
          {
            // As in CreateName, the parenthesised endpoint appears only when it differs from its
            // owner, for example "Shop 2.1 (Web 1.0) >> ERP 5".
            compName += " (" + dsProps.GetCombinedString(rGet, "Name,Version", " ", true) + ")";
          }
        }
        compName += " >> ";
        owRef = dsCons.GetReference(nCount, "ToOwner");
        AlfaReference toRef = dsCons.GetReference(nCount, "To");
        rGet = dsProps.Rows.IndexOf(owRef);
        if (rGet != -1)
        {
          compName += dsProps.GetCombinedString(rGet, "Name,Version", " ", true);
        }
        if (!toRef.Equals(owRef))
        {
          rGet = dsProps.Rows.IndexOf(toRef);
          if (rGet != -1)
          {
            compName += " (" + dsProps.GetCombinedString(rGet, "Name,Version", " ", true) + ")";
          }
        }
        string nSuffix = "";
        int rAddIndex = dsAddInfo.Rows.IndexOf(dsCons[nCount].Reference);
        if (rAddIndex != -1)
        {
          nSuffix = dsAddInfo.GetString(rAddIndex, "NameSuffix");
        }
        if (nSuffix != "")
        {
          compName += " " + nSuffix;
        }
        dsCons.SetValue(dsCons[nCount], "Name", compName);
      }
      return dsCons;
    }

    /// <summary>
    /// Variant that takes endpoint display names from objDict instead of querying them. References
    /// missing from objDict are left out of the name. The suffixes are first put into a dictionary
    /// keyed by row reference; a repeated reference keeps the last value read.
    /// </summary>
    public static AlfaDataSet ReviseConnectionDataSet(IAlfaContext aCntx, AlfaDataSet dsCons, Dictionary<AlfaReference, string> objDict)
    {
      AlfaDataSet dsAddInfo = null;
      if (dsCons.GetColIndex("NameSuffix") != -1)
      {
        dsAddInfo = dsCons;
      }
      else
      {
        AlfaRefArray refs = dsCons.GetRowsReferences();
        refs.RemoveDuplications();
        dsAddInfo = aCntx.GetDataSet(refs, "NameSuffix", "");
      }

      // prepare an addInfo dictionary
      Dictionary<AlfaReference, string> addInfoDict = new Dictionary<AlfaReference, string>();
      int colIndex = dsAddInfo.GetColIndex("NameSuffix");
      foreach (var row in dsAddInfo.Rows)
      {
        AlfaReference refOC = row.Reference;
        string addInfo = row.GetString(colIndex, true);

        addInfoDict[refOC] = addInfo;
      }

      for (int nCount = 0; nCount < dsCons.Count; nCount++)
      {
        string compName = "";
        string valStr;

        AlfaReference ownFromRef = dsCons.GetReference(nCount, "FromOwner");
        AlfaReference fromRef = dsCons.GetReference(nCount, "From");
        AlfaReference ownToRef = dsCons.GetReference(nCount, "ToOwner");
        AlfaReference toRef = dsCons.GetReference(nCount, "To");

        // Rows with neither owner set keep their existing Name.
        if (!ownFromRef.IsEmpty || !ownToRef.IsEmpty)
        {
          if (objDict.TryGetValue(ownFromRef, out valStr))
          {
            compName = valStr;
          }

          if (!fromRef.Equals(ownFromRef))
          {
            if (objDict.TryGetValue(fromRef, out valStr))
            {
              compName += " (" + valStr + ")";
            }
          }

          compName += " >> ";

          if (objDict.TryGetValue(ownToRef, out valStr))
          {
            compName += valStr;
          }

          if (!toRef.Equals(ownToRef))
          {
            if (objDict.TryGetValue(toRef, out valStr))
            {
              compName += " (" + valStr + ")";
            }
          }

          string nSuffix = "";
          if (addInfoDict.TryGetValue(dsCons[nCount].Reference, out valStr))
          {
            nSuffix = valStr;
          }

          if (!string.IsNullOrEmpty(nSuffix))
          {
            compName += " " + nSuffix;
          }
          dsCons.SetValue(dsCons[nCount], TrConstants.Name, compName);
        }
      }

      return dsCons;
    }

    #endregion

    #region GetPotentialSourceTargetInterfaces
    /// <summary>
    /// aParam "SourceInterface" works on the source side; any other value works on the target side.
    /// The result lists the owner's local components with the current interface component selected,
    /// the Type column translated and headed "Component Type". Owners of any class other than the
    /// four handled below return null.
    /// </summary>
    public static AlfaDataSet GetPotentialSourceTargetInterfaces(IAlfaContext aCntx, AlfaReference aConRef, string aParam)
    {
      AlfaReference owRef = AlfaReference.Empty;
      AlfaReference intIdRef = AlfaReference.Empty;
      if (aParam == "SourceInterface")
      {
        intIdRef = aCntx.GetRefValue(aConRef, "SourceInterface");
        owRef = aCntx.GetRefValue(aConRef, "FromOwner");
      }
      else
      {
        intIdRef = aCntx.GetRefValue(aConRef, "TargetInterface");
        owRef = aCntx.GetRefValue(aConRef, "ToOwner");
      }

      string className = aCntx.GetClassName(owRef);

      switch (className)
      {
        case ArchitectureConstants.Application:
        case ArchitectureConstants.Component:
          {
            AlfaRefArray locRefs = ApplicationManager.GetLocalComponents(aCntx, owRef);
            AlfaDataSet dsComp = aCntx.GetDataSet(locRefs, "Name,Version,Type", "Name,Version");
            dsComp.Select(intIdRef, true);
            dsComp.TranslateMMStrings("Type");
            dsComp.CreateDefaultInfo();
            int colInd = dsComp.GetColIndex("Type");
            if (colInd >= 0)
            {
              AlfaDataSetColInfo colInfo = dsComp.Info.FindColumnByIndex(colInd);
              if (colInfo != null)
              {
                colInfo.ShowName = SolTr.Translate("Component Type");
              }
            }
            return dsComp;
          }
        case ArchitectureConstants.SolutionComponent:
        case ArchitectureConstants.SolutionApplication:
          {
            AlfaRefArray locRefs = ApplicationManager.GetLocalComponents(aCntx, owRef);
            AlfaDataSet dsComp = aCntx.GetDataSet(locRefs, "Name,Version,Type", "Name,Version");
            // select the source/target interface
            dsComp.Select(intIdRef, true);
            dsComp.TranslateMMStrings("Type");
            dsComp.CreateDefaultInfo();
            int colInd = dsComp.GetColIndex("Type");
            if (colInd >= 0)
            {
              AlfaDataSetColInfo colInfo = dsComp.Info.FindColumnByIndex(colInd);
              if (colInfo != null)
              {
                colInfo.ShowName = SolTr.Translate("Component Type");
              }
            }
            return dsComp;
          }
      }
      return null;
    }
    #endregion

    #region Training solution methods
    ///<summary>
    ///This method checks for a potentially existing information  
    ///flow of the specified direction(from -> to).
    ///<param name="aFromRef">Source reference</param>
    ///<param name="aToRef">Target reference</param>
    ///<returns>True if exists otherwise false</returns>
    ///</summary>
    public static bool InformationFlowExists(IAlfaContext aCntx, AlfaReference aFromRef, AlfaReference aToRef)
    {
      AlfaSql selSql = new AlfaSql(TrConstants.InformationFlow, "");
      selSql.Where = "(AND FromOwner Contains '" + aFromRef + "' ToOwner Contains '" + aToRef + "')";
      AlfaDataSet temp = aCntx.GetDataSet(selSql);
      if (temp.Count > 0)
      {
        return true;
      }
      return false;
    }
    ///<summary>
    ///Creates an interface system instance.
    ///<param name="aCntx"> The Alfa process context</param>
    ///<param name="anIFRef">InformationFlow reference</param>
    ///<param name="aSysRef">System reference</param>
    ///<param name="aCompRef">LocalComponentReference </param>
    ///</summary>

    public static AlfaInstance CreateInterfaceSystem(IAlfaContext aCntx, AlfaReference anIFRef, AlfaReference aSysRef, AlfaReference aCompRef)
    {
      AlfaInstance isInst = aCntx.CreateInstance(TrConstants.InterfaceSystem);
      AlfaReference isRef = isInst.Reference;
      aCntx.AddRelation(isRef, TrConstants.InformationFlow, anIFRef);
      aCntx.AddRelation(isRef, TrConstants.System, aSysRef);
      if (!aCompRef.IsEmpty)
      {
        aCntx.AddRelation(isRef, TrConstants.LocalComponent, aCompRef);
      }
      return isInst;
    }
    /// <summary>
    /// With bFullCopy set, the structural links are copied too: type, flow, system, component,
    /// predecessor and successor. The technical and connection properties are always copied. All
    /// values pass through aHash.
    /// </summary>
    public static void CopyInterfaceSystem(IAlfaContext aCntx, AlfaInstance aFromInst, AlfaInstance aToInst, Hashtable aHash, bool bFullCopy = true)
    {
      string props = "";
      if (bFullCopy)
      {
        props = "InterfaceType,InformationFlow,System,LocalComponent,Predecessor,Successor";

        ArchitecturePlanManager.CopyInstance(aCntx, aFromInst, aToInst, props, aHash);
      }
      props = "TechnicalServices,TechnicalOperations,ConnectionType,ConnectionMethod,ConnectionFrequency,ConnectionDataFormat";
      ArchitecturePlanManager.CopyInstance(aCntx, aFromInst, aToInst, props, aHash);
    }
    /// <summary>
    /// Returns only intermediate systems, because typed Source/Target systems have InterfaceType
    /// set.
    /// </summary>
    public static AlfaDataSet GetInterfaceSystems(IAlfaContext aCntx, AlfaReference anIFRef)
    {
      AlfaSql isSql = new AlfaSql(TrConstants.InterfaceSystem, "InformationFlow,System,LocalComponent,Predecessor,Successor,Base", "");
      isSql.Where = "(AND InformationFlow Contains " + anIFRef.ToSqlString() + " InterfaceType IS NULL )";
      return aCntx.GetDataSet(isSql);
    }

    /// <summary>
    /// Linear scan. A row matches only when both the system and the local component are equal, so
    /// an empty aCompRef matches only rows whose LocalComponent equals the empty reference.
    /// </summary>
    public static bool InterfaceSystemExists(AlfaDataSet dsSystems, AlfaReference aSysRef, AlfaReference aCompRef)
    {
      bool exists = false;
      for (int nCount = 0; nCount < dsSystems.Count; nCount++)
      {
        if (dsSystems.GetReference(nCount, TrConstants.System).Equals(aSysRef) &&
          dsSystems.GetReference(nCount, TrConstants.LocalComponent).Equals(aCompRef))
        {
          exists = true;
          break;
        }
      }
      return exists;
    }

    public static void CopyInterfaceSystems(IAlfaContext aCntx, AlfaReference aFrom, AlfaReference aTo)
    {
      CopyInterfaceSystems(aCntx, aFrom, aTo, null, false);
    }
    /// <summary>
    /// Copies the intermediate chain from one flow to another in two passes. First, the old flow's
    /// From and To are mapped to the new flow's From and To unless already mapped or unchanged.
    /// Systems that sat on the old endpoints thereby point at the new ones. aHash is changed in
    /// place, so a caller's map gains all these entries.
    /// </summary>
    public static void CopyInterfaceSystems(IAlfaContext aCntx, AlfaReference aFrom, AlfaReference aTo, Hashtable aHash, bool bSetBase = false)
    {
      AlfaDataSet ds = GetInterfaceSystems(aCntx, aFrom);
      if (AlfaDataSet.IsNullOrEmpty(ds))
      {
        return;
      }

      AlfaInstRefArray isInstRef = new AlfaInstRefArray(ds.GetRowsReferences());
      aCntx.ModelSource.GetInstances(isInstRef);
      if (aHash == null)
        aHash = new Hashtable();

      AlfaReference refFrom = aCntx.GetRefValue(aFrom, TrConstants.From);
      if (aHash[refFrom] == null)
      {
        AlfaReference refTo = aCntx.GetRefValue(aTo, TrConstants.From);
        if (!refTo.Equals(refFrom))
          aHash[refFrom] = refTo;
      }
      refFrom = aCntx.GetRefValue(aFrom, TrConstants.To);
      if (aHash[refFrom] == null)
      {
        AlfaReference refTo = aCntx.GetRefValue(aTo, TrConstants.To);
        if (!refTo.Equals(refFrom))
          aHash[refFrom] = refTo;
      }
      // First pass: creates every copy, with System and LocalComponent passed through the map, and
      // optionally a Base link back to the original. Each copy is stored in aHash under the
      // original's reference.
      for (int nCount = 0; nCount < isInstRef.Count; nCount++)
      {
        AlfaInstance isInst = isInstRef[nCount].Instance;
        if (isInst == null)
          continue;
        AlfaReference sysRef = aCntx.GetRefValue(isInst, TrConstants.System);
        AlfaReference locRef = aCntx.GetRefValue(isInst, TrConstants.LocalComponent);
        sysRef = ArchitecturePlanManager.GetHashReference(sysRef, aHash);
        locRef = ArchitecturePlanManager.GetHashReference(locRef, aHash);
        AlfaInstance ifSysInst = CreateInterfaceSystem(aCntx, aTo, sysRef, locRef);
        if (bSetBase)
        {
          ifSysInst.PutValue(TrConstants.Base, isInst.Reference);
        }
        // The hash is keyed by isInst.Reference, which is how the second loop looks it up.
        aHash[isInst.Reference] = ifSysInst;
      }
      // Second pass: predecessors and successors can point at any system in the chain, so they are
      // remapped only after all copies exist. The remaining properties are then copied without
      // repeating the structural links.
      for (int nCount = 0; nCount < isInstRef.Count; nCount++)
      {
        AlfaInstance isInst = isInstRef[nCount].Instance;
        if (isInst == null)
          continue;
        AlfaReference pred = aCntx.GetRefValue(isInst, TrConstants.Predecessor);
        AlfaReference succ = aCntx.GetRefValue(isInst, TrConstants.Successor);
        AlfaInstance isInstTo = aHash[isInst.Reference] as AlfaInstance;
        pred = ArchitecturePlanManager.GetHashReference(pred, aHash);
        succ = ArchitecturePlanManager.GetHashReference(succ, aHash);
        if (!pred.IsEmpty)
        {
          isInstTo.PutValue(TrConstants.Predecessor, pred);
        }
        if (!succ.IsEmpty)
        {
          isInstTo.PutValue(TrConstants.Successor, succ);
        }
        CopyInterfaceSystem(aCntx, isInst, isInstTo, aHash, false);
      }
    }
    ///<summary>
    ///This method gets the related inetrface system references for the specified information flow.
    ///<param name="aCntx">Active Alfa process context</param>
    ///<param name="ifRefs">References of related information flows</param>
    ///</summary>
    public static AlfaDataSet GetInterfaceSystemsWithNames(IAlfaContext aCntx, AlfaRefArray ifRefs)
    {
      if (ifRefs.Count == 0)
        return null;
      AlfaSql isSql = new AlfaSql(TrConstants.InterfaceSystem, "InformationFlow,System,LocalComponent", "");
      isSql.Where = "(AND InformationFlow ContainsOR " + ifRefs.ToSqlString() + " InterfaceType IS NULL )";
      AlfaDataSet dsSystems = aCntx.GetDataSet(isSql);
      dsSystems.AddColumn(TrConstants.Name, AlfaValueType.String, false);
      AlfaRefArray refOwners = dsSystems.GetColumnRefArray(TrConstants.System);
      refOwners.RemoveEmpty();
      refOwners.RemoveDuplications();
      AlfaRefArray compRefs = dsSystems.GetColumnRefArray(TrConstants.LocalComponent);
      compRefs.RemoveEmpty();
      compRefs.RemoveDuplications();
      refOwners.Adjoin(compRefs);
      AlfaDataSet dsInfo = aCntx.GetDataSet(refOwners, "Name,Version", "");

      for (int nCount = 0; nCount < dsSystems.Count; nCount++)
      {
        AlfaReference sysRef = dsSystems.GetReference(nCount, TrConstants.System);
        AlfaReference compRef = dsSystems.GetReference(nCount, TrConstants.LocalComponent);
        string owName = "";
        int rGet = dsInfo.Rows.IndexOf(sysRef);
        if (rGet != -1)
        {
          owName = dsInfo.GetCombinedString(rGet, "Name,Version", " ", true);
        }

        string fullName = owName;
        if (!compRef.IsEmpty)
        {
          rGet = dsInfo.Rows.IndexOf(compRef);
          if (rGet != -1)
          {
            string compName = dsInfo.GetCombinedString(rGet, "Name,Version", " ", true);
            if (owName != "")
            {
              fullName = owName + " (" + compName + ")";
            }
            else
            {
              fullName = compName;
            }
          }
        }
        dsSystems.SetValue(nCount, TrConstants.Name, fullName);
      }
      return dsSystems;
    }

    ///<summary>
    ///This method gets the related inetrface system rows for the specified information flow.
    ///<param name="dsAll">Data set with the interface systems of several information flows</param>
    ///<param name="anIFRef">Reference of the information flow</param>
    ///</summary>
    public static AlfaDataSet GetInterfaceSystems(AlfaDataSet dsAll, AlfaReference anIFRef)
    {
      AlfaDataSetRowArray rowArr = dsAll.FindRowsByValue(TrConstants.InformationFlow, anIFRef);
      AlfaDataSet dsResult = dsAll.CreateEmptyCopy(false);
      dsResult.Rows.Add(rowArr);
      return dsResult;
    }

    public static void GetSourceTargetInterfaceObjects(IAlfaContext aCntx, AlfaReference aConRef, out InterfaceObject aSource, out InterfaceObject aTarget)
    {
      GetSourceTargetInterfaceObjects(aCntx, aConRef, false, out aSource, out aTarget);
    }

    /// <summary>
    /// Both objects start typed Source and Target and point at the flow, so callers always get two
    /// non-null objects even on the early returns. The property order matters: props[0], props[1]
    /// and props[2] are the prefixed REFSTR, SourceInterface and TargetInterface, and they are
    /// addressed by index below.
    /// </summary>
    public static void GetSourceTargetInterfaceObjects(IAlfaContext aCntx, AlfaReference aConRef, bool bFullInfo, out InterfaceObject aSource, out InterfaceObject aTarget)
    {
      aSource = new InterfaceObject(SourceInterface);
      aTarget = new InterfaceObject(TargetInterface);
      aSource.Connection = aConRef;
      aTarget.Connection = aConRef;
      string clsName = aCntx.GetClassName(aConRef);

      if (string.IsNullOrEmpty(clsName))
        return;

      AlfaStrArray props = new AlfaStrArray("REFSTR,SourceInterface,TargetInterface", ',');
      props.AddPrefix(clsName + ".");
      props.Add("InterfaceSystem.REFSTR");
      props.Add("InterfaceSystem.InterfaceType");
      if (bFullInfo)
      {
        props.Add("InterfaceSystem.TechnicalServices");
        props.Add("InterfaceSystem.TechnicalOperations");
      }

      AlfaSql sql = new AlfaSql(clsName, props.ToCommaString(), "");
      sql.Join = String.Format("LEFTJOIN {0} ON {0}.{1} = {2}", TrConstants.InterfaceSystem, TrConstants.InformationFlow, props[0]);
      sql.Where = String.Format("{0} = '{1}'", props[0], aConRef.ToRefString());
      AlfaDataSet dsTmp = aCntx.GetDataSet(sql);

      // When the query returns nothing, only the components are read straight from the instance,
      // and only in full-info mode.
      if (AlfaDataSet.IsNullOrEmpty(dsTmp))
      {
        if (bFullInfo)
        {
          AlfaInstance inst = aCntx.GetInstance(aConRef);
          if (inst != null)
          {
            aSource.Component = aCntx.GetRefValue(inst, TrConstants.SourceInterface);
            aTarget.Component = aCntx.GetRefValue(inst, TrConstants.TargetInterface);
          }
        }
        return;
      }

      int nInd = 0;
      // The component columns belong to the flow itself, so the first row is enough.
      AlfaReference sIntRef = dsTmp.GetReference(nInd, props[1]);
      AlfaReference tIntRef = dsTmp.GetReference(nInd, props[2]);
      aSource.Component = sIntRef;
      aTarget.Component = tIntRef;
      // The left join yields one row per interface system. Rows of intermediate systems, whose
      // type is neither value, are ignored. If several systems share a type, the last row wins.
      for (int nCount = 0; nCount < dsTmp.Count; nCount++)
      {
        string intType = dsTmp.GetString(nCount, TrConstants.InterfaceSystem + "." + TrConstants.InterfaceType, false);
        InterfaceObject tempObj = null;
        switch (intType)
        {
          case SourceInterface:
            tempObj = aSource;
            break;
          case TargetInterface:
            tempObj = aTarget;
            break;
        }
        if (tempObj != null)
        {
          AlfaReference isRef = dsTmp.GetReference(nCount, TrConstants.InterfaceSystem + ".REFSTR");
          tempObj.Reference = isRef;
          if (bFullInfo)
          {
            tempObj.Services = dsTmp.GetRefArray(nCount, TrConstants.InterfaceSystem + "." + TrConstants.TechnicalServices);
            tempObj.Operations = dsTmp.GetRefArray(nCount, TrConstants.InterfaceSystem + "." + TrConstants.TechnicalOperations);
          }
        }
      }
    }

    /// <summary>
    /// Aligns the typed interface systems of aTo with those of aFrom. For each side, an empty
    /// source component deletes aTo's typed system and removes its interface relation. Otherwise
    /// the component, services and operations are mapped through aHash, falling back to the
    /// unmapped component, and UpdateInterfaceObject creates the typed system or updates the
    /// existing one.
    /// </summary>
    public static void CopyIFInterfaceInfo(IAlfaContext aCntx, AlfaReference aFrom, AlfaReference aTo, Hashtable aHash)
    {
      InterfaceObject srcIntOFrom, trgIntOFrom;
      GetSourceTargetInterfaceObjects(aCntx, aFrom, true, out srcIntOFrom, out trgIntOFrom);
      InterfaceObject srcIntOTo, trgIntOTo;
      GetSourceTargetInterfaceObjects(aCntx, aTo, true, out srcIntOTo, out trgIntOTo);
      if (srcIntOFrom.Component.IsEmpty)
      {
        // remove int system object from source
        if (!srcIntOTo.Reference.IsEmpty)
        {
          aCntx.DeleteInstance(srcIntOTo.Reference);
        }
        if (!srcIntOTo.Component.IsEmpty)
        {
          aCntx.RemoveRelation(aTo, TrConstants.SourceInterface, srcIntOTo.Component);
        }
      }
      else
      {
        srcIntOTo.Component = ArchitecturePlanManager.GetHashReference(srcIntOFrom.Component, aHash);
        if (srcIntOTo.Component == null)
          srcIntOTo.Component = srcIntOFrom.Component;
        aCntx.AddRelation(aTo, TrConstants.SourceInterface, srcIntOTo.Component);
        srcIntOTo.Services = ArchitecturePlanManager.GetRevisedReferences(srcIntOFrom.Services, aHash);
        srcIntOTo.Operations = ArchitecturePlanManager.GetRevisedReferences(srcIntOFrom.Operations, aHash);
        srcIntOTo.UpdateInterfaceObject(aCntx);
      }

      if (trgIntOFrom.Component.IsEmpty)
      {
        // remove int system object from target
        if (!trgIntOTo.Reference.IsEmpty)
        {
          aCntx.DeleteInstance(trgIntOTo.Reference);
        }
        if (!trgIntOTo.Component.IsEmpty)
        {
          aCntx.RemoveRelation(aTo, TrConstants.TargetInterface, trgIntOTo.Component);
        }
      }
      else
      {
        trgIntOTo.Component = ArchitecturePlanManager.GetHashReference(trgIntOFrom.Component, aHash);
        if (trgIntOTo.Component == null)
          trgIntOTo.Component = trgIntOFrom.Component;
        aCntx.AddRelation(aTo, TrConstants.TargetInterface, trgIntOTo.Component);
        trgIntOTo.Services = ArchitecturePlanManager.GetRevisedReferences(trgIntOFrom.Services, aHash);
        trgIntOTo.Operations = ArchitecturePlanManager.GetRevisedReferences(trgIntOFrom.Operations, aHash);
        trgIntOTo.UpdateInterfaceObject(aCntx);
      }
    }

    /// <summary>
    /// Turns aToRef into the reverse of aFromRef. Both instances must already exist. BaseID,
    /// ShortName and Description are not copied, but dates, state, connection attributes and data
    /// are.
    /// </summary>
    public static void CreateReverseInformationFlow(IAlfaContext aCntx, AlfaReference aFromRef, AlfaReference aToRef)
    {
      AlfaInstance fromInst = aCntx.GetInstance(aFromRef);
      AlfaInstance toInst = aCntx.GetInstance(aToRef);
      AlfaModelSource modelSource = ((AlfaContext)aCntx).ModelSource;
      ArtifactManager.CopyArtifactProperties(aCntx, fromInst, toInst, true);
      modelSource.CopyInstance(fromInst, toInst, "Version,NameSuffix");
      modelSource.CopyInstance(fromInst, toInst, "StartDate,EndDate,ObjectState");
      modelSource.CopyInstance(fromInst, toInst, "ConnectionType,ConnectionMethod,ConnectionFrequency,ConnectionDataFormat");
      modelSource.CopyInstance(fromInst, toInst, "Data");
      toInst.PutValue(TrConstants.ToOwner, fromInst.GetValue(TrConstants.FromOwner));
      toInst.PutValue(TrConstants.ToOwner, fromInst.GetValue(TrConstants.FromOwner));
      // Sides are crossed over: the old target side becomes the new source side, and the other way
      // round. The name is rebuilt only after this, so it reads in the new direction.
      toInst.PutValue(TrConstants.To, fromInst.GetValue(TrConstants.From));
      toInst.PutValue(TrConstants.FromOwner, fromInst.GetValue(TrConstants.ToOwner));
      toInst.PutValue(TrConstants.From, fromInst.GetValue(TrConstants.To));

      CreateName(aCntx, toInst);
      ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(aCntx, toInst);

      InterfaceObject sourceO, targetO;
      GetSourceTargetInterfaceObjects(aCntx, aFromRef, true, out sourceO, out targetO);
      // These are the same objects read from the old flow, not copies. They are retyped and
      // pointed at the new flow. The created systems carry only the flow, the local component and
      // the type; services and operations are not written by that call.
      InterfaceObject newTargetO = targetO;
      InterfaceObject newSourceO = sourceO;
      if (!newTargetO.Reference.IsEmpty)
      {
        newTargetO.Reference = AlfaReference.Empty;
        newTargetO.Type = SourceInterface;
        newTargetO.Connection = aToRef;
        newTargetO.CreateInterfaceSystem(aCntx);
      }

      if (!newSourceO.Reference.IsEmpty)
      {
        newSourceO.Reference = AlfaReference.Empty;
        newSourceO.Type = TargetInterface;
        newSourceO.Connection = aToRef;
        newSourceO.CreateInterfaceSystem(aCntx);
      }

      // The old target component becomes the new flow's SourceInterface, and the old source
      // component becomes its TargetInterface.
      if (!newTargetO.Component.IsEmpty)
        toInst.PutValue(TrConstants.SourceInterface, newTargetO.Component);
      if (!newSourceO.Component.IsEmpty)
        toInst.PutValue(TrConstants.TargetInterface, newSourceO.Component);
      // The intermediate chain is then copied with a fresh map, keeping the old predecessor and
      // successor order.
      CopyInterfaceSystems(aCntx, fromInst.Reference, toInst.Reference);
    }
    #endregion

    #region GetIFObject
    /// <summary>
    /// Gathers the endpoint relations and the typed interface systems, without services and
    /// operations, into one object.
    /// </summary>
    public static InformationFlowObject GetIFObject(IAlfaContext aCntx, AlfaReference aReference)
    {
      InformationFlowObject ifObj = new InformationFlowObject(aReference);
      ifObj.FromOwner = aCntx.GetRefValue(aReference, TrConstants.FromOwner);
      ifObj.ToOwner = aCntx.GetRefValue(aReference, TrConstants.ToOwner);
      ifObj.From = aCntx.GetRefValue(aReference, TrConstants.From);
      ifObj.To = aCntx.GetRefValue(aReference, TrConstants.To);
      GetSourceTargetInterfaceObjects(aCntx, aReference, out ifObj.Source, out ifObj.Target);
      return ifObj;
    }
    /// <summary>
    /// Returns the flow's intermediate interface systems ordered along their predecessor and
    /// successor links. Each tuple holds the row, the Successor (Item2) and the Predecessor
    /// (Item3). Duplicate row references would make the dictionary Add throw.
    /// </summary>
    public static AlfaDataSet GetSortedInterfaceSystems(IAlfaContext aCntx, InformationFlowObject anObject)
    {
      AlfaSql sql;

      sql = new AlfaSql(TrConstants.InterfaceSystem, "InformationFlow,System,LocalComponent,Predecessor,Successor,Base", "");
      sql.Where = "(AND InformationFlow Contains " + anObject.Reference.ToSqlString() + " InterfaceType IS NULL )";
      AlfaDataSet unsortedInterfaceSystems = aCntx.GetDataSet(sql);

      LinkedListNode<Tuple<AlfaDataSetRow, AlfaReference, AlfaReference>> node = null;
      LinkedList<Tuple<AlfaDataSetRow, AlfaReference, AlfaReference>> sorted = new LinkedList<Tuple<AlfaDataSetRow, AlfaReference, AlfaReference>>();
      Dictionary<AlfaReference, LinkedListNode<Tuple<AlfaDataSetRow, AlfaReference, AlfaReference>>> unSortedItems = new Dictionary<AlfaReference, LinkedListNode<Tuple<AlfaDataSetRow, AlfaReference, AlfaReference>>>();

      for (int i = 0; i < unsortedInterfaceSystems.Count; i++)
      {
        AlfaDataSetRow curRow = unsortedInterfaceSystems[i];
        AlfaReference curRef = curRow.Reference;
        AlfaReference predRef = unsortedInterfaceSystems.GetReference(i, "Predecessor");
        AlfaReference succRef = unsortedInterfaceSystems.GetReference(i, "Successor");
        node = new LinkedListNode<Tuple<AlfaDataSetRow, AlfaReference, AlfaReference>>(new Tuple<AlfaDataSetRow, AlfaReference, AlfaReference>(curRow, succRef, predRef));
        unSortedItems.Add(curRef, node);
      }

      Dictionary<AlfaReference, LinkedListNode<Tuple<AlfaDataSetRow, AlfaReference, AlfaReference>>> unsorted = new Dictionary<AlfaReference, LinkedListNode<Tuple<AlfaDataSetRow, AlfaReference, AlfaReference>>>();
      Dictionary<AlfaReference, LinkedListNode<Tuple<AlfaDataSetRow, AlfaReference, AlfaReference>>> queue = new Dictionary<AlfaReference, LinkedListNode<Tuple<AlfaDataSetRow, AlfaReference, AlfaReference>>>();

      foreach (var key in unSortedItems.Keys)
      {
        queue.Add(key, unSortedItems[key]);
      }

      // Each round places the nodes it can. A node with both links empty goes last, a node whose
      // Item3 is the flow's From goes first, and a node whose Item2 is the flow's To goes last. A
      // node next to an already placed node is inserted beside it, and the rest wait for the next
      // round. A round that leaves nothing waiting, or defers everything, stops the loop.
      while (true)
      {
        foreach (AlfaReference key in queue.Keys)
        {
          node = unSortedItems[key];
          AlfaReference predRef = node.Value.Item2;
          AlfaReference succRef = node.Value.Item3;
          if (predRef.IsEmpty && succRef.IsEmpty)
          {
            sorted.AddLast(node);
            continue;
          }
          if (!succRef.IsEmpty && succRef.Equals(anObject.From))
          {
            sorted.AddFirst(node);
            continue;
          }
          if (!predRef.IsEmpty && predRef.Equals(anObject.To))
          {
            sorted.AddLast(node);
            continue;
          }
          LinkedListNode<Tuple<AlfaDataSetRow, AlfaReference, AlfaReference>> predNode;
          if (!predRef.IsEmpty && unSortedItems.TryGetValue(predRef, out predNode))
          {
            // List is non-null only once the node has been placed. For example, rows S2, S3, S1 of
            // the chain From → S1 → S2 → S3 → To give: S2 waits, S3 goes last, S1 goes first. In
            // round two S2 is placed before S3, giving S1, S2, S3.
            if (predNode.List != null)
            {
              sorted.AddBefore(predNode, node);
            }
            else
            {
              unsorted.Add(key, node);
            }
            continue;
          }
          LinkedListNode<Tuple<AlfaDataSetRow, AlfaReference, AlfaReference>> succNode;
          if (!succRef.IsEmpty && unSortedItems.TryGetValue(succRef, out succNode))
          {
            if (succNode.List != null)
            {
              sorted.AddAfter(succNode, node);
            }
            else
            {
              unsorted.Add(key, node);
            }
            continue;
          }
          sorted.AddLast(node);
        }
        if (unsorted.Count == 0 || unsorted.Count == queue.Count)
          break;
        queue = unsorted;
        unsorted = new Dictionary<AlfaReference, LinkedListNode<Tuple<AlfaDataSetRow, AlfaReference, AlfaReference>>>();
      }
      // Nodes that never found a placed neighbour are added at the end in dictionary order.
      foreach (AlfaReference key in unsorted.Keys)
      {
        sorted.AddLast(unSortedItems[key]);
      }
      // The data set is reused and its rows are replaced in sorted order.
      unsortedInterfaceSystems.Rows.Clear();
      node = sorted.First;
      while (node != null)
      {
        unsortedInterfaceSystems.Rows.Add(node.Value.Item1);
        node = node.Next;
      }

      return unsortedInterfaceSystems;
    }


    /// <summary>
    /// Links all intermediate systems into a straight chain in query order, From → first → ... →
    /// last → To, using the flow's From/To rather than its owners. The updates are written by
    /// direct SQL per system. A single system gets Predecessor = From and Successor = To.
    /// </summary>
    public static void SetInitialIntefaceSystemsOrder(IAlfaContext aCntx, AlfaReference anIFRef)
    {
      AlfaSql sql = new AlfaSql(TrConstants.InterfaceSystem, "InformationFlow.From,InformationFlow.To", "");
      sql.Join = " InnerJoin InformationFlow ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR";
      sql.Where = "(AND InterfaceSystem.InformationFlow Contains " + anIFRef.ToSqlString() + " InterfaceSystem.InterfaceType IS NULL )";
      AlfaDataSet dsTmp = aCntx.GetDataSet(sql);
      if (AlfaDataSet.IsNullOrEmpty(dsTmp))
      {
        return;
      }

      AlfaReference predVal = dsTmp[0].GetReference(0);
      AlfaReference succVal = dsTmp[0].GetReference(1);
      List<AlfaReference> isRefs = new List<AlfaReference>();
      for (int nCount = 0; nCount < dsTmp.Count; nCount++)
      {
        isRefs.Add(dsTmp[nCount].Reference);
      }

      for (int nCount = 0; nCount < isRefs.Count; nCount++)
      {
        AlfaReference refItem = isRefs[nCount];
        AlfaReference newRefPred = predVal;
        AlfaReference newRefSucc = succVal;
        if (nCount > 0)
        {
          newRefPred = isRefs[nCount - 1];
        }
        if (nCount < isRefs.Count - 1)
        {
          newRefSucc = isRefs[nCount + 1];
        }

        AlfaUpdateSql upSql = new AlfaUpdateSql(TrConstants.InterfaceSystem);
        upSql.Where = "REFSTR = " + refItem.ToSqlString();
        upSql.Update = TrConstants.Predecessor + " = " + newRefPred.ToSqlString() + ", " + TrConstants.Successor + " = " + newRefSucc.ToSqlString();
        aCntx.ModelSource.ExecuteCommandSql(upSql);
      }
    }

    /// <summary>
    /// For selected, non-retired rows, clamps the flow dates into the overlap of its two owners'
    /// periods and returns one message per flow whose owners do not overlap. Rows whose owners have
    /// no date row are skipped silently. ds needs FromOwner, ToOwner, StartDate and EndDate
    /// columns; ObjectState is optional.
    /// </summary>
    public static AlfaStrArray AlignInformationFlows(IAlfaContext aCntx, AlfaDataSet ds)
    {
      AlfaRefArray refs = ds.GetColumnRefArray(TrConstants.FromOwner);
      refs.Add(ds.GetColumnRefArray(TrConstants.ToOwner));
      refs.RemoveDuplications();
      AlfaDataSet dsDates = aCntx.GetDataSet(refs, "StartDate,EndDate", "");
      string objState = ObjectStateManager.GetRetiredStateName(aCntx);
      AlfaStrArray reportStrs = new AlfaStrArray();

      for (int nCount = 0; nCount < ds.Count; nCount++)
      {
        if (!ds[nCount].IsSelected)
          continue;
        if (ds.Columns.IndexOf(TrConstants.ObjectState) != -1)
        {
          if (ds.GetString(nCount, TrConstants.ObjectState, false) == objState)
            continue;
        }
        AlfaReference ofRef = ds.GetReference(nCount, TrConstants.FromOwner);
        AlfaReference otRef = ds.GetReference(nCount, TrConstants.ToOwner);
        int dsInd1 = dsDates.Rows.IndexOf(ofRef);
        if (dsInd1 == -1)
          continue;
        int dsInd2 = dsDates.Rows.IndexOf(otRef);
        if (dsInd2 == -1)
          continue;
        DateTime f_st = ds.GetDate(nCount, TrConstants.StartDate);
        DateTime f_et = ds.GetDate(nCount, TrConstants.EndDate);
        DateTime o_st = dsDates.GetDate(dsInd1, TrConstants.StartDate);
        DateTime o_et = dsDates.GetDate(dsInd1, TrConstants.EndDate);
        DateTime d_st = dsDates.GetDate(dsInd2, TrConstants.StartDate);
        DateTime d_et = dsDates.GetDate(dsInd2, TrConstants.EndDate);

        DateTime itst = DateTimeUtil.Max(o_st, d_st);
        DateTime itet = DateTimeUtil.Min(o_et, d_et);

        if (!DateTimeUtil.HasIntersection(o_st, o_et, d_st, d_et))
        {
          // The message uses the Inputs and Outputs columns as names and falls back to Object when
          // either is empty.
          string sourceName = ds.GetString(nCount, TrConstants.Inputs);
          if (sourceName == "")
          {
            sourceName = ds.GetString(nCount, TrConstants.Object);
          }
          string targetName = ds.GetString(nCount, TrConstants.Outputs);
          if (targetName == "")
          {
            targetName = ds.GetString(nCount, TrConstants.Object);
          }

          reportStrs.Add(string.Format(SolTr.Translate("{0} and {1} do not overlap in time."), sourceName, targetName));
          continue;
        }
        bool needsUpdate = false;
        // Clamping needs both overlap bounds defined. For example, with an overlap of days 30 to
        // 50, a flow spanning 20 to 60 becomes 30 to 50, while 35 to 45 stays unchanged.
        if (itst != DateTime.MinValue && itet != DateTime.MinValue)
        {
          if (!DateTimeUtil.IsInInterval(f_st, itst, itet))
          {
            f_st = itst;
            needsUpdate = true;
          }
          if (!DateTimeUtil.IsInInterval(f_et, itst, itet))
          {
            f_et = itet;
            needsUpdate = true;
          }
        }
        // update the information flow in case the start or end date have changed
        if (needsUpdate)
        {
          // Each changed flow is written in its own transaction.
          aCntx.StartTransaction();
          bool transFailed = false;
          try
          {
            AlfaInstance inst = aCntx.GetInstanceForUpdate(ds[nCount].Reference);
            if (inst != null)
            {
              inst.PutValue(TrConstants.StartDate, f_st);
              inst.PutValue(TrConstants.EndDate, f_et);
              transFailed = true;
            }
          }
          finally
          {
            aCntx.EndTransaction(transFailed);
          }
        }
      }
      return reportStrs;
    }
    #endregion

    #region helper methods
    /// <summary>
    /// Re-points an interface system at a new system object. It clears Component and removes every
    /// technical service and operation relation, since those belonged to the previous target.
    /// </summary>
    public static void ChangeReferenceInterfaceSystem(IAlfaContext aCntx, AlfaInstance anISystem, AlfaInstance aNewRefComp)
    {
      AlfaReference interfaceRef = anISystem.Reference;
      anISystem.PutValue(TrConstants.System, aNewRefComp.Reference);
      anISystem.ClearValue(TrConstants.Component, false);
      AlfaRefArray refTechServ = aCntx.GetRefArrayValue(anISystem, TrConstants.TechnicalServices);
      foreach (AlfaReference techService in refTechServ)
        aCntx.RemoveRelation(interfaceRef, TrConstants.TechnicalServices, techService);

      AlfaRefArray refTechOps = aCntx.GetRefArrayValue(anISystem, TrConstants.TechnicalOperations);
      foreach (AlfaReference techOps in refTechOps)
        aCntx.RemoveRelation(interfaceRef, TrConstants.TechnicalOperations, techOps);
    }
    #endregion
    #region InterfaceObject
    /// <summary>
    /// In-memory view of one typed (Source or Target) interface system of a flow. Reference is the
    /// InterfaceSystem instance and stays empty until one is created. Connection is the flow, and
    /// Component is the local component. Services and Operations are the technical relations
    /// written by UpdateInterfaceObject.
    /// </summary>
    public class InterfaceObject
    {
      public string Type = SourceInterface;
      public AlfaReference Reference = AlfaReference.Empty;
      public AlfaReference Connection = AlfaReference.Empty;
      public AlfaReference Component = AlfaReference.Empty;
      public AlfaRefArray Services = new AlfaRefArray();
      public AlfaRefArray Operations = new AlfaRefArray();

      public InterfaceObject()
      { }
      public InterfaceObject(string aType)
      {
        this.Type = aType;
      }
      /// <summary>
      /// Maps the type to the flow's owner property. Any type other than the two constants gives
      /// "".
      /// </summary>
      public string OwnerProperty
      {
        get
        {
          switch (this.Type)
          {
            case SourceInterface:
              return TrConstants.FromOwner;
            case TargetInterface:
              return TrConstants.ToOwner;
          }
          return "";
        }
      }
      public string InterfaceProperty
      {
        get
        {
          switch (this.Type)
          {
            case SourceInterface:
              return TrConstants.SourceInterface;
            case TargetInterface:
              return TrConstants.TargetInterface;
          }
          return "";
        }
      }
      /// <summary>
      /// Connection, Component and Type must be set before calling. The new instance's reference is
      /// stored back into Reference, which later updates rely on.
      /// </summary>
      public AlfaInstance CreateInterfaceSystem(IAlfaContext aCntx)
      {
        AlfaInstance newInst = aCntx.CreateInstance(TrConstants.InterfaceSystem);
        AlfaReference anIFRef = newInst.Reference;
        aCntx.AddRelation(anIFRef, TrConstants.InformationFlow, this.Connection);
        aCntx.AddRelation(anIFRef, TrConstants.LocalComponent, this.Component);
        aCntx.PutValue(anIFRef, TrConstants.InterfaceType, this.Type);
        this.Reference = newInst.Reference;
        return newInst;
      }

      /// <summary>
      /// With no instance yet, this simply creates one with the new component. Otherwise it removes
      /// all technical services and operations from the existing instance and relates the new
      /// component. It returns null when that instance cannot be loaded for update.
      /// </summary>
      public AlfaInstance ChangeInterfaceComponent(IAlfaContext aCntx, AlfaReference aNewCompRef)
      {
        this.Component = aNewCompRef;
        if (this.Reference.IsEmpty)
        {
          return CreateInterfaceSystem(aCntx);
        }
        AlfaInstance locInst = aCntx.GetInstanceForUpdate(this.Reference);
        if (locInst != null)
        {
          AlfaRefArray refTechServ = aCntx.GetRefArrayValue(locInst, TrConstants.TechnicalServices);
          foreach (AlfaReference techService in refTechServ)
            aCntx.RemoveRelation(this.Reference, TrConstants.TechnicalServices, techService);

          AlfaRefArray refTechOps = aCntx.GetRefArrayValue(locInst, TrConstants.TechnicalOperations);
          foreach (AlfaReference techOps in refTechOps)
            aCntx.RemoveRelation(this.Reference, TrConstants.TechnicalOperations, techOps);
          aCntx.AddRelation(this.Reference, TrConstants.LocalComponent, aNewCompRef);
        }
        return locInst;
      }

      /// <summary>
      /// Creates the instance when Reference is empty, otherwise loads it for update. It then
      /// replaces the LocalComponent relation with Component, removing it when Component is empty,
      /// and brings the service and operation relations in line with Services and Operations by
      /// comparing them against the current arrays.
      /// </summary>
      public AlfaInstance UpdateInterfaceObject(IAlfaContext aCntx)
      {
        AlfaInstance inst = null;
        if (Reference.IsEmpty)
        {
          inst = CreateInterfaceSystem(aCntx);
        }
        else
        {
          inst = aCntx.GetInstanceForUpdate(Reference);
        }
        if (inst != null)
        {
          AlfaReference oldCmpRef = aCntx.GetRefValue(inst, TrConstants.LocalComponent);

          if (!oldCmpRef.IsEmpty)
          {
            aCntx.RemoveRelation(this.Reference, TrConstants.LocalComponent, oldCmpRef);
          }
          if (!Component.IsEmpty)
          {
            aCntx.AddRelation(this.Reference, TrConstants.LocalComponent, Component);
          }


          AlfaRefArray oldArr = aCntx.GetRefArrayValue(inst, TrConstants.TechnicalServices);
          ArchitecturePlanManager.UpdateRelations(aCntx, Reference, oldArr, Services, TrConstants.TechnicalServices);

          oldArr = aCntx.GetRefArrayValue(inst, TrConstants.TechnicalOperations);
          ArchitecturePlanManager.UpdateRelations(aCntx, Reference, oldArr, Operations, TrConstants.TechnicalOperations);
        }
        return inst;
      }
    }
    #endregion
  }
}
