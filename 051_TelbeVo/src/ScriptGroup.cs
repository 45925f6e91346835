/*
 * Tells apart two groups of scripts, labelled First and Second.
 */
namespace TelbeVo {
		public enum ScriptGroup { First, Second }
}
