/*
 * The non-admin variant of the opt-out list, covering every business question but only the current
 * user's opt-outs.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class USER_UserOptOuts : BQ_UserOptOuts
    {        
        public USER_UserOptOuts() : base()
        {
            bIsAdmin = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {         
            // On the first load, if the list is still empty, every business question's REFSTR is
            // read into it. The base OnGetData then runs Initialize again and builds the rows.
            if (!bInitialized)
            {
                Initialize();
                if (businessQuestions.Count == 0)
                {
                    string aSql = "SELECT REFSTR FROM " + aBusinessQuestionClass.TechName + " ";
                    var ds = Cntx.ModelSource.GetDataSetSql(aSql);
                    for (int i = 0; i < ds.Count; i++)
                    {
                        businessQuestions.Add(ds.GetReference(i, "REFSTR"));
                    }

                }
                bInitialized = true;
            }
            base.OnGetData(anObject);
       }
    }
}
