/*
 * Models an adaptive card control for the client: the card itself as raw JSON, a host
 * configuration that styles it, a navigation event name and interactivity settings. The host
 * configuration is a tree of small classes, and its size, weight and color sets are string-keyed
 * dictionary subclasses, each with an empty and a copying constructor.
 */
using TalleRia.Models.PresentationObjectsClientModels;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels.AdaptiveCard {
	public class AdaptiveCardControlClientModel : PresentationObjectClientModelBase {
		/// <summary>
		/// Overrides the base member with a constant, so every instance reports "adaptive-card"
		/// whatever its other fields hold.
		/// </summary>
		public override string ClientPresentationType { get { return "adaptive-card"; } }
		/// <summary>
		/// The card body stays an untyped JSON tree, so any card shape passes through without a
		/// typed model.
		/// </summary>
		public JObject Content { get; set; }
		public AdaptiveCardHostConfig HostConfig { get; set; }
		public string NavigateToItemServerEventName { get; set; }
		/// <summary>
		/// Nullable, so an unset value stays distinct from an explicit false.
		/// </summary>
		public bool? WholeControlIsInteractive { get; set; }
		public string[] InteractiveRegionsIDs { get; set; }
	}



	/// <summary>
	/// Maps size names to values; the second constructor copies every entry from any key/value
	/// sequence.
	/// </summary>
	public class FontSizesSetConfig : Dictionary<string, double> {
		public FontSizesSetConfig() { }
		public FontSizesSetConfig(IEnumerable<KeyValuePair<string, double>> src) : base(src) { }
	}
	public class FontTypeConfig {
		public string FontFamily { get; set; }
		public FontSizesSetConfig FontSizes { get; set; }
	}
	public class FontTypesConfig {
		public FontTypeConfig Default { get; set; }
		public FontTypeConfig Monospace { get; set; }
	}
	public class FontWeightsSetConfig : Dictionary<String, int> {
		public FontWeightsSetConfig() { }
		public FontWeightsSetConfig(IEnumerable<KeyValuePair<string, int>> src) : base(src) { }
	}
	public class ForegroundColorConfig {
		public string Default { get; set; }
		public string Subtle { get; set; }
	}
	public class ForegroundColorsSetConfig : Dictionary<string, ForegroundColorConfig> {
		public ForegroundColorsSetConfig() { }
		public ForegroundColorsSetConfig(IEnumerable<KeyValuePair<string, ForegroundColorConfig>> src) : base(src) { }
	}
	public class ContainerStyleConfig {
		public string BackgroundColor { get; set; }
		public ForegroundColorsSetConfig ForegroundColors { get; set; }
	}
	public class ContainerStylesSetConfig {
		public ContainerStyleConfig Default { get; set; }
		public ContainerStyleConfig Emphasis { get; set; }
	}
	/// <summary>
	/// Font family and sizes appear both here and per font type in FontTypes; nothing in this model
	/// chooses between them.
	/// </summary>
	public class AdaptiveCardHostConfig {
		public string FontFamily { get; set; }
		public FontTypesConfig FontTypes { get; set; }
		public string ImageBaseUrl { get; set; }
		public FontSizesSetConfig FontSizes { get; set; }
		public FontWeightsSetConfig FontWeights { get; set; }
		public ContainerStylesSetConfig ContainerStyles { get; set; }
	}

}
