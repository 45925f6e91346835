namespace Briritor.Extensions.Core.ChatBot.Speech.ADIF
{
    /// <summary>
    /// Values are used as argument values.
    /// </summary>
    public enum JobStep
    {
        /// <summary>
        /// The order follows the dataset, model and endpoint chain that a speech model is built
        /// from.
        /// </summary>
        CheckDataset,
        CheckModel,
        CheckEndpoint
    }
}
