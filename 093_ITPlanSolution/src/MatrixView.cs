/*
 * Keeps and stores which X and Y axis entries of a matrix view are hidden, as string lists and
 * reference lists held in a MatrixView instance. The instance is found either by reference
 * (LoadInEditor) or by owner and view key (Load). The Select methods mark the hidden rows of a
 * data set, and the Set methods rebuild the hidden lists from the selected rows. Save writes the
 * lists back, creating the instance when none exists. Save does nothing until one of the load
 * methods has run.
 */
using QuanoLix;
using AlfaCore;
using System.Collections;

#nullable disable
namespace ITPlanSolution;

public class MatrixView
{
  private AlfaCore.IAlfaContext cntx;
  /// <summary>
  /// Set by both load methods even when no instance is found. Save then creates a new instance for
  /// this owner and key.
  /// </summary>
  private bool bLoaded = false;
  private AlfaStrArray hiddenXStrings = new AlfaStrArray();
  private AlfaStrArray hiddenYStrings = new AlfaStrArray();
  private AlfaRefArray hiddenXRefs = new AlfaRefArray();
  private AlfaRefArray hiddenYRefs = new AlfaRefArray();
  /// <summary>
  /// Empty until an instance is found or created. GetViewInstance reads it and also updates it.
  /// </summary>
  private AlfaReference reference = AlfaReference.Empty;
  private AlfaReference ownerRef = AlfaReference.Empty;
  private string viewKey = "";

  public MatrixView(AlfaCore.IAlfaContext aCntx) => this.cntx = aCntx;

  public AlfaCore.IAlfaContext Cntx => this.cntx;

  public AlfaStrArray HiddenXStrings
  {
    get => this.hiddenXStrings;
    set => this.hiddenXStrings = value;
  }

  public AlfaStrArray HiddenYStrings
  {
    get => this.hiddenYStrings;
    set => this.hiddenYStrings = value;
  }

  public AlfaRefArray HiddenXRefs
  {
    get => this.hiddenXRefs;
    set => this.hiddenXRefs = value;
  }

  public AlfaRefArray HiddenYRefs
  {
    get => this.hiddenYRefs;
    set => this.hiddenYRefs = value;
  }

  public void LoadInEditor(AlfaReference aReference)
  {
    this.reference = aReference;
    this.bLoaded = true;
    AlfaInstance viewInstance = this.GetViewInstance();
    if (viewInstance == null)
    {
      this.reference = AlfaReference.Empty;
    }
    else
    {
      this.ownerRef = this.Cntx.GetRefValue(viewInstance, "Owner");
      this.viewKey = this.Cntx.GetStrValue(viewInstance, "ViewKey");
      this.GetAxisProperties(viewInstance);
    }
  }

  public void Load(AlfaReference anOwnerRef, string aViewKey)
  {
    this.ownerRef = anOwnerRef;
    this.viewKey = aViewKey;
    this.bLoaded = true;
    // Single quotes in the key are doubled inside the quoted literal. An empty key is matched as
    // IS NULL.
    string str = string.IsNullOrEmpty(this.viewKey) ? " IS NULL" : " '" + this.viewKey.Replace("'", "''") + "'";
    AlfaSql aAlfaSql = new AlfaSql("MatrixView", "", "");
    aAlfaSql.Where = "(AND Owner = " + this.ownerRef.ToSqlString() + " ViewKey = " + str + ")";
    AlfaDataSet dataSet = this.Cntx.GetDataSet(aAlfaSql);
    // With no match, reference stays empty and the hidden lists keep their current contents.
    if (AlfaDataSet.IsNullOrEmpty(dataSet))
      return;
    this.reference = dataSet[0].Reference;
    AlfaInstance viewInstance = this.GetViewInstance();
    if (viewInstance == null)
    {
      this.reference = AlfaReference.Empty;
    }
    else
    {
      this.GetAxisProperties(viewInstance);
    }
  }

