/*
 * Maps icon presentation models to client icon models. It translates the source-type enum into the
 * client's string name through a fixed table and delegates the source value to
 * IconSourceConverter. A plain icon with a blank source yields null. An extended icon always
 * yields a model, which also carries its Classes as IconClass.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TalleRia.Models;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.Support;
using MibeNor.Model.Response;
namespace TalleRia.PresentationResponseConverters
{
    public class AlfaIconElementModelConverter
    {
        private readonly IconSourceConverter _sourceConverter;
        /// <summary>
        /// Only three source types are mapped, and Base64Icon is sent to the client as "Embedded".
        /// Any type missing from this table makes the indexer throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<IconModel.IconSourceTypes, string> _mapIconSourceTypeToClientSourceType =
            new Dictionary<IconModel.IconSourceTypes, string>
            {
                { IconModel.IconSourceTypes.StockFontIcon, "StockFontIcon" },
                { IconModel.IconSourceTypes.IconRelativePath, "IconRelativePath" },
                { IconModel.IconSourceTypes.Base64Icon, "Embedded" }
            };

        public AlfaIconElementModelConverter(IconSourceConverter sourceConverter)
        {
            _sourceConverter = sourceConverter;
        }

        public AlfaIconElementClientModel? Convert(IconModel sourceModel)
        {
            // A null, empty or whitespace-only source returns null before the table lookup or the
            // source conversion runs.
            if (string.IsNullOrWhiteSpace(sourceModel.IconSource))
            {
                return null;
            }

            var clientModel = new AlfaIconElementClientModel
            {
                IconSourceType = _mapIconSourceTypeToClientSourceType[sourceModel.IconSourceType],
                IconSource = _sourceConverter.Convert(sourceModel)
            };

            return clientModel;
        }

        /// <summary>
        /// Unlike the overload above, this one has no blank-source check, and it dereferences Icon
        /// directly.
        /// </summary>
        public AlfaIconElementClientModel? Convert(ExtendedIconModel sourceModel)
        {
            var clientModel = new AlfaIconElementClientModel
            {
                IconSourceType = _mapIconSourceTypeToClientSourceType[sourceModel.Icon.IconSourceType],
                IconSource = _sourceConverter.Convert(sourceModel.Icon),
                IconClass = sourceModel.Classes
            };

            return clientModel;
        }
    }
}
