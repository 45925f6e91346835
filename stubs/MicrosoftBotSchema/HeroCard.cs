// Stand-in for Microsoft.Bot.Schema's HeroCard (the package is not usable: it needs AdaptiveCards,
// which NuGet does not serve): only the members this product calls.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Microsoft.Bot.Schema
{
    /// <summary>
    /// A card with a large image, title, text and buttons.
    /// </summary>
    public class HeroCard
    {
        public const string ContentType = "application/vnd.microsoft.card.hero";

        public HeroCard(string title = null, string subtitle = null, string text = null, IList<CardImage> images = null, IList<CardAction> buttons = null, CardAction tap = null)
        {
            Title = title;
            Subtitle = subtitle;
            Text = text;
            Images = images;
            Buttons = buttons;
            Tap = tap;
        }

        [JsonProperty(PropertyName = "title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "subtitle", NullValueHandling = NullValueHandling.Ignore)]
        public string Subtitle { get; set; }

        [JsonProperty(PropertyName = "text", NullValueHandling = NullValueHandling.Ignore)]
        public string Text { get; set; }

        [JsonProperty(PropertyName = "images", NullValueHandling = NullValueHandling.Ignore)]
        public IList<CardImage> Images { get; set; }

        [JsonProperty(PropertyName = "buttons", NullValueHandling = NullValueHandling.Ignore)]
        public IList<CardAction> Buttons { get; set; }

        [JsonProperty(PropertyName = "tap", NullValueHandling = NullValueHandling.Ignore)]
        public CardAction Tap { get; set; }

        /// <summary>
        /// Wraps the card in an attachment with the hero card content type.
        /// </summary>
        public Attachment ToAttachment()
        {
            return new Attachment
            {
                ContentType = ContentType,
                Content = this,
            };
        }
    }
}
