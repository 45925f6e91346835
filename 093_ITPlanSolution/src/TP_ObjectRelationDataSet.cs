/*
 * Shows or hides the two create buttons of a relation data set, depending on whether a manager
 * built on the current context reports itself active.
 */
namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class TP_ObjectRelationDataSet : ObjectRelationDataSet
	{
		protected bool bInitialized = false;

		public TP_ObjectRelationDataSet()
		{
		}

		protected virtual void Initialize(AlfaPresentationDataSet anObject)
		{
			// The button setup runs only once per handler instance, and later calls return at
			// once.
			if (bInitialized)
			{
				return;
			}
			bInitialized = true;
			EnableButtons(anObject);
		}

		protected virtual void EnableButtons(AlfaPresentationObject anObj)
		{
			AlfaButton btn = anObj.FindButtonByName("CreateFromTechnopedia");
			AlfaButton btnHw = anObj.FindButtonByName("CreateFromTechnopedia_HW");
			if (btn != null || btnHw != null)
			{
				TechnopediaManager mgr = new TechnopediaManager(Cntx);
				if (btn != null)
				{
					btn.Visible = mgr.IsActive;
				}
				if (btnHw != null)
				{
					btnHw.Visible = mgr.IsActive;
				}
			}
		}
	}
}
