/*
 * Exposes the HTML attribute name that client markup uses to carry an item's id, as both a
 * constant and a read-only property.
 */
using System;

namespace TalleRia.Models.ClientContentModels
{
    public static class AlfaDataQualityFindingControlClientDefinitions
    {
        public const String DefaultItemIdAttributeName = "data-item-id";

        public static String ItemIdAttributeName
        {
            get { return DefaultItemIdAttributeName; }
        }
    }
}
