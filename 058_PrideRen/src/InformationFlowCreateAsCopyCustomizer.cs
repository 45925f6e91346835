/*
 * Adjusts create-as-copy buttons for the InformationFlow class by choosing the object selector
 * from the operation's name. The create-as-copy factory applies the first customizer whose
 * OperationClassName equals the operation class name, so this one serves operations of
 * "InformationFlow".
 */
using System.Collections.Generic;
using AlfaCore.ModelSource.ModelSourceServices;

namespace PrideRen;

public class InformationFlowCreateAsCopyCustomizer : ClassOperationButtonConfigCustomizer
{
    public const string CLSOPER_CREATEINCOMING = "CreateIncomingInformationFlow";
    public const string CLSOPER_CREATEOUTGOING = "CreateOutgoingInformationFlow";
    public const string CLSOPER_CreateIncomingInformationFlow_Peripheral = "CreateIncomingInformationFlow_Peripheral";
    public const string CLSOPER_CreateOutgoingInformationFlow_Peripheral = "CreateOutgoingInformationFlow_Peripheral";
    public const string CLSOPER_CreateIncomingInformationFlow_Component = "CreateIncomingInformationFlow_Component";
    public const string CLSOPER_CreateOutgoingInformationFlow_Component = "CreateOutgoingInformationFlow_Component";
    public override string OperationClassName => "InformationFlow";
    /// <summary>
    /// Operations whose selector lets the user pick a system or a component: the incoming and
    /// outgoing names, plain and peripheral.
    /// </summary>
    private List<string> _appSelector = new List<string>()
    {
        CLSOPER_CREATEINCOMING,
        CLSOPER_CREATEOUTGOING,
        CLSOPER_CreateIncomingInformationFlow_Peripheral,
        CLSOPER_CreateOutgoingInformationFlow_Peripheral
    };
    /// <summary>
    /// Operations whose selector offers components only.
    /// </summary>
    private List<string> _comSelector = new List<string>()
    {
        CLSOPER_CreateIncomingInformationFlow_Component,
        CLSOPER_CreateOutgoingInformationFlow_Component
    };
    
    public InformationFlowCreateAsCopyCustomizer(IUserSessionModelSourceAccessor ma) : base(ma) {}

    public override void Customize(ButtonFactoryContext context, ButtonConfig buttonConfig)
    {
        //Создание инф.потоков в контексте отношения. Из схемы выбирается система/компонент, для которой необходимо создать поток и класс.
        if (_appSelector.Contains(context.ClassOperation.Name))
        {
            // The value has the form "member:member" built with nameof, so renaming either member
            // on InformationFlow changes the string.
            buttonConfig.ObjectSelector = $"{nameof(InformationFlow.COM_IF_Selector)}:{nameof(InformationFlow.APP_IF_SelectorDef)}";	// Определим, чтобы выбиралось МС/компонент

        }
        if (_comSelector.Contains(context.ClassOperation.Name))
        {
            buttonConfig.ObjectSelector = $"{nameof(InformationFlow.COM_IF_Selector)}:{nameof(InformationFlow.COM_IF_SelectorDef)}";	// Определим, чтобы компоненты выбирались
        }
    }
}
