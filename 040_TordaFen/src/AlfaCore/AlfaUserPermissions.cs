/*
 * Records which expand modules, notification types, REST endpoints and database user settings a
 * user may use, and moves that record between a database row and XML. ReadFromDatabase returns a
 * default granting every notification and every module except AEMFDesigner when no user, class or
 * row exists, and otherwise parses the row's CONTENT. SaveIntoDatabase stores the WriteXml output
 * in that row.
 */
using System;
using System.Xml;
using System.Text;
using System.Security.Cryptography;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Collections.Generic;

using QuanoLix;
using System.Security.Claims;
using AlfaCore.Rest;
using AlfaCore.Design;
using AlfaCore.UserNotifications;

namespace AlfaCore
{
	public class AlfaUserPermissions : IAlfaXmlSerializable
	{
		public const string CLASS_NAME = "ALFA_USER_PERMISSIONS";
		static public string XMLTAG = "AlfaUserPermissions";

		/// <summary>
		/// Stays empty until a row is read or first saved; SaveIntoDatabase updates the instance it
		/// points to, or creates one when it is empty.
		/// </summary>
		public AlfaReference Reference = AlfaReference.Empty;
		public RestPermissions RestUsage = new RestPermissions();
		public string XmlElementTag { get { return XMLTAG; } }
		public AlfaStrArray ExpandModules = new AlfaStrArray();
		public AlfaStrArray Notifications = new AlfaStrArray();
		public AlfaDbUserExSettings DbUsers = new AlfaDbUserExSettings();

		public AlfaUserPermissions()
		{
		}

		public bool HasExpandAccess(ExpandModule.Types aType)
		{
			// Matching uses the enum's ToString text, so renaming an enum member makes grants
			// stored under the old name stop matching.
			return ExpandModules.Contains(aType.ToString());
		}

		public bool HasNotificationAccess(UserNotificationsManager.EventNotificationTypes aType)
		{
			return Notifications.Contains(aType.ToString());
		}

		public void SetExpandAccess(ExpandModule.Types aType, bool bFlag)
		{
			if (bFlag)
				ExpandModules.Adjoin(aType.ToString());
			else
				ExpandModules.Remove(aType.ToString());
		}

		public void SetNotificationAccess(UserNotificationsManager.EventNotificationTypes aType, bool bFlag)
		{
			if (bFlag)
				Notifications.Adjoin(aType.ToString());
			else
				Notifications.Remove(aType.ToString());
		}
		public bool HasRestAccess(RestEndPointMethods endPoint)
		{
			return RestUsage.HasAccess(endPoint);
		}

		static public AlfaUserPermissions ReadFromDatabase(AlfaModelSource ms, AlfaReference userRef)
		{
			AlfaUserPermissions result = new AlfaUserPermissions()
			{
				ExpandModules = ExpandModule.GetAllModuleNames(),
				Notifications = UserNotificationsManager.GetAllNotificationNames()
			};
			result.ExpandModules.Remove(ExpandModule.Types.AEMFDesigner.ToString());

			if (userRef.IsEmpty)
				return result;

			if (ms.FindClassByName(CLASS_NAME) == null)
				return result;

			AlfaSql sql = new AlfaSql(CLASS_NAME, "CONTENT");
			sql.Where = "USER = " + userRef.ToSqlString();
			AlfaDataSet ds = ms.GetDataSet(sql);
			if (ds.Count == 0)
				return result;

			string content = ds.GetString(0, "CONTENT");
			// Content without the AllowedMethods text is deserialized whole, and content with it
			// is read by ReadXml into a fresh instance; either way the default built above is
			// discarded.
			if (!content.Contains("AllowedMethods"))
			{
				result = XmlSerializableUtils.DeserializeFromXml<AlfaUserPermissions>(content);
			}
			else
			{
				//content holding the newly added properties (methods for Rest services) is read
				// property by property, just like ReadXml does.
				result = new AlfaUserPermissions();
				XmlSerializableUtils.ReadXml(result, content);
			}

			////UserNotifications
			if(!content.Contains(UserNotificationsManager.XMLTAG))
				result.Notifications = UserNotificationsManager.GetAllNotificationNames();

			// Keeping the row's reference makes a later SaveIntoDatabase update this row instead
			// of adding another.
			result.Reference = ds[0].Reference;
			return result;
		}

