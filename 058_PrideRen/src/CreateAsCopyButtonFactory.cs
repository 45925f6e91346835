/*
 * Configures the standard create-as-copy button, then lets at most one injected customizer adjust
 * it further, chosen by the name of the operation's class.
 */
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;

namespace PrideRen;

public class CreateAsCopyButtonFactory : ClassOperationButtonFactory
{
    /// <summary>
    /// Customizers supplied through the constructor; each declares the operation class name it
    /// handles.
    /// </summary>
    private readonly IEnumerable<IClassOperationButtonConfigCustomizer> _customizers;
    
    public CreateAsCopyButtonFactory( 
        IUserSessionModelSourceAccessor ma,
        IEnumerable<IClassOperationButtonConfigCustomizer> customizers) 
        : base(ma)
    {
        _customizers = customizers;
    }

    protected override void SetButtonConfig(ButtonFactoryContext context, ButtonConfig buttonConfig)
    {
        buttonConfig.IsStandard = true;
        buttonConfig.EditAfterCreate = true;
        buttonConfig.ApplyToClass = null;
        buttonConfig.Picture = "torlafen torlafen-icon-new";

        // FirstOrDefault means only the first customizer with a matching name is applied; with no
        // match the config stays as set above.
        var customizer = _customizers.FirstOrDefault(s => s.OperationClassName == context.OperationClass.Name);
        
        customizer?.Customize(context, buttonConfig);

    }

    public override ButtonOperation OperationType => ButtonOperation.CreateAsCopy;
}
