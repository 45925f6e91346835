/*
 * Fills the display values of a view's value controls. GetValueControlData clears a control and
 * then branches on its SubType. Depending on the subtype it runs a query, reads a property of the
 * base instance, builds a link, or evaluates a check, and writes the control's Data, DataSet,
 * Picture, style and display style. For ValueByQuery controls where no icon filter set a picture,
 * StoreIndicatorPictureForValueByQueryControl parses the query for indicator show-properties and
 * calls GetIndicatorPictureForValueByQueryControl to turn each stored indicator value into a
 * picture and translated text. GetDynamicWebLinks lists "view caption - link caption" strings for
 * the web views of the base reference's class, and SetDynamicWebLink and GenerateLink match a
 * control's WebLink against that same format. Most failures are logged or recorded as warnings
 * rather than thrown, so a failing control leaves the view renderable.
 */
using System;
using System.Collections;
using System.Linq;
using System.Globalization;
using System.Web;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using System.Text;
using System.Security.Authentication;
using FlexCel.Core;
using Aspose.Svg;
using SkiaSharp;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocToPDFConverter;
using System.Drawing;
using Syncfusion.Pdf;
using System.Collections.Concurrent;
using Microsoft.AspNetCore.StaticFiles;
using Syncfusion.XlsIO;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.ComponentModel.Design;
using AngleSharp.Dom;
using System.Linq;
using System.Text;
using System.Web;
using static QuanoLix.Utilities.StringExtensions;
using PrideRen.AlfaViewRelatedClasses;

