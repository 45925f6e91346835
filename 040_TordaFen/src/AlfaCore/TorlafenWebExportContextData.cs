/*
 * Carries the state of one web export: the object to export, the model source, a URL resolver, any
 * server exception, the expected response, and two culture values, plus a new validation token and
 * UTC creation time for each instance. The snapshot subclass adds login, URL and size, and
 * converts a request to bytes and back in a matching order.
 */
using System;
using System.Linq;

using QuanoLix;
using System.Drawing;
using MibeNor;
using System.Net.Http;
using System.Text;
using ObveVo;

namespace AlfaCore;

public class AlfaWebExportContextData : IInternalBrowserUrlResolverSource
{
    public class InternalExportExchangeData
    {
        public int ExpectedStatusCode { get; set; }

        public SelfContainedMarkup Content { get; set; }
    }

    /// <summary>
    /// The key is a fixed prefix plus a new AlfaGuid for each call.
    /// </summary>
    public static string CreateUniqueKey()
    {
        return $"AlfaWebExportContextData:{AlfaGuid.New()}";
    }

    public Object ObjectToExport { get; set; }

    public AlfaModelSource ModelSource { get; set; }

    public IInternalBrowserUrlResolver InternalBrowserUrlResolver { get; set; }

    public Exception ServerException { get; set; }

    public string RequestValidationToken { get; } = AlfaGuid.New();

    public DateTime CreationDateTimeUTC { get; } = DateTime.UtcNow;

    public InternalExportExchangeData ExportData { get; set; }

    public int DataCulture { get; set; }
    public int MMCulture { get; set; }

    /// <summary>
    /// Acts only when the exported object is itself a resolver source, removing that object's
    /// publication page source; a null resolver makes it a no-op. This instance's own resolver is
    /// not touched.
    /// </summary>
    public void CleanUp()
    {
        if (ObjectToExport is IInternalBrowserUrlResolverSource source)
        {
            source.InternalBrowserUrlResolver?.RemovePublicationPageSource();
        }
    }
}
public class AlfaSnapshotRequestContextData : AlfaWebExportContextData
{
    public AlfaLoginInfo LoginInfo { get; set; }
    public string SnapshotUrl { get; set; }
    public Size SnapshotSize { get; set; }

    /// <summary>
    /// The write order must match RestoreSerializedSnapshotRequest exactly. LoginInfo must be set,
    /// and only its username and visitor flag are written.
    /// </summary>
    public byte[] SerializeSnapshotRequest()
    {
        using (var buffer = new AlfaBuffer())
        {
            buffer.Put(SnapshotUrl);
            buffer.Put(DataCulture);
            buffer.Put(MMCulture);
            buffer.Put(SnapshotSize.Width);
            buffer.Put(SnapshotSize.Height);
            buffer.Put(LoginInfo.Username);
            buffer.Put(LoginInfo.IsVisitor);

            return buffer.ToArray();
        }
    }

    public static AlfaSnapshotRequestContextData RestoreSerializedSnapshotRequest(byte[] aSerializedState)
    {
        using (var buffer = new AlfaBuffer(aSerializedState))
        {
            var result = new AlfaSnapshotRequestContextData
            {
                SnapshotUrl = buffer.GetString(),
                DataCulture = buffer.GetInt(),
                MMCulture = buffer.GetInt(),
                SnapshotSize = new Size(buffer.GetInt(), buffer.GetInt()),
            };
            // These login flags are fixed here rather than serialized: no password check, profiles
            // checked, no login-detail or licence-table updates, and the session runs as a
            // sub-session. Base fields such as ObjectToExport stay unset.
            var loginInfo = new AlfaLoginInfo();
            loginInfo.IsCheckPassword = false;
            loginInfo.CheckProfiles = true;
            loginInfo.UpdateUserLoginDetail = false;
            loginInfo.UpdateLicenceTables = false;
            loginInfo.IsSubSession = true;
            result.LoginInfo = loginInfo;
            loginInfo.Username = buffer.GetString();
            loginInfo.IsVisitor = buffer.GetBoolean();

            return result;
        }
    }
}
