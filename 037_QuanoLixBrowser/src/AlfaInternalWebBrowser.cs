// STAND-IN: the product wraps a headless browser engine (EO.WebBrowser / EO.WebEngine) that renders
// HTML pages to images. That engine is not part of this code base and is not rebuilt here, so this
// class keeps only what can be done without it: the start-up and shut-down bookkeeping, the size
// clamping of snapshots, the check of the request validation header, real HTTP requests to the
// application's pages (with the validation header) and a plain-text picture of HTML: its visible
// text drawn in lines on a white bitmap. No engine lays out or renders the HTML, runs its scripts or
// loads its images and style sheets; members that need a script engine (chart SVG) throw
// NotSupportedException.
using ObveVo;
using System.Drawing;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace QuanoLix.Browser;

/// <summary>
/// The internal web browser renders the application's own pages (publications, exports) on the
/// server. Requests it sends carry a validation token in <see cref="ValidationHeaderName"/>, and the
/// pages it requests check that token, so only the browser can reach them (SSRF protection).
/// </summary>
public class AlfaInternalWebBrowser : IObveVo
{
    /// <summary>
    /// Name of the request header that carries the validation token of the render request.
    /// </summary>
    public const string ValidationHeaderName = "X-Alfa-Request-Validation-Token";

    /// <summary>
    /// Largest width or height of a snapshot, in pixels.
    /// </summary>
    public const int MaxSnapshotDimension = 16000;

    /// <summary>
    /// Largest number of pixels of a snapshot (about 200 MB at 32 bits per pixel).
    /// </summary>
    public const long MaxSnapshotPixels = 50000000L;

    /// <summary>
    /// Size used when a snapshot size is missing or not positive.
    /// </summary>
    public static readonly Size DefaultSnapshotSize = new Size(1024, 768);

    private static readonly object _sync = new object();
    private static int _timeoutSeconds;

    /// <summary>
    /// Validates the installation: the runtime directory the browser works in must exist and the
    /// render timeout must be positive. Throws <see cref="AlfaInternalWebBrowserException"/> otherwise.
    /// </summary>
    /// <param name="aRuntimeDirectory">Physical path of the web application's runtime directory.</param>
    /// <param name="aTimeoutSeconds">Time a single render may take, in seconds.</param>
    public static void Initialize(string aRuntimeDirectory, int aTimeoutSeconds)
    {
        if (string.IsNullOrWhiteSpace(aRuntimeDirectory) || !Directory.Exists(aRuntimeDirectory))
        {
            throw new AlfaInternalWebBrowserException($"The runtime directory of the internal web browser does not exist: '{aRuntimeDirectory}'.");
        }
        if (aTimeoutSeconds <= 0)
        {
            throw new AlfaInternalWebBrowserException($"The publication timeout must be positive, not {aTimeoutSeconds} seconds.");
        }

        lock (_sync)
        {
            _timeoutSeconds = aTimeoutSeconds;
        }
    }

    /// <summary>
    /// Forgets the timeout given to <see cref="Initialize"/>; requests then use the default one.
    /// Calling it when not initialized does nothing.
    /// </summary>
    public static void Shutdown()
    {
        lock (_sync)
        {
            _timeoutSeconds = 0;
        }
    }

    /// <summary>
    /// Lets a request through only when its <see cref="ValidationHeaderName"/> header holds the
    /// expected token. Throws <see cref="UnauthorizedAccessException"/> when the header is missing,
    /// the token is empty or they differ.
    /// </summary>
    /// <param name="aHeaders">Headers of the incoming request.</param>
    /// <param name="aValidationToken">Token of the render request the page belongs to.</param>
    public static void CheckAccessValidationHeader(NameValueCollection aHeaders, string aValidationToken)
    {
        string received = aHeaders?[ValidationHeaderName];
        if (string.IsNullOrEmpty(aValidationToken) || string.IsNullOrEmpty(received)
            || !FixedTimeEquals(received, aValidationToken))
        {
            throw new UnauthorizedAccessException("The request does not carry a valid internal browser validation header.");
        }
    }

