/*
 * Base for the service data getters. It holds the region, account number and temp-file info taken
 * from the request, and it provides the shared steps of each call. A subclass writes a service
 * response into the temp file and may merge tags from another response into it. It then unmarshals
 * the file either from a dictionary converted from XML via JSON, or by handing the file path to
 * the unmarshaller. Both unmarshal paths delete the temp file afterwards, so each response must be
 * saved before it is read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWSDataGetter.Data;
using Briritor.Extensions.AWSDataGetter.Data.Response;
using Briritor.Extensions.AWSDataGetter.Unmarshallers;
using Briritor.Extensions.Helpers;

using QuanoLix;

namespace Briritor.Extensions.AWSDataGetter.DataGetterClients
{
	public class DataGetterClient : IDataGetterClient
	{
		public ResponseXmlFileInfo FileInfo { get; set; }
      
        public string Region { get; set; }

		public string AccountNo { get; set; }

        private List<object> _metaData = new List<object>();
        protected List<object> MetaData
        {
            get { return _metaData; }
            set { _metaData = value; }
        }

        private List<object> _tags = new List<object>();
        protected List<object> Tags
        {
            get { return _tags; }
            set { _tags = value; }
        }

        private Dictionary<string, object> _unmarshalledData = new Dictionary<string, object>();
        protected Dictionary<string, object> UnmarshalledData
        {
            get { return _unmarshalledData; }
            set { _unmarshalledData = value; }
        }
        
		private Dictionary<string,object> _parameters = new Dictionary<string, object>();
		/// <summary>
		/// The setter keeps the value only when it is a Dictionary&lt;string, object&gt;; any other
		/// IDictionary, or null, leaves the field null.
		/// </summary>
		protected IDictionary<string, object> Parameters
        {
            get { return _parameters; }
            set { _parameters = value as Dictionary<string, object>; }
        }

		/// <summary>
		/// Null unless the logging constructor or a subclass assigns it.
		/// </summary>
		protected IAlfaLogWriter LogWriter { get; set; } = null;

		/// <summary>
		/// Both constructors copy the region, account and file info from the request; this one
		/// leaves LogWriter null.
		/// </summary>
		public DataGetterClient( Data.IDataGetterRequest request )
        {
            Region = request.Region;
            AccountNo = request.AccountNo;
			FileInfo = request.FileInfo;
        }

        public DataGetterClient( Data.IDataGetterRequest request, IAlfaLogWriter logWriter)
        {
            Region = request.Region;
			AccountNo = request.AccountNo;
			FileInfo = request.FileInfo;
			LogWriter = logWriter;
        }

		/// <summary>
		/// The using block disposes the given stream once it has been copied to the temp file, so
		/// callers pass the response stream straight in and do not read it again.
		/// </summary>
		protected void SaveResponseDataToFile( Stream responseStream )
		{
			using ( responseStream )
				FileHelper.WriteStreamToFile( responseStream, FileInfo.ServiceTempFileName );
		}

		protected void SaveResponseDataToFile(string responseString)
		{
			FileHelper.WriteStringToFile(responseString, FileInfo.ServiceTempFileName);
		}

		/// <summary>
		/// Reads the temp file as XML text and converts it to JSON, then to a string-keyed
		/// dictionary that the unmarshaller maps onto the response type. If Unmarshall throws, the
		/// delete step is skipped and the file stays.
		/// </summary>
		protected T UnmarshallXmlResponseData<T>( IUnmarshaller<T, IDictionary<string, object>> unmarshaller )
		   where T : DataGetterResponse
		{
			var textFileContents = System.IO.File.ReadAllText( FileInfo.ServiceTempFileName );
			var json = JsonUtils.ConvertFromXmlToJson( textFileContents );
			var rawData = JsonHelper.DeserializeToDictionary( json );

			var response = unmarshaller.Unmarshall( rawData );

			//delete the service tempFile if it exists
			DeleteServiceActionTempFile();

			return response;
		}

		/// <summary>
		/// Here the unmarshaller gets the temp file path and does its own reading. The file is
		/// deleted only after Unmarshall returns.
		/// </summary>
		protected T UnmarshallResponseData<T>( IUnmarshaller<T, string> unmarshaller )
			where T : DataGetterResponse
		{
			var response = unmarshaller.Unmarshall( FileInfo.ServiceTempFileName );

			//delete the service tempFile if it exists
			DeleteServiceActionTempFile();

			return response;
		}

		/// <summary>
		/// Reads the resource tags from the response of a separate tags request and appends them
		/// to the resource node with the given identifier in the response saved in the service temp file.
		/// </summary>
		protected void AddTagsToResponse(IHttpWebResponse tagsResponse, string nodeToAppendTagsTo,
			string instanceIdentifierNodeName, string instanceIdentifierValue, string tagNodeName, int tagNodeDepth, string newTagNodeName = "")
		{
			// The tags response is read as an XML stream, while the main response is loaded whole
			// from the temp file.
			using ( var responseReader = new StreamReader( tagsResponse.GetResponseStream ) )
			using ( var responseXmlReader = XmlReader.Create( responseReader ) )
			{
				var responseXml = XDocument.Load( FileInfo.ServiceTempFileName );

				// Pairs every element with each of its descendants and keeps the first element
				// named nodeToAppendTagsTo that has a descendant, at any depth, named
				// instanceIdentifierNodeName whose text equals the identifier. For example, with
				// Item, Id and "i-1", the first Item holding an Id of "i-1" anywhere below it is
				// chosen.
				var instanceNode = responseXml.Descendants()
				   .SelectMany( el => el.Descendants(), ( el, ch ) => new { el, ch } )
				   .Where( a => a.el.Name.LocalName == nodeToAppendTagsTo
					  && a.ch.Name.LocalName == instanceIdentifierNodeName
					  && a.ch.Value == instanceIdentifierValue )
				   .Select( a => a.el )
				   .FirstOrDefault();

				// With no matching resource the method returns without saving, and the temp file
				// is left unchanged.
				if( instanceNode == null )
					return;

				// Each tag node found at the given depth is copied into the resource's default
				// namespace. newTagNodeName is also passed to the copy when it is non-empty.
				foreach( var tagNode in XmlHelper.GetXmlNodesFromReader( responseXmlReader, tagNodeName, tagNodeDepth ) )
				{
                    if (string.IsNullOrEmpty(newTagNodeName))
                    {

                        var tagNodeAsElement = XmlHelper.CloneElement( tagNode, instanceNode.GetDefaultNamespace() );
                        instanceNode.Add( tagNodeAsElement );
                    }
                    else
                    {
                        var tagNodeAsElement = XmlHelper.CloneElement(tagNode, instanceNode.GetDefaultNamespace(), newTagNodeName);
                        instanceNode.Add(tagNodeAsElement);
                    }

                }

				// Saving back to the same path means the later unmarshal step reads the tags as
				// part of the response.
				responseXml.Save( FileInfo.ServiceTempFileName );
			}
		}

		/// <summary>
		/// For example, service "ec2", type "calvino", name "x" in region "eu-west-1" with account
		/// "123" gives "arn:aws:ec2:eu-west-1:123:calvino:x".
		/// </summary>
		protected string GetAmazonResourceName( string serviceName, string resourceType, string name )
		{
			// A null or empty argument leaves its segment empty; for example, an empty name makes
			// the result end in ":calvino:".
			return $"arn:aws:{serviceName}:{Region}:{AccountNo}:{resourceType}:{name}";
		}

		/// <summary>
		/// Called after each unmarshal, so no response file is left behind between calls.
		/// </summary>
		protected void DeleteServiceActionTempFile()
		{
			FileHelper.DeleteFileIfExists( FileInfo.ServiceTempFileName );
		}
	}
}
