/*
 * Fills an HTML presentation object with the details HTML for its base reference, and records any
 * exception in the object's error state.
 */
using System;
using System.Xml.Serialization;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	/// <summary>
	/// Represents a handler of a HTML object
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class BMK_DGRM_BMK_Preview : AlfaExecutable
	{
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationHtml anObject)
		{
			try
			{
				// Clearing the text first means a failing lookup leaves the page empty.
				anObject.HtmlText = "";
				string detailsHtml = anObject.GetDetailsHtml(anObject.BaseReference);
				anObject.HtmlText = detailsHtml;
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}
	}
}
