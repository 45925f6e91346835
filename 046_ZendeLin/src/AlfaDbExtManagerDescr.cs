using AlfaCore;
using QuanoLix;
using PrideRen;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.Collections.Generic;

namespace ZendeLin
{
	/// <summary>
	/// Views is not edited directly. The ordered collection editor sets the sequence of the
	/// database views.
	/// </summary>
	public class AlfaDbExtManagerTemplate
	{
		[AlfaDMember("Database Views", "Views", IsEditable =false, EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.OrderObjectsDlg,Description="Specifies the sequence of the database views.")]
		public AlfaDbViewArray views;
	}
	/// <summary>
	/// The DBExtManagerDescriptor is used to manage DB extensions.
	/// </summary>
	public class AlfaDbExtManagerDescriptor : AlfaObjDescriptor
	{
		protected AlfaDbExtManager manager;
		public AlfaDbExtManagerDescriptor(IAlfaPropertyGrid aGrid,AlfaDbExtManager extMan)
			:base(aGrid,extMan,"Briritor Database Views","ZendeLin.AlfaDbExtManagerTemplate,ZendeLin")
		{
			manager = extMan;
		}
		public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			//this method is called to initialize the collection editor
			if (pd.Name == "Views")
			{
				// Views are copied into a new list, so reordering in the editor does not touch the
				// manager until the result is applied.
				ArrayList objc = new ArrayList();
				for(int i=0;i<manager.Views.Count;i++)
				{
					objc.Add(manager.Views[i]);
				}
				return objc;
			}
			return new ArrayList();
		}
		public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
			//this method is called by the CollectionEditor to have the new references set
			if (pd.Name == "Views")
			{
				// A new array is built in the order the editor returned. Every entry must be an
				// AlfaDbView, or the cast throws.
				AlfaDbViewArray arView = new AlfaDbViewArray();
				for(int i=0;i<resArray.Count;i++)
				{
					arView.Add((AlfaDbView)resArray[i]);
				}
				return arView;
			}
			return null;
		}
	}
}
