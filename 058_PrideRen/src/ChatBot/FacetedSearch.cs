/*
 * Holds the state of a chatbot faceted search, and runs the view that edits and shows it.
 * FacetedSearch keeps the filter, the result dataset and report definition, the input text, a
 * pending message and an ad hoc report mode. ChatBotFacetedSearchView reaches that state through
 * the chatbot on each access. On entering the view or submitting, it copies the edit text into
 * InputString and asks the bot to run the search. It then refills the edit box and rebuilds the
 * facet panel from the filter. When cards are rendered, the result dataset and report definition
 * are bound to the view.
 */
using System;
using System.Collections;
using System.Reflection;
using QuanoLix;
using AlfaCore;
using PrideRen.Facets;

namespace PrideRen.ChatBot
{
	// =============================================================================
	//	FacetedSearch
	// =============================================================================
	public class FacetedSearch
	{
		public const string CardViewName = "FacetAlfaBotSearchCardView";

		protected FacetedFilter				filter;
		protected AlfaCore.AlfaDataSet		resultDataset;
		protected CardsViewReportDef		reportDef;
		protected string					inputString = "";
		protected string					messageString = "";
		protected AdHocReportsHandling		adHocReportingMode;

		public FacetedFilter Filter
		{
			get { return filter; }
			set { filter	= value; }
		}

		public AlfaDataSet ResultDataset
		{
			get { return resultDataset; }
			set { resultDataset = value; }
		}

		public CardsViewReportDef ReportDef
		{
			get { return reportDef; }
			set { reportDef = value; }
		}

		public string InputString
		{
			get { return inputString; }
			set { inputString = value; }
		}

		public string MessageString
		{
			get { return messageString; }
			set { messageString = value; }
		}

		public enum AdHocReportsHandling
		{
			None,
			IncludedFirst,
			IncludedLast
		}

		public AdHocReportsHandling AdHocReportingMode
		{
			get { return adHocReportingMode; }
			set { adHocReportingMode = value; }
		}

		/// <summary>
		/// Maps a list index to its mode: 0 is None, 1 is IncludedFirst, 2 is IncludedLast. Any
		/// other index, negative or too large, falls back to None.
		/// </summary>
		public static AdHocReportsHandling GetAdHocModeByIndex(int index)
		{
			AdHocReportsHandling ret = AdHocReportsHandling.None;
			switch (index)
			{
				case 0:
					ret = AdHocReportsHandling.None;
					break;

				case 1:
					ret = AdHocReportsHandling.IncludedFirst;
					break;
				
				case 2:
					ret = AdHocReportsHandling.IncludedLast;
					break;
			}
			return ret; 
		}

		/// <summary>
		/// Inverse of GetAdHocModeByIndex, so a mode survives a round trip through an index.
		/// </summary>
		public static int GetIndexByAdHocMode(AdHocReportsHandling aMode)
		{
			int ret = 0;
			switch (aMode)
			{
				case AdHocReportsHandling.None:
					ret = 0;
					break;

				case AdHocReportsHandling.IncludedFirst:
					ret = 1;
					break;

				case AdHocReportsHandling.IncludedLast:
					ret = 2;
					break;
			}
			return ret;
		}

		/// <summary>
		/// Only a TorlafenPresentationCardsView sender with the CardViewName counts; any other
		/// sender type yields false rather than an exception.
		/// </summary>
		public static Boolean IsFacetedSearchNavigation(PresentationEvent ev)
		{
			AlfaPresentationCardsView presCV = ev.Sender as AlfaPresentationCardsView;
			return (presCV != null) && (presCV.Name == CardViewName);
		}
	}


	// =============================================================================
	//	ChatBotFacetedSearchView
	// =============================================================================
	[AlfaClass("ViewHandler")]
	public class ChatBotFacetedSearchView : AlfaExecutable
	{
		private const string MainEditName					= "edtInput";
		private const string MainCbxName					= "cmbAdHocMode";