  private void GetAxisProperties(AlfaInstance anInst)
  {
    this.hiddenXStrings = new AlfaStrArray(this.Cntx.GetStrValue(anInst, "HiddenXStrings"), ',');
    this.hiddenYStrings = new AlfaStrArray(this.Cntx.GetStrValue(anInst, "HiddenYStrings"), ',');
    this.hiddenXRefs = new AlfaRefArray(this.Cntx.GetRefArrayValue(anInst, "HiddenXRefs"));
    this.hiddenYRefs = new AlfaRefArray(this.Cntx.GetRefArrayValue(anInst, "HiddenYRefs"));
  }

  public void Save()
  {
    if (!this.bLoaded)
      return;
    // Passing true creates and keys a new MatrixView instance when none exists yet.
    AlfaInstance instance = this.GetViewInstance(true);
    AlfaInstRef aRef = new AlfaInstRef(instance);
    this.Cntx.ModelSource.RegisterInstanceForSave(aRef);
    AlfaInstance instance1 = aRef.Instance;
    if (instance1 == null)
      return;
    // Strings are stored as comma text, the same form that GetAxisProperties splits on commas.
    instance1.PutValue("HiddenXStrings", this.hiddenXStrings.ToCommaString());
    instance1.PutValue("HiddenYStrings", this.hiddenYStrings.ToCommaString());
    this.UpdateRelations(instance1, "HiddenXRefs", this.hiddenXRefs);
    this.UpdateRelations(instance1, "HiddenYRefs", this.hiddenYRefs);
  }

  private void UpdateRelations(AlfaInstance anInst, string aProp, AlfaRefArray newRefs)
  {
    AlfaReference reference = anInst.Reference;
    AlfaRefArray refArrayValue = this.Cntx.GetRefArrayValue(anInst, aProp);
    // Only the differences are applied. For example, existing {A,B} and new {B,C} remove A and add
    // C, and leave B alone.
    foreach (AlfaReference aRef in (ArrayList) refArrayValue.Difference(newRefs))
      this.Cntx.RemoveRelation(reference, aProp, aRef);
    foreach (AlfaReference aRef in (ArrayList) newRefs.Difference(refArrayValue))
      this.Cntx.AddRelation(reference, aProp, aRef);
  }

  public AlfaInstance GetViewInstance(bool bCreate = false)
  {
    AlfaInstance viewInstance = (AlfaInstance) null;
    // An empty reference skips the lookup, so without bCreate the result is null.
    if (!this.reference.IsEmpty)
      viewInstance = this.Cntx.GetInstance(this.reference);
    if (viewInstance == null & bCreate)
    {
      viewInstance = this.Cntx.CreateInstance("MatrixView");
      // The new reference is remembered so that later calls reuse this instance instead of
      // creating another.
      this.reference = viewInstance.Reference;
      if (!this.ownerRef.IsEmpty)
        viewInstance.PutValue("Owner", this.ownerRef);
      viewInstance.PutValue("ViewKey", this.viewKey);
    }
    return viewInstance;
  }

  public int SelectHiddenXStrings(AlfaDataSet ds, string aColumn)
  {
    return this.SelectHiddenStrings(ds, aColumn, this.hiddenXStrings);
  }

  public int SelectHiddenYStrings(AlfaDataSet ds, string aColumn)
  {
    return this.SelectHiddenStrings(ds, aColumn, this.hiddenYStrings);
  }

  private int SelectHiddenStrings(AlfaDataSet ds, string aColumn, AlfaStrArray hiddenStrings)
  {
    if (AlfaDataSet.IsNullOrEmpty(ds))
      return 0;
    int colIndex = ds.GetColIndex(aColumn);
    if (colIndex < 0)
      return 0;
    int strings = 0;
    // Every row's selection is reset first, so afterwards only the hidden rows are selected. The
    // return value is their count.
    for (int index = 0; index < ds.Count; ++index)
    {
      ds[index].IsSelected = false;
      string str = ds[index].GetString(colIndex, false);
      if (hiddenStrings.Contains((object) str))
      {
        ds[index].IsSelected = true;
        ++strings;
      }
    }
    return strings;
  }

