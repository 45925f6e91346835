/*
 * Builds the SVG element that shows a portfolio icon, and lets an optional callback choose how the
 * image is referenced. Without a callback, or when the callback keeps OnReturnAction.None, the
 * shape writes its own markup. SetHref keeps that markup but replaces its xlink:href with the
 * callback's HRef. EmbegImage reads the icon file once per physical path and stores it as a base64
 * image in the shared defs container. Each icon then becomes a "use" element that points at that
 * definition.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Web;
using QuanoLix;
using AlfaCore;
using PrideRen.Html;
using PrideRen.PortfolioElements;

namespace PrideRen.BusinessGraphicsConverters
{
	/// <summary>
	/// A wrapper around an image element and link to conform with our architectural
	/// rule: control Parent doesn't know the childs behind!
	/// </summary>
	class SVGImageElementProducer
	{
		/// <summary>
		/// Shared defs container; embedded image definitions are added here, not to each image
		/// container.
		/// </summary>
		private readonly HtmlGenericControl _defs;
		private readonly Action<SVGImageCreatingEventArgs> _onCreatingImage;
		private readonly string _clipID;
		/// <summary>
		/// Maps a physical file path to the id of its embedded definition, so a file used by
		/// several icons is read and embedded only once. Entries are only ever added, so Count
		/// gives a new suffix for each one.
		/// </summary>
		private IDictionary<string, string> _mapImageDefsToIds = new Dictionary<string, string>();

		/// <param name="anIdRootBase">a unique idRoot</param>
		internal SVGImageElementProducer(string anIdRootBase, HtmlGenericControl aDefsContainer, Action<SVGImageCreatingEventArgs> anOnCreatingImage)
		{
			_defs = aDefsContainer;
			_onCreatingImage = anOnCreatingImage;
			// The root is expected to be unique, so ids built from it do not collide with those of
			// another producer.
			_clipID = anIdRootBase + "_img_";
		}

		/// <summary>
		/// Add SVG image element to the designated image container control
		/// </summary>
		internal HtmlGenericControl GenerateSVGImageElement(HtmlGenericControl anImageContainer, PortfolioItemShape anIconShape, DSIconInfo anIconInfo)
		{
			HtmlGenericControl image = null;

			if (this._onCreatingImage == null)
			{
				image = anIconShape.GenerateSvgMarkup(anImageContainer);
			}
			else
			{
				//SECURITYWARNING: Virtual paths (eg "~/myScreenPanelImages/filename.ext") should be changed into actual paths
				SVGImageCreatingEventArgs eventArg = new SVGImageCreatingEventArgs { HRef = anIconInfo.picPath, IconInfo = anIconInfo, OnReturn = SVGImageCreatingEventArgs.OnReturnAction.None };

				// The callback may change HRef and OnReturn on eventArg; the switch below reads
				// them back.
				_onCreatingImage(eventArg);

				switch (eventArg.OnReturn)
				{
					case SVGImageCreatingEventArgs.OnReturnAction.None:
						return anIconShape.GenerateSvgMarkup(anImageContainer);

					case SVGImageCreatingEventArgs.OnReturnAction.SetHref:
						image = anIconShape.GenerateSvgMarkup(anImageContainer);
						image.Attributes["xlink:href"] = eventArg.HRef;
						break;

					// Files that failed to load are not cached, so the next icon with that path
					// tries the file again.
					case SVGImageCreatingEventArgs.OnReturnAction.EmbegImage:
						string fileName = anIconInfo.picPhysPath;
						string imageDefId;
						if (!_mapImageDefsToIds.TryGetValue(fileName, out imageDefId))
						{
							try
							{
								byte[] imagePayload = File.ReadAllBytes(anIconInfo.picPhysPath);

								HtmlGenericControl imageDefControl = _defs.CreateControl("image");

								var attributes = imageDefControl.Attributes;

								// With root "r", the first embedded file gets id "r_img__img_0"
								// and the second gets "r_img__img_1".
								imageDefId = _clipID + "_img_" + this._mapImageDefsToIds.Count.ToString();
								attributes["id"] = imageDefId;
								attributes["x"] = "0";
								attributes["y"] = "0";
								attributes["width"] = anIconInfo.width.ToString(CultureInfo.InvariantCulture);
								attributes["height"] = anIconInfo.height.ToString(CultureInfo.InvariantCulture);
								// The payload is always labelled as PNG, whatever the file
								// actually contains.
								attributes["xlink:href"] = "data:image/png;base64," + Convert.ToBase64String(imagePayload);

								this._mapImageDefsToIds.Add(fileName, imageDefId);
							}
							catch (Exception e)
							{
								LogHelper.WriteError(LogSubjects.Diagram, Tr.Translate("Error getting image content from file ") + anIconInfo.picPhysPath + " :" + e.Message, e, false);
								// A null id makes the code skip the "use" element, so this icon
								// returns null.
								imageDefId = null;
							}
						}
						if (imageDefId != null)
						{
							image = anImageContainer.CreateControl("use");
							// The shape writes its usual attributes, such as position, onto the
							// "use" element, so it is placed where the image markup would have
							// been.
							anIconShape.GenerateSpecificSvgAttributes(image);
							image.Attributes["xlink:href"] = "#" + imageDefId;
						}

						break;
				}
			}

			// Stays null when an embed fails or OnReturn is a value the switch does not handle.
			return image;
		}
	}
}
