using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels
{
    // Das gibt der LegacyControlInterpreter im AS_LD_GetClientSide-PS zurück
    public class LegacyHTMLRenderingClientModel
    {
        /// <summary>
        /// HtmlBlocks and Scripts both start empty, so neither is null when serialized.
        /// </summary>
        public List<AlfaHtmlBlockClientModel> HtmlBlocks { get; set; } = new List<AlfaHtmlBlockClientModel>();
        // Das wird normalerweise als par_Script definiert
        public List<LegacyScriptClientModel> Scripts = new List<LegacyScriptClientModel>();
    }

    // Das kommt in Legacy HTML-Methoden raus, die Scripts definieren
    // entweder ein Aufruf einer Methode (Bsp: Call("Node","Expand"))
    // oder ein Konstruktor des Skriptobjekts (Bsp: Call("""),Call("Constructor",["","ALFACOMMAND"])

    public class LegacyScriptClientModel
    {
        // Name des Objekts/Javascriptvariable (Bsp: Webtree/Node)
        public string VarName { get; set; } = string.Empty;
        // Aufgerufene Methode oder Konstruktor des Skriptobjekts (Bsp: Expand)
        public string MethodName { get; set; } = string.Empty;
        // Parameter der Methode/des Konstruktors als name/value-Paaren (Bsp: "URL:"",Dimension:"FolderTree"")
        public Dictionary<string, object> Params { get; set; } = new Dictionary<string, object>();
        // true = Konstruktor des Skriptobjekts aufgerufen, false = Methode eines Skriptobjekts aufgerufen
        public bool IsConstructor { get; set; } = false;
    }
}
