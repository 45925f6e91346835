/*
 * Wraps the SharePoint Lists, Copy and SiteData web service proxies for one site, all built from
 * the site URL plus "_vti_bin/" and sharing one set of credentials, and maps their replies to
 * SpNodeInfo objects. Browsing goes through GetChildItemsXmlList, which builds a CAML query and
 * returns the z:row elements that ParseXmlNode turns into nodes. Delete, folder creation and
 * rename each send a Batch holding one Method through UpdateListItems, and ProcessXmlResult turns
 * a non-zero code in the reply into AlfaCoreException. Uploads use the Copy service and downloads
 * a WebClient. VerifyAccess is static and serialized on lockObject.
 */
using System;
using System.Net;
using System.Xml;
using System.IO;
using System.Security;
using System.Collections.Generic;

using QuanoLix;

namespace AlfaCore
{	
	public class AlfaSharePointProxy : IDisposable
	{		
		public AlfaSharePointProxy( string anUrl, ICredentials aCredentials ) : this( anUrl, aCredentials, "" ) { }
		
		private SP_Lists.Lists listProxy = null;
		private SP_Copy.Copy copyProxy = null;
		private SP_SiteData.SiteData siteDataProxy = null;	
		/// <summary>
		/// Holds the URL as passed in, before the trailing slash and "_vti_bin/" are added for the
		/// proxies; GetLists and GetListByName store it as the node's Site.
		/// </summary>
		private string serverUrl = string.Empty;
		private static readonly string listWsName = "Lists.asmx";
		private static readonly string copyWsName = "Copy.asmx";
		private static readonly string siteDataWsName = "SiteData.asmx";	
		private ICredentials netCredentials = null;	
		private static object lockObject = new object();
		
		public AlfaSharePointProxy( string anUrl, ICredentials aCredentials, string anWsBaseUrl ) {
			serverUrl = anUrl;
			netCredentials = aCredentials;
			// A site URL gets a trailing slash if it lacks one, then "_vti_bin/" and the service
			// file name, so the Lists proxy points at ".../_vti_bin/Lists.asmx".
			anUrl = AlfaDocMan.EnsureTrailingForwardslash( anUrl );
			anUrl += vtiName;

			listProxy = new SP_Lists.Lists();
			listProxy.Url = anUrl + listWsName;
			// Turning off default credentials makes the proxy send the supplied ICredentials
			// instead of the process identity.
			listProxy.UseDefaultCredentials = false;
			listProxy.Credentials = netCredentials;

			copyProxy = new SP_Copy.Copy(); 
			copyProxy.Url = anUrl + copyWsName;
			copyProxy.UseDefaultCredentials = false;
			copyProxy.Credentials = netCredentials;

			siteDataProxy = new SP_SiteData.SiteData(); 
			siteDataProxy.Url = anUrl + siteDataWsName;
			siteDataProxy.UseDefaultCredentials = false;
			siteDataProxy.Credentials = netCredentials;
		}							

		/// <summary>
		/// Returns one List node per entry from SiteData.GetListCollection, with the list Title
		/// used as both Name and FileRef; no children are fetched.
		/// </summary>
		public List<SpNodeInfo> GetLists() {
			List<SpNodeInfo> list = new List<SpNodeInfo>();

			SP_SiteData._sList[] lists = null;
			siteDataProxy.GetListCollection( out lists );

			for ( int index = 0; index < lists.Length; index++ ) {
				SP_SiteData._sList splist = lists[index];
				SpNodeInfo ali = new SpNodeInfo();
				ali.ServerUrl = serverUrl;
				ali.Site = serverUrl;
				ali.Name = splist.Title;
				ali.FileRef = splist.Title;
				ali.InternalName = splist.InternalName;
				ali.Type = SpNodeType.List;

				list.Add( ali );
			}			

			return list;
		}
		
		public List<SpNodeInfo> GetListStructure( SpNodeInfo aParent ) {			
			return GetChildItems( aParent, SpNodeType.UNKNOWN );	
		}		

