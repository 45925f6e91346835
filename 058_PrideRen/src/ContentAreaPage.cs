/*
 * A page of a content area: its caption and id come from a top-level menu item, and Items holds
 * the entries shown on it.
 */
using System.Collections.Generic;
namespace PrideRen
{
    public class ContentAreaPage : ContentAreaEntityBase
    {
        public string Caption { get; set; } = string.Empty;
        public string Id { get; set; } = string.Empty;

        public List<ContentAreaPageItemBase> Items { get; } = new();

        public ContentAreaPage(AlfaPresentationManager aPm) : base(aPm)
        {
        }
    }
}
