using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;


namespace ITPlanSolution
{
    // ----------------------------------------------------------------------------
    // ----------------------------------------------------------------------------
    [AlfaClass("PresentationObjectHandler")]
    public class Home_ExpressViewsDataSet : AlfaExecutable
    {

        // ----------------------------------------------------------------------------
        public Home_ExpressViewsDataSet() : base()
        {
        }

        // ----------------------------------------------------------------------------
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
        }
    }
}
