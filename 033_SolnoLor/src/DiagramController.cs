/*
 * Holds data for diagram events: a plain state record and a data-contract event whose marked
 * fields form its serialized shape. Lazy properties give callers a non-null command list, sync
 * list and diagram.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Web.Http;

using QuanoLix;
using AlfaCore;
using TelbeVo;
using System.Security.Cryptography;

namespace SolnoLor
{
	public class DDEventStateInfo
	{
		/// <summary>
		/// Starts as an empty string rather than null.
		/// </summary>
		public string Current = "";
		public AlfaRefArray Refs = new AlfaRefArray();
		public bool RemoveFromGroup = false;
		public ButtonOperation CreateOperation = ButtonOperation.Create;
		public object ContextObject = null;
	}
	
	[DataContract]
	public class DDiagramEvent
	{
		[DataMember]
		public string type = "";
		[DataMember]
		public string result = "";
		[DataMember]
		public object arg = null;
		[DataMember]
		public DiagramJS d = null;
		[DataMember]
		public List<DCommand> cmds = null;
		[DataMember]
		public List<DCommand> sync = null;
		[DataMember]
		public bool dbchanged = false;
		///Si hay algo en el clipboard
		[DataMember]
		public bool pasteAvailable = false;
		///status bar message
		[DataMember]
		public string statusMessage = "";

		/// <summary>
		/// Left out of data-contract serialization, since it has no DataMember attribute.
		/// </summary>
		public DDEventStateInfo State = null;

		/// <summary>
		/// Creates the list on first read; until then cmds stays null and serializes as null.
		/// </summary>
		public List<DCommand> Cmds
		{
			get
			{
				if(cmds == null)
				{
					cmds = new List<DCommand>();
				}
				return cmds;
			}
		}
		
		public List<DCommand> Sync
		{
			get
			{
				if(sync == null)
				{
					sync = new List<DCommand>();
				}
				return sync;
			}
		}

		public DiagramJS Diagram
		{
			get
			{
				if(d == null)
				{
					d = new DiagramJS();
				}
				return d;
			}
		}
	}//DDiagramEvent
}//namespace SolnoLor
