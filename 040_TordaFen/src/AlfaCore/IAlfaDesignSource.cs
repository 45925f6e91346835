namespace AlfaCore
{
    /// <summary>
    /// The source the design-time descriptors read the meta-model from: the running model source
    /// (AlfaRunTimeEnv.ModelSource), as the questionnaire report's descriptors take it.
    /// </summary>
    public interface IAlfaDesignSource
    {
    }

    public partial class AlfaModelSource : IAlfaDesignSource
    {
    }
}