		public List<SpNodeInfo> GetChildItems( SpNodeInfo aParent, SpNodeType anItemType ) {

			// Only Document, Folder and UNKNOWN are accepted; UNKNOWN asks for documents and
			// folders together.
			if ( anItemType != SpNodeType.Document && anItemType != SpNodeType.Folder && anItemType != SpNodeType.UNKNOWN )
				throw new AlfaCoreException( string.Format( Tr.Translate( "Items of type '{0}' cannot be queried by this method."), anItemType ) );
			// A site parent has no documents of its own, so this case returns an empty list
			// without a service call.
			if ( aParent.Type == SpNodeType.Site && anItemType == SpNodeType.Document )
				return new List<SpNodeInfo>();
			
			List<SpNodeInfo> list = new List<SpNodeInfo>();

			XmlNodeList xmlNodeList = GetChildItemsXmlList( aParent, "", anItemType);

			for ( int i = 0; i < xmlNodeList.Count; i++ ) {
				XmlNode node = xmlNodeList[i];
				// Children of a list node take the list's Name as their List, while deeper
				// children inherit the parent's List; that name is what later calls pass to the
				// Lists service.
				string sCombinedListName = aParent.List;
				if ( aParent.Type == SpNodeType.List )
					sCombinedListName = aParent.Name;
				
				SpNodeInfo ali = ParseXmlNode( node );
				ali.List = sCombinedListName;
				ali.Site = aParent.Site;
				list.Add( ali );
			}

			return list;
		}		
		
		/// <summary>
		/// Returns the first row matching the name and type, or null when the query finds none.
		/// </summary>
		public SpNodeInfo GetListItemByName( SpNodeInfo aParent, string aName, SpNodeType anItemType ) {
			XmlNodeList xmlNodeList = GetChildItemsXmlList( aParent, aName, anItemType);

			string sCombinedListName = aParent.List;
			if ( aParent.Type == SpNodeType.List )
				sCombinedListName = aParent.Name;

			SpNodeInfo item = null;
			if ( xmlNodeList.Count > 0 ) {
				XmlNode node = xmlNodeList[0];
				item = ParseXmlNode( node );
				item.List = sCombinedListName;
				item.Site = aParent.Site;
			}

			return item;
		}
		