    /// <summary>
    /// Returns a snapshot size the renderer can handle: a missing or non-positive width or height
    /// takes the default, and a size larger than <see cref="MaxSnapshotDimension"/> on a side or
    /// <see cref="MaxSnapshotPixels"/> in all is scaled down, keeping the aspect ratio.
    /// </summary>
    /// <param name="aSuggestedSize">Size asked for.</param>
    /// <returns>The size to render; callers recalculate their layout when it differs.</returns>
    public Size EnsureReasonableSnapshotSize(Size aSuggestedSize)
    {
        int width = aSuggestedSize.Width > 0 ? aSuggestedSize.Width : DefaultSnapshotSize.Width;
        int height = aSuggestedSize.Height > 0 ? aSuggestedSize.Height : DefaultSnapshotSize.Height;

        double scale = Math.Min(1.0, Math.Min((double)MaxSnapshotDimension / width, (double)MaxSnapshotDimension / height));
        double pixels = (double)width * height * scale * scale;
        if (pixels > MaxSnapshotPixels)
        {
            scale *= Math.Sqrt(MaxSnapshotPixels / pixels);
        }
        if (scale >= 1.0)
        {
            return new Size(width, height);
        }

        return new Size(Math.Max(1, (int)Math.Floor(width * scale)), Math.Max(1, (int)Math.Floor(height * scale)));
    }

    /// <summary>
    /// Entry point the host finds by reflection when it loads this assembly into its own
    /// assembly load context (QuanoLix.ALC.ExecuteViaAssemblyLoadContext).
    /// </summary>
    /// <returns>A new browser, as the rendering contract.</returns>
    public static IObveVo GetInterface()
    {
        return new AlfaInternalWebBrowser();
    }

    /// <summary>
    /// Sends a GET request to <paramref name="anUrl"/> with <paramref name="aValidationToken"/> in the
    /// <see cref="ValidationHeaderName"/> header and returns the response's status code when it is one
    /// of <paramref name="anValidStatusCodes"/>. Redirects are not followed (the token is not passed on
    /// to another address), so a redirect status is returned or rejected like any other.
    /// Throws <see cref="AlfaInternalWebBrowserException"/> when the request fails or the status code
    /// is not a valid one.
    /// </summary>
    /// <param name="anUrl">Absolute http or https URL to be called.</param>
    /// <param name="aValidationToken">Token used to validate the origin of the reference (SSRF issue).</param>
    /// <param name="anValidStatusCodes">Status codes the caller accepts; at least one.</param>
    /// <returns>The status code of the response, one of <paramref name="anValidStatusCodes"/>.</returns>
    public int ReceiveStatusCodeForUrl(string anUrl, string aValidationToken, params int[] anValidStatusCodes)
    {
        if (anValidStatusCodes == null || anValidStatusCodes.Length == 0)
        {
            throw new ArgumentException("At least one valid status code must be given.", nameof(anValidStatusCodes));
        }

        int statusCode = RunSynchronously(() => SendGetAsync(anUrl, aValidationToken, response => Task.FromResult((int)response.StatusCode)));
        if (!anValidStatusCodes.Contains(statusCode))
        {
            throw new AlfaInternalWebBrowserException($"The URL '{anUrl}' answered with status code {statusCode}, which is not one of the valid status codes ({string.Join(", ", anValidStatusCodes)}).");
        }
        return statusCode;
    }

    /// <summary>
    /// Returns a picture of <paramref name="html"/> WITHOUT rendering it: no engine lays out the HTML,
    /// runs its scripts or loads its images and style sheets. The picture is a white bitmap of the
    /// size <paramref name="aPredefinedSize"/> gives (clamped by <see cref="EnsureReasonableSnapshotSize"/>)
    /// with the HTML's visible text (tags removed by a simple regular expression, script and style
    /// blocks dropped, entities decoded) drawn in plain lines, wrapped at the right edge and cut off at
    /// the bottom.
    /// </summary>
    /// <param name="html">HTML string to be drawn as text.</param>
    /// <param name="aPredefinedSize">Size of the picture; when null, <see cref="DefaultSnapshotSize"/>.</param>
    /// <param name="anAdjustableContainerIds">Ignored: without a layout engine the size of an element
    /// cannot be measured, so the predefined size is always used.</param>
    /// <param name="aResolverSource">Unused: nothing the HTML references is loaded.</param>
    /// <param name="aValidationToken">Unused: no request is sent.</param>
    /// <returns>A <see cref="Bitmap"/> the caller disposes.</returns>
    public Image GetHtmlAsImage(string html, Func<Size> aPredefinedSize, ICollection<string> anAdjustableContainerIds, IInternalBrowserUrlResolverSource aResolverSource, string aValidationToken)
    {
        Size size = EnsureReasonableSnapshotSize(aPredefinedSize != null ? aPredefinedSize() : DefaultSnapshotSize);
        return DrawText(ExtractVisibleText(html), size);
    }

