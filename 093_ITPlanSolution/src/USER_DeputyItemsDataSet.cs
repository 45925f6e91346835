/*
 * Lists the objects of one configured class for which a person acts as deputy, and lets the user
 * hand those deputy links to someone else or remove them. OnGetData reads the class name from the
 * context reference and copies it into configurableClasses. It then builds either a generic
 * Deputy/Person join or, for business-support classes, a two-step query through
 * BusinessSupportManager. Both paths add an AuthorizedAccess column and translated headers. The
 * action handlers work on the dataset that OnGetData produced and on the inherited personRef,
 * replacing or deleting the record that ResponsibilitiesManager finds for each object and that
 * person.
 */
namespace ITPlanSolution
{
	#region Using block
	using System;
	using System.Collections.Generic;
	using System.Data;
	using AlfaCore;
	using ZendeLin;
	using ObdaLix;
	using QuanoLix;
	using PrideRen;
	#endregion
	#region USER_DeputyItemsDataSet class declaration
	[AlfaClass("PresentationObjectHandler")]
	public class USER_DeputyItemsDataSet : USER_PersonalItemsDataSet
	{
		#region Constructor
		public USER_DeputyItemsDataSet() : base()
		{}
		#endregion
		#region OnGetData handler for the object: USER_DeputyItemsDataSet.css : DeputyItemsDataSet
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
        // The class comes from the ClassName value of the context reference on every call.
        // configurableClasses is overwritten with it so that inherited methods reading
        // configurableClasses act on the same class.
        aClassName = Cntx.GetStrValue(anObject.ContextReference, "ClassName");
        configurableClasses = aClassName; // ITP-2225 All sorts of methods are linked to the configurableClasses parameter value and using this overrided definition, then we have managing all methods based on the aClassName value
                                          

        ReadDefinition(anObject);

        // Initialization of the presentation object runs only on the first call; bInit stays true
        // for later calls on this instance.
        if (!bInit)
        {
          InitPresentationObject(anObject);
          bInit = true;
        }

        // The dataset is cleared before SetClassInfo so that a failed class lookup leaves the view
        // empty rather than showing earlier rows. The early return also skips the button-disabling
        // step below.
        anObject.DataSet = null;
        if (!SetClassInfo(anObject))
        {
          return;
        }

        AlfaDataSet ds = null;

