using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaEnvOptions
    {
        /// <summary>
        /// Takes over all options of another model's environment options (as they are stored: the
        /// options' XML), e.g. when a meta-model update carries the environment options.
        /// </summary>
        public void Set(AlfaEnvOptions aSource)
        {
            Clear();
            XmlSerializableUtils.Copy(aSource, XMLTAG, this);
        }
    }
}
