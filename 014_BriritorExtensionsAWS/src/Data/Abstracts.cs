/*
 * Wraps an HTTP request and its response as interfaces; IHttpWebResponse is what the client
 * methods return.
 */
namespace Briritor.Extensions.AWS.Data
{
    public interface IHttpWebRequest
    {
        string Method { get; set; }
        string Accept { get; set; }
        string Host { get; set; }
        string ContentType { get; set; }
        long ContentLength { get; set; }
        int Timeout { get; set; }
        bool AllowAutoRedirect { get; set; }
        System.Net.WebHeaderCollection Headers { get; }
        System.IO.Stream GetRequestStream { get; }
        IHttpWebResponse GetResponse { get; }
        System.Net.IWebProxy Proxy { get; set; }
    }

    /// <summary>
    /// Disposable, so each response must be disposed or closed once its stream is read.
    /// </summary>
    public interface IHttpWebResponse : System.IDisposable
    {
        System.IO.Stream GetResponseStream { get; }
        void Close();
    }
}
