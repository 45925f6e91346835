/*
 * Runs methods from a user assembly for a button action. The constructor registers four method
 * types under the "ButtonCodeHandler" category and takes the assembly and class names from the
 * action's button. ExecuteButtonMethod picks the method type from the button's operation and calls
 * the base Execute with the presentation object and the action info; operations not listed in the
 * switch run nothing.
 */
using QuanoLix;
using AlfaCore;
using MibeNor;

namespace PrideRen;

public sealed class AlfaButtonCodeHandler : AlfaCodeHandler_AutoMethods
{
    public const string CODEHANDLER_CLASS = "ButtonCodeHandler";
    public const string CODEHANDLER_ONINITBUTTON = "OnInitButton";
    public const string CODEHANDLER_ONCREATEINSATNCE = "OnCreateInstance";
    public const string CODEHANDLER_ONEDITINSATNCE = "OnBeforeEdit";
    public const string CODEHANDLER_ONUPLOADFILE = "OnUploadFile";

    private AlfaPresentationObject presObject;
    private AlfaActionInfo actionInfo;
    private AlfaButton button;

    public AlfaButtonCodeHandler(AlfaPresentationObject anObj, AlfaActionInfo anInfo)
        : base(CODEHANDLER_CLASS, CODEHANDLER_ONCREATEINSATNCE + ',' + CODEHANDLER_ONEDITINSATNCE + ',' + CODEHANDLER_ONUPLOADFILE + ',' +
                                  CODEHANDLER_ONINITBUTTON)
    {
        presObject = anObj;
        actionInfo = anInfo;

        button = anInfo.Button;
        this.assemblyName = button.AssemblyName;
        this.assemblyClass = button.AssemblyClass;
    }

    public void ExecuteButtonMethod()
    {
        // Nothing runs while the presentation object blocks event calls.
        if (presObject.BlockEventCalls)
            return;

        // Errors from an earlier run are cleared before each call.
        presObject.ErrorState.Clear();
        object[] args = { presObject, actionInfo };

        switch (actionInfo.Button.Operation)
        {
            case ButtonOperation.UploadFile:
                // Upload runs only when the action's own operation is UploadFile as well as the
                // button's.
                if (actionInfo.Operation == ButtonOperation.UploadFile)
                {
                    Execute(presObject.ModelSource.Context, CODEHANDLER_ONUPLOADFILE, args);
                }
                break;

            case ButtonOperation.Create:
            case ButtonOperation.Copy:
                // An instance is loaded for update only if none was supplied, so the called method
                // sees it through the actionInfo in args.
                if (actionInfo.Instance == null)
                    actionInfo.Instance = presObject.ModelSource.GetInstanceForUpdate(actionInfo.Reference);
                Execute(presObject.ModelSource.Context, CODEHANDLER_ONCREATEINSATNCE, args);
                break;

            case ButtonOperation.Edit:
                if (actionInfo.Instance == null)
                    actionInfo.Instance = presObject.ModelSource.GetInstanceForUpdate(actionInfo.Reference);
                Execute(presObject.ModelSource.Context, CODEHANDLER_ONEDITINSATNCE, args);
                break;
        }
    }
}
