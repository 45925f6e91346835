using System.ComponentModel;
using QuanoLix;
using TorlafenCore;
using TorlafenCore.ResourceBundles;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Member template for a single API specification bundle. All three fields are shown and
    /// editable in Expand's simple mode.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
	public abstract class ResourceBundle_OASDescriptors
	{
		[TorlafenDMember("Name","Name", EditInExpand = ExpandEditModes.Simple, Description = "")]
		public string name;

        [TorlafenDMember("OAS Details", "OASDetails", DesignEditorType = TorlafenPropGridEditorTypes.StringMLEditor, ShowInExpand = true, EditInExpand = ExpandEditModes.Simple)]
        public string OASDetails;

        [TorlafenDMember("Response Configuration", "ResponseConfig", EditInExpand = ExpandEditModes.Simple, ShowInExpand = true, DesignEditorType = TorlafenPropGridEditorTypes.StringMLEditor)]
        public string ResponseConfig;
    }

	/// <summary>
	/// This only binds the OAS template to the bundle. It adds no validation or change handling of
	/// its own.
	/// </summary>
	public class ResourceBundlesOAS_Descriptor : TorlafenObjDescriptor
	{
		public ResourceBundlesOAS_Descriptor(ITorlafenPropertyGrid aGrid, OASResourceBundle aTempLevel2)
			: base(aGrid, aTempLevel2, "Resource Bundle based on selected type", "ZendeLin.ResourceBundle_OASDescriptors,ZendeLin")
		{
		}
	}
}
