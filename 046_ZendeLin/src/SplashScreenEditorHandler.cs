using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
  /// <summary>
  /// Zusammenfassung für EditorHandler.
  /// </summary>
  [AlfaClassAttribute("EditorHandler")]
  public class SplashScreenEditorHandler : AlfaExecutable
  {

    /// <summary>
    /// A method definition that will be called when the view is entered. If you are not needing this event delete this method. 
    /// </summary>
    /// <param name="aView"> The view's interface.</param>
    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
    }

    /// <summary>
    /// Registered for control data but fills nothing, so controls of this editor get no data set
    /// from here.
    /// </summary>
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetObjects(IAlfaView aView, IAlfaControl aCtrl)
    {
    }



    /// <summary>
    /// A method definition that will be called when data is requested for a particular object.  The call is being extended to this object handler.
    /// </summary>
    /// <param name="anObject">The particular presentation object for which data is being requested.</param>
    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetDataSet(AlfaPresentationDataSet anObject)
    {
    }

    /// <summary>
    /// A method definition that will be called when UpdateSource is sent to the presentation object.  This message requests
    /// that the presentation object update its source data.  The call is being extended to this object handler.
    /// </summary>
    /// <param name="anObject"> The particular presentation object for which updating is desired.</param>
    /// <param name="anInfo"> The TorlafenActionInfo instruction.</param>
    [AlfaMethod("EditorHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
    }

    /// <summary>
    /// A method definition that will be called when the presentation tree is being traversed for the command line functionality.  
    /// This method will be called when TAB is pressed.The method is being extended to this object handler.
    /// </summary>
    /// <param name="anObject">The particular presentation object for which CommandPrompt is being requested.</param>
    /// <param name="aCmd">CommandString</param>
    /// <param name="ev">PresentationEvent</param>
    [AlfaMethod("EditorHandler", "OnGetCommandPrompt")]
    public void OnGetCommandPrompt(AlfaPresentationDesignTree anObject, string aCmd, PresentationEvent ev)
    {
    }

    /// <summary>
    /// A method definition that will be called when the view exits. If you are not needing this event, delete this method. 
    /// </summary>
    /// <param name="aView"> The view's interface.</param>
    /// <param name="bRes"> The view result.</param>
    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
			// The layout is written to the database only when the view is confirmed, so a
			// cancelled editor does not save.
			if(!bRes)
				return;
			try
			{
				// A missing control or a presentation object of another type yields null, and the
				// next dereference throws into the catch below.
				AlfaControl aCtrl=aView.FindControl("splashBuilder") as AlfaControl;
				AlfaPresentationSplashScreenBuilder splashBuilder=aCtrl.PresentationObject as AlfaPresentationSplashScreenBuilder;
				splashBuilder.SaveToDatabase();
			}
			catch(Exception e)
			{
				// A failed save is reported through the view's error state rather than rethrown,
				// so the view still closes.
				aView.ErrorState.Set(e,AppError.Error);
			}
		}
	}
}
