/*
 * Renders a widget picture as a div that centres a single img. InitializeFromControl turns the
 * control's widget picture definition into a full icon path, chosen by icon type. It then styles
 * the div from the control as a centred flex column and prepares the img for drill-down. Create is
 * the only public way to build one, and it runs this initialization right after construction.
 */
using PrideRen;
using PrideRen.Html;
using QuanoLix;
using AlfaCore;




namespace TelbeVo
{
	public class WidgetPictureControl : WidgetControlBase
	{
		protected WidgetPictureControl(IContentProvider aProvider)
			: base(aProvider, "div")
		{
		}

		public static WidgetPictureControl Create(IContentProvider aProvider, AlfaControl aControl)
		{
			WidgetPictureControl retControl = new WidgetPictureControl(aProvider);
			retControl.InitializeFromControl(aControl);
			return retControl;
		}

		protected override void InitializeFromControl(AlfaControl aControl)
		{
			string fullImgPath;
			WidgetPictureDef def = aControl.ControlDef.WidgetPictureDef;

			if (def.IsEmpty == false)
			{
				fullImgPath = def.IconName; 
				// Gallery and View are resolved with their own icon type; every other type,
				// Activator included, falls through to the Activator lookup.
				switch (def.IconType)
				{
					case AlfaIconType.Gallery:
						{
							fullImgPath = AlfaRunTimeEnv.GetGalleryIconFullPath(fullImgPath, AlfaIconType.Gallery);
							break;
						}
                    case AlfaIconType.View:
						{
                            fullImgPath = AlfaRunTimeEnv.GetGalleryIconFullPath(fullImgPath, AlfaIconType.View);
							break;
						}
					default:
					case AlfaIconType.Activator:
						{
							fullImgPath = AlfaRunTimeEnv.GetGalleryIconFullPath(fullImgPath, AlfaIconType.Activator);
						
							break;
						}
				}
			}
			else
			{
				fullImgPath = string.Empty;
			}

			ID = aControl.Id;
			Style["overflow"] = "hidden";

			GenericControl control = CreateControl("img");
			
			control.Attributes["src"] = fullImgPath;
			control.Attributes["margin"] = "auto";
			control.Style["align-self"] = "center";
			
			// The override below runs the base styling first and writes the four flex values
			// afterwards, so they are the last values set for those keys.
			SetStyleFromControl(aControl);
			
			// Drill-down is attached to the inner img, not to the wrapping div.
			PrepareControlForDrillDown(control, aControl);
		}

		public override void SetStyleFromControl(AlfaControl aCtrl)
		{
			base.SetStyleFromControl(aCtrl);

			Style["display"] = "flex";
			Style["justify-content"] = "center";
			Style["flex-align"] = "center";
			Style["flex-direction"] = "column";
		}
	}
}
