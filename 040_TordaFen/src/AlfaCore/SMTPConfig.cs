/*
 * Holds the SMTP settings for a mail server (host, port, credentials, SSL flag and mode,
 * authentication flag) and moves them between an alias's server options and XML. CreateFromAlias
 * copies an alias's stored settings and can substitute server variables into the credentials.
 * ReadXml and WriteXml load and save the settings as attributes of a single element, with the
 * password optionally encrypted on write and decrypted on read. GetSSLMode works out the effective
 * SSL mode from the boolean flag and the explicit mode.
 */
using QuanoLix.Cryptography;
using System;
using System.CodeDom.Compiler;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
  //////////////////////////////////////////////////////////////////////////////
  [Serializable()]
  public class SMTPConfig
  {
    public const String XMLTAG = "SMTPConfig";

    private string _host = "";
    /// <summary>
    /// Defaults to 25, and WriteXml omits ports 0 and 25, so on a fresh instance a saved port of 0
    /// reads back as 25.
    /// </summary>
    private int    _port = 25;
    private string _userName = "";
    private string _password = "";
    private bool   _bEnableSSL = false;
		private SMTPSSLModes.SMTPSSLModesEnum _sslMode = SMTPSSLModes.SMTPSSLModesEnum.None;
    private bool _bEnableAuthentication = false;

    public static SMTPConfig CreateFromAlias(AlfaMSAlias anAlias, bool bApplyServerVars = true)
    {
      SMTPConfig aSMTPConfig = new SMTPConfig();
      aSMTPConfig.Host = anAlias.ServerOptions.SMTPConfig.Host;
      aSMTPConfig.Port = anAlias.ServerOptions.SMTPConfig.Port;
      aSMTPConfig.EnableSSL = anAlias.ServerOptions.SMTPConfig.EnableSSL;
      aSMTPConfig.SslMode = anAlias.ServerOptions.SMTPConfig.SslMode;
      aSMTPConfig.EnableAuthentication = anAlias.ServerOptions.SMTPConfig.EnableAuthentication;
      aSMTPConfig.UserName = anAlias.ServerOptions.SMTPConfig.UserName;
      aSMTPConfig.Password = anAlias.ServerOptions.SMTPConfig.Password;
      // Only non-empty user names and passwords are passed through ApplyServerVarsTo, so empty
      // credentials stay empty.
      if (bApplyServerVars == true)
      {
        if (String.IsNullOrEmpty(aSMTPConfig.UserName) == false)
          aSMTPConfig.UserName = anAlias.ApplyServerVarsTo(anAlias.ServerOptions.SMTPConfig.UserName, false);
        if (String.IsNullOrEmpty(aSMTPConfig.Password) == false)
          aSMTPConfig.Password = anAlias.ApplyServerVarsTo(anAlias.ServerOptions.SMTPConfig.Password, false);
      }
      return aSMTPConfig;
    }

    public void ReadXml(System.Xml.XmlReader reader, bool bEncrypted)
    {
      // fetch all the attributes
      for (int i = 0; i < reader.AttributeCount; i++)
      {
        reader.MoveToAttribute(i);
        String sAttName = reader.Name;
        switch (sAttName)
        {
          case "UserName": _userName = reader.Value; break;
          case "Host": _host = reader.Value; break;
          case "Port":
            try
            {
              _port = System.Xml.XmlConvert.ToInt32(reader.Value);
            }
            catch (Exception e)
            {
              // A Port value that is not a valid integer falls back to 25 and is logged at debug
              // level instead of aborting the read.
              _port = 25;
              LogHelper.WriteDebug (LogSubjects.Core, e.Message, e);
            }
            break;
          case "EnableSSL":
            try
            {
              _bEnableSSL = System.Xml.XmlConvert.ToBoolean(reader.Value);
            }
            catch (Exception e)
            {
              // An unparsable EnableSSL value is logged and leaves the flag at its previous value.
              LogHelper.WriteDebug (LogSubjects.Core, e.Message, e);
            }
            break;
					case "SslMode":						
            try
            {
							SMTPSSLModes.SMTPSSLModesEnum aVal;

							// A mode name that fails to parse resets the mode to None rather than
							// keeping the previous value.
							if (Enum.TryParse(reader.Value, out aVal))
								_sslMode = aVal;
							else _sslMode = SMTPSSLModes.SMTPSSLModesEnum.None;
            }
            catch (Exception e)
            {
              LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
            }
            break;
          case "EnableAuthentication":
            try
            {
              _bEnableAuthentication = System.Xml.XmlConvert.ToBoolean(reader.Value);
            }
            catch (Exception e)
            {
              LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
            }
            break;
          case "Password":
            _password = reader.Value;

            // Decryption runs only when bEncrypted is set and a value is present; the flag must
            // match the one used by WriteXml, or the stored text is taken as the plain password.
            if (bEncrypted && String.IsNullOrEmpty(_password) == false)
              _password = AlfaSymmetricCryptographyManager.DecryptDataFromString(_password);
            break;
        }
      }
      // Moves back from the attributes to the element, then reads forward and stops at the first
      // node that is not an end element.
      reader.MoveToElement();
      if (reader.IsEmptyElement == false)
        while (reader.Read())
        {
          if (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            break;
        }
    }

    public void WriteXml(AlfaXmlWriter writer, bool bEncrypted)
    {
      writer.WriteStartElement(XMLTAG);
      if (String.IsNullOrEmpty(_host) == false)
        writer.WriteAttributeString("Host", _host);
      // Default-valued settings are left out of the XML, so reading relies on the field defaults
      // to restore them.
      if (_port != 0 && _port != 25)
        writer.WriteAttributeString("Port", System.Xml.XmlConvert.ToString(_port));
      if (_bEnableAuthentication == true)
        writer.WriteAttributeString("EnableAuthentication", System.Xml.XmlConvert.ToString(_bEnableAuthentication));
      if (String.IsNullOrEmpty(_userName) == false)
        writer.WriteAttributeString("UserName", _userName);
      if (String.IsNullOrEmpty(_password) == false)
        writer.WriteAttributeString("Password", bEncrypted ? AlfaSymmetricCryptographyManager.EncryptDataToString(_password) : _password);
      if (_bEnableSSL == true)
        writer.WriteAttributeString("EnableSSL", System.Xml.XmlConvert.ToString(_bEnableSSL));
			// SslMode is always written, even when it is None, unlike the other optional
			// attributes.
			writer.WriteAttributeString("SslMode", _sslMode.ToString());
      writer.WriteEndElement();
    }

    public string UserName
    {
      get { return _userName; }
      set { _userName = value; }
    }

    public string Password
    {
      get { return _password; }
      set { _password = value; }
    }

    public string Host
    {
      get { return _host; }
      set { _host = value; }
    }

    public int Port
    {
      get { return _port; }
      set { _port = value; }
    }

    public bool EnableSSL
    {
      get => _bEnableSSL;
      set => _bEnableSSL = value;
    }

		public SMTPSSLModes.SMTPSSLModesEnum SslMode {
			get => _sslMode;
      set => _sslMode = value;
		}

    public bool EnableAuthentication
    {
      get => _bEnableAuthentication;
      set => _bEnableAuthentication = value;
    }

		public SMTPSSLModes.SMTPSSLModesEnum GetSSLMode()
		{
			SMTPSSLModes.SMTPSSLModesEnum aSMTPSSLMode = _sslMode;
				
			// An explicit mode takes precedence; the flag only matters when the mode is None, so
			// SslMode None with EnableSSL true yields TLS.
			if (_sslMode == SMTPSSLModes.SMTPSSLModesEnum.None && _bEnableSSL)
			{
        aSMTPSSLMode = SMTPSSLModes.SMTPSSLModesEnum.TLS;
			}

			return aSMTPSSLMode;
		}
	}
}
