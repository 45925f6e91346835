using System;

namespace AlfaCore
{
    public partial class GPstylesContainer
    {
        /// <summary>
        /// The style of the given name (case-insensitive). A name that has no style yet gets a new,
        /// empty style of that name, so that the renderer can always apply the result.
        /// </summary>
        public GPStyle GetStyleByName(string aName)
        {
            for (int i = 0; i < styles.Count; i++)
            {
                if (string.Equals(styles[i].Name, aName, StringComparison.OrdinalIgnoreCase))
                    return styles[i];
            }
            return new GPStyle(this, aName, aName);
        }

        /// <summary>
        /// The style sheet of the project: each style's CSS (GPStyle.GetCssString), in order.
        /// </summary>
        public string GetCssString(bool bRtl)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < styles.Count; i++)
                sb.Append(styles[i].GetCssString(bRtl));
            return sb.ToString();
        }
    }
}