		public XmlNodeList GetChildItemsXmlList( SpNodeInfo aParent, string aName, SpNodeType anItemType ) {

			XmlDocument doc = new XmlDocument();

			XmlNode queryOptions = doc.CreateNode( XmlNodeType.Element, "QueryOptions", "" );
			queryOptions.InnerXml = "<IncludeMandatoryColumns>TRUE</IncludeMandatoryColumns>";

			// For a list parent FolderStruct serves as the list name and no folder is set; for
			// other parents List names the list and FolderStruct gives the folder path.
			string sListName = aParent.List;
			string sSubFolderPath = string.Empty;

			if ( aParent.Type != SpNodeType.List )
				sSubFolderPath = aParent.FolderStruct;         
			else
				sListName = aParent.FolderStruct;

			// The Folder query option limits the query to that folder, and is added only for
			// folder parents with a non-empty path.
			if ( aParent.Type == SpNodeType.Folder && !string.IsNullOrEmpty( sSubFolderPath ) ) {
				queryOptions.InnerXml += string.Format( "<Folder>{0}</Folder>", SecurityElement.Escape( sSubFolderPath ) );
			}
			
			string sItemType = anItemType.ToString();
			XmlNode query = doc.CreateNode( XmlNodeType.Element, "Query", "");


			// Under a list the match is on FileLeafRef alone; under other parents the ContentType
			// must also equal the enum name of the item type, e.g. "Folder".
			if ( !string.IsNullOrEmpty( aName ) ) {
				string sEscapedName = SecurityElement.Escape( aName );
				if ( aParent.Type == SpNodeType.List ) {
					query.InnerXml = string.Format( "<Where>" + 
							"<Eq>" + 
								"<FieldRef Name='FileLeafRef'/>" + 
								"<Value Type='Text'>{0}</Value>" + 
							"</Eq>" + 
						"</Where>", sEscapedName );
				} else {		

					query.InnerXml = string.Format( "<Where>" + 
						"<And>" + 
							"<Eq>" + 
								"<FieldRef Name='FileLeafRef'/>" + 
								"<Value Type='Text'>{0}</Value>" + 
							"</Eq>", sEscapedName ) +
							string.Format (
							"<Eq>" + 
								"<FieldRef Name='ContentType'/>" + 
								"<Value Type='Lookup'>{0}</Value>" + 
							"</Eq></And></Where>", sItemType ); 
				}
			} else {
				// UNKNOWN without a name ORs the two content types, so both documents and folders
				// come back.
				if ( anItemType == SpNodeType.UNKNOWN ) {
					query.InnerXml = 
						"<Where>" + 
							"<Or>" + 
								"<Eq>" + 
									"<FieldRef Name='ContentType'/>" + 
									"<Value Type='Lookup'>Document</Value>" + 
								"</Eq>" + 
								"<Eq>" + 
									"<FieldRef Name='ContentType'/>" + 
									"<Value Type='Lookup'>Folder</Value>" + 
								"</Eq>" + 
							"</Or>" + 
						"</Where>";
				} else {
					query.InnerXml = 
						string.Format( "<Where>" + 
							"<Eq>" + 
								"<FieldRef Name='ContentType'/>" + 
								"<Value Type='Lookup'>{0}</Value>" + 
							"</Eq>" + 
						"</Where>", anItemType);
				}
			}
			
			XmlNode viewFields = doc.CreateNode( XmlNodeType.Element, "ViewFields", "");
			
			// Empty strings are passed for the view name, row limit and web ID.
			XmlNode xmlNode = listProxy.GetListItems( sListName, "", query, viewFields, "", queryOptions, "" );

			XmlDocument doc2 = new XmlDocument();
			XmlNode importedNode = doc2.ImportNode( xmlNode, true );
			doc2.AppendChild( importedNode );

			// Rows are matched by their qualified name, so the reply must use the "z" prefix for
			// them.
			XmlNodeList itemNodeList = doc2.GetElementsByTagName( "z:row" );
			return itemNodeList;
		}

		/// <summary>
		/// This method gets list metadata by its name
		/// </summary>
		/// <param name="aName"></param>
		/// <returns></returns>
		public SpNodeInfo GetListByName( string aName ) {
			// Any exception from SiteData.GetList is logged and yields null; the returned metadata
			// is not read, so the call only checks that the list exists, which CreateList relies
			// on.
			SpNodeInfo ali = null;
			try {
				//list parameters - fields collection and properties		
				SP_SiteData._sListMetadata listfieldsset;
				//get list columns
				SP_SiteData._sProperty[] list_Properties;
				siteDataProxy.GetList( aName, out listfieldsset, out list_Properties );

				ali = new SpNodeInfo();
				ali.Type = SpNodeType.List;
				ali.Site = serverUrl;
				ali.Name = aName;
				ali.FileRef = aName;
			} catch ( Exception e ) {
				LogHelper.WriteDebug( LogSubjects.Core, e.Message, e, false );
			}
			return ali;
		}

		/// <summary>
		/// Fetches the bytes at the node's Url with this proxy's credentials; any node with a Url
		/// works, not only lists.
		/// </summary>
		public byte[] DownloadDocument( SpNodeInfo aList ) {
			byte[] data;
			using ( WebClient webClient = new WebClient() ) {
				webClient.Credentials = netCredentials;
				data = webClient.DownloadData( aList.Url );
			}

			return data;
		}
		
		/// <summary>
		/// Uploads the given file as a document to the given folder
		/// </summary>
		/// <param name="aParent"></param>
		/// <param name="aSourceFilePath"></param>
		public void UploadDocument( SpNodeInfo aParent, string aSourceFilePath ) {
			// The document name defaults to the last segment of the source path.
			UploadDocument( aParent, aSourceFilePath, Path.GetFileName( aSourceFilePath ) );
		}

