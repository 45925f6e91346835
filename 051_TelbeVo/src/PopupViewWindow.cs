/*
 * Shows one AlfaView inside a popup window by placing a ViewPanel in the body the base window
 * supplies. The element ID, script variable name and window key all come from view.Id, so those
 * overrides need a non-null view. GetWindowPosForWizard is the only member here that checks for a
 * null view. The constructor copies size and placement from winPos, and GetWindowPos returns them
 * as pixel values.
 */
using PrideRen;
using QuanoLix;
using static QuanoLix.AlfaGuiScheme;
using PrideRen.Html;

namespace TelbeVo
{
	public class PopupViewWindow: AutomatedPopupWindow
	{
		#region private fields

		private AlfaView view = null;
		private string caption = "";
		/// <summary>
		/// These defaults are always replaced by the constructor's winPos values.
		/// </summary>
		private int width = 400;
		private int height = 300;
		private AutomatedHelpWindowPos.Position position = AutomatedHelpWindowPos.Position.Center;

		#endregion

		#region public constructor

		public PopupViewWindow(IContentProvider anOwner, AlfaView aView, string aCaption, AutomatedWinSkinType skinType, AutomatedHelpWindowPos winPos)
			:base(anOwner, skinType)
		{
			view = aView;
			caption = aCaption;
			width = winPos.Width;
			height = winPos.Height;
			position = winPos.WindowPos;
		}

		#endregion

		#region public properties

		public string JsVarName{get => GetJsVarName();}

		#endregion

		protected override void AddEmbededScripts()
		{
			string jsvar = GetJsVarName();
			// Creates the client-side object and passes it its own variable name and element ID.
			// For view.Id "v1" this emits pvwin_v1= new PopupViewWindow("pvwin_v1", ...). The base
			// class's embedded scripts follow in the same content object.
			string sscript = System.Environment.NewLine +jsvar+"= new PopupViewWindow(\"" +JsVarName+"\",\"" + this.ID + "\");";
			sscript+= GetEmbededScripts();
			owner.AddContentObject("",null,sscript);
		}
		
		protected override AutomatedHelpWindowPos GetWindowPos()
		{
			AutomatedHelpWindowPos winpos = new AutomatedHelpWindowPos(AutomatedHelpOwner.Default);
			winpos.WindowPos = position;
			// Units are always pixels, whatever units the winPos given to the constructor used.
			winpos.Units = AutomatedHelpWindowPos.MeasureUnits.Px;
			winpos.Width = width;
			winpos.Height = height;
			return winpos;
		}

		/// <summary>
		/// Returns true only when the view is a secondary view whose primary view's parent is an
		/// AlfaWizard. Top and left then come from that wizard. In every other case both are 0 and
		/// the result is false.
		/// </summary>
		public bool GetWindowPosForWizard(out int top, out int left)
		{
			bool fnd = false;
			top = 0;
			left=0;
			if (view != null)
			{
				if (view.IsSecondaryView)
				{
					if (view.PrimaryView != null)
					{
						if (view.PrimaryView.Parent != null)
						{
							AlfaCore.AlfaWizard wiz = view.PrimaryView.Parent as AlfaCore.AlfaWizard;
							if (wiz != null)
							{
								top = wiz.TopForSecView;
								left = wiz.LeftForSecView;
								fnd = true;
							}
						}
					}
				}
			}
			return fnd;
		}

		protected override string GetCaptionText()
		{
			return caption;
		}

		protected override string GetId()
		{
			return view.Id + "_pvwin";
		}

		public override string GetJsVarName()
		{
			return "pvwin_" + view.Id;
		}

		protected override string GetWindowKey()
		{
			return view.Id + "_winkey";
		}

		protected override void CreateInnerView(GenericControl aViewParent)
		{
			aViewParent.AddClass("popup_view_win");
			ViewPanel vp = new ViewPanel(owner,view);
			aViewParent.Controls.Add(vp);
			// The panel is added to the parent before it builds its content.
			vp.CreateContent(true);
		}
	}
}