        // Business-support class names go through a separate builder. That builder returns null
        // when the person deputizes nothing, and the null reaches the empty check below.
        if (aClassName == "BusinessSupport" || aClassName == "TacticalBusinessSupport" || aClassName == "StrategicBusinessSupport" || aClassName == "SolutionBusinessSupport" || aClassName == "StrategicBusinessSupport")
        {
          ds = CreateDeputiesBusinessSupportsDataSet(aClassName);
        }
        else
        {
          // Property lists are comma strings qualified with the class name: showProps
          // "Name,Status" for class Application becomes Application.Name and Application.Status.
          // Person properties get the prefix Person. and are appended after them, so class columns
          // come first.
          AlfaStrArray showPropsArr = new AlfaStrArray(showProps, ',');
          for (int i = 0; i < showPropsArr.Count; i++)
          {
            showPropsArr[i] = aClassName + "." + showPropsArr[i];
          }
          AlfaStrArray sortPropsArr = new AlfaStrArray(sortProps, ',');
          for (int i = 0; i < sortPropsArr.Count; i++)
          {
            sortPropsArr[i] = aClassName + "." + sortPropsArr[i];
          }
          AlfaStrArray persShowPropsArr = new AlfaStrArray(persShowProps, ',');
          for (int i = 0; i < persShowPropsArr.Count; i++)
          {
            persShowPropsArr[i] = "Person." + persShowPropsArr[i];
            showPropsArr.Adjoin(persShowPropsArr[i]);
          }
          AlfaSql s = new AlfaSql(aClassName, showPropsArr.ToCommaString(), sortPropsArr.ToCommaString());
          // The two inner joins keep only objects that have a Deputy record pointing to a Person.
          // The filter keeps rows whose Deputy.Deputy contains the current personRef.
          s.Join = "InnerJoin Deputy ON Deputy.Object = " + aClassName + ".RefStr";
          s.Join += " InnerJoin Person ON Deputy.Deputy = Person.RefStr ";
          s.Where = "(AND " + aClassName + ".RefStr IS NOT NULL";
          s.Where = s.Where + " Deputy.Deputy contains '" + (personRef) + "')";
          ds = Cntx.GetDataSet(s);
          // AuthorizedAccess is added last, so its index is Count - 1. Each row gets its Person
          // values joined with a space in that column, and the column is also appended as the last
          // sort key.
          ds.AddColumn("AuthorizedAccess", AlfaValueType.StringArray);
          int authorizedAccessColumnIndex = ds.Columns.Count - 1;
          for (int i = 0; i < ds.Count; i++)
          {
            string combinedStr = ds.GetCombinedString(i, persShowPropsArr.ToCommaString(), " ", true);
            ds.SetValue(i, "AuthorizedAccess", combinedStr);
          }
          sortPropsArr.Adjoin("AuthorizedAccess");
          ds.SortColumns.Set(sortPropsArr);

          // Headers are set only for columns found in the result. The alias lookup uses the same
          // index i in the inherited showPropsArr, so positions at or past its count get no header
          // from this loop.
          ds.Info = new AlfaDataSetInfo() {FixedColCount = vx.NumberOfFixedColumns};
          for (int i = 0; i < showPropsArr.Count; i++)
          {
            string s1 = showPropsArr[i];
            int ind = ds.Columns.IndexOf(s1);
            if (ind != -1)
            {
              string anAlias = "";
              if (this.showPropsArr.Count > i)
              {
                anAlias = vx.GetClassPropertyAlias(aClassName, this.showPropsArr[i]);
                ds.Info.CreateColInfo(SolTr.Translate(anAlias), ind);
              }
            }
          }
          ds.Info.CreateColInfo(SolTr.Translate("Authorized Access"), authorizedAccessColumnIndex);
        }