		/// <summary>
		/// Uploads a source file as a document to the given folder with a specified filename
		/// </summary>
		/// <param name="aParent"></param>
		/// <param name="aSourceFilePath"></param>
		/// <param name="aFileName"></param>
		public void UploadDocument( SpNodeInfo aParent, string aSourceFilePath, string aFileName ) {
			// The target is the parent's Url, a slash and the file name; the whole file is read
			// into memory and sent with no field values.
			string destUrl = string.Format("{0}/{1}", aParent.Url, aFileName) ;
			string[] destinationUrls = new string[] { destUrl };
			byte[] sourceData = File.ReadAllBytes( aSourceFilePath );
			SP_Copy.CopyResult cr = new SP_Copy.CopyResult();
			SP_Copy.CopyResult[] crResults = new SP_Copy.CopyResult[] { cr };
			SP_Copy.FieldInformation[] fi = new SP_Copy.FieldInformation[0];
			copyProxy.CopyIntoItems(" ", destinationUrls, fi, sourceData, out crResults);
			// Only the first result is checked, matching the single destination; any code other
			// than Success throws with the service's message.
			SP_Copy.CopyResult result = crResults[0];
			if (result.ErrorCode != SP_Copy.CopyErrorCode.Success) {
				throw new AlfaCoreException(result.ErrorMessage );
			}
		}

		public void DeleteItem( SpNodeInfo aNode ) {
			// FSObjType is 1 for folders and 0 otherwise; the ID field is sent only when the node
			// has one, while FileRef always comes from the node's Url.
			string xmlDeleteNode = "<Method ID=\"1\" Cmd=\"Delete\">";
			string fileType = "0";
			if (aNode.Type == SpNodeType.Folder)
				fileType = "1";
			if (!string.IsNullOrEmpty( aNode.ID ) )
				xmlDeleteNode += string.Format("<Field Name=\"ID\">{0}</Field>", SecurityElement.Escape( aNode.ID ));
			xmlDeleteNode += string.Format("<Field Name=\"FileRef\">{0}</Field>", SecurityElement.Escape( aNode.Url ));
			xmlDeleteNode += string.Format("<Field Name=\"FSObjType\">{0}</Field>", fileType);
			xmlDeleteNode += "</Method>";

			XmlDocument doc = new XmlDocument();

			XmlElement batchElement = doc.CreateElement( "Batch"  );
			batchElement.SetAttribute( "OnError", "Continue" );
			batchElement.SetAttribute( "ViewName", "" );
			batchElement.SetAttribute( "ListVersion", "1" );
			batchElement.InnerXml = xmlDeleteNode;
			
			// A list node is addressed by its own Name, any other node by the List it belongs to.
			string combinedSiteName = aNode.List;

			if ( aNode.Type == SpNodeType.List )
				combinedSiteName = aNode.Name;

			XmlNode result = listProxy.UpdateListItems( combinedSiteName, batchElement );

			ProcessXmlResult( result );
		}

		/// <summary>
		/// Reads the first ten characters of the reply text as a hex status; anything other than
		/// "0x00000000" throws with the rest of the text as the message. A reply shorter than ten
		/// characters makes Substring throw.
		/// </summary>
		private void ProcessXmlResult( XmlNode result ) {
			string sRetCode = result.InnerText.Substring( 0, 10 );
			if ( sRetCode != "0x00000000" ) {
				string sMsg = result.InnerText.Substring( 10 );
				throw new AlfaCoreException( sMsg );
			}
		}

		public void DeleteList( SpNodeInfo aListNode ) {
			listProxy.DeleteList( aListNode.Name );
		}

