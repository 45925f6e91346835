/*
 * Configures the standard "add" button. Multi-selection follows the class operation's selection
 * mode, and the object selector comes from the settings of the operation's source class.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using MibeNor;
using System.Text.Json;

namespace PrideRen
{
    public class AddButtonFactory : ClassOperationButtonFactory
    {
        public AddButtonFactory(IUserSessionModelSourceAccessor ma) : base(ma)
        {

        }

        protected override void SetButtonConfig(ButtonFactoryContext context, ButtonConfig buttonConfig)
        {
            buttonConfig.Picture = "torlafen torlafen-icon-new";
            // Unlike the other factories shown, it marks the button as standard and sets neither
            // Type nor Location.
            buttonConfig.IsStandard = true;
            buttonConfig.EditAfterCreate = false;
            // Multi-select is enabled only for the Multiple selection mode; every other mode
            // yields false.
            buttonConfig.MultiSelect = context.ClassOperation.SelectionBasedMode == ClassOperSelectionModes.Multiple;            
            buttonConfig.ObjectSelector = _alfaClassSettingsService.GetClassSelector(context.ClassOperation.SourceClass);
            // ApplyToClass is cleared explicitly, so the button is not tied to a target class.
            buttonConfig.ApplyToClass = null;
        }

        public override ButtonOperation OperationType => ButtonOperation.Add;

    }
}