        anObject.DataSet = ds;
        // With no rows, every child of EditMenuGroup is disabled. The group itself is removed from
        // the list first, so it stays enabled.
        if (anObject.DataSet == null || anObject.DataSet.Count == 0)
        {
          //There are no Items to substitute, disable buttons relevant for this operations
          AlfaButton editMenuGroup = anObject.FindButtonByName("EditMenuGroup");
          if (editMenuGroup != null)
          {
            AlfaButtonArray menuButtonsArr = new AlfaButtonArray();
            editMenuGroup.GetAllChildren(menuButtonsArr);
            menuButtonsArr.Remove(editMenuGroup);
            for (int i = 0; i < menuButtonsArr.Count; i++)
            {
              menuButtonsArr[i].Enabled = false;
            }
          }
        }
      }
			catch (Exception error)
			{
				anObject.ErrorState.Set(error, AppError.Error);
			}
		}
    #endregion
    #region Method CreateDeputiesBusinessSupportsDataSet
    /// <summary>
    /// The first query selects no columns and only collects references of objects where personRef
    /// is a deputy. These become an OR filter, for example (OR  X.RefStr = 'r1' X.RefStr = 'r2' )
    /// for two objects, which BusinessSupportManager uses for the joined dataset. Null is returned
    /// when nothing matches.
    /// </summary>
    protected AlfaDataSet CreateDeputiesBusinessSupportsDataSet(string aClassName)
    {
      AlfaStrArray showPropsArr = new AlfaStrArray(showProps, ',');
      for (int i = 0; i < showPropsArr.Count; i++)
      {
        showPropsArr[i] = aClassName + "." + showPropsArr[i];
      }
      AlfaStrArray sortPropsArr = new AlfaStrArray(sortProps, ',');
      for (int i = 0; i < sortPropsArr.Count; i++)
      {
        sortPropsArr[i] = aClassName + "." + sortPropsArr[i];
      }
      AlfaStrArray persShowPropsArr = new AlfaStrArray(persShowProps, ',');
      for (int i = 0; i < persShowPropsArr.Count; i++)
      {
        persShowPropsArr[i] = "Person." + persShowPropsArr[i];
        showPropsArr.Adjoin(persShowPropsArr[i]);
      }
      AlfaSql s = new AlfaSql(aClassName, "", "");
      s.Join = "InnerJoin Deputy ON Deputy.Object = " + aClassName + ".RefStr";
      s.Join += " InnerJoin Person ON Deputy.Deputy = Person.RefStr ";
      s.Where = "(AND " + aClassName + ".RefStr IS NOT NULL";
      s.Where = s.Where + " Deputy.Deputy CONTAINS '" + (personRef) + "')";
      AlfaDataSet ds = Cntx.GetDataSet(s);

      string strRefs = "";
      if (ds != null && ds.Count > 0)
      {
        AlfaRefArray refsArr = ds.GetRowsReferences();
        strRefs = "";
        for (int i = 0; i < refsArr.Count; i++)
        {
          strRefs = strRefs + " " + aClassName + ".RefStr = '" + (refsArr[i]) + "'";
        }
        if (strRefs != "")
        {
          strRefs = "(OR " + strRefs + " )";
        }
      }

      if (strRefs == "")
      {
        return null;
      }
      AlfaDataSet ds1 = BusinessSupportManager.GetBusinessSupportJoinDataSet(Cntx, showPropsArr.ToCommaString(), strRefs, aClassName);

      // Inserting Object at index 0 shifts every fetched column right by one. AuthorizedAccess is
      // added afterwards so its index is still the last one, and header 0 is given to Object
      // below.
      ds1.InsertColumn(0, "Object", AlfaValueType.StringArray); //for clickable 
      ds1.AddColumn("AuthorizedAccess", AlfaValueType.StringArray);

      int authorizedAccessColumnIndex = ds1.Columns.Count - 1;
      for (int i = 0; i < ds1.Count; i++)
      {
        // Each row's Object cell gets the caption BusinessSupportManager derives from the joined
        // row, and AuthorizedAccess gets the Person values joined with a space.
        string val = BusinessSupportManager.GetJoinDataSetBusinessSupportCaption(ds1, i);
        ds1.SetValue(i, "Object", val);

        string combinedStr = ds1.GetCombinedString(i, persShowPropsArr.ToCommaString(), " ", true);
        ds1.SetValue(i, "AuthorizedAccess", combinedStr);
      }

      // Sort order is the class sort properties, then Object, then AuthorizedAccess. Unlike the
      // generic path, no fixed column count is set here.
      sortPropsArr.Adjoin("Object");
      sortPropsArr.Adjoin("AuthorizedAccess");
      ds1.SortColumns.Set(sortPropsArr);

      ds1.Info = new AlfaDataSetInfo();
      ds1.Info.CreateColInfo(SolTr.Translate("Object"), 0);
      for (int i = 0; i < showPropsArr.Count; i++)
      {
        string s1 = showPropsArr[i];
        int ind = ds1.Columns.IndexOf(s1);
        if (ind != -1)
        {
          if (this.showPropsArr.Count > i)
          {
            string anAlias = vx.GetClassPropertyAlias(aClassName, this.showPropsArr[i]);
            ds1.Info.CreateColInfo(SolTr.Translate(anAlias), ind);
          }
        }
      }
      ds1.Info.CreateColInfo(SolTr.Translate("Authorized Access"), authorizedAccessColumnIndex);

      return ds1;
    }
    #endregion
    #region OnAddInstance handler for the object: Default.Presentation : USER_DeputyItemsDataSet.css : DeputyItemsDataSet
    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
        string s = anInfo.Name;
        switch (s)
        {
          // For each selected object, the existing deputy record linking it to personRef, if any,
          // is deleted. AddDebutyToObject is then called with the chosen reference, so a new
          // record is added even when none existed.
          case "SubstituteObjectsDeputy":
            {
              AlfaReference toRef = anInfo.Reference;
              AlfaRefArray refs = anObject.GetSelection(); // The list of references to records selected by an user are accessed here.
              refs.RemoveEmpty();
              if (refs.Count == 0)
              {
                return;
              }
              for (int i = 0; i < refs.Count; i++)
              {
                AlfaReference anOfferAccessRef = ResponsibilitiesManager.GetObjectDebuty(Cntx, refs[i], personRef);
                if (!anOfferAccessRef.IsEmpty)
                {
                  Cntx.DeleteInstance(anOfferAccessRef);
                }
                ResponsibilitiesManager.AddDebutyToObject(Cntx, toRef, refs[i], personRef);
              }
            }
            break;
          case "SubstituteAllObjectsDeputy":
            {
              // The All variant uses every row of the current dataset through
              // GetDSAllRowReferences instead of the selection. It stops when the dataset or the
              // reference list is empty.
              if (anObject.DataSet == null || anObject.DataSet.Count == 0)
              {
                return;
              }
              AlfaRefArray refs = GetDSAllRowReferences(anObject.DataSet); // The list of references to records managed by currentU user are accessed here.
              if (refs.Count == 0)
              {
                return;
              }
              AlfaReference toRef = anInfo.Reference;
              for (int i = 0; i < refs.Count; i++)
              {
                AlfaReference anOfferAccessRef = ResponsibilitiesManager.GetObjectDebuty(Cntx, refs[i], personRef);
                if (!anOfferAccessRef.IsEmpty)
                {
                  Cntx.DeleteInstance(anOfferAccessRef);
                }
                ResponsibilitiesManager.AddDebutyToObject(Cntx, toRef, refs[i], personRef);
              }
            }
            break;
        }
      }
			catch (Exception error)
			{
				anObject.ErrorState.Set(error, AppError.Error);
			}
		}
		#endregion
		#region OnExecuteAction handler for the object: Default.Presentation : USER_DeputyItemsDataSet.css : DeputyItemsDataSet
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
        // configurableClasses is set again before the inherited handler runs, so base actions
        // apply to the class this view last loaded. The base call happens for every action name,
        // including the two handled here.
        configurableClasses = aClassName; // //ITP-2225 All sorts of methods are linked to the configurableClasses parameter value and using this overrided definition, then we have managing all methods based on the aClassName value
        base.OnExecuteAction(anObject, anInfo);
        string s = anInfo.Name;
        switch (s)
        {
          // Removal deletes the deputy record found for each object and personRef without adding a
          // replacement; objects with no such record are skipped.
          case "RemoveObjectsDeputy":
            {
              AlfaRefArray refs = anObject.GetSelection(); // The list of references to records selected by an user are accessed here.
              refs.RemoveEmpty();
              if (refs.Count == 0)
              {
                return;
              }
              for (int i = 0; i < refs.Count; i++)
              {
                AlfaReference anOfferAccessRef = ResponsibilitiesManager.GetObjectDebuty(Cntx, refs[i], personRef);
                if (!anOfferAccessRef.IsEmpty)
                {
                  Cntx.DeleteInstance(anOfferAccessRef);
                }
              }
            }
            break;
          case "RemoveAllObjectsDeputy":
            {
              if(anObject.DataSet == null || anObject.DataSet.Count == 0)
              {
                return;
              }
              AlfaRefArray refs = GetDSAllRowReferences(anObject.DataSet); // The list of references to records managed by currentU user are accessed here.
              if (refs.Count == 0)
              {
                return;
              }
              for (int i = 0; i < refs.Count; i++)
              {
                AlfaReference anOfferAccessRef = ResponsibilitiesManager.GetObjectDebuty(Cntx, refs[i], personRef);
                if (!anOfferAccessRef.IsEmpty)
                {
                  Cntx.DeleteInstance(anOfferAccessRef);
                }
              }
            }
            break;
        }
      }
			catch (Exception error)
			{
				anObject.ErrorState.Set(error, AppError.Error);
			}
		}
		#endregion
	}
	#endregion
}