		/// <summary>
		/// Builds the new folder's path from the parent's FolderStruct after its first slash, e.g.
		/// "Docs/A/B" with "C" gives "/A/B", then "/A/B/C", then "A/B/C" after trimming; with no
		/// slash only the folder name is used. That path becomes both BaseName and Title.
		/// </summary>
		private void CreateFolder( string aFolderName, SpNodeInfo aParent ) {
			string xmlNewNode = "<Method ID=\"1\" Cmd=\"New\">";

			string sFolderName = aFolderName;
			int index = aParent.FolderStruct.IndexOf( "/" );
			if ( index != -1 ) {
				sFolderName = aParent.FolderStruct.Substring( index );
				sFolderName = AlfaDocMan.EnsureTrailingForwardslash( sFolderName );
				sFolderName += aFolderName;
				sFolderName = sFolderName.TrimStart( new char[] { '/' } ); ;
			}

			xmlNewNode += "<Field Name=\"ID\">New</Field>";
			xmlNewNode += "<Field Name=\"FSObjType\">1</Field>";
			xmlNewNode += string.Format("<Field Name=\"BaseName\">{0}</Field>", SecurityElement.Escape( sFolderName ));
			xmlNewNode += string.Format("<Field Name=\"Title\">{0}</Field>", SecurityElement.Escape( sFolderName ));
			xmlNewNode += "</Method>";

			XmlDocument doc = new XmlDocument();

			XmlElement batchElement = doc.CreateElement( "Batch"  );
			batchElement.SetAttribute( "OnError", "Continue" );
			batchElement.InnerXml = xmlNewNode;
			
			
			string combinedSiteName = aParent.List;

			if ( aParent.Type == SpNodeType.List )
				combinedSiteName = aParent.Name;

			XmlNode result = listProxy.UpdateListItems( combinedSiteName, batchElement );

			ProcessXmlResult( result );
		}

		/// <summary>
		/// Type is Folder when the FSObjType value is "1", Document otherwise; dates and size are
		/// read only for documents, and a size that does not parse becomes 0.
		/// </summary>
		private SpNodeInfo ParseXmlNode( XmlNode aNode ) {
			SpNodeInfo ali = new SpNodeInfo();

			ali.ID = aNode.Attributes["ows_ID"].Value;			
			string sType = GetSharpedNodeValue( aNode, "ows_FSObjType" );
			if ( sType == "1" )
				ali.Type = SpNodeType.Folder;            
			else
				ali.Type = SpNodeType.Document;
						
			ali.Name = GetSharpedNodeValue( aNode, "ows_FileLeafRef" );
			ali.Folder = GetSharpedNodeValue( aNode, "ows_FileDirRef");
			
			if ( ali.Type == SpNodeType.Document ) {
				ali.CreationDate = DateTime.Parse( aNode.Attributes["ows_Created"].Value );
				ali.ChangeDate = DateTime.Parse( aNode.Attributes["ows_Modified"].Value );
				string sSize = GetSharpedNodeValue( aNode, "ows_File_x0020_Size" );
				int sSizeInt = 0;
				int.TryParse( sSize, out sSizeInt );
				ali.Size = sSizeInt;
			}
			ali.FileRef = GetSharpedNodeValue( aNode, "ows_FileRef" );
 
			return ali;
		}

		/// <summary>
		/// Values come as "id;#value" and are split at the first '#', so "12;#Report.docx" gives
		/// "Report.docx". A missing attribute gives an empty string, while a value without '#'
		/// makes the index throw.
		/// </summary>
		private string GetSharpedNodeValue( XmlNode aNode, string aPropName ) {
			string sVal = string.Empty;
			XmlAttribute xmlAttr = aNode.Attributes[aPropName];
			if ( xmlAttr != null ) {
				sVal = xmlAttr.Value;
				sVal = sVal.Split( new char[] { '#' }, 2 )[1];
			}
			return sVal;
		}	

		/// <summary>
		/// The static lock serializes every check across all instances. For a site root it calls
		/// GetListCollection on the Lists service, otherwise it downloads the URL itself; any
		/// exception is logged and returns false.
		/// </summary>
		public static bool VerifyAccess( string aSpSite, ICredentials aCredentials, bool bSiteRoot ) {
			lock ( lockObject ) {
				bool bVerified = true;
				if ( bSiteRoot ) {
					string sTargetUrl = aSpSite;
					sTargetUrl = AlfaDocMan.EnsureTrailingForwardslash( sTargetUrl );
					sTargetUrl += vtiName;
					sTargetUrl += listWsName;
				
					using ( SP_Lists.Lists listsProxy = new SP_Lists.Lists() )	{
						listsProxy.UseDefaultCredentials = false;
						listsProxy.Credentials = aCredentials;
						listsProxy.Url = sTargetUrl;
						try {
							listsProxy.GetListCollection();
						} catch ( Exception e ) {
							LogHelper.WriteDebug( LogSubjects.Core, e.Message, e, false );
							bVerified = false;
						}
					}
				} else {
					using ( WebClient webClient = new WebClient() ) {
						webClient.Credentials = aCredentials;
						try {
							webClient.DownloadData( aSpSite );
						} catch ( Exception e ) {
							LogHelper.WriteDebug( LogSubjects.Core, e.Message, e, false );
							bVerified = false;
						}
					}
				}
				return bVerified;
			}
		}
		
