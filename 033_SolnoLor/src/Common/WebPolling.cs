using AlfaCore;
using TelbeVo;
using PrideRen;
using static PrideRen.MainSlideInToolbar;
using PrideRen.VisibleResponseBot;
using System.Globalization;
using System.Web.UI.HtmlControls;

namespace SolnoLor.Common
{
  /// <summary>
  /// Проверява за нови събития и стартира периодичното запитване към сървъра.
  /// </summary>
  public class WebPolling
  {
    public static void OnPageReload(IContentProvider anOwner)
    {
      // Everything below depends on the bot. Without a bot there is no event check and no polling.
      VisibleResponseClient visResponseClient = anOwner.App.VisibleResponseBot;
      if (visResponseClient != null && visResponseClient.IsInitialized)
      {
        // The button flag is cleared so that CheckForEvents adds the event icon again on the
        // freshly rendered page.
        visResponseClient.EventsButtonShown = false;
        if (visResponseClient.EventsShown) 
          visResponseClient.ResetBusHash();  //на OnPageReload трябва отново да се провери за новите съобщения
        CheckForEvents(anOwner, true);
      }
      if (visResponseClient != null && visResponseClient.PollingEnabled) StartPolling(anOwner);
    }

    public static void CheckForEvents(IContentProvider anOwner, bool bOnPageLoad)
    {
      VisibleResponseClient visResponseClient = anOwner.App.VisibleResponseBot;
      bool hasNewEvents = false;
      if (visResponseClient != null && visResponseClient.IsInitialized && visResponseClient.PollingEnabled)
      {
        AlfaDataSet newEvents = null;
        // The server is queried for new events only during polling, never on page load; on page
        // load only cached state is used.
        if (!bOnPageLoad) hasNewEvents = anOwner.App.VisibleResponseBot.CheckForNewEvents(out newEvents);
        if (visResponseClient.HasEvents())
        {
          // The icon is redrawn only for new events or when it has not been shown yet on this
          // page.
          if (hasNewEvents || !visResponseClient.EventsButtonShown)
          {
            visResponseClient.EventsButtonShown = true;
            //Ако има нов event, трябва да преначертаем иконката
            anOwner.App.MainSlideIn.AddEventFeedback();
            MainSlideInToolbarControl.UpdateSection(anOwner, SectionType.EventFeedback);
          }
        }
        else
        {
          if (bOnPageLoad) // ако няма събитие при зареждане на страницата
          {
            if (visResponseClient.EventsShown)
            {//и в сесията е показвано събитие, значи вече няма събитие и трябва да се изчисти
              anOwner.App.MainSlideIn.ClearSection(SectionType.EventFeedback);
              MainSlideInToolbarControl.UpdateSection(anOwner, SectionType.EventFeedback); //да преначертаем иконката
              visResponseClient.EventsShown = false;
            }
          }
        }

        // && binds before ||, so this reads (polling and today's events not yet checked) or new
        // events arrived.
        if(!bOnPageLoad && !visResponseClient.TodayEventsChecked || hasNewEvents) //ако е било изчислено, не трябва да повтаряме
        {
          anOwner.App.VisibleResponseBot.ChechForTodaysEvents(newEvents, true);
        }
        if(visResponseClient.HasTodayEvents())
        {
          anOwner.App.MainSlideIn.AddMyLastEventFeedbackBotButton();
        }
        else
          anOwner.App.MainSlideIn.ClearSection(SectionType.MyLastEventFeedbackBot);

        MainSlideInToolbarControl.UpdateSection(anOwner, SectionType.MyLastEventFeedbackBot);
      }
    }

    public static void StartPolling(IContentProvider anOwner)
    {
      if (anOwner.App.VisibleResponseBot != null)
      {
        string cmd = "window.serverPoller.Start(" + (anOwner.App.VisibleResponseBot.PollingInterval).ToString(CultureInfo.InvariantCulture) + ");";
        // An empty target and a null control are passed so that only the script is sent to the
        // client.
        if (!string.IsNullOrEmpty(cmd)) anOwner.AddContentObject("", null as GenericControl, cmd);
      }
    }
  }
}
