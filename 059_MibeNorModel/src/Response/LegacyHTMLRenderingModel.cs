using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class LegacyHTMLRenderingModel : ResponseModelPart
    {
        #region Imported HTML

        /// <summary>
        /// This is the place where to check which scripts are still in use (maybe more than one element appended).
        /// </summary>
        public List<LegacyHTMLBlockModel> HtmlBlocks { get; set; } = new List<LegacyHTMLBlockModel>();
        /// <summary>
        /// Get-only, so the constructor is the only place it is set.
        /// </summary>
        public string RelativeUrlMarker { get; }

        #endregion
        #region Metasource Scripts

        /// <summary>
        /// This is the place where to "run" json scripts: new instances (possibly leave them open), calls. 
        /// </summary>
        public List<LegacyScriptModel> Scripts = new List<LegacyScriptModel>();

        #endregion
        /// <summary>
        /// HtmlBlocks and Scripts start as empty lists, so callers can append without null checks.
        /// </summary>
        public LegacyHTMLRenderingModel(string relativeUrlMarker)
        {
            RelativeUrlMarker = relativeUrlMarker;
        }
    }
}
