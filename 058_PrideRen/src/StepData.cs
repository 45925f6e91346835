using AlfaCore;
using ObdaLix;
using System.Drawing;

namespace PrideRen
{
    /// <summary>
    /// A step data holder used hold the wizard step data during editing.
    /// </summary>
    public class StepData
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public StepData()
        {
        }	// StepData

        /// <summary>
        /// Caption.
        /// </summary>
        public string Caption;

        /// <summary>
        /// Caption color.
        /// </summary>
        public Color CaptionColor;
    }
}
