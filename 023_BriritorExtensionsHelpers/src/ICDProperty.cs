/*
 * Holds one IntegrationConnectionDetails record: its reference, its string values, and the
 * references linking it to its owner, parent and children.
 */
namespace Briritor.Extensions.Helpers
{
    using QuanoLix;
    using AlfaCore;

    public class ICDProperty
    {
        #region Fields

        public AlfaReference Reference;
        public string Name;
        public string Value;
        public string Type;
        public string Group;
        public AlfaReference Base;
        public AlfaReference Owner;
        public AlfaReference BelongsTo;
        public AlfaRefArray ConsistsOf;

        #endregion Fields

        #region Methods
        #endregion Methods
    }
}
