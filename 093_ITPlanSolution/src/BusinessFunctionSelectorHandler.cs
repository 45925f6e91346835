/*
 * Builds the category list for a selector control, indenting each name by its depth in a
 * dot-separated numbering and putting an empty row first.
 */
namespace ITPlanSolution;

using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Text;

[AlfaClass("ViewHandler")]
public class BusinessFunctionSelectorHandler : AlfaExecutable
{
    public BusinessFunctionSelectorHandler()
    {
    }

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetCategories(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            // Rows are ordered by IDNum, then Name; IDNum is fetched only for that order and is
            // then dropped, which leaves ID as column 0.
            AlfaSql categoriesSql = new AlfaSql("BFCategory", "IDNum,ID,Name", "IDNum,Name");
            AlfaDataSet categoriesDataSet = Cntx.GetDataSet(categoriesSql);

            //Remove 'IDNum' column
            categoriesDataSet.RemoveColumn(0);

            // The indent is three spaces per level below the first: an ID such as "2.1.3" splits
            // into three parts and gets six leading spaces.
            for (int i=0; i < categoriesDataSet.Count; i++)
            {
                string s = categoriesDataSet[i].GetString(0, true);
                AlfaStrArray name = new AlfaStrArray(s, '.');

                if (name.Count != 0)
                    categoriesDataSet[i].Values[0].Set(new string(' ', (name.Count - 1) * 3) + s);
            }

            categoriesDataSet.InsertRow(0);

            aCtrl.DataSet = categoriesDataSet;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e);
        }
    }

   
}
