/*
 * Artifact editor for blockout calendars. Entry makes PersonCalendar instances read-only and
 * records Year in oldYear. After the base save on a confirmed exit, the year range is checked, and
 * for an existing calendar whose year changed the manager moves its items from oldYear to the new
 * year.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class BOCLNDR_EditorHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// The Year at entry, or Int32.MinValue when it was unset; the exit handler compares
        /// against it.
        /// </summary>
        private int oldYear = Int32.MinValue;

        public BOCLNDR_EditorHandler()
        {
        }
    
        #region EditorHandler

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            try
            {
                string className = Cntx.GetClassName(aView.BaseReference);
                if (className == "PersonCalendar")
                    aView.EnableAllControls(false);

                oldYear = Cntx.GetIntValue(aView.BaseReference, "Year");

            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView , Boolean bRes)
        {
            if(bRes)
            {
                base.OnExitView(aView, bRes);
                if (aView.ErrorState.IsError)
                    return;

                try
                {
                    CheckYear(aView);
                    int year = Cntx.GetIntValue(aView.BaseReference, "Year");
                    // New instances have no items to move, and an unchanged year needs no update.
                    if (!Cntx.IsInstanceNew(aView.BaseReference) && year != oldYear)
                    {
                        //update items
                        BlockoutCalendarManager manager = new BlockoutCalendarManager(Cntx);
                        manager.ChangeCalendarYear(aView.BaseReference, oldYear, year);
                    }
                }
                catch (Exception exc)
                {
                    aView.ErrorState.Set(exc, AppError.Error);
                }
            }
        }

        /// <summary>
        /// Accepts years within 20 of the current year on either side. For example, a year 21 years
        /// ahead or an unset year (Int32.MinValue) throws, and the caller records the error, which
        /// skips the item update.
        /// </summary>
        private void CheckYear(IAlfaView aView)
        {
            int year = Cntx.GetIntValue(aView.BaseReference, "Year");
            DateTime today = DateTime.Today;
            int MIN_YEAR = today.Year - 20;
            int MAX_YEAR = today.Year + 20;
            if (year == Int32.MinValue || year < MIN_YEAR || year > MAX_YEAR)
                throw new AlfaSolutionException(SolTr.Translate("Invalid year"));
        }

        #endregion
    }
}
