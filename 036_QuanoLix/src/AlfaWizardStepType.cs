/*
 * Wizard step kinds numbered 1 to 5; zero has no name.
 */
namespace QuanoLix
{
    public enum AlfaWizardStepType : int
    {
        View = 1,
        Editor = 2,
        Report = 3,
        DecisionTree = 4,
        DataWorkbench = 5,
    }
}
