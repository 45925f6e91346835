/*
 * Describes one node in a tree of site items: its identifying strings, dates, size, node type and
 * child nodes. Url returns an assigned value if there is one. Otherwise Url joins Site with
 * FileRef after removing the site's server-relative path from the front of FileRef. FolderStruct
 * removes the same prefix and, for documents, also drops the trailing file name, giving a folder
 * path with no outer slashes. ToString prints Url, prefixed with "[PSEUDO] " when the pseudo flag
 * is set.
 */
using System;
using System.Collections.Generic;

namespace AlfaCore
{
	public partial class SpNodeInfo
	{
		private SpNodeType type;
		private String title = string.Empty;
		private String id = string.Empty;
		private String url = string.Empty;
		private String fileRef = string.Empty;
		private String list = string.Empty;
		private String folder = string.Empty;
		private List<SpNodeInfo> nodes = null;
		private String internalName = string.Empty;
		private String serverUrl = string.Empty;
		private String name = string.Empty;
		/// <summary>
		/// Both dates default to the local time at which the object was constructed.
		/// </summary>
		private DateTime changeDt = DateTime.Now;
		private DateTime creationDt = DateTime.Now;
		private int size;
		private String site = string.Empty;
		private bool bPseudo;

		public SpNodeInfo()
		{
			// Nodes starts as an empty list rather than null, though the setter accepts any value.
			nodes = new List<SpNodeInfo>();
		}

		public String Title
		{
			get
			{
				return title;
			}
			set
			{
				title = value;
			}
		}

		public String ID
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		public String Url
		{
			get
			{
				// An assigned Url is returned as is; otherwise Url is built from Site and FileRef
				// on every read. Site must then be an absolute URI,
				// or the Uri constructor throws, and so does ToString.
				if (!string.IsNullOrEmpty(url))
				{
					return url;
				}
				String absUrl = site;
				Uri siteUri = new Uri(absUrl);

				String refPath = FileRef;
				String siteServerRelativePath = siteUri.AbsolutePath.TrimStart('/');

				int index = refPath.IndexOf(siteServerRelativePath);
				if (index == 0)
				{
					// sanity check - that the ref path start with the site path we expect.
					refPath = refPath.Substring(siteServerRelativePath.Length);
				}

				absUrl = absUrl.TrimEnd('/');
				refPath = refPath.TrimStart('/');
				refPath = string.Format("{0}/{1}", absUrl, refPath);

				return refPath;
			}
			set
			{
				url = value;
			}
		}

		public String ServerUrl
		{
			get
			{
				return serverUrl;
			}
			set
			{
			}
		}

		public override string ToString()
		{
			return string.Format("{0}{1}", bPseudo ? "[PSEUDO] " : "", Url);
		}

		public SpNodeType Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		public String FileRef
		{
			get
			{
				return fileRef;
			}
			set
			{
				fileRef = value;
			}
		}

		public String Folder
		{
			get
			{
				return folder;
			}
			set
			{
				folder = value;
			}
		}

		public String List
		{
			get
			{
				return list;
			}
			set
			{
				list = value;
			}
		}

		public List<SpNodeInfo> Nodes
		{
			get
			{
				return nodes;
			}
			set
			{
				nodes = value;
			}
		}

		public String InternalName
		{
			get
			{
				return internalName;
			}
			set
			{
				internalName = value;
			}
		}

		public String Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public DateTime ChangeDate
		{
			get
			{
				return changeDt;
			}
			set
			{
				changeDt = value;
			}
		}

		public DateTime CreationDate
		{
			get
			{
				return creationDt;
			}
			set
			{
				creationDt = value;
			}
		}

		public int Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
			}
		}

		public String Site
		{
			get
			{
				return site;
			}
			set
			{
				site = value;
			}
		}

		/// <summary>
		/// Build a folder structure path
		/// </summary>
		public String FolderStruct
		{
			get
			{
				String absUrl = site;
				// Site must be an absolute URI here as well, or the constructor throws.
				Uri siteUri = new Uri(absUrl);

				String refPath = FileRef;
				String siteServerRelativePath = siteUri.AbsolutePath.TrimStart('/');

				int index = refPath.IndexOf(siteServerRelativePath);
				if (index == 0)
				{
					// sanity check - that the ref path start with the site path we expect.
					refPath = refPath.Substring(siteServerRelativePath.Length);
				}

				// Example: "/Docs/Sub/f.txt" gives fileName "f.txt", found at 10, leaving
				// "/Docs/Sub/".
				if (Type == SpNodeType.Document)
				{
					index = refPath.LastIndexOf('/');
					String fileName = refPath.Substring(index + 1);
					index = refPath.LastIndexOf(fileName);
					if (index == -1)
					{
						throw new AlfaCoreException(string.Format(Tr.Translate("Malformed FileRef {0} on BaseUrl {1}."), FileRef, absUrl));
					}
					refPath = refPath.Substring(0, index);
				}

				// The result is then "Docs/Sub"; non-document nodes keep their whole remaining
				// path, trimmed the same way.
				return refPath.Trim('/');
			}
		}
	}
}