		#region IDisposable Members
		
		/// <summary>
		/// Appended after the site URL, ahead of each service file name, both in the constructor
		/// and in VerifyAccess.
		/// </summary>
		private static readonly string vtiName = "_vti_bin/";
		
		public void Dispose()	{
			if ( listProxy != null ) listProxy.Dispose();
			if ( siteDataProxy != null ) siteDataProxy.Dispose();
			if ( copyProxy != null ) copyProxy.Dispose();
		}

		#endregion

		/// <summary>
		/// Throws if a folder with that name already exists, and after creating it queries again,
		/// so the result is null if the new folder is not found.
		/// </summary>
		public SpNodeInfo CreateFolder( SpNodeInfo aParent, string aFolderName ) {
			SpNodeInfo newFolderItem = GetListItemByName( aParent, aFolderName, SpNodeType.Folder );
			if ( newFolderItem != null )
				throw new AlfaCoreException( Tr.Translate("A folder with this name already exists in the target folder.") );

			SpNodeInfo retVal = null;

			CreateFolder( aFolderName, aParent );

			retVal = GetListItemByName( aParent, aFolderName, SpNodeType.Folder );
			return retVal;
		}

		public bool DoesItemExist( SpNodeInfo aParent, string aName, SpNodeType aNodeType ) {
			SpNodeInfo item = GetListItemByName( aParent, aName, aNodeType );
			return item != null;
		}

		/// <summary>
		/// Renames the item by setting BaseName for its ID; unlike DeleteItem it always uses the
		/// item's List as the list name.
		/// </summary>
		public void UpdateListItem( SpNodeInfo anItem, string aNewName ) {
			string xmlUpdateNode = "<Method ID=\"1\" Cmd=\"Update\">" +
				string.Format( "<Field Name=\"ID\">{0}</Field>", SecurityElement.Escape( anItem.ID ) ) +
				string.Format( "<Field Name=\"BaseName\">{0}</Field>", SecurityElement.Escape( aNewName ) ) +
				"</Method>";

			XmlDocument doc = new XmlDocument();

			XmlElement batchElement = doc.CreateElement( "Batch" );
			batchElement.SetAttribute( "OnError", "Continue" );
			batchElement.SetAttribute( "ViewName", "" );
			batchElement.SetAttribute( "ListVersion", "0" );
			batchElement.InnerXml = xmlUpdateNode;

			XmlNode result = listProxy.UpdateListItems( anItem.List, batchElement );
			ProcessXmlResult( result );
		}

		public void UpdateList( SpNodeInfo aList, string aNewName ) {
			XmlDocument doc = new XmlDocument();

			XmlElement listProperties = doc.CreateElement( "List" );
			listProperties.SetAttribute( "Title", aNewName );

			// A null list version updates whatever the list's version is. The reply holds the list
			// schema, not a status code; a failure comes back as a SOAP fault.
			listProxy.UpdateList( aList.Name, listProperties, null, null, null, null );
		}

		/// <summary>
		/// Throws when GetListByName finds the name already, creates the list with the name as its
		/// description, then reads it back, which may return null.
		/// </summary>
		public SpNodeInfo CreateList( string aName ) {
			SpNodeInfo list = GetListByName( aName );
			if ( list != null )
				throw new AlfaCoreException( Tr.Translate("A list with this name already exists on the target site.") );
			XmlNode node = listProxy.AddList( aName, aName, 101 );
			if ( node == null )
				throw new AlfaCoreException( Tr.Translate("The list could not be created.") );
			SpNodeInfo retVal = GetListByName( aName );
			return retVal;
		}
	}
}