		private ChatBotClient		ChatBot					{ get { return ((AlfaPresentationApp)Cntx.ModelSource.PresentationApp).ChatBot; } }
		/// <summary>
		/// Null when the chatbot has no Bot; callers that do not check for this fail on it.
		/// </summary>
		private FacetedSearch		FacetedSearch			{ get { return ChatBot.Bot?.FacetedSearch; } }

		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView	aView)
		{
			try
			{
				// Drops any edit value left in the view context, so the edit box is filled from
				// InputString and not from an earlier entry.
				aView.RemoveCntxValue(MainEditName);
				if (!ChatBot.IsInitialized)
				{
					throw new AlfaSolutionException(Tr.Translate(String.Format("This view requires the AlfaBot to be active which is not currently the case. This could be caused by a configuration setting or the choice of user interface language.{0}Presently the AlfaBot is only supported for English languages.", System.Environment.NewLine)));
				}
				var facetsPanelCtrl = aView.FindControl("facetsPanel") as AlfaControl;
				// Setting SubType on the panel's parent assumes the panel always has an
				// AlfaControl parent.
				facetsPanelCtrl.DynamicContent = true;
				((AlfaControl)(facetsPanelCtrl.Parent)).SubType = "SplitVertically";
				if (FacetedSearch != null)
				{
					if ((FacetedSearch.Filter != null) && !String.IsNullOrEmpty(FacetedSearch.Filter.Caption))
					{
						aView.Caption = FacetedSearch.Filter.Caption;
					}
					SetMainInputControls(aView);
				}
				SetFacetedPanel(aView as AlfaView, facetsPanelCtrl);
				if ((FacetedSearch != null) && (!String.IsNullOrEmpty(FacetedSearch.MessageString)))
				{
					// The message is shown but not cleared here, so it appears again on the next
					// entry until a submit clears it.
					aView.CurrentSubmitMessage.SetInfo(FacetedSearch.MessageString);
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("ViewHandler", "OnButtonClick")]
		public virtual void OnClickSubmit(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				var facetsPanelCtrl = aView.FindControl("facetsPanel") as AlfaControl;
				// Order matters: the search must run before the edit and panel are refilled,
				// because both read the state that the bot has just updated.
				SubmitData(aView);
				SetMainInputControls(aView);
				SetFacetedPanel(aView as AlfaView, facetsPanelCtrl);
				if (!String.IsNullOrEmpty(FacetedSearch.MessageString))
				{
					aView.CurrentSubmitMessage.SetInfo(FacetedSearch.MessageString);
					// Cleared after showing, so the same message is not repeated on the next
					// submit.
					FacetedSearch.MessageString = "";
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}


		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void GetGetCreationOptionsDataSet(IAlfaView aView, IAlfaControl aCtrl)
		{
		}

		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetPresentationData(AlfaPresentationObject anObject)
		{
			try
			{
				// A sender of another type throws an invalid cast, which is recorded in the
				// object's error state.
				var presResults = (AlfaPresentationCardsView)anObject;
				SetResultDatasetControl(presResults);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		private void SubmitData(IAlfaView aView)
		{
			var chatBot = ((AlfaPresentationApp)Cntx.ModelSource.PresentationApp).ChatBot;
			var edtCtrl = aView.FindControl(MainEditName) as AlfaControl;
			FacetedSearch.InputString = edtCtrl.Data;
			chatBot.Bot.FacetedSearchSubmit();
		}

		private void SetResultDatasetControl(AlfaPresentationCardsView presResults)
		{
			// Reset first, so cards from a previous search disappear when there is no result yet.
			presResults.DataSet = null;
			if (FacetedSearch?.ResultDataset != null)
			{
				presResults.DataSet	= FacetedSearch.ResultDataset;
				presResults.ReportDef = FacetedSearch.ReportDef;
			}
		}

		private void SetMainInputControls(IAlfaView aView)
		{
			(aView.FindControl(MainEditName) as AlfaControl).Data = FacetedSearch.InputString;
		}

		private void SetFacetedPanel(AlfaView aView, AlfaControl aPanelCtrl)
		{
			((ArrayList) aPanelCtrl.Controls).Clear();
			if (FacetedSearch?.Filter != null)
			{
				// Facet controls are wired to this handler's OnClickSubmit, so changing a facet
				// submits the search the same way the button does.
				MethodInfo methodInfo = GetType().GetMethod("OnClickSubmit");
				FacetedFilter.CreateFacetsPanelControls(aView, aPanelCtrl, FacetedSearch.Filter, "OnClickSubmit", methodInfo);
			}
		}
	}

}
