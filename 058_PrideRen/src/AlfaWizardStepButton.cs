using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Botón de un paso de un asistente.
    /// </summary>
    public class AlfaWizardStepButton : AlfaButton
    {
        /// <summary>
        /// Constructor por defecto.
        /// </summary>
        public AlfaWizardStepButton()
        { }
    }
}
