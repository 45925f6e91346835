/*
 * Lists the contracts of one contract group with the currency symbol placed right after the cost
 * column, and creates copies or successors of contracts on duplication. OnGetData builds a query
 * joined to Currency and captions the class-prefixed columns. OnDuplicateInstance lets
 * ContractManager fill the new instance before the base duplication runs.
 */
using System;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class CNTRG_Contracts : ObjectRelationDataSet
  {
    public CNTRG_Contracts()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        ReadDefinition(anObject);
        AlfaStrArray classShowProps = new AlfaStrArray(vx.GetClassShowProps("Contract"), ',');
        // Currency is dropped and comes back as its symbol after whichever of Cost and MonthlyCost
        // sits later. For example, Cost at 2 and MonthlyCost at 4 put the symbol at 5. When
        // neither is shown, no symbol column is added.
        classShowProps.Remove("Currency");
        int costIX = classShowProps.IndexOf("Cost");
        int mcostIX = classShowProps.IndexOf("MonthlyCost");
        costIX = Math.Max(costIX, mcostIX);
        classShowProps.AddPrefix("Contract.");
        
        if (costIX != -1)
        { classShowProps.Insert(costIX + 1, "Currency.Symbol"); }
        
        AlfaSql sql = new AlfaSql("Contract", classShowProps.ToCommaString(), classShowProps.ToCommaString());
        // A left join keeps contracts that have no currency.
        sql.Join = "LEFTJOIN Currency ON Currency.REFSTR = Contract.Currency";
        // Selects contracts whose ContractGroups contain the base reference.
        sql.Where = String.Format("Contract.ContractGroups CONTAINSOR '{0}'", anObject.BaseReference);
        
        AlfaDataSet dataSet = Cntx.GetDataSet(sql);

        dataSet.Info = new AlfaDataSetInfo();
        dataSet.Info.FixedColCount = vx.NumberOfFixedColumns;

        for (int ii = 0; ii < dataSet.Columns.Count; ii++)
        {
          // Each column name is split into class and property. Names that do not have exactly two
          // parts get no caption.
          classShowProps = new AlfaStrArray(dataSet.Columns[ii], '.');
          if (classShowProps.Count == 2)
          {
            AlfaClass cls = Cntx.FindClassByName(classShowProps[0]);

            if (cls == null)
              continue;

            AlfaProperty prop = cls.GetProperty(classShowProps[1]);

            if (prop == null)
              continue;

            // The currency symbol column is captioned with the Currency class caption, not the
            // property caption.
            if (cls.Name == "Currency")
            {
              dataSet.Info.CreateColInfo(Tr.TranslateMM(cls.Caption), ii);
            }
            else
            {
              dataSet.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, prop, true), ii);
            }
          }
        }
        
        anObject.DataSet = dataSet;
      }
      catch (Exception e)
      { anObject.CaptionBarException = e; }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
    {
      try
      {
        // For CreateAsCopy and both successor actions, ContractManager fills anInfo.Instance from
        // the source contract before the base duplication. Other action names do nothing here.
        switch (anInfo.Name)
        {
          case "CreateAsCopy":
            AlfaInstance cntrInst = Cntx.GetInstance(aSrcRef);
            // A missing source contract throws, and the catch below records it as an error.
            if (cntrInst == null)
              throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
            ContractManager cManCopy = new ContractManager(Cntx);
            cManCopy.CreateContractAsCopy(cntrInst, anInfo.Instance, true, "");
            base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
            break;

          case "CreateSuccessor":
          case "CreateSuccessorSelected":
            AlfaInstance contractInst = Cntx.GetInstance(aSrcRef);
            if (contractInst == null)
              throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
            ContractManager cMan = new ContractManager(Cntx);
            cMan.CreateSuccessorContract(contractInst, anInfo.Instance);
            base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
            break;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
  }
}