    /// <summary>
    /// Fetches the page at <paramref name="anUrl"/> (GET with the validation header) and returns the
    /// same plain-text picture of it as <see cref="GetHtmlAsImage"/>; no engine renders the page.
    /// Throws <see cref="AlfaInternalWebBrowserException"/> when the page cannot be fetched.
    /// </summary>
    /// <param name="anUrl">Absolute http or https URL of the page.</param>
    /// <param name="aPredefinedSize">Size of the picture; when null, <see cref="DefaultSnapshotSize"/>.</param>
    /// <param name="anAdjustableContainerIds">Ignored, as in <see cref="GetHtmlAsImage"/>.</param>
    /// <param name="aResolverSource">Unused: nothing the page references is loaded.</param>
    /// <param name="aValidationToken">Token used to validate the origin of the reference (SSRF issue).</param>
    public async Task<Image> GetPageAsImageAsync(string anUrl, Func<Size> aPredefinedSize, ICollection<string> anAdjustableContainerIds, IInternalBrowserUrlResolverSource aResolverSource, string aValidationToken)
    {
        string html = await FetchPageAsync(anUrl, aValidationToken).ConfigureAwait(false);
        return GetHtmlAsImage(html, aPredefinedSize, anAdjustableContainerIds, aResolverSource, aValidationToken);
    }

    /// <summary>
    /// Fetches the page at <paramref name="anUrl"/> (GET with the validation header), draws its
    /// visible text in plain lines on one white picture (no engine renders the page; the picture is
    /// <see cref="DefaultSnapshotSize"/> wide and as high as the text needs, at least the default
    /// height, clamped by <see cref="EnsureReasonableSnapshotSize"/>) and cuts it into the parts
    /// <paramref name="aSplitterFunc"/> returns for that size. A part reaching beyond the picture is
    /// white there.
    /// </summary>
    /// <param name="anUrl">Absolute http or https URL of the page.</param>
    /// <param name="aSplitterFunc">Gets the size of the whole picture and returns the parts, each a
    /// rectangle and a page number.</param>
    /// <param name="aResolverSource">Unused: nothing the page references is loaded.</param>
    /// <param name="aValidationToken">Token used to validate the origin of the reference (SSRF issue).</param>
    /// <returns>Each part's rectangle, page number and picture, in the splitter's order.</returns>
    public List<Tuple<Rectangle, int, Image>> GetPageAsImageList(string anUrl, Func<Size, IEnumerable<Tuple<Rectangle, int>>> aSplitterFunc, IInternalBrowserUrlResolverSource aResolverSource, string aValidationToken)
    {
        return RunSynchronously(() => GetPageAsImageListAsync(anUrl, aSplitterFunc, aResolverSource, aValidationToken));
    }

    /// <summary>
    /// The same as <see cref="GetPageAsImageList"/> but asynchronous.
    /// </summary>
    /// <param name="aValidationToken">Token used to validate the origin of the reference (SSRF issue).</param>
    public async Task<List<Tuple<Rectangle, int, Image>>> GetPageAsImageListAsync(string anUrl, Func<Size, IEnumerable<Tuple<Rectangle, int>>> aSplitterFunc, IInternalBrowserUrlResolverSource aResolverSource, string aValidationToken)
    {
        if (aSplitterFunc == null)
        {
            throw new ArgumentNullException(nameof(aSplitterFunc));
        }

        string text = ExtractVisibleText(await FetchPageAsync(anUrl, aValidationToken).ConfigureAwait(false));
        Size pageSize = EnsureReasonableSnapshotSize(new Size(DefaultSnapshotSize.Width, Math.Max(DefaultSnapshotSize.Height, MeasureTextHeight(text, DefaultSnapshotSize.Width))));

        var result = new List<Tuple<Rectangle, int, Image>>();
        using (Image page = DrawText(text, pageSize))
        {
            foreach (Tuple<Rectangle, int> part in aSplitterFunc(pageSize) ?? Enumerable.Empty<Tuple<Rectangle, int>>())
            {
                Rectangle rect = part.Item1;
                var partImage = new Bitmap(Math.Max(1, rect.Width), Math.Max(1, rect.Height));
                using (Graphics g = Graphics.FromImage(partImage))
                {
                    g.Clear(Color.White);
                    g.DrawImage(page, new Rectangle(0, 0, rect.Width, rect.Height), rect, GraphicsUnit.Pixel);
                }
                result.Add(Tuple.Create(rect, part.Item2, (Image)partImage));
            }
        }
        return result;
    }

