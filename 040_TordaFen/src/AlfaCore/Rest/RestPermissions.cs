/*
 * Stores which web API operations a client may call as a single flags value, with one bool
 * property per operation that reads or writes its bit through HasAccess and SetAccess. The value
 * is saved to XML as a single AllowedMethods attribute. ReadXml accepts that format and also an
 * older layout with one boolean attribute per operation. Because the properties, SetAccess and
 * ClearAccess all act on the AllowedMethods field, any of them can be mixed with direct assignment
 * to the field.
 */
using QuanoLix;
using System;
using System.Xml;

namespace AlfaCore.Rest
{
    /// <summary>
    /// Which web API operations a client may call, stored as one flags value. Each bool property
    /// reads or sets a single bit of it.
    /// </summary>
    [Serializable]
    public class RestPermissions : IAlfaXmlSerializable
    {
        /// <summary>
        /// Element name that WriteXml writes and that XmlElementTag reports for this object.
        /// </summary>
        public const string XMLTAG = "RestPermissions";

        public string XmlElementTag => XMLTAG;

        /// <summary>
        /// Public field holding the flags; None means nothing is allowed.
        /// </summary>
        public RestEndPointMethods AllowedMethods;

        #region Properties 

        /// <summary>
        /// Each property has no storage of its own and is a view over one bit of AllowedMethods.
        /// For example, starting from no bits, setting CreateObjects and then DeleteObjects to true
        /// gives CreateObjects|DeleteObjects, and setting CreateObjects back to false leaves only
        /// DeleteObjects.
        /// </summary>
        public bool MMAccess
        {
            get => HasAccess(RestEndPointMethods.MMAccess);
            set => SetAccess(RestEndPointMethods.MMAccess, value);
        }
        
        public bool GetObjectsByRefs
        {
            get => HasAccess(RestEndPointMethods.GetObjectsByRefs);
            set => SetAccess(RestEndPointMethods.GetObjectsByRefs, value);
        }
        
        public bool GetObjectsByReport
        {
            get => HasAccess(RestEndPointMethods.GetObjectsByReport);
            set => SetAccess(RestEndPointMethods.GetObjectsByReport, value);
        }
        
        public bool CreateObjects
        {
            get => HasAccess(RestEndPointMethods.CreateObjects);
            set => SetAccess(RestEndPointMethods.CreateObjects, value);
        }
        
        public bool UpdateObjects
        {
            get => HasAccess(RestEndPointMethods.UpdateObjects);
            set => SetAccess(RestEndPointMethods.UpdateObjects, value);
        }
        
        public bool PasswordAPI
        {
            get => HasAccess(RestEndPointMethods.PasswordAPI);
            set => SetAccess(RestEndPointMethods.PasswordAPI, value);
        }
        
        public bool DeleteObjects
        {
            get => HasAccess(RestEndPointMethods.DeleteObjects);
            set => SetAccess(RestEndPointMethods.DeleteObjects, value);
        }
        
        public bool GetObjectsByFilter
        {
            get => HasAccess(RestEndPointMethods.GetObjectsByFilter);
            set => SetAccess(RestEndPointMethods.GetObjectsByFilter, value);
        }
        
        public bool AnonymizeUser
        {
            get => HasAccess(RestEndPointMethods.AnonymizeUser);
            set => SetAccess(RestEndPointMethods.AnonymizeUser, value);
        }
        
        public bool ADIFAPI
        {
            get => HasAccess(RestEndPointMethods.ADIFAPI);
            set => SetAccess(RestEndPointMethods.ADIFAPI, value);
        }
        
        public bool WorkflowAPI
        {
            get => HasAccess(RestEndPointMethods.WorkflowAPI);
            set => SetAccess(RestEndPointMethods.WorkflowAPI, value);
        }
        
        public bool MonitoringAPI
        {
            get => HasAccess(RestEndPointMethods.MonitoringAPI);
            set => SetAccess(RestEndPointMethods.MonitoringAPI, value);
        }
        
        public bool IDocUpload
        {
            get => HasAccess(RestEndPointMethods.IDocUpload);
            set => SetAccess(RestEndPointMethods.IDocUpload, value);
        }
        
        public bool IDocDownload
        {
            get => HasAccess(RestEndPointMethods.IDocDownload);
            set => SetAccess(RestEndPointMethods.IDocDownload, value);
        }
        
        public bool IDocFileList
        {
            get => HasAccess(RestEndPointMethods.IDocFileList);
            set => SetAccess(RestEndPointMethods.IDocFileList, value);
        }
        
        public bool BatchUtilities
        {
            get => HasAccess(RestEndPointMethods.BatchUtilities);
            set => SetAccess(RestEndPointMethods.BatchUtilities, value);
        }
        
        public bool UpdateMM 
        {
            get => HasAccess(RestEndPointMethods.UpdateMM);
            set => SetAccess(RestEndPointMethods.UpdateMM, value);
        }
        
        public bool VarAccess 
        {
            get => HasAccess(RestEndPointMethods.VarAccess);
            set => SetAccess(RestEndPointMethods.VarAccess, value);
        }

        /// <summary>
        /// Unlike the other operations, ViewSnapshot is read only from the AllowedMethods
        /// attribute, so the legacy boolean path in ReadXml leaves its bit as it was before
        /// reading.
        /// </summary>
        public bool ViewSnapshot
        {
            get => HasAccess(RestEndPointMethods.ViewSnapshot);
            set => SetAccess(RestEndPointMethods.ViewSnapshot, value);
        }
        #endregion Properties 
        #region Constructors

