using System;
using Newtonsoft.Json;

namespace AlfaCore
{
    /// <summary>
    /// Error body returned by Microsoft Graph: { "error": { "code": "...", "message": "..." } }.
    /// </summary>
    public class TeamsRootError
    {
        public TeamsError error { get; set; }

        public class TeamsError
        {
            public string code { get; set; } = "";

            public string message { get; set; } = "";
        }

        /// <summary>
        /// Reads the Graph error from a text that holds its JSON body, possibly after other text
        /// (exception messages carry the response after a prefix). Returns null when the text holds
        /// no Graph error.
        /// </summary>
        public static TeamsRootError DeserializeError(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            int start = text.IndexOf('{');
            int end = text.LastIndexOf('}');
            if (start < 0 || end <= start)
            {
                return null;
            }

            try
            {
                TeamsRootError ret = JsonConvert.DeserializeObject<TeamsRootError>(text.Substring(start, end - start + 1));
                if (ret == null || ret.error == null)
                {
                    return null;
                }
                return ret;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Fills {0} of <paramref name="format"/> with the Graph error message, or with the
        /// exception message when there is no Graph error. The Graph code is added in brackets when
        /// present.
        /// </summary>
        public static string GetTeamsErrorMessage(TeamsRootError rootError, string format, Exception ex)
        {
            string detail = "";
            if (rootError != null && rootError.error != null && !string.IsNullOrEmpty(rootError.error.message))
            {
                detail = rootError.error.message;
                if (!string.IsNullOrEmpty(rootError.error.code))
                {
                    detail = detail + " (" + rootError.error.code + ")";
                }
            }
            else if (ex != null)
            {
                detail = ex.Message;
            }

            if (string.IsNullOrEmpty(format))
            {
                return detail;
            }
            return string.Format(format, detail);
        }
    }
}
