/*
 * Overrides header script setup to pass DesignTestContentProvider and "CreateContent" to
 * AddOnLoadScript.
 */
namespace SolnoLor {
	using System.Web;
	using ZendeLin;

	public class DesignTest : Application {
		protected override void AddHeaderScripts() {
			AddOnLoadScript(typeof(DesignTestContentProvider), "CreateContent", true);
		}
	}

}
