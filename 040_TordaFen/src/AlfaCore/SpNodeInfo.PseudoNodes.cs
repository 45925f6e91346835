using System;

namespace AlfaCore
{
	public partial class SpNodeInfo
	{
		/// <summary>
		/// Builds a pseudo node (not read from the server) from an explorer path
		/// "SP:\{Site}\{FileRef with '\'}" as AlfaSharePointManager writes it. Inferred from that
		/// path format and from FindItemByPath: bFile gives a Document, otherwise a folder-like node.
		/// </summary>
		public static SpNodeInfo PseudoNodeFromPath(string aPath, bool bFile)
		{
			string[] elms = SplitPseudoPath(aPath);
			return BuildPseudoNode(elms, elms.Length, bFile);
		}

		/// <summary>
		/// Pseudo node of the parent of the item the path names (the path without its last
		/// element): the site, the list (first element under the site) or a folder. Inferred from
		/// the callers, which look up or upload items under that parent.
		/// </summary>
		public static SpNodeInfo PseudoNodeParentFromPath(string aPath)
		{
			string[] elms = SplitPseudoPath(aPath);
			return BuildPseudoNode(elms, Math.Max(2, elms.Length - 1), false);
		}

		private static string[] SplitPseudoPath(string aPath)
		{
			string[] elms = (aPath ?? string.Empty).Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
			if (elms.Length < 2)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Malformed SharePoint path {0}."), aPath));
			}
			return elms;
		}

		// elms[0] is the "SP:" prefix, elms[1] the site, elms[2..count-1] the FileRef parts.
		private static SpNodeInfo BuildPseudoNode(string[] elms, int count, bool bFile)
		{
			SpNodeInfo node = new SpNodeInfo();
			node.bPseudo = true;
			node.Site = elms[1];
			string[] refParts = new string[count - 2];
			Array.Copy(elms, 2, refParts, 0, refParts.Length);
			node.FileRef = string.Join("/", refParts);

			Uri siteUri;
			string sitePath = Uri.TryCreate(node.Site, UriKind.Absolute, out siteUri) ? siteUri.AbsolutePath.Trim('/') : string.Empty;
			string relRef = node.FileRef;
			if (sitePath.Length > 0 && relRef.StartsWith(sitePath))
			{
				relRef = relRef.Substring(sitePath.Length);
			}
			string[] relParts = relRef.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

			if (relParts.Length == 0)
			{
				node.Type = SpNodeType.Site;
				node.Name = node.Site;
			}
			else
			{
				node.Name = relParts[relParts.Length - 1];
				node.List = relParts[0];
				if (bFile)
					node.Type = SpNodeType.Document;
				else if (relParts.Length == 1)
					node.Type = SpNodeType.List;
				else
					node.Type = SpNodeType.Folder;
				if (relParts.Length > 1)
					node.Folder = string.Join("/", relParts, 0, relParts.Length - (bFile ? 1 : 0));
			}
			node.Title = node.Name;
			return node;
		}
	}
}
