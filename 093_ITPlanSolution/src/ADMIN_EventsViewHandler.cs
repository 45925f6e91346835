/*
 * Fills a list control with event templates. The filter comes from the "Types" and "Names" strings
 * stored on the view's context object. OnGetUserEvents splits both strings and passes them to
 * GetEvents. GetEvents queries ALFA_EVENT_TEMPLATE and keeps only rows that pass four checks: the
 * event manager can read the template, its type converts to a non-empty name, the object is not
 * Visible, and the type is among the selected types. Kept rows get a translated name and are
 * marked selected when the name was chosen before. Any failure lands in the view's error state.
 */
using System;

using QuanoLix;
using AlfaCore;
using AlfaCore.Events;

using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class ADMIN_EventsViewHandler : AlfaExecutable
	{
        public ADMIN_EventsViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public  void OnGetUserEvents(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference user = Cntx.GetCurrentUser().Reference;
                string selectedEventsStr = Cntx.GetStrValue(aView.ContextReference, "Names", false);
                string selectedTypesStr = Cntx.GetStrValue(aView.ContextReference, "Types", false);
                // Names are always split on CRLF, so "A\r\nB" gives two names that GetEvents later
                // matches against the NAME column.
                AlfaStrArray prevSelectedSchemes = new AlfaStrArray(selectedEventsStr, "\r\n");

                AlfaStrArray selectedTypes = null;
                // The types may be stored CRLF-separated or comma-separated, and the presence of
                // CRLF decides which. "X,Y" splits into two types, but "X\r\nY,Z" keeps "Y,Z" as
                // one entry.
                if (selectedTypesStr.Contains("\r\n"))
                {
                    selectedTypes = new AlfaStrArray(selectedTypesStr, "\r\n");
                }
                else
                {
                    selectedTypes = new AlfaStrArray(selectedTypesStr, ",");
                }

                aCtrl.DataSet = GetEvents(selectedTypes, prevSelectedSchemes);
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Returns the query result after filtering it in place. Only NAME survives as a queried
        /// column.
        /// </summary>
        public AlfaDataSet GetEvents(AlfaStrArray selectedTypes, AlfaStrArray prevSelectedSchemes)
        {
            try
            {
                AlfaSql alfaSql = new AlfaSql("ALFA_EVENT_TEMPLATE", "NAME,TYPE", "NAME");
                alfaSql.Distinct = true;

                AlfaDataSet events = Cntx.GetDataSet(alfaSql);
                // Distinct covers NAME and TYPE together, so a name with two types would still
                // give two rows. RemoveDuplications collapses them to one row per name.
                events = events.RemoveDuplications("NAME");

                // The header has no increment because RemoveRow shifts the next row into index i.
                // The index moves on only when a row is kept, so no row is skipped.
                for (int i = 0; i < events.Count;)
                {
                    string eventName = events.GetString(i, "NAME");
                    AEMF_Object obj = Cntx.ModelSource.EventManager.ReadObject(eventName);
                    if (obj == null)
                    {
                        events.RemoveRow(events[i].Reference);
                    }
                    else
                    {
                        string name = events.GetString(i, "NAME");
                        string evType = events.GetString(i, "TYPE");
                        // The raw TYPE value is passed through the event-type conversion so it can
                        // be compared with the selected type strings.
                        evType = AEMF_EventTemplate.ToEventType(evType).ToString();
                        if (string.IsNullOrEmpty(evType))
                        {
                            events.RemoveRow(events[i].Reference);
                        }
                        else if (obj.Visibility == Visibility.Visible)
                        {
                            events.RemoveRow(events[i].Reference);
                        }
                        else
                        {
                            // Translation runs before the type check, so it also touches rows that
                            // are removed just after.
                            events[i].Values[events.GetColIndex("NAME")].TranslatedDatum = Tr.TranslateMM(name);

                            // An empty or null type selection removes every row, giving an empty
                            // list rather than all events.
                            if (selectedTypes == null || selectedTypes.Count == 0 || !selectedTypes.Contains(evType))
                            {
                                events.RemoveRow(events[i].Reference);
                            }
                            else
                            {
                                if (prevSelectedSchemes.Contains(eventName))
                                {
                                    events[i].IsSelected = true;
                                }
                                i++;
                            }
                        }
                    }
                }

                events.RemoveColumn("CAPTION");
                // TYPE is read inside the loop, so it can only be dropped once filtering is done.
                events.RemoveColumn("TYPE");

                return events;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
    }
}
