/*
 * Holds the class settings and class a content item belongs to; both are set once in the
 * constructor and read-only afterwards.
 */
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
    public class ClassContentItemSettingsDesignData
    {
        public AlfaClassSettings ClassSettings { get; private set; }
		public AlfaClass Class { get; private set; }

        public ClassContentItemSettingsDesignData(AlfaClassSettings aCS, AlfaClass aClass)
		{
            ClassSettings = aCS;
            Class = aClass;
        }
    }
}