  public int SelectHiddenXRefs(AlfaDataSet ds, string aColumn)
  {
    return this.SelectHiddenRefs(ds, aColumn, this.hiddenXRefs);
  }

  public int SelectHiddenYRefs(AlfaDataSet ds, string aColumn)
  {
    return this.SelectHiddenRefs(ds, aColumn, this.hiddenYRefs);
  }

  private int SelectHiddenRefs(AlfaDataSet ds, string aColumn, AlfaRefArray hiddenRefs)
  {
    if (AlfaDataSet.IsNullOrEmpty(ds))
      return 0;
    int index1 = -1;
    // An empty column name means the row's own reference is compared. An unknown column name
    // returns 0 and leaves every row unchanged.
    if (!string.IsNullOrEmpty(aColumn))
    {
      index1 = ds.GetColIndex(aColumn);
      if (index1 < 0)
        return 0;
    }
    int refs = 0;
    for (int index2 = 0; index2 < ds.Count; ++index2)
    {
      ds[index2].IsSelected = false;
      AlfaReference reference;
      if (index1 >= 0)
      {
        reference = ds[index2].GetReference(index1);
      }
      else
      {
        reference = ds[index2].Reference;
      }
      if (hiddenRefs.Contains((object) reference))
      {
        ds[index2].IsSelected = true;
        ++refs;
      }
    }
    return refs;
  }

  public int SetHiddenXStrings(AlfaDataSet ds, string aColumn)
  {
    return this.SetHiddenStrings(ds, aColumn, this.hiddenXStrings);
  }

  public int SetHiddenYStrings(AlfaDataSet ds, string aColumn)
  {
    return this.SetHiddenStrings(ds, aColumn, this.hiddenYStrings);
  }

  private int SetHiddenStrings(AlfaDataSet ds, string aColumn, AlfaStrArray hiddenStrings)
  {
    // The list is cleared before the checks, so an empty data set or unknown column leaves it
    // empty.
    hiddenStrings.Clear();
    if (AlfaDataSet.IsNullOrEmpty(ds))
      return 0;
    int colIndex = ds.GetColIndex(aColumn);
    if (colIndex < 0)
      return 0;
    int strings = 0;
    for (int index = 0; index < ds.Count; ++index)
    {
      if (ds[index].IsSelected)
      {
        string aStr = ds[index].GetString(colIndex, false);
        // The count goes up for every selected row, whatever Adjoin does with the value.
        hiddenStrings.Adjoin(aStr);
        ++strings;
      }
    }
    return strings;
  }

  public int SetHiddenXRefs(AlfaDataSet ds, string aColumn)
  {
    return this.SetHiddenRefs(ds, aColumn, this.hiddenXRefs);
  }

  public int SetHiddenYRefs(AlfaDataSet ds, string aColumn)
  {
    return this.SetHiddenRefs(ds, aColumn, this.hiddenYRefs);
  }

  private int SetHiddenRefs(AlfaDataSet ds, string aColumn, AlfaRefArray hiddenRefs)
  {
    hiddenRefs.Clear();
    if (AlfaDataSet.IsNullOrEmpty(ds))
      return 0;
    int index1 = -1;
    // As in SelectHiddenRefs, an empty column means the row's own reference is used.
    if (!string.IsNullOrEmpty(aColumn))
    {
      index1 = ds.GetColIndex(aColumn);
      if (index1 < 0)
        return 0;
    }
    int refs = 0;
    for (int index2 = 0; index2 < ds.Count; ++index2)
    {
      if (ds[index2].IsSelected)
      {
        AlfaReference reference;
        if (index1 >= 0)
        {
          reference = ds[index2].GetReference(index1);
        }
        else
        {
          reference = ds[index2].Reference;
        }
        hiddenRefs.Adjoin(reference);
        ++refs;
      }
    }
    return refs;
  }
}
