namespace ObveVo;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

/// <summary>
/// Rendering contract: every member that reaches a URL or resolves download links takes a
/// validation token, and callers must pass the token tied to the origin of the reference.
/// </summary>
public interface IObveVo
{
	/// <summary>
	/// Estimates is aSuggestedSize - renderSize is reasonable or not
	/// using scaling coefficients. It can return different size than aSuggestedSize parameter.
	/// If we retrieved different size we need to recalc other width and height properties
	/// in the aSuggestedSize parameter. 
	/// </summary>
	/// <returns>Estimated renderSize</returns>
	Size EnsureReasonableSnapshotSize(Size aSuggestedSize);

    /// <summary>
    /// Calls the specified URL and returns status code of the HTML response. 
    /// </summary>
    /// <param name="anUrl">URL to be called</param>
    /// <param name="aValidationToken">Token used to validate the origin of the reference (SSRF issue)</param>
    /// <param name="anValidStatusCodes">Possible status codes to be returned</param>
    /// <returns>Returns one of given valid status code</returns>
    int ReceiveStatusCodeForUrl(string anUrl, string aValidationToken, params int[] anValidStatusCodes);

	/// <summary>
	/// Gets all aggregated snapshot images for the page 
	/// </summary>
    /// <param name="aValidationToken">Token used to validate the origin of the reference (SSRF issue)</param>
    /// <returns>
    /// Returns returns a specific size image as sequence 
    /// of Tuple</returns>
    List<Tuple<Rectangle, int, Image>> GetPageAsImageList(
        string anUrl,
		System.Func<Size, IEnumerable<Tuple<Rectangle, int>>> aSplitterFunc,
		IInternalBrowserUrlResolverSource aResolverSource,
        string aValidationToken
		);

    /// <summary>
    /// Gets the rendered HTML as image.
    /// </summary>
    /// <param name="html">HTML string to be rendered.</param>
    /// <param name="aPredefinedSize">Generates overriding render size of HTML output.</param>
    /// <param name="anAdjustableContainerIds">If specified the <paramref name="aPredefinedSize"/> is ignored. The width and height of the element defined by id is used instead.</param>
    System.Drawing.Image GetHtmlAsImage(string html, System.Func<Size> aPredefinedSize, ICollection<string> anAdjustableContainerIds, IInternalBrowserUrlResolverSource aResolverSource, string aValidationToken);

    /// <summary>
    /// The same as <see cref="GetPageAsImageList"/> but asynchronous
    /// </summary>
    /// <param name="aValidationToken">Token used to validate the origin of the reference (SSRF issue)</param>
    Task<List<Tuple<Rectangle, int, Image>>> GetPageAsImageListAsync(
        string anUrl,
        Func<Size, IEnumerable<Tuple<Rectangle, int>>> aSplitterFunc,
        IInternalBrowserUrlResolverSource aResolverSource,
        string aValidationToken);

    /// <summary>
    /// The same as <see cref="GetHtmlAsImage"/> but asynchronous
    /// </summary>
    /// <param name="aValidationToken">Token used to validate the origin of the reference (SSRF issue)</param>
    Task<Image> GetPageAsImageAsync(string anUrl, Func<Size> aPredefinedSize, ICollection<string> anAdjustableContainerIds, IInternalBrowserUrlResolverSource aResolverSource, string aValidationToken);

    /// <summary>
    /// Retrieves FusionChart markup as self-contained content with children markup and resources
    /// </summary>
    /// <param name="aValidationToken">Token used to validate the origin of the reference (SSRF issue)</param>
    /// <param name="aFusionChartsID">Root element ID we are intended to make self-contained</param>
    SelfContainedMarkup GetFusionChartsSvg(string anUrl, Func<Size> aPredefinedSize, IInternalBrowserUrlResolverSource aResolverSource, string aValidationToken, string aFusionChartsID, string aTempFolderPath);
}
