namespace AlfaCore
{
    /// <summary>
    /// Режим разрабоки, используеться для разделения функций.
    /// </summary>
    public enum DeveloperMode
    {
        /// <summary>
        /// Developer is the first member and so has the value 0, which is the default for this
        /// enum.
        /// </summary>
        Developer,
        Expand,
        /// Names that the callers use for Developer (full design access to the model: studio, developer, design, restore and build tools).
        None = Developer, Briritor = Developer, BriritorSQLMode = Developer, DevelopMetaModel = Developer, DevelopPresentationModel = Developer,
        Design = Developer, DESIGN = Developer, BasicDeveloper = Developer, EnterpriseDeveloper = Developer, Mode_AlfaDeveloper = Developer,
        MetaModelDefined = Developer, Library = Developer, Forced = Developer, PowerMaintainer = Developer, Internal = Developer, Adif = Developer,
        /// Names that the callers use for Expand (the customizing / run-time side: end user, test, production, server).
        EndUser = Expand, RUNTIME = Expand, EXPANDED = Expand, Test = Expand, AuthorPublisher = Expand, OFF = Expand, NotDeveloper = Expand,
        ProductionMode = Expand, Server = Expand, DesignLight = Expand, MetaModelUseful = Expand, DataAnalytics = Expand,
    };
}
