/*
 * Lists the objects offered for a gap selection, based on the Object referenced by the view's base
 * object.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{

 [AlfaClass("ViewHandler")]
 public class ObjectGAPSelectorViewHandler : AlfaExecutable
 {
	public ObjectGAPSelectorViewHandler() {}

	[AlfaMethod("ViewHandler", "OnEnterView")]
	public void OnEnterView(IAlfaView aView)
    {
    }

	[AlfaMethod("ViewHandler", "OnGetControlData")]
	public void OnGetObjects(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            AlfaReference varibaleRef = Cntx.GetRefValue(aView.BaseReference, "Object");
            // The class name is looked up from the reference's class id. An ICTObject is expanded
            // through ICTObjectManager into its related objects. Any other object is listed alone.
            string className = Cntx.GetClassName(varibaleRef.ClassId);
            AlfaRefArray refArray = null;
            if (className == "ICTObject")
            {
                refArray = ICTObjectManager.GetObjects(Cntx, varibaleRef);
            }
            else
            {
                refArray = new AlfaRefArray(varibaleRef);
            }
            // Rows are sorted by name and version, and a blank first row is added. No current
            // value is selected, so the control's existing selection is not set here.
            AlfaDataSet ds = Cntx.GetDataSet(refArray, "Name,Version", "Name,Version");
            ds.InsertRow(0);
            aCtrl.DataSet = ds;
        }
        catch (System.Exception e)
        {
            aView.ErrorState.Set(e, AppError.Error);
        }
    }

 }//ObjectGAPSelectorViewHandler

}//namespace ITPlanSolution