    /// <summary>
    /// Not supported: the chart markup is produced by the page's JavaScript, and there is no script
    /// engine here to run it. Always throws <see cref="NotSupportedException"/>.
    /// </summary>
    public SelfContainedMarkup GetFusionChartsSvg(string anUrl, Func<Size> aPredefinedSize, IInternalBrowserUrlResolverSource aResolverSource, string aValidationToken, string aFusionChartsID, string aTempFolderPath)
    {
        throw new NotSupportedException("FusionCharts SVG cannot be produced: it is generated by the page's JavaScript, and this internal web browser has no script engine (the headless browser engine is not part of this build).");
    }

    private const int TextMargin = 8;
    private const float TextFontSizeInPoints = 10f;
    private static readonly TimeSpan DefaultRequestTimeout = TimeSpan.FromSeconds(100);

    private static readonly Regex _dropBlocksRegex = new Regex(@"<!--.*?-->|<(script|style|head|noscript|template)\b[^>]*>.*?</\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
    private static readonly Regex _lineBreakTagsRegex = new Regex(@"<\s*(br|/?p|/?div|/?tr|/?li|/?h[1-6]|/?table|/?ul|/?ol|/?pre|/?blockquote|hr)\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex _tagRegex = new Regex(@"<[^>]*>", RegexOptions.Compiled);
    private static readonly Regex _spacesRegex = new Regex(@"[ \t\f\v\u00A0]+", RegexOptions.Compiled);

    /// <summary>
    /// The visible text of the HTML, one non-empty line per block, found by regular expressions
    /// (no HTML parser).
    /// </summary>
    private static string ExtractVisibleText(string html)
    {
        if (string.IsNullOrEmpty(html))
        {
            return string.Empty;
        }

        string text = _dropBlocksRegex.Replace(html, " ");
        text = Regex.Replace(text, @"[\r\n]+", " ");
        text = _lineBreakTagsRegex.Replace(text, "\n");
        text = _tagRegex.Replace(text, " ");
        text = WebUtility.HtmlDecode(text);

        IEnumerable<string> lines = text.Split('\n')
            .Select(line => _spacesRegex.Replace(line, " ").Trim())
            .Where(line => line.Length > 0);
        return string.Join(Environment.NewLine, lines);
    }

    private static Font CreateTextFont()
    {
        return new Font(FontFamily.GenericSansSerif, TextFontSizeInPoints, FontStyle.Regular, GraphicsUnit.Point);
    }

    /// <summary>
    /// A white bitmap of <paramref name="aSize"/> with <paramref name="aText"/> drawn in black,
    /// wrapped at the right margin and cut off at the bottom.
    /// </summary>
    private static Bitmap DrawText(string aText, Size aSize)
    {
        var bitmap = new Bitmap(aSize.Width, aSize.Height);
        try
        {
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Font font = CreateTextFont())
            {
                g.Clear(Color.White);
                if (aText.Length > 0 && aSize.Width > 2 * TextMargin && aSize.Height > 2 * TextMargin)
                {
                    var area = new RectangleF(TextMargin, TextMargin, aSize.Width - 2 * TextMargin, aSize.Height - 2 * TextMargin);
                    g.DrawString(aText, font, Brushes.Black, area);
                }
            }
            return bitmap;
        }
        catch
        {
            bitmap.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Height in pixels that <paramref name="aText"/> takes when drawn by <see cref="DrawText"/> in a
    /// picture <paramref name="aWidth"/> pixels wide, margins included.
    /// </summary>
    private static int MeasureTextHeight(string aText, int aWidth)
    {
        if (aText.Length == 0)
        {
            return 2 * TextMargin;
        }

        using (var probe = new Bitmap(1, 1))
        using (Graphics g = Graphics.FromImage(probe))
        using (Font font = CreateTextFont())
        {
            SizeF measured = g.MeasureString(aText, font, Math.Max(1, aWidth - 2 * TextMargin));
            return (int)Math.Min(int.MaxValue - 2 * TextMargin, Math.Ceiling(measured.Height)) + 2 * TextMargin;
        }
    }

    /// <summary>
    /// Fetches the HTML of <paramref name="anUrl"/>; a status code other than 2xx is an error.
    /// </summary>
    private static Task<string> FetchPageAsync(string anUrl, string aValidationToken)
    {
        return SendGetAsync(anUrl, aValidationToken, async response =>
        {
            if (!response.IsSuccessStatusCode)
            {
                throw new AlfaInternalWebBrowserException($"The page '{anUrl}' could not be fetched: status code {(int)response.StatusCode} ({response.ReasonPhrase}).");
            }
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        });
    }

    /// <summary>
    /// Sends a GET request carrying the validation header, without following redirects, and hands
    /// the response to <paramref name="aReadResponse"/>. The timeout is the one given to
    /// <see cref="Initialize"/>, or 100 seconds when it was not called (as in an assembly load
    /// context of its own). Transport failures and timeouts become <see cref="AlfaInternalWebBrowserException"/>.
    /// </summary>
    private static async Task<T> SendGetAsync<T>(string anUrl, string aValidationToken, Func<HttpResponseMessage, Task<T>> aReadResponse)
    {
        if (!Uri.TryCreate(anUrl, UriKind.Absolute, out Uri uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            throw new ArgumentException($"'{anUrl}' is not an absolute http or https URL.", nameof(anUrl));
        }
        if (string.IsNullOrEmpty(aValidationToken))
        {
            throw new ArgumentException("A validation token is required for requests of the internal web browser.", nameof(aValidationToken));
        }

        int timeoutSeconds;
        lock (_sync)
        {
            timeoutSeconds = _timeoutSeconds;
        }
        TimeSpan timeout = timeoutSeconds > 0 ? TimeSpan.FromSeconds(timeoutSeconds) : DefaultRequestTimeout;

        using (var handler = new HttpClientHandler { AllowAutoRedirect = false })
        using (var client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan })
        using (var cancellation = new CancellationTokenSource(timeout))
        using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
        {
            request.Headers.TryAddWithoutValidation(ValidationHeaderName, aValidationToken);
            try
            {
                using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellation.Token).ConfigureAwait(false))
                {
                    return await aReadResponse(response).ConfigureAwait(false);
                }
            }
            catch (HttpRequestException ex)
            {
                throw new AlfaInternalWebBrowserException($"The request to '{anUrl}' failed: {ex.Message}", ex);
            }
            catch (OperationCanceledException ex) when (cancellation.IsCancellationRequested)
            {
                throw new AlfaInternalWebBrowserException($"The request to '{anUrl}' did not finish within {timeout.TotalSeconds} seconds.", ex);
            }
        }
    }

    /// <summary>
    /// Waits for an asynchronous operation from synchronous code; it runs on the thread pool so that a
    /// caller's synchronization context (ASP.NET on net48) cannot deadlock it. Exceptions come out
    /// unwrapped.
    /// </summary>
    private static T RunSynchronously<T>(Func<Task<T>> anOperation)
    {
        return Task.Run(anOperation).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Compares two strings in a time that does not depend on where they first differ.
    /// </summary>
    private static bool FixedTimeEquals(string a, string b)
    {
        byte[] x = Encoding.UTF8.GetBytes(a);
        byte[] y = Encoding.UTF8.GetBytes(b);
        int diff = x.Length ^ y.Length;
        for (int i = 0; i < Math.Min(x.Length, y.Length); i++)
        {
            diff |= x[i] ^ y[i];
        }
        return diff == 0;
    }
}
