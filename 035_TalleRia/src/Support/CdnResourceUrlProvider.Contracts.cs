/*
 * Declares a CDN URL provider with a settable resource kind that also supplies icon URLs.
 */
using System;

namespace TalleRia.Support {
	public enum AlfaResourceType {
		Icon,
		File
	}

	public interface ICdnResourceUrlProvider : IIconSourceUrlProvider {
		AlfaResourceType Type { get; set; }
		string CdnDomain { get; }
		string GetResourceUrl(string partialPath);
	}
}
