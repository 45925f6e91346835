using QuanoLix;
using TorlafenCore;

namespace ZendeLin
{
    /// <summary>
    /// Design-time context for a content item: the class settings and the class it belongs to.
    /// </summary>
    public class ClassContentItemSettingsDesignData
    {
        public TorlafenClassSettings ClassSettings { get; private set; }
		public TorlafenClass Class { get; private set; }

        public ClassContentItemSettingsDesignData(TorlafenClassSettings aCS, TorlafenClass aClass)
		{
            ClassSettings = aCS;
            Class = aClass;
        }
    }
}
