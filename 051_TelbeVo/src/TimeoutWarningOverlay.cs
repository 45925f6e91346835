/*
 * Builds a hidden session-timeout warning overlay entirely in its constructor. It has a fixed ID
 * and a high z-index, a message row with a countdown cell, and a row with Resume Session and
 * Logout buttons.
 */
using AlfaCore;
using PrideRen.Html;

namespace TelbeVo
{
	public class TimeoutWarningOverlay : GenericControl
	{

		public TimeoutWarningOverlay()
			: base("div")
		{
			Style["display"] = "none";
			Style["z-index"] = "22000";
			ID = "_tw_owerlay";

			GenericControl div = CreateControl("div");

			GenericControl table = CreateControl("table");

			GenericControl row = table.CreateControl("tr");

			GenericControl td = row.CreateControl("td");
			td.InnerText = Tr.Translate("Your session is about to expire. Please make sure that you save any open work. Time remaining (seconds):");

			td = row.CreateControl("td");
			td.AddClass("_tw_counter");
			// The counter starts at 60, which matches the seconds named in the message.
			td.InnerText = "60";

			row = table.CreateControl("tr");
			td = row.CreateControl("td");
			td.Attributes["colspan"] = "2";

			GenericControl resBtn = td.CreateControl("button");
			resBtn.InnerText = Tr.Translate("Resume Session");

			resBtn = td.CreateControl("button");
			resBtn.InnerText = Tr.Translate("Logout");
		}
	}
}