namespace PrideRen
{
	/// <summary>
	///  Encapsulates information about an ALFAPresentation View.
	/// </summary>
	public partial class AlfaView : AlfaPresentationObject, IAlfaView
	{
		/// <summary>
		/// Clears the control first so values from an earlier fill cannot remain. Every early
		/// return below therefore leaves the control empty rather than stale.
		/// </summary>
		private void GetValueControlData(AlfaControl aControl)
		{
			aControl.ClearData();
			// A control definition that declares an OnGetControlData method bypasses all of the
			// subtype handling below.
			if (aControl.ControlDef.FindMethodByType("OnGetControlData") != null)
			{
				GetSimpleControlData(aControl);
				return;
			}

			AlfaValueControlDef valCtrlDef = aControl.ControlDef.ValueControlDef;
			if (valCtrlDef.IsEmpty) return;
			// The view reference is the object that the SQL queries and the ShowProps lookups are
			// evaluated against.
			AlfaReference viewRef = GetViewReference(aControl);
			// Used only for the N0 and N2 number formatting of Property values.
			var culture = System.Threading.Thread.CurrentThread.CurrentCulture;

			// PersonalInfo needs both a base instance and a non-empty base reference. Errors are
			// stored as warnings so the rest of the view still renders.
			if (aControl.SubType.Equals("PersonalInfo"))
			{
				if (baseInstance == null) return;
				if (QuanoLix.AlfaReference.IsNullOrEmpty(BaseReference)) return;
				try
				{
					GeneratePersonalInfoControlValue(aControl);
				}
				catch (Exception ex)
				{
					// error in personalinfo: log only
					ErrorState.Set(ex, AppError.Warning);
				}
			}
			else if (aControl.SubType.Equals("Query"))
			{
				// SQL that is empty or only whitespace skips the query, and the control stays
				// cleared.
				if (!string.IsNullOrEmpty(valCtrlDef.Sql.Trim()))
				{
					try
					{
						AlfaDataSet loadedDataSet = ExecuteDataSetQuery(valCtrlDef.Sql, viewRef);
						if (!AlfaDataSet.IsNullOrEmpty(loadedDataSet))
						{
							AlfaDataSet formattedDataSet = FormatDataSet(loadedDataSet, valCtrlDef);
							bool handled = false;
							// A single-column result whose first cell holds a defined URL or email
							// value is shown as a link. Multi-column results, undefined cells and
							// other value types keep the formatted data set instead.
							if (formattedDataSet.Count > 0 && formattedDataSet.Columns.Count == 1)
							{
								AlfaValue val1 = formattedDataSet.GetValue(0, formattedDataSet.Columns[0]);
								if (val1 != null && val1.Defined())
								{
									if (val1 is AlfaUrlValue)
									{
										DisplayDataSetValueAsUrl(aControl, val1);
										handled = true;
									}
									else if (val1 is AlfaEmailValue)
									{
										DisplayDataSetValueAsEmail(aControl, val1);
										handled = true;
									}
								}
							}
							if (!handled)
							{
								aControl.DataSet = formattedDataSet;
								aControl.DataSet.InlineNavigation = aControl.ControlDef.InlineNavigation;
							}
						}
					}
					catch (Exception ex)
					{
						// Query failures only reach the debug log; the control keeps the cleared
						// state.
						LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
					}
				}
			}
			else if (aControl.SubType.Equals("AttributeQuery"))
			{
				if (!string.IsNullOrEmpty(valCtrlDef.Sql.Trim()))
				{
					try
					{
						AlfaDataSet loadedDataSet = ExecuteDataSetQuery(valCtrlDef.Sql, viewRef);
						// The attribute transform runs only for results with at least three
						// columns whose second and third columns are boolean. Any other shape
						// leaves the control empty.
						if (!AlfaDataSet.IsNullOrEmpty(loadedDataSet) &&
							loadedDataSet.Columns.Count > 2 && loadedDataSet.ValueTypes[1] == AlfaValueType.Boolean &&
							loadedDataSet.ValueTypes[2] == AlfaValueType.Boolean)
						{
							// attribute combination value
							GenericAttribute.TransformAttributeDataSet(loadedDataSet, loadedDataSet.Columns[2], loadedDataSet.Columns[1]);
							aControl.DataSet = loadedDataSet;
							aControl.DataSet.InlineNavigation = aControl.ControlDef.InlineNavigation;
						}
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
					}
				}
			}
			else if (aControl.SubType.Equals("ValueByQuery"))
			{
				if (!string.IsNullOrEmpty(valCtrlDef.Sql.Trim()))
				{
					try
					{
						AlfaDataSet loadedDataSet = ExecuteDataSetQuery(valCtrlDef.Sql, viewRef);
						if (!AlfaDataSet.IsNullOrEmpty(loadedDataSet))
						{
							// Only row 0 is read. Each column's combined string is appended to
							// Data with single spaces, so columns "Pump" and "10" give Data "Pump
							// 10", unless a column's icon filter suppresses its text.
							loadedDataSet = FormatDataSet(loadedDataSet, valCtrlDef);
							bool pictureHandled = false, backgroundColorHandled = false;
							for (int i = 0; i < loadedDataSet.Columns.Count; i++)
							{
								AlfaValue val1 = loadedDataSet.GetValue(0, loadedDataSet.Columns[i]);
								// Stays true unless a matching Icon filter hides this column's
								// text.
								bool handled = true;
								AlfaDsFilter filter = null;
								// The cell info of row 0 carries the icon and colour filters for
								// column i.
								AlfaDataSetCellInfo filterInfo = loadedDataSet.GetCellInfo(0, i);
								if (filterInfo != null)
								{
									// Only the first column whose icon filter matches sets the
									// picture. An Icon filter keeps that column's text out
									// of Data, and IconText switches the control to show the
									// value after the picture.
									if ((filter = filterInfo.IconFilter) != null && !pictureHandled && filter.Evaluate(val1) && filter.Name.Equals("PICTUREASSIGNMENT"))
									{
										aControl.Picture = filter.Data;
										pictureHandled = true;
										aControl.Style.Alt = filter.IconAltText;
										if (filter.SubType == AlfaDataSetColSubType.Icon)
										{
											handled = false;
										}
										else if (filter.SubType == AlfaDataSetColSubType.IconText)
										{
											aControl.ControlDef.ValueControlDef.DisplayStyle = ValueDisplayStyle.IconAndText;
										}
									}
									// The first column whose COLORASSIGNMENT filter matches sets
									// the colours, and later columns cannot change them. Only a
									// row colour assignment further down can override them.
									if ((filter = filterInfo.ColorFilter) != null && !backgroundColorHandled && filter.Evaluate(val1) && filter.Name.Equals("COLORASSIGNMENT"))
									{
										aControl.Style.BgColor = filter.BgColor;
										aControl.Style.Font.Color = filter.FgColor;
										backgroundColorHandled = true;
									}
								}
								if (handled)
								{
									// The separator is added only when Data already has text, so
									// Data never starts with a space.
									if (!string.IsNullOrEmpty(aControl.Data)) aControl.Data += " ";
									aControl.Data += loadedDataSet.GetCombinedString(0, loadedDataSet.Columns[i], " ");
								}
							}
							if (!pictureHandled)
							{
								// The indicator fallback runs only when no icon filter set a
								// picture. It can also add indicator text to Data.
								pictureHandled = StoreIndicatorPictureForValueByQueryControl(aControl, valCtrlDef.Sql, loadedDataSet);
							}

							// Row colours are applied after the column filters, so a
							// ROWCOLORASSIGNMENT row filter overrides colours set by a cell
							// filter. Row 0 must carry RowInfo for this to happen.
							if (loadedDataSet.RowFilters != null && loadedDataSet.RowFilters.Count > 0 && loadedDataSet[0].RowInfo != null)
							{
								bool isRowFilterValid = false;
								// Stops at the first row filter named ROWCOLORASSIGNMENT. Other
								// row filters never apply their colours here.
								for (int j = 0; j < loadedDataSet.RowFilters.Count; j++)
								{
									if (loadedDataSet.RowFilters[j].Name.Equals("ROWCOLORASSIGNMENT"))
									{
										isRowFilterValid = true;
										break;
									}
								}
								if (isRowFilterValid)
								{
									aControl.Style.BgColor = loadedDataSet[0].RowInfo.BgColor;
									aControl.Style.Font.Color = loadedDataSet[0].RowInfo.FgColor;
								}
							}
						}
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
					}
				}
			}
			else
			{
				// The remaining subtypes all need a view reference; an empty one leaves the
				// control cleared.
				if (viewRef.IsEmpty) return;
				// An Indicator control without an IndicatorType matches none of the following
				// branches and stays empty.
				if (aControl.SubType.Equals("Indicator") && !string.IsNullOrEmpty(valCtrlDef.IndicatorType))
				{
					_associatedObjectPropertiesService.Value.SetControlValueForIndicator(aControl);
				}
				else if (aControl.SubType == "Role")
				{
					_associatedObjectPropertiesService.Value.SetControlValueForRole(aControl);
				}
				else if (aControl.SubType.Equals("Property"))
				{
					if (baseInstance == null) return;
					// The property name in the definition wins. The control's own PropertyName is
					// used only when the definition leaves it empty.
					string propName = valCtrlDef.PropName;
					if (string.IsNullOrEmpty(valCtrlDef.PropName))
					{
						propName = aControl.PropertyName;
					}
					if (!string.IsNullOrEmpty(propName))
					{
						AlfaProperty prop = null;
						if (baseInstance.Class != null)
						{
							prop = baseInstance.Class.GlobalProperties.Find(propName);
						}
						AlfaValue val1 = null;
						// Calculated properties return with no data at all, so neither filters nor
						// formatting run for them.
						if (prop != null && prop.IsCalculated)
						{
							return;
						}
						else
						{
							val1 = ModelSource.GetValue(baseInstance, propName);
						}
						if (val1 == null) return;
						// A reference value is shown as a data set of the referenced objects, with
						// columns taken from the first reference.
						if (val1.IsRefValue())
						{
							AlfaRefArray refArray = val1.GetReferences();
							if (refArray.Count > 0)
							{
								try
								{
									string propsToShow;
									// When ShowProps is empty it is filled from the image
									// properties of the first referenced object's class settings.
									// The value is written into the definition, so later fills of
									// the same definition reuse it.
									if (string.IsNullOrEmpty(valCtrlDef.ShowProps))
									{
										AlfaClassSettings classSettings = ModelSource.Solution.GetClassSettings(ModelSource.GetClassAndStereotypeName(refArray[0]), false);
										valCtrlDef.ShowProps = classSettings?.ImageProperties ?? valCtrlDef.ShowProps;
									}
									propsToShow = FilterProperties(refArray[0], valCtrlDef.ShowProps);
									if (!string.IsNullOrEmpty(propsToShow))
									{
										// The same property list serves as both the shown and the
										// sort properties.
										AlfaDataSet loadedDataSet = ModelSource.GetDataSet(refArray, propsToShow, propsToShow);
										if (!AlfaDataSet.IsNullOrEmpty(loadedDataSet))
										{
											aControl.DataSet = FormatDataSet(loadedDataSet, valCtrlDef);
											aControl.DataSet.InlineNavigation = aControl.ControlDef.InlineNavigation;
										}
									}
								}
								catch (Exception ex)
								{
									LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
								}
							}
						}
						else
						{
							// Picture values switch the display style to Picture and return early,
							// before filters, data and the format string. An undefined picture
							// therefore yields a Picture style with no picture.
							if (val1.Type == AlfaValueType.Picture)
							{
								aControl.ControlDef.ValueControlDef.DisplayStyle = ValueDisplayStyle.Picture;
								if (val1.Defined())
								{
									PreparePicture(aControl, (AlfaPicValue)val1);
								}
								return;
							}
							// Filters see the raw value before Data is set.
							aControl.ApplyFilters(val1);
							if (propName.Equals("Stereotype"))
							{
								// A matching stereotype shows its translated caption; otherwise
								// the raw value is translated.
								AlfaStereotype st1 = baseInstance.Class.Stereotypes.Find(val1.ToString());
								if (st1 != null)
								{
									aControl.Data = Tr.TranslateMM(st1.Caption);
								}
								else
								{
									aControl.Data = Tr.TranslateMM(val1.ToString());
								}
							}
							else
							{

								// Lets a value with no native datum still display when instance
								// translation is enabled, the property is translatable, and a
								// translation exists.
								bool translationExpected = baseInstance != null && baseInstance.Class != null && (BaseInstance.Class.EnableInstanceTranslation)
									&& prop != null && prop.Translatable;

								if (val1.Defined() || (translationExpected && val1.TranslationDefined()))
								{
									if (val1.Type == AlfaValueType.Integer)
									{
										// Integers use N0 in the current thread culture, so
										// 1234567 becomes "1,234,567" under en-US. Reals use N2,
										// so 1234.5 becomes "1,234.50".
										int datumAsInt = (int)val1.Datum;
										aControl.Data = datumAsInt.ToString("N0", culture);
									}
									else if (val1.Type == AlfaValueType.Real)
									{
										double datumAsDouble = (double)val1.Datum;
										aControl.Data = datumAsDouble.ToString("N2", culture);
									}
									else
									{
										// TranslateMM is applied only when no translated datum
										// exists and the definition asks for it.
										if (val1.TranslatedDatum == null && valCtrlDef.TranslateMM) // only done if no translated datum
										{
											aControl.Data = AlfaValue.TranslateMM(val1);
										}
										else
										{
											aControl.Data = val1.ToTranslatedString();
										}

										// Flags the control as showing its native value when the
										// data culture is not invariant, that culture supports
										// instance translation, and no defined translation exists
										// for it.
										if (baseInstance != null && aControl.TranslatableControlProperty(ModelSource, baseInstance.Class)
											&& !string.IsNullOrEmpty(aControl.Data) && ModelSource.DataCulture != CultureInfo.InvariantCulture.LCID)
										{
											AlfaMMCulture culture1 = ModelSource.MultiCultureManager.MMCultures.Find(ModelSource.DataCulture);
											if (culture1 != null && culture1.IsInstTrans)
											{
												AlfaTrValue bestTr = val1.GetTranslation(ModelSource.DataCulture);
												if (bestTr == null || !bestTr.Defined())
												{
													aControl.IsNativeValueForUITranslatedCulture = true;
												}
											}
										}
									}
								}
							}
							// The link rendering is chosen by the value's type alone, after Data
							// has been filled.
							if (val1.Type == AlfaValueType.Url)
							{ 
								DisplayDataSetValueAsUrl(aControl, val1);							
							}
							else if (val1.Type == AlfaValueType.Email)
							{
								DisplayDataSetValueAsEmail(aControl, val1);							
							}
							else if(aControl.ControlDef.IsRichTextCapable || aControl.ControlDef is ValueControlDef) 
							{
								// Rich text needs both a rich-text capable control definition and
								// a class that has rich text for this property. Only text values
								// qualify.
								if (baseInstance.Class.GetEffectiveHasRichText(propName))
								{
									AlfaTextValue textVal = val1 as AlfaTextValue;
									if (textVal != null)
									{
										aControl.UseRichTextData = true;

										int defaultLanguageCode = ModelSource.MultiCultureManager.DefaultOrConfigCultureCode;
										int effectiveLanguageCode = this.ModelSource.DataCulture;
										// An invariant data culture falls back to the default or
										// configured culture code, so both codes are equal and the
										// second lookup below is skipped.
										if (effectiveLanguageCode == AlfaMultiCultureManager.Invariant)
										{
											effectiveLanguageCode = defaultLanguageCode;
										}

										string bestRichTextData = textVal.GetRichText(effectiveLanguageCode, defaultLanguageCode);
										if (bestRichTextData.HasContent())
										{
											aControl.RichTextData = bestRichTextData;
										}
										else if (effectiveLanguageCode != defaultLanguageCode)
										{
											// The default-language rich text is used only when the
											// effective language has no defined translation. A
											// defined translation with empty rich text leaves
											// RichTextData unset.
											AlfaTrValue trVal = textVal.GetTranslation(effectiveLanguageCode);
											if (trVal == null || !trVal.Defined()) // is not yet translated
											{
												bestRichTextData = textVal.GetRichText(defaultLanguageCode, defaultLanguageCode);
												if (bestRichTextData.HasContent())
												{
													aControl.RichTextData = bestRichTextData;
												}
											}
										}
									}
								}
							}

							// The format string runs only on non-empty Data. Units are replaced
							// first, then both {Value} and {PropName} insert Data. For example,
							// "Weight {Weight}" with Data "12" gives "Weight 12" when ReplaceUnits
							// changes nothing.
							if (!string.IsNullOrEmpty(aControl.Data) && !string.IsNullOrEmpty(valCtrlDef.FormatString))
							{
								string newText = this.ModelSource.Solution.CustomUnitManager.ReplaceUnits(valCtrlDef.FormatString);
								newText = newText.Replace("{Value}", aControl.Data);
								newText = newText.Replace("{" + propName + "}", aControl.Data);
								aControl.Data = newText;
							}
						}
						// The Property subtype always ends here, whichever path it took.
						return;
					}
					else if (!string.IsNullOrEmpty(valCtrlDef.ShowProps))
					{
						// ShowProps is split on commas. One property yields a plain text value;
						// several yield a data set sorted by SortProps.
						AlfaStrArray showProps = new AlfaStrArray(valCtrlDef.ShowProps, ',');
						if (showProps.Count == 1)
						{
							AlfaValue val1 = ModelSource.GetValue(viewRef, showProps[0]);
							if (valCtrlDef.TranslateMM && val1 != null && val1.Datum != null && val1.TranslatedDatum == null)
							{
								// Storing the translation in TranslatedDatum makes the following
								// ToTranslatedString call return it.
								val1.TranslatedDatum = AlfaValue.TranslateMM(val1);
							}
							if (!AlfaValue.IsNullOrEmpty(val1))
							{
								aControl.Data = val1.ToTranslatedString();
							}
							if (val1 != null)
							{
								aControl.ApplyFilters(val1);
							}
							if (!string.IsNullOrEmpty(aControl.Data) && !string.IsNullOrEmpty(valCtrlDef.FormatString))
							{
								// Same substitution as for properties, with the single ShowProps
								// name as the named placeholder.
								string newText = this.ModelSource.Solution.CustomUnitManager.ReplaceUnits(valCtrlDef.FormatString);
								newText = newText.Replace("{Value}", aControl.Data);
								newText = newText.Replace("{" + showProps[0] + "}", aControl.Data);
								aControl.Data = newText;
							}
						}
						else
						{
							AlfaRefArray refArray = new AlfaRefArray(viewRef);
							try
							{
								AlfaDataSet loadedDataSet = ModelSource.GetDataSet(refArray, valCtrlDef.ShowProps, valCtrlDef.SortProps);
								if (!AlfaDataSet.IsNullOrEmpty(loadedDataSet))
								{
									aControl.DataSet = FormatDataSet(loadedDataSet, valCtrlDef);
									aControl.DataSet.InlineNavigation = aControl.ControlDef.InlineNavigation;
								}
							}
							catch (Exception ex)
							{
								LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
							}
						}
					}
				}
				else if (aControl.SubType.Equals("AlfaUriLink"))
				{
					// AlfaUriLink has the same base-instance requirements as PersonalInfo. Any
					// non-empty Data switches the display to UrlValue, even after a caught error.
					if (baseInstance == null) return;
					if (QuanoLix.AlfaReference.IsNullOrEmpty(BaseReference)) return;
					try
					{
						GenerateAlfaUriLink(aControl, valCtrlDef);
					}
					catch (Exception ex)
					{
						ErrorState.Set(ex, AppError.Warning);
					}
					if (!string.IsNullOrEmpty(aControl.Data))
					{
						aControl.ControlDef.ValueControlDef.DisplayStyle = ValueDisplayStyle.UrlValue;
					}
				}
				else if (aControl.SubType.Equals("DynamicWebLink"))
				{
					if (baseInstance == null) return;
					if (QuanoLix.AlfaReference.IsNullOrEmpty(BaseReference)) return;
					SetDynamicWebLink(aControl, valCtrlDef);
					if (!string.IsNullOrEmpty(aControl.Data))
					{
						aControl.ControlDef.ValueControlDef.DisplayStyle = ValueDisplayStyle.UrlValue;
					}
				}
				else if (aControl.SubType.Equals("CheckEntry"))
				{
					string sql = valCtrlDef.Sql.Trim();
					// A check message starts hidden and becomes visible only when the check
					// outcome calls for it. A null result returns with the control hidden.
					aControl.Visible = false;
					if (!string.IsNullOrEmpty(sql))
					{
						try
						{
							AlfaDataSet resultSet = ExecuteDataSetQuery(valCtrlDef.Sql, viewRef);
							if (resultSet == null) return;
							// For Positive checks the message appears when the query returns no
							// rows. For Negative checks it appears when the query does return rows.
							bool visible = (resultSet.Count > 0);
							if (valCtrlDef.CheckResultType == AlfaRuleResultType.Negative)
							{
								visible = !visible;
							}
							// Here a false value is the case that shows the message. For example,
							// a Positive check whose query returns no rows shows it.
							if (!visible)
							{
								aControl.Data = Tr.TranslateMM(valCtrlDef.Message);
								aControl.Picture = valCtrlDef.Picture;
								aControl.Visible = true;
								// Text drops the picture and Icon drops the text of a
								// shown check message.
								if (valCtrlDef.DisplayStyle == ValueDisplayStyle.Text)
								{
									aControl.Picture = "";
								}
								if (valCtrlDef.DisplayStyle == ValueDisplayStyle.Icon)
								{
									aControl.Data = "";
								}
							}
							else
							{
								aControl.Visible = false;
							}
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
						}
					}
				}
				else if (aControl.SubType.Equals("Annotation"))
				{
					// Annotation controls carry no value data.
					aControl.Data = "";
				}
			}
		}
		/// <summary>
		/// Returns true only when an indicator picture was assigned. It does nothing for subtypes
		/// other than ValueByQuery, or for SQL without the Indicator ShowProperty text. Within the
		/// loop, the first indicator that yields a picture supplies the picture, and its text is
		/// held back and added after the loop. Text from every other indicator is added during the
		/// loop. For example, with Data "Pump", indicator A (picture, "High") and indicator B (text
		/// "OK"), a non-IconAndText style gives "High OK Pump" and IconAndText gives "Pump OK
		/// High".
		/// </summary>
		private bool StoreIndicatorPictureForValueByQueryControl(AlfaControl aControl, string sql, AlfaDataSet ds)
		{
			bool foundPicture = false;
			if (!aControl.SubType.Equals("ValueByQuery"))
			{
				return foundPicture = false;
			}

			try
			{
				if (sql.Contains("<ShowProperty Type=\"Indicator\""))
				{
					AlfaSqlParser parser = AlfaSqlParser.GetParser(sql, ModelSource);
					AlfaSqlQuery query = parser.CreateQuery(sql);
					// Fills the extended data set so the loaded rows match the parsed query before
					// indicator lookup.
					query.FillExtendedDataSet(ds);

					bool foundPictureForFirstIndicatorType = false;
					string picture = "";
					string text = "";
					for (int i = 0; i < query.ShowProperties.Count; i++)
					{
						AlfaQueryProperty prop = query.ShowProperties[i];
						if (prop.Type == "Indicator")
						{
							IndicatorVisualization visualization = ModelSource.Solution.GetIndicatorVisualization(prop.Name);
							if (visualization != null)
							{
								string indValText;
								string indPicture;
								// Indicator values are looked up for the object referenced by the
								// first row only.
								if (GetIndicatorPictureForValueByQueryControl(aControl, ds[0].Reference,
									visualization, prop.ShowAsIcon, out indValText, out indPicture))
								{
									if (!foundPictureForFirstIndicatorType)
									{
										foundPictureForFirstIndicatorType = true;
										picture = indPicture;
										text = indValText;
										// Clearing the text here keeps it from being added in the
										// loop; it is added once after the loop instead.
										indValText = "";
										aControl.Picture = picture;
										foundPicture = true;
									}
								}
								// text
								if (!String.IsNullOrEmpty(indValText))
								{
									// With IconAndText the indicator text is appended after
									// the existing text. Otherwise it is put in front of it,
									// separated by one space.
									if (aControl.ControlDef.ValueControlDef.DisplayStyle == ValueDisplayStyle.IconAndText)
									{
										// value-based control
										if (!string.IsNullOrEmpty(aControl.Data)) aControl.Data += " ";
										aControl.Data += indValText;
									}
									else
									{
										// label-based control
										if (!String.IsNullOrEmpty(aControl.Data))
										{
											aControl.Data = " " + aControl.Data;
										}
										aControl.Data = indValText + aControl.Data;
									}
								}
							}
						}

					}
					if (!String.IsNullOrEmpty(text))
					{
						if (aControl.ControlDef.ValueControlDef.DisplayStyle == ValueDisplayStyle.IconAndText)
						{
							// value-based control
							if (!string.IsNullOrEmpty(aControl.Data)) aControl.Data += " ";
							aControl.Data += text;
						}
						else
						{
							// label-based control
							if (!String.IsNullOrEmpty(aControl.Data))
							{
								aControl.Data = " " + aControl.Data;
							}
							aControl.Data = text + aControl.Data;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
			}

			return foundPicture;
		}

		/// <summary>
		/// Builds one SELECT per indicator class found in the model, each on that class's table,
		/// and joins them with UNION. Each SELECT reads the stored value and semantic value for the
		/// base object and indicator type, with no aspect. Single quotes in the inserted values are
		/// doubled. The text is produced unless the display style is Icon, and the return value
		/// reports only whether an icon was found.
		/// </summary>
		private bool GetIndicatorPictureForValueByQueryControl(AlfaControl alfaControl, AlfaReference aBaseRef, IndicatorVisualization aVis, bool bShowAsIcon, out string textToShow, out string iconToShow)
		{
			textToShow = "";
			iconToShow = "";
			if (!alfaControl.SubType.Equals("ValueByQuery"))
			{
				return false;
			}

			try
			{
				if (!AlfaReference.IsNullOrEmpty(aBaseRef) && aVis != null)
				{
					StringBuilder sb = new StringBuilder();
					for (int i = 0; i < AlfaQueryProperty.QueryPropertyIndicatorClasses.Count; i++)
					{
						AlfaClass cls = this.ModelSource.FindClassByName(AlfaQueryProperty.QueryPropertyIndicatorClasses[i]);
						if (cls == null)
							continue;
						string q = String.Format("SELECT '{0}' CTRLID, IND.VALUE VALUE,IND.SEMANTICVALUE SEMVALUE FROM {1} IND WHERE OBJECT = '{2}' AND INDICATORTYPE = '{3}' AND ASPECT IS NULL",
							(alfaControl.Id ?? "").Replace("'", "''"), cls.DBTableName, ((object)aBaseRef).ToString().Replace("'", "''"), ((object)aVis.IndTypeRef).ToString().Replace("'", "''"));
						if (sb.Length > 0)
						{
							sb.AppendLine("UNION");
						}
						sb.AppendLine(q);
					}
					// An empty builder means none of the indicator classes exist in the model, so
					// there is nothing to query.
					if (sb.Length == 0)
					{
						return false;
					}
					string query = sb.ToString();
					AlfaDataSet ds = ModelSource.GetDataSetSql(query);
					if (AlfaDataSet.IsNullOrEmpty(ds))
						return false;
					bool found = false;
					for (int i = 0; i < ds.Count; i++)
					{
						string id = ds.GetString(i, "CTRLID");
						double value = ds.GetReal(i, "VALUE");
						IndicatorValue indVal = new IndicatorValue(ds.GetString(i, "SEMVALUE"), value);
						if (indVal != null)
						{
							try
							{
								if (bShowAsIcon && alfaControl.ControlDef.ValueControlDef.DisplayStyle != ValueDisplayStyle.Text)
								{
									iconToShow = aVis.GetIndicatorPicture(indVal.Value);
									// The result is true only when an icon was requested, the
									// display style is not Text, and the visualization
									// returned a picture.
									found = !string.IsNullOrEmpty(iconToShow);
								}
								if (alfaControl.ControlDef.ValueControlDef.DisplayStyle != ValueDisplayStyle.Icon)
								{
									textToShow = aVis.GetTranslatedValue(indVal.SemanticValue, indVal.Value, true, false);
								}

								// Only the first returned row is used. Without an ORDER BY, which
								// row that is depends on the database.
								break;
							}
							catch (System.Exception ex)
							{
								LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
								break;
							}
						}
					}
					return found;
				}
			}
			catch (System.Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
			}
			return false;
		}

		/// <summary>
		/// Returns one entry per link of each web view for the base reference's class and
		/// stereotype, in the form "ViewCaption - LinkCaption" with both parts HTML-encoded. For
		/// example, view "Docs" with link "Manual" gives "Docs - Manual". GenerateLink matches
		/// against this format. An error records a warning and returns what was collected so far.
		/// </summary>
		public AlfaStrArray GetDynamicWebLinks()
		{
			AlfaStrArray result = new AlfaStrArray();
			try
			{
				string viewClassName = ModelSource.Context.GetClassName(BaseReference);
				string viewClassAndStereoTypeName = ModelSource.Context.GetClassAndStereotypeName(BaseReference);
				ArrayList views = WebViewManager.GetViewsByClass(ModelSource.Context, viewClassName, viewClassAndStereoTypeName);
				if (views.Count == 0)
				{
					return result;
				}
				for (int i = 0; i < views.Count; i++)
				{
					WebViewDef view = (WebViewDef)views[i];
					for (int j = 0; j < view.Links.Count; j++)
					{
						string linkCaption = AlfaHtmlUtility.EncodeStr(((WebLinkDef)view.Links[j]).Caption);
						result.Add(AlfaHtmlUtility.EncodeStr(view.Caption) + " - " + linkCaption);
					}
				}
			}
			catch (System.Exception ex)
			{
				ErrorState.Set(ex, AppError.Warning);
			}
			return result;
		}
		/// <summary>
		/// When no views exist, Data, Picture and Target are cleared, so a link from an earlier
		/// fill disappears.
		/// </summary>
		public void SetDynamicWebLink(AlfaControl aControl, AlfaValueControlDef aDef)
		{
			try
			{
				string viewClassName = ModelSource.Context.GetClassName(BaseReference);
				string viewClassAndStereoTypeName = ModelSource.Context.GetClassAndStereotypeName(BaseReference);
				ArrayList views = WebViewManager.GetViewsByClass(ModelSource.Context, viewClassName, viewClassAndStereoTypeName);
				if (views.Count == 0)
				{
					aControl.Data = "";
					aControl.Picture = "";
					aControl.Target = "";
					return;
				}
				GenerateLink(aControl, aDef, views);
			}
			catch (System.Exception ex)
			{
				ErrorState.Set(ex, AppError.Warning);
			}
		}
		/// <summary>
		/// The link URI goes into Picture, the translated link caption into Data, and the target
		/// into Target, defaulting to _blank. When several links match, the last one wins. The
		/// control caption becomes its own caption or the view caption, translated, and is written
		/// back only if some link matched, even when that link produced no URI.
		/// </summary>
		private void GenerateLink(AlfaControl aControl, AlfaValueControlDef aDef, ArrayList views)
		{
			aControl.Data = "";
			aControl.Picture = "";
			string linkCaption = "";
			for (int i = 0; i < views.Count; i++)
			{
				WebViewDef view = (WebViewDef)views[i];
				string viewCaption = AlfaHtmlUtility.EncodeStr(view.Caption);
				// The prefix test limits the search to views whose encoded caption starts the
				// stored WebLink. The exact "view - link" comparison below decides the match, so
				// "Docs - Manual" matches view "Docs".
				if (aDef.WebLink.IndexOf(viewCaption) == 0)
				{
					for (int j = 0; j < view.Links.Count; j++)
					{
						WebLinkDef link = (WebLinkDef)view.Links[j];
						string caption = AlfaHtmlUtility.EncodeStr(link.Caption);
						string target = "_blank";
						if (link.Target != "")
						{
							target = link.Target;
						}
						if (aDef.WebLink == viewCaption + " - " + caption)
						{
							if (!string.IsNullOrEmpty(aControl.Caption))
							{
								linkCaption = aControl.Caption;
							}
							else
							{
								linkCaption = viewCaption;
							}
							linkCaption = Tr.TranslateMM(linkCaption);
							string uri = link.ToUri(ModelSource.Context, BaseReference);
							if (!uri.IsEmptyOrNull())
							{
								// The mailto prefix is matched case-insensitively and rewritten in
								// lower case. Only the address part after it goes through
								// EncodeMailAddress.
								if (uri.ToLower().StartsWith("mailto:"))
								{
									uri = "mailto:" + AlfaHtmlOperation.EncodeMailAddress(uri.Substring("mailto:".Length));
								}
								aControl.Data = Tr.TranslateMM(caption);
								aControl.Picture = uri;
								aControl.Target = target;
							}
						}
					}
				}
			}
			if (!string.IsNullOrEmpty(linkCaption))
			{
				aControl.Caption = linkCaption;
			}
		}
	}
}
