/*
 * Describes one database server connection: server name, driver, credentials, comments, memory
 * limits and a runtime connected flag. It converts to and from AlfaMSAlias, mapping DatabasePath
 * onto the server name. ReadXml and WriteXml round-trip name, comments, credentials, driver and
 * server name as ServerAlias attributes, while memory limits and flags are not persisted.
 */
namespace AlfaCore {
	public class AlfaDbServerAlias {
		protected string			name = "";
		protected string			comments = "";
		protected string			usrName = "";
		protected string			usrPassword = "";

		protected AlfaDbDriverType	driver;
		private string				serverName;
		private	bool				bConnected = false;

		private int					minMemory=0;
		private int					maxMemory=0;
		private bool				confSettings = false;

		/// <summary>
		/// Other text fields start empty, memory limits at zero and both flags false.
		/// </summary>
		public AlfaDbServerAlias(string aServerName, AlfaDbDriverType aDriver)
		{
			serverName = aServerName;
			driver = aDriver;
		}

		/// <summary>
		/// Copies only server name, driver and credentials, so name, comments, memory limits and
		/// flags keep their defaults.
		/// </summary>
		public AlfaDbServerAlias(AlfaDbServerAlias aServer)
		{
			serverName = aServer.serverName;
			driver = aServer.Driver;
			usrName = aServer.UserName;
			usrPassword = aServer.UserPassword;
		}

		/// <summary>
		/// Inverse of CreateMSAlias, except that the alias name is not carried over.
		/// </summary>
		public AlfaDbServerAlias(AlfaMSAlias anAlias)
		{
			serverName = anAlias.DatabasePath;
			driver = anAlias.DatabaseDriver;
			usrName = anAlias.DatabaseUserName;
			usrPassword = anAlias.DatabaseUserPassword;
		}

		/// <summary>
		/// Carries name, credentials, server name and driver into a new alias.
		/// </summary>
		public AlfaMSAlias CreateMSAlias()
		{
			AlfaMSAlias anAlias = new AlfaMSAlias();
			anAlias.Name = Name;
			anAlias.DatabaseUserName = usrName;
			anAlias.DatabaseUserPassword = usrPassword;
			anAlias.DatabasePath = ServerName;			
			anAlias.DatabaseDriver = driver;
			return anAlias;
		}
		
		public	string	Name {get{return name;} set {name = value;}}
		public	string	Comments {get{return comments;} set {comments = value;}}
		public	string	UserName {get{return usrName;} set {usrName = value;}}
		public	string	UserPassword {get{return usrPassword;} set {usrPassword = value;}}
		
		public	AlfaDbDriverType	Driver {get{return driver;} set {driver=value;}}
		/// <summary>
		/// The setter parses through AlfaDatabase.GetDatabaseDriver, the same lookup ReadXml uses,
		/// so the enum name that WriteXml stores reads back to the same driver.
		/// </summary>
		public	string		DriverName {get{return driver.ToString();} set {driver = AlfaDatabase.GetDatabaseDriver(value);}}
		public	bool		Connected {get{return bConnected;} set {bConnected = value;}}
		public	string		ServerName {get{return serverName;} set {serverName = value;}}
		public	bool		ConfigurationSettings {get{return confSettings;} set {confSettings = value;}}
		public	int			MinMemory {get{return minMemory;} set {minMemory=value;}}
		public	int			MaxMemory {get{return maxMemory;} set {maxMemory=value;}}
		
		/// <summary>
		/// Takes server name, driver, comments and memory limits from another alias, while name,
		/// credentials and flags stay unchanged.
		/// </summary>
		public void Set(AlfaDbServerAlias anAlias)
		{
			serverName = anAlias.ServerName;
			driver = anAlias.Driver;
			comments = anAlias.Comments;
			maxMemory = anAlias.MaxMemory;
			minMemory = anAlias.MinMemory;
		}

		public virtual void ReadXml(System.Xml.XmlReader reader)
		{
			// Unknown attributes are skipped, and absent ones leave the current values untouched.
			for (int i=0;i<reader.AttributeCount;i++) {
				reader.MoveToAttribute(i);
				if		(reader.Name == "Name") {
					name = reader.Value;
				} else if (reader.Name == "Comments") {
					comments = reader.Value;
				} else if (reader.Name == "Driver") {
					driver = AlfaDatabase.GetDatabaseDriver(reader.Value);
				} else if (reader.Name == "UserName") {
					usrName = reader.Value;
				} else if (reader.Name == "Password") {
					usrPassword = reader.Value;
				} else if (reader.Name == "DatabaseServer") {
					serverName = reader.Value;
				}
			}
			// Moves back from the last attribute to the element so the caller can keep reading
			// from there.
			reader.MoveToElement();
		}

		public virtual void WriteXml(QuanoLix.AlfaXmlWriter xmlWriter)
		{
			// Attribute names match those ReadXml recognises, with the server name stored under
			// DatabaseServer.
			xmlWriter.WriteStartElement("ServerAlias");
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("Comments", comments);
			xmlWriter.WriteAttributeString("UserName", usrName);
			xmlWriter.WriteAttributeString("Password", usrPassword);
			xmlWriter.WriteAttributeString("Driver", DriverName);
			xmlWriter.WriteAttributeString("DatabaseServer", serverName);
			xmlWriter.WriteEndElement();
		}
	}
}
