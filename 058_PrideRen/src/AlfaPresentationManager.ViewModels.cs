/*
 * Builds response model parts and appends them to a PresentationEvent's ResponseParts list, which
 * is the shared output of every handler here. The rescan helpers decide whether the current view,
 * a sub-view or a single presentation object needs a new view model, and they skip models that are
 * already in the response. The search handlers fill autocomplete items from the sender's
 * suggestor, from a masthead search list or from the help manager. The page-load handlers render
 * one client page of a diagram or matrix to a PNG temp file and return its virtual path with its
 * placement. The dialog builders turn event messages or about information into dialog models, and
 * all factories come from the service provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using Newtonsoft.Json.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.Infrastructure;
using AlfaCore.UIThemes.Models;
using ObdaLix;
using PrideRen.Infrastructure;
using PrideRen.Model;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using MibeNor.Model;

namespace PrideRen;
public partial class AlfaPresentationManager
{
    /// <summary>
    /// An AlfaView, or any object that is not an AlfaPresentationObject (null included), is
    /// rescanned as a whole view. A presentation object instead gets a model for its control,
    /// unless a model with its view's Id is already in the response.
    /// </summary>
    private void CreatePresModelForRescan(PresentationEvent anEvent, Object po)
    {
        // The snapshot is taken before anything is added, so models appended later in this call
        // are not seen by the checks below.
        var existingModels = anEvent.ResponseParts.Where(p => p is ViewHostingModel || p is AlfaViewModel).ToList();

        bool inRescan = false;
        if (po is AlfaView)
        {
            inRescan = true;
        }
        else if (po is AlfaPresentationObject alfaPresentationObject)
        {
            var presObjViewId = alfaPresentationObject.View.Id;
            // Hosting models are unwrapped to their inner ViewModel, so a view that is already
            // hosted counts as existing when its Id matches the object's view Id.
            bool exists = existingModels
                .Select(p => p is ViewHostingModel hostingModel ? hostingModel.ViewModel : p)
                .Any(p => p.Id == presObjViewId);

            AlfaControl anAlfaControl = alfaPresentationObject.Control;
            if (!exists)
            {
                // The factory is chosen per control by the creator resolved from the service
                // provider.
                var presObjModelFactory = BriritorServicesProvider.GetRequiredService<AlfaPresObjectModelFactoryCreator>().CreateFactory(anAlfaControl);
                var newModel = presObjModelFactory.Create(anAlfaControl);
                anEvent.ResponseParts.Add(newModel);
            }

            //If the Collection breadcrumb/display mode has been changed, update navigation / breadcrumb
            if (alfaPresentationObject is AlfaPresentationActionBar && anAlfaControl.ControlDef.Submit)
            {
                // Only action bars whose control definition submits get an update part, and it is
                // appended after any new model.
                UpdateControlModel(anEvent, anAlfaControl);
            }
        }
        else
        {
            inRescan = true;
        }
        
        if(inRescan)
        {
            //Check to see if the current view has already been added (one view could be added, if all of them in list have same viewid)
            if (!existingModels.Any(p => { var vhModel = p as ViewHostingModel; return vhModel != null && vhModel.Location == ViewHostingLocation.SubView; }) || IsInSubView(po as AlfaView))
            {
                ResponseModelPart commandModel;
                if (IsInSubView(po as AlfaView))
                {
                    var view = po as AlfaView;
                    // The sub-view hosting model is keyed by the view's own Id.
                    commandModel = GetModelFactory<ViewHostingModelFactory>().CreateSubViewHostingModel(view, view.Id);
                    anEvent.ResponseParts.Add(commandModel);

                }
                else
                {
                    if (App == null || App.CurrentView == null)
                        return;//means nothing to rescan

                    // A non-sub-view is hosted as the application's current view, not as po
                    // itself, at the SubView location.
                    commandModel = GetModelFactory<ViewHostingModelFactory>().Create(App.CurrentView, ViewHostingLocation.SubView);
                    anEvent.ResponseParts.Add(commandModel);
                }
            }
        }
    }

    public void CreateCurrentViewModel(PresentationEvent anEvent)
    {
        // App.CurrentView takes the rescan path because it is an AlfaView or null.
        CreatePresModelForRescan(anEvent, App.CurrentView);
    }

    public void CreateSubViewModels(PresentationEvent anEvent)
    {
        // When the application has no sub-view container, nothing is added.
        var subViews = App.SubViews?.GetAllViews(true);
        if (subViews != null)
        {
            foreach (var subView in subViews)
            {
                // IsInSubView recognises each sub-view, so each one gets its own hosting model
                // even though earlier ones are already in the response.
                CreatePresModelForRescan(anEvent, subView);
            }
        }
    }

    /// <summary>
    /// Tests membership in the same list that CreateSubViewModels iterates. A view not in that
    /// list, or a missing sub-view container, yields false.
    /// </summary>
    public bool IsInSubView(AlfaView aView)
    {
        var subViews = App.SubViews?.GetAllViews(true);
        if (subViews != null && subViews.Contains(aView))
            return true;

        return false;
    }

    #region Factory
    /// <summary>
    /// GetRequiredService throws when T is not registered, so a missing factory fails here rather
    /// than returning null.
    /// </summary>
    internal T GetModelFactory<T>() where T:BasePresentationFactory
    {
        return BriritorServicesProvider.GetRequiredService<T>();
    }
    #endregion

    /// <summary>
    /// Appends a single part produced by IViewModelFactory for one control; UpdateAllControlModel
    /// below does the same for every control of a view.
    /// </summary>
    internal void UpdateControlModel(PresentationEvent anEvent, AlfaControl aControl)
    {
        var updatePart = BriritorServicesProvider.GetRequiredService<IViewModelFactory>().UpdateControls(aControl);
        anEvent.ResponseParts.Add(updatePart);
    }

    internal void UpdateAllControlModel(PresentationEvent anEvent, AlfaView view)
    {
        var updatePart = BriritorServicesProvider.GetRequiredService<IViewModelFactory>().UpdateAllControls(view);
        anEvent.ResponseParts.Add(updatePart);
    }

    /// <summary>
    /// Nothing is appended when there is no sender, no suggestor, or when the suggestor is
    /// AutoSuggestList.Empty.
    /// </summary>
    private void HandleEditSearchGetData(PresentationEvent anEvent)
    {
        var po = anEvent.Sender;
        if (po == null) return; //should not be null at all

        var suggestList = po.GetSuggestor(anEvent);
        // Arg must be an EditSearchOperationModel; the cast throws otherwise.
        var editSearchGetData = (EditSearchOperationModel)anEvent.Arg!;
        if (suggestList != null && suggestList != AutoSuggestList.Empty)
        {
            // A null or empty selection leaves the suggestor's selected values untouched.
            if (editSearchGetData.SelectedValues?.Count() > 0)
                suggestList.SelectedValues = new AlfaRefArray(new AlfaStrArray(editSearchGetData.SelectedValues));
            if (po is AlfaView)
            {
                // Views supply their base and context references so the suggestions are scoped to
                // them.
                suggestList.BaseReference = ((AlfaView)po).BaseReference;
                suggestList.ContextReference = ((AlfaView)po).ContextReference;
            }

            // "find" fills the list from the typed text; any other operation fills it from the
            // references in GetOperand.
            if (editSearchGetData.Operation == "find")
            {
                suggestList.FillData(editSearchGetData.FindOperand);
            }
            else
            {
                // A null GetOperand is treated as empty, and references that
                // AlfaReference.IsNullOrEmpty rejects are dropped before filling.
                var aRefs = (editSearchGetData.GetOperand ?? Array.Empty<string>()).Select(el => new AlfaReference(el)).Where(el => !AlfaReference.IsNullOrEmpty(el)).ToArray();
                suggestList.FillData(aRefs);
            }

            // Only entries that are AutocompleteItem reach the response.
            var autoResponseModel = new AutocompleteResponseModelPart
            {
                Items = suggestList.OfType<AutocompleteItem>().ToArray()
            };
            anEvent.ResponseParts.Add(autoResponseModel);
        }
    }

    private void HandleMastHeadSearchGetData(PresentationEvent anEvent)
    {
        // Masthead search builds its own list rather than using the sender's suggestor.
        var suggestList = new MastheadSearchList(ms, _pathManager);
        var getData = (EditSearchOperationModel)anEvent.Arg!;

        // With no typed text, a non-blank "Search1" parameter is promoted to a find operation on
        // that value.
        if (string.IsNullOrEmpty(getData.FindOperand))
        {
            if (getData.Params.TryGetValue("Search1", out var searchVal) && !string.IsNullOrWhiteSpace(searchVal))
            {
                getData.FindOperand = searchVal;
                getData.Operation = "find";
            }
        }

        // When there is still no find text, nothing is appended.
        if (!string.IsNullOrEmpty(getData.FindOperand))
        {
            // The operand is copied into the parameters that CreateNewContent reads.
            getData.Params.Add("Operand", getData.FindOperand);
            if (getData.Operation == "find")
            {
                suggestList.CreateNewContent(getData.Params);
            }
            else
            {
                // Non-find operations fetch by the first GetOperand entry only.
                suggestList.FetchNew(new AlfaReference(getData.GetOperand.FirstOrDefault()));
            }

            // A message from the search is shown as a message dialog instead of the autocomplete
            // result.
            if (suggestList.Message != null)
            {
                var responseModel = BriritorServicesProvider.GetRequiredService<MessageDialogFactory>().Create(suggestList.Message.ToEnumerable(), PresentationEventType.Message_Show, null, false);
                anEvent.ResponseParts.Add(responseModel);

            }
            else
            {
                var autoResponseModel = new AutocompleteResponseModelPart{ Items = suggestList.OfType<AutocompleteItem>().ToArray() };
                anEvent.ResponseParts.Add(autoResponseModel);
            }
        }

    }

    /// <summary>
    /// Both branches can run for one event: the first appends find results, the second refreshes
    /// the help view.
    /// </summary>
    private void HandleSearchGetData(PresentationEvent anEvent)
    {
        var editSearchGetData = (EditSearchOperationModel)anEvent.Arg!;

        if (!string.IsNullOrWhiteSpace(editSearchGetData.FindOperand))
        {
            HandleSearchFindData(anEvent, editSearchGetData);
        }

        if (editSearchGetData.GetOperand != null && editSearchGetData.GetOperand.Any())
        {
            HandleSearchGetData(anEvent, editSearchGetData);
        }
    }

    /// <summary>
    /// Rows of the help search result become autocomplete items keyed by the FILENAME column, with
    /// the IMAGE column as the shown value. A null or empty result adds nothing.
    /// </summary>
    private void HandleSearchFindData(PresentationEvent anEvent, EditSearchOperationModel input)
    {
        var help = new AlfaHelpManager(ms);
        var result = help.Search(input.FindOperand!);
        if (result == null || result.DataSet == null || result.DataSet.Count <= 0)
            return;

        var lstAuto = new List<AutocompleteItem>();
        // Column indexes are looked up once by upper-case name and reused for every row.
        var iKeyidx = result.DataSet.GetColIndex("FILENAME");
        var iShowIdx = result.DataSet.GetColIndex("image".ToUpperInvariant());
        var iMIdx = result.DataSet.GetColIndex("text".ToUpper());
        result.DataSet.Rows.ForEach(anRow =>
        {
            var aitem = new AutocompleteItem
            {
                Key = anRow.GetString(iKeyidx),
                Value = anRow.GetString(iShowIdx)
            };
            lstAuto.Add(aitem);
        });

        var autoResponse = new AutocompleteResponseModelPart { Items = lstAuto.ToArray() };
        anEvent.ResponseParts.Add(autoResponse);
    }

    /// <summary>
    /// Searches help by the first get operand and hands the data set to the help context sub-view,
    /// which refreshes itself through the event. Nothing happens when that sub-view is absent or
    /// the result is empty.
    /// </summary>
    private void HandleSearchGetData(PresentationEvent anEvent, EditSearchOperationModel input)
    {
        var helpContextView = App.SubViews.FindExistingSubView<HelpContextSubView>();
        var help = new AlfaHelpManager(ms);
        var result = help.Search(input.GetOperand.FirstOrDefault()!);
        if (result == null || result.DataSet == null || result.DataSet.Count <= 0)
            return;

        if (helpContextView != null)
        {
            var runtimePathManager = BriritorServicesProvider.GetRequiredService<IRuntimePathManager>();
            var viewModelFactory = BriritorServicesProvider.GetRequiredService<IViewModelFactory>();
            var helpIconsPath = help.GetHelpIconsServerPath();
            helpContextView.RefreshView(anEvent, viewModelFactory, result.DataSet, helpIconsPath);
        }
    }

    private void HandlePresentationPageLoad(PresentationEvent anEvent)
    {   // the first time render 

        // An empty part is always added first, so the response is never empty even for an
        // unexpected sender. The loader then appends either an image part or another empty part.
        anEvent.ResponseParts.Add(EmptyResponseModel.Default);

        var po = anEvent.Sender;
        switch (po)
        {
            // Dispatches on the runtime type to the matching overload; any other sender is only
            // logged.
            case AlfaPresentationDiagram diagramSender:
                this.LoadPresentationPage(anEvent, diagramSender);
                break;
            case AlfaMatrix matrixSender:
                this.LoadPresentationPage(anEvent, matrixSender);
                break;
            default:
                var typeName = StringsHelper.GetObjectTypeNameSafe(po);
                LogHelper.WriteDebug(LogSubjects.Presentation, $"HandlePresentationPageLoad: unexpected sender type: {typeName}.");
                break;
        }
    }

    /// <summary>
    /// Renders the requested client page of a diagram. The page's x, y, w, h and pageid come from
    /// the "page" object in the payload.
    /// </summary>
    private void LoadPresentationPage(PresentationEvent anEvent, AlfaPresentationDiagram poDiagram)
    {
        // A missing "page" entry, or one that is not an object, aborts with an exception.
        if (anEvent.EventPayload["page"] is not JObject page)
            throw new InvalidOperationException("Page data not found while loading a presentation page.");

        var converter = new PresentationDiagramConverter(poDiagram, false);
        var scrPosx = page["x"].Value<int>();
        var scrPosY = page["y"].Value<int>();
        var wPage = page["w"].Value<int>();
        var hPage = page["h"].Value<int>();
        var pageId = page["pageid"].Value<string>();

        var clientMedia = anEvent.ClientMedia;
        if (clientMedia != null)
            converter.DevicePixelRatio = (float)clientMedia.DevicePixelRatio;

        var virtualSize = converter.GetVirtualSize();
        var posx = scrPosx;
        // In right-to-left cultures the reported X is mirrored against the virtual width, while
        // XScrollPos keeps the raw scroll. With width 2000, scroll x 300 and page width 500, posx
        // = 2000 - 800 = 1200.
        if (ms.IsRightToLeftCulture)
        {
            posx = virtualSize.Width - (scrPosx + wPage);
        }
        // The scroll is set only when it is nonzero, and it is reset to the origin after
        // rendering.
        if (scrPosx != 0 || scrPosY != 0)
        {
            converter.CurrScrollPosition = new Point(scrPosx, scrPosY);
        }
        // The bitmap is requested one pixel smaller than the page in each dimension, so a 500x300
        // page renders at 499x299.
        var size = new Size(wPage - 1, hPage - 1);
        var itemImage = converter.GetBitmapUsingScroll(size);
        if (posx != 0 || scrPosY != 0)
        {
            converter.CurrScrollPosition = new Point(0, 0);
        }
        var guid = AlfaGuid.New();

        if (itemImage != null && itemImage.Image != null)
        {
            // The image is disposed once it is saved, and the client receives the virtual path of
            // the temp file.
            var imageName = this.SaveBitmap(poDiagram, itemImage.Image, guid);
            itemImage.Image.Dispose();
            imageName = _pathManager.GetTempFileVirtualPath(imageName);

            var imageResponseModel = new PresentationPageImageModel
            {
                IsRightToLeftCulture = ms.IsRightToLeftCulture,
                Id = pageId, X = posx,
                Y = scrPosY,
                Width = wPage, 
                Height = hPage,
                XScrollPos = scrPosx,
                Image = imageName,
            };

            anEvent.ResponseParts.Add(imageResponseModel);
        }
        else
        {
            anEvent.ResponseParts.Add(EmptyResponseModel.Default);
        }
    }

    /// <summary>
    /// Unlike the diagram version, this one also reads a pane id and theme colors from the page
    /// payload.
    /// </summary>
    private void LoadPresentationPage(PresentationEvent anEvent, AlfaMatrix poMatrix)
    {
        if (anEvent.EventPayload["page"] is not JObject page)
            throw new InvalidOperationException("Page data not found while loading a presentation page.");
        // Each color is parsed on its own. A missing or unparsable value leaves that property at
        // its default because the exception is swallowed, so one bad entry does not stop the
        // others.
        ThemeClientColors getThemeColors(JObject obj)
        {
            var colors = new ThemeClientColors();
            string strColor;
            try
            {
                strColor = obj["backColor_primary"].Value<string>();
                colors.BackColor_Primary = ColorTranslator.FromHtml(strColor);
            }
            catch
            {
            }
            try
            {
                strColor = obj["backColor_secondary"].Value<string>();
                colors.BackColor_Secondary = ColorTranslator.FromHtml(strColor);
            }
            catch
            {
            }
            try
            {
                strColor = obj["borderColor_primary"].Value<string>();
                colors.BorderColor_Primary = ColorTranslator.FromHtml(strColor);
            }
            catch
            {
            }
            try
            {
                strColor = obj["borderColor_secondary"].Value<string>();
                colors.BorderColor_Secondary = ColorTranslator.FromHtml(strColor);
            }
            catch
            {
            }
            try
            {
                strColor = obj["textColor_primary"].Value<string>();
                colors.TextColor_Primary = ColorTranslator.FromHtml(strColor);
            }
            catch
            {
            }
            try
            {
                strColor = obj["textColor_secondary"].Value<string>();
                colors.TextColor_Secondary = ColorTranslator.FromHtml(strColor);
            }
            catch
            {
            }

            // The theme type is filled only when there is a user and that user has a current UI
            // theme.
            if (ModelSource.User != null)
            {
                var currTheme = ModelSource.User.GetCurrentUITheme(ModelSource);
                if (currTheme != null)
                {
                    colors.ThemeType = currTheme.Type.ToString();
                }
            }

            // The primary colors map to the Window, WindowFrame and WindowText slots, and the
            // secondary colors map to Control, ActiveBorder and ControlText.
            colors.Window = colors.BackColor_Primary;
            colors.WindowFrame = colors.BorderColor_Primary;
            colors.WindowText = colors.TextColor_Primary;
            colors.Control = colors.BackColor_Secondary;
            colors.ActiveBorder = colors.BorderColor_Secondary;
            colors.ControlText = colors.TextColor_Secondary;
            return colors;
        }

        var converter = new MatrixConverter(poMatrix);
        converter.DrawSelection = false;
        var scrPosx = page["x"].Value<int>();
        var scrPosY = page["y"].Value<int>();
        var wPage = page["w"].Value<int>();
        var hPage = page["h"].Value<int>();
        var pageId = page["pageid"].Value<string>();
        var paneId = page["paneid"].Value<string>();
        // If "colors" is absent or not an object, jColors is null. Each lookup then throws inside
        // its try, and every color stays at its default.
        var jColors = page["colors"] as JObject;
        converter.ThemeColors = getThemeColors(jColors!);

        converter.AlignWithTheme = true;

        var clientMedia = anEvent.ClientMedia;
        if (clientMedia != null)
            converter.DevicePixelRatio = (float)clientMedia.DevicePixelRatio;

        var size = poMatrix.GetSize();
        var toRtl = ms.IsRightToLeftCulture;
        var posx = scrPosx;
        if (toRtl)
        {
            // The mirror uses the matrix size, and GetWebImage gets the full page size and the
            // unmirrored scroll position.
            posx = size.Width - (scrPosx + wPage);
        }
        Bitmap? itemImage = null;
        var itemSize = new Size(wPage, hPage);
        var pos = new Point(scrPosx, scrPosY);
        itemImage = converter.GetWebImage(paneId, itemSize, pos);

        var guid = AlfaGuid.New();
        if (itemImage != null)
        {
            var imageName = this.SaveBitmap(poMatrix, itemImage, guid);
            itemImage.Dispose();
            imageName = _pathManager.GetTempFileVirtualPath(imageName);

            var imageResponseModel = new PresentationPageImageModel
            {
                IsRightToLeftCulture = toRtl,
                Id = pageId,
                X = posx,
                Y = scrPosY,
                Width = wPage, 
                Height = hPage,
                XScrollPos = scrPosx,
                Image = imageName
            };

            anEvent.ResponseParts.Add(imageResponseModel);
        }
        else
        {
            anEvent.ResponseParts.Add(EmptyResponseModel.Default);
        }
    }

    /// <summary>
    /// Writes the image as a PNG named after the guid in the temp folder and records the physical
    /// path in the object's TmpFiles. It returns only the file name, or "" for a null image. The
    /// local stream named ms hides the class member ms inside the using.
    /// </summary>
    private string SaveBitmap(AlfaPresentationObject poObject, Image aBmp, string aGuid)
    {
        string result = "";
        if (aBmp != null)
        {
            var imgName = aGuid + ".png";
            var imgPath = _pathManager.GetTempFilePhysicalPath(imgName);

            using (var ms = System.IO.File.Create(imgPath))
                aBmp.Save(ms, ImageFormat.Png);

            poObject.TmpFiles.Add(imgPath);

            result = imgName;
        }
        return result;
    }

    /// <summary>
    /// The about event builds the about dialog, show events build a message dialog, and close
    /// events get an empty part; any other type adds nothing.
    /// </summary>
    private void TryBuildMessageDialogModel(PresentationEvent responseEvent)
    {
        if(responseEvent.Type == PresentationEventType.AboutDialog_Show)
        {
            BuildAboutBriritorDialogModel(responseEvent);
        }
        else if (_dialogShowEvents.Contains(responseEvent.Type))
        {
            BuildMessageDialogModel(responseEvent);
        }
        else if (_dialogCloseEvents.Contains(responseEvent.Type))
        {
            responseEvent.ResponseParts.Add(EmptyResponseModel.Default);
        }
    }

    /// <summary>
    /// The EventMessages list takes precedence over the single EventMessage; with neither, nothing
    /// is appended.
    /// </summary>
    private void BuildMessageDialogModel(PresentationEvent responseEvent)
    {
        IEnumerable<EventMessage>? eventMessages;
        if (responseEvent.EventMessages is not null)
        {
            eventMessages = responseEvent.EventMessages.Cast<EventMessage>();
        }
        else if (responseEvent.EventMessage is not null)
        {
            eventMessages = Enumerable.Empty<EventMessage>().Append(responseEvent.EventMessage);
        }
        else
        {
            return;
        }

        var messageDialogModelFactory = BriritorServicesProvider.GetRequiredService<MessageDialogFactory>();
        // Only exception messages offer the show-in-new-tab option.
        bool hasShowInNewTab = responseEvent.Type == PresentationEventType.ExceptionMessage_Show;
        var responseModel = messageDialogModelFactory.Create(eventMessages, responseEvent.Type, null, hasShowInNewTab);
        responseEvent.ResponseParts.Add(responseModel);
    }

    /// <summary>
    /// A custom logo is served from the temp folder by file name alone, with its directory dropped.
    /// Otherwise the built-in logo is used, with a white variant for the dark theme.
    /// </summary>
    public string GetSysMenuLogo(AlfaGuiScheme gs)
    {
        if (!string.IsNullOrEmpty(gs.CustomLogoRelPath))
        {
            return _pathManager.GetTempFileVirtualPath(System.IO.Path.GetFileName(gs.CustomLogoRelPath));
        }
        else
        {
            string logo_path = "svg/briritor-a-obrelin-co-logo.svg";
            if (ModelSource.User.GetCurrentUITheme(ModelSource).Type == UIThemeType.Dark)
            {
                logo_path = "svg/briritor-a-obrelin-co-logo-white.svg";
            }
            return AlfaRunTimeEnv.GetSystemIconFullPath(logo_path);
        }
    }

    private void BuildAboutBriritorDialogModel(PresentationEvent responseEvent)
    {
        // The partner description is shown only for partner licenses; otherwise the text is empty.
        var LC = App.ModelSource.LicenseManager.CurrentLicense.IsPartner ? AlfaInfo.Partner.GetDescription() : "";
        var logo = GetSysMenuLogo(App.ModelSource.GuiScheme);
        var configInfo = "";
        // The configuration text, name then version, is included only when the config name is not
        // blank.
        if (!string.IsNullOrWhiteSpace(AlfaRunTimeEnv.ModelSource.EnvOptions.ConfigName))
        {
            configInfo = AlfaRunTimeEnv.ModelSource.EnvOptions.ConfigName + " " + AlfaRunTimeEnv.ModelSource.EnvOptions.ConfigVersion;
        }
        string productNameAndVer = "Briritor 11.9.2";
        string versionInfo = AlfaRunTimeEnv.ModelSource.EnvOptions.ProductInfo.GetProductFullVersionText(ModelSource, AlfaRunTimeEnv.ShowOSInfo(), true);
        var aboutInfo = new AboutDialogMessage(logo, configInfo, productNameAndVer, versionInfo, LC);

        var responseModel = BriritorServicesProvider.GetRequiredService<AboutBriritorDialogFactory>().Create(aboutInfo, responseEvent.Type, null);
        responseEvent.ResponseParts.Add(responseModel);
    }
}
