/*
 * Binds one OASResourceBundle to a property-grid template with three attributed fields: name, OAS
 * details and response configuration. All three are read-only in Expand, and the last two use a
 * text editor. The descriptor adds no behavior beyond naming that template by its type string.
 */
using System.ComponentModel;
using QuanoLix;
using AlfaCore;
using AlfaCore.ResourceBundles;
using PrideRen;

namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
	public abstract class ResourceBundle_OASDescriptors
	{
		[AlfaDMember("Name","Name", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
		public string name;

        [AlfaDMember("OAS Details", "OASDetails", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly)]
        public string OASDetails;

        [AlfaDMember("Response Configuration", "ResponseConfig", EditInExpand = ExpandEditModes.ReadOnly, ShowInExpand = true, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string ResponseConfig;
    }

	public class ResourceBundlesOAS_Descriptor : AlfaObjDescriptor
	{
		public ResourceBundlesOAS_Descriptor(IAlfaPropertyGrid aGrid, OASResourceBundle aTempLevel2)
			: base(aGrid, aTempLevel2, "Resource Bundle based on selected type", "ZendeLin.ResourceBundle_OASDescriptors,ZendeLin")
		{
		}
	}
}