		public void SaveIntoDatabase(AlfaModelSource ms, AlfaReference userRef)
		{
			AlfaClass clsPermissions = ms.FindClassByName(CLASS_NAME);

			if (clsPermissions == null)
				return;

			// A transaction is opened only when none is active; otherwise the writes join the
			// caller's transaction, which decides the outcome.
			bool bInOwnTransaction = ms.GetActiveTransaction() == null;

			if (bInOwnTransaction)
				ms.StartInMemoryTransaction(true);
			// Stays false on an exception or a null instance, so a transaction opened here ends
			// without success.
			bool bInTransactionOK = false;
			try
			{
				AlfaInstance instPermissions = null;
				if (!Reference.IsEmpty)
					instPermissions = ms.GetInstanceForUpdate(Reference);
				else
				{
					instPermissions = ms.CreateInstance(clsPermissions);
					Reference = instPermissions.Reference;
				}

				if (instPermissions != null)
				{
					instPermissions.PutValue("USER", userRef);
					string usrPermissionsXml = XmlSerializableUtils.WriteXmlContent(this);
					ms.Context.PutValue(instPermissions, "CONTENT", usrPermissionsXml);
					bInTransactionOK = true;
				}

			}
			finally
			{
				if (bInOwnTransaction)
					ms.EndInMemoryTransaction(bInTransactionOK, false);
			}

		}

		public void ReadNotificationsXml(XmlReader xmlReader)
		{
			Notifications = XmlSerializableUtils.GetStrArray(xmlReader, "Notifications");
			if (xmlReader.IsEmptyElement)
				return;

			while (xmlReader.Read())
				if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name == XMLTAG)
					return;
		}

		public void ReadXml(XmlReader xmlReader)
		{
			// Resetting these first means an absent child element leaves an empty setting rather
			// than one from earlier.
			RestUsage = new RestPermissions();
			DbUsers = new AlfaDbUserExSettings();
			ExpandModules = XmlSerializableUtils.GetStrArray(xmlReader, "ExpandModules");

			// An empty element has no children or end tag, so reading on would consume content
			// that follows it.
			if (xmlReader.IsEmptyElement)
				return;

			while (xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					if (xmlReader.Name == "RestPermissions")
						RestUsage.ReadXml(xmlReader);
					else if (xmlReader.Name == "DbUsers")
						DbUsers.ReadXml(xmlReader);
					else if (xmlReader.Name == UserNotificationsManager.XMLTAG)
					{
						Notifications = new AlfaStrArray();
						ReadNotificationsXml(xmlReader);
					}

				}
				else if (xmlReader.NodeType == XmlNodeType.EndElement)
				{
					// Stops at its own end tag so the reader is not carried past this element.
					if (xmlReader.Name == XMLTAG)
						return;
				}
			}
		}

		public void WriteNotificationsXml(AlfaXmlWriter xmlWriter)
		{
			// ReadFromDatabase looks for this element's tag in the raw text to decide whether
			// stored notifications exist.
			xmlWriter.WriteStartElement(UserNotificationsManager.XMLTAG);
			XmlSerializableUtils.WriteStrArray(xmlWriter, "Notifications", Notifications);

			xmlWriter.WriteEndElement();
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);//UserPermission
			XmlSerializableUtils.WriteStrArray(xmlWriter, "ExpandModules", ExpandModules);
			WriteNotificationsXml(xmlWriter);
			RestUsage.WriteXml(xmlWriter);
			DbUsers.WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();//UserPermission
		}
	}
}
