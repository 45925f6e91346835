/*
 * Dispatches a validation result to the converter matching its runtime type and adds the converted
 * data to the caller's response model. Property-grid, picture-upload and plain results go in as
 * control data. Dataset saving results go in as control data, or as a "control-update-push" script
 * when out of band. Uploaded-file results are passed the response model and add to it themselves.
 * The base ValidationResultModel case comes last so that each derived type reaches its own
 * converter first.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.PresentationResponseConverters.PresentationObjectsModelsConverters;
using TalleRia.PresentationResponseConverters.SimpleControlConverters;
using TalleRia.Support;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.Dataset;
using MibeNor.Model.Response.AlfaControlModels.PropertyGrid;
using System;
using System.Threading.Tasks;

namespace TalleRia.PresentationResponseConverters;

public class ValidationResultDerivedModelsConverter
{
    /// <summary>
    /// One converter per result kind, all injected; the class keeps no other state between calls.
    /// </summary>
    private readonly AlfaPropertyGridValidationResponseConverter _gridValidationResultConverter;
    private readonly ValidationResponseConverter _validationResponseConverter;
    private readonly HierarchyDataSetModelConverter _datasetConverter;
    private readonly PicturePickerConverter _picturePickerConverter;
    private readonly UploadedFilesValidationResultConverter _uploadedFilesValidationResultConverter;

    public ValidationResultDerivedModelsConverter(AlfaPropertyGridValidationResponseConverter gridValidationResultConverter,
        ValidationResponseConverter validationResponseConverter,
        HierarchyDataSetModelConverter datasetConverter,
        PicturePickerConverter picturePickerConverter,
        UploadedFilesValidationResultConverter uploadedFilesValidationResultConverter
        )
    {
        _gridValidationResultConverter = gridValidationResultConverter;
        _validationResponseConverter = validationResponseConverter;
        _datasetConverter = datasetConverter;
        _picturePickerConverter = picturePickerConverter;
        _uploadedFilesValidationResultConverter = uploadedFilesValidationResultConverter;
    }

    /// <summary>
    /// Returns nothing; it mutates respClientModel in place, adding to whatever earlier calls
    /// placed there.
    /// </summary>
    public async Task Convert(ValidationResultModel aModel, AlfaResponseClientModel respClientModel)
    {
        switch (aModel)
        {
            case PropertyGridValidationResultModel pgValidationResult:
                {
                    var pgClientModel = _gridValidationResultConverter.Convert(pgValidationResult);
                    respClientModel.AddControlData(pgClientModel);
                    break;
                }
            case DatasetDataSavingResultModel dsResultModel:
                {
                    var dsClientModel = await _datasetConverter.ConvertDataSavingResult(dsResultModel);
                    // Either way the dataset's converted model is the same. Only its place in the
                    // response differs: a script block here versus control data below.
                    if (dsResultModel.IsOutOfBand)
                    {
                        var actionData = new AlfaScriptBlockClientModel
                        {
                            content = dsClientModel,
                            scriptType = "control-update-push"
                        };
                        respClientModel.AddScript(actionData);
                    }
                    else
                    {
                        respClientModel.AddControlData(dsClientModel);
                    }
                    break;
                }
            case PictureUploadResultModel pcResultModel:
                {
                    var dsClientModel = _picturePickerConverter.ConvertUploadResult(pcResultModel);
                    respClientModel.AddControlData(dsClientModel);
                    break;
                }
            case UploadedFilesValidationResult prUploadedFilesValidation:
            {
                // The response model itself is handed over, so that converter decides what gets
                // added.
                await _uploadedFilesValidationResultConverter.Convert(prUploadedFilesValidation, respClientModel);
                break;
            }
            // Also catches any other ValidationResultModel subtype, which then gets only the plain
            // id, validity and message conversion.
            case ValidationResultModel vrModel:
            {
                var valClientModel = _validationResponseConverter.Convert(vrModel);
                respClientModel.AddControlData(valClientModel);
                break;
            }
            // Reached only for a null model, because every non-null argument matches the
            // ValidationResultModel case. The message then ends after "Unknown client model: "
            // since the null-conditional chain yields null.
            default:
                throw new InvalidOperationException("Unknown client model: " + aModel?.GetType()?.FullName);
        }
    }
}