        /// <summary>
        /// AllowedMethods keeps its zero default here, so no bit is set until a property setter,
        /// SetAccess, ReadXml or a direct assignment changes it.
        /// </summary>
        public RestPermissions()
        {
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// HasFlag is true only when every bit of ep is set, and always true for None.
        /// </summary>
        public bool HasAccess(RestEndPointMethods ep)
        {
            return AllowedMethods.HasFlag(ep);
        }

        public void ClearAccess()
        {
            // Drops every bit in one assignment, whereas SetAccess with false removes only the
            // bits it is given.
            AllowedMethods = RestEndPointMethods.None;
        }

        /// <summary>
        /// Turns only the bits of ep on or off and leaves every other operation as it is.
        /// </summary>
        public void SetAccess(RestEndPointMethods ep, bool bFlag)
        {
            // OR adds the bits of ep and AND with the complement removes them. With AllowedMethods
            // = MMAccess|UpdateMM, SetAccess(UpdateMM, false) leaves MMAccess. If ep combines
            // several flags, all of them are switched together.
            if (bFlag)
                AllowedMethods |= ep;
            else
                AllowedMethods &= ~ep;
        }
        #endregion Public Methods

        #region ITorlafenXmlSerializable Interface Implementation

        /// <summary>
        /// The current format is one AllowedMethods attribute holding the flag names; older files
        /// kept one boolean attribute per operation.
        /// </summary>
        public void ReadXml(XmlReader xmlReader)
        {
            // Enum.TryParse accepts a comma-separated list such as "MMAccess, CreateObjects" as
            // well as a number, and fails on a missing attribute.
            if (Enum.TryParse<RestEndPointMethods>(xmlReader.GetAttribute(nameof(AllowedMethods)), out var res))
            {
                // The parsed value replaces the whole field rather than merging with the current
                // bits. The return skips the legacy attributes even when the element also carries
                // them. Only GetAttribute is called on this path, so the reader's position is
                // unchanged.
                AllowedMethods = res;
                return;
            }

            // DEAL WITH PREVIOUS BOOLEAN ARCHITECTURE
            SetAccess(RestEndPointMethods.ADIFAPI, XmlSerializableUtils.GetBoolean(xmlReader, "ADIFAPI"));
            // This path runs when the AllowedMethods attribute is missing or does not parse. Each
            // call either sets or clears its bit according to its attribute, so every listed
            // operation ends up matching the XML instead of keeping its earlier value. Each call
            // touches a single separate bit, so the order of the calls does not affect the result.
            SetAccess(RestEndPointMethods.AnonymizeUser, XmlSerializableUtils.GetBoolean(xmlReader, "AnonymizeUser"));
            SetAccess(RestEndPointMethods.BatchUtilities, XmlSerializableUtils.GetBoolean(xmlReader, "BatchUtilities"));
            SetAccess(RestEndPointMethods.CreateObjects, XmlSerializableUtils.GetBoolean(xmlReader, "CreateObjects"));
            SetAccess(RestEndPointMethods.DeleteObjects, XmlSerializableUtils.GetBoolean(xmlReader, "DeleteObjects"));
            SetAccess(RestEndPointMethods.GetObjectsByFilter, XmlSerializableUtils.GetBoolean(xmlReader, "GetObjectsByFilter"));
            SetAccess(RestEndPointMethods.GetObjectsByRefs, XmlSerializableUtils.GetBoolean(xmlReader, "GetObjectsByRefs"));
            SetAccess(RestEndPointMethods.GetObjectsByReport, XmlSerializableUtils.GetBoolean(xmlReader, "GetObjectsByReport"));
            SetAccess(RestEndPointMethods.IDocDownload, XmlSerializableUtils.GetBoolean(xmlReader, "IDocDownload"));
            SetAccess(RestEndPointMethods.IDocFileList, XmlSerializableUtils.GetBoolean(xmlReader, "IDocFileList"));
            SetAccess(RestEndPointMethods.IDocUpload, XmlSerializableUtils.GetBoolean(xmlReader, "IDocUpload"));
            SetAccess(RestEndPointMethods.MMAccess, XmlSerializableUtils.GetBoolean(xmlReader, "MMAccess"));
            SetAccess(RestEndPointMethods.MonitoringAPI, XmlSerializableUtils.GetBoolean(xmlReader, "MonitoringAPI"));
            SetAccess(RestEndPointMethods.PasswordAPI, XmlSerializableUtils.GetBoolean(xmlReader, "PasswordAPI"));
            SetAccess(RestEndPointMethods.UpdateMM, XmlSerializableUtils.GetBoolean(xmlReader, "UpdateMM"));
            SetAccess(RestEndPointMethods.UpdateObjects, XmlSerializableUtils.GetBoolean(xmlReader, "UpdateObjects"));
            SetAccess(RestEndPointMethods.VarAccess, XmlSerializableUtils.GetBoolean(xmlReader, "VarAccess"));
            SetAccess(RestEndPointMethods.WorkflowAPI, XmlSerializableUtils.GetBoolean(xmlReader, "WorkflowAPI"));
        }

        /// <summary>
        /// Only the flags attribute is written, so a value that is saved and read back always takes
        /// the new-format path.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // The element is opened and closed here, so the caller does not wrap it. XMLTAG must
            // stay in step with whatever the reading side expects.
            xmlWriter.WriteStartElement(XMLTAG);
			// For a flags value, ToString gives the comma-separated flag names, or a number when
			// the bits have no name form. Enum.TryParse in ReadXml accepts both forms, so every
			// bit survives a write followed by a read.
			xmlWriter.WriteAttributeString(nameof(AllowedMethods), AllowedMethods.ToString());
            xmlWriter.WriteEndElement();
        }
        #endregion ITorlafenXmlSerializable Interface Implementation
    }
}
