/*
 * Kinds of client script: data island, global, onload, pageshow and pagehide.
 */
namespace TelbeVo {
		public enum ScriptType{XmlDataIsland, Global, Onload, PageShow, PageHide}
}
