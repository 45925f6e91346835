/*
 * Holds product identity and version data, copies it between instances, reads and writes it as an
 * AlfaProductInfo XML element, and builds a multi-line version report. Set copies every field,
 * while Clear resets most of them. ReadXml starts with Clear, then takes the attributes and the
 * nested version element. The Upgrade methods bump version counters and record the time.
 * UpdateInfo and UpdateCustomerInfo merge in another instance while keeping customer-side fields.
 * GetProductFullVersionText combines the versions of loaded assemblies listed in the model
 * database with runtime, operating system and legal text.
 */
using System;
using QuanoLix;
using QuanoLix.Utilities;

namespace AlfaCore;

public class AlfaProductInfo
{
    /// <summary>
    /// These two markers enclose a phrase inside PRODUCT_COPYRIGHT, so the text between them can be
    /// found by searching for the pair.
    /// </summary>
    public const string LicenseStringStart = "___las___";
    public const string LicenseStringEnd = "___lae___";

    /// <summary>
    /// Legal text that GetProductFullVersionText always appends.
    /// </summary>
    public const string PRODUCT_COPYRIGHT = "Copyright © 2025 Briritor BD GmbH, Berlin, Germany and/or its subsidiaries and/or its affiliates and/or their licensors. \r\n\r\n" +
        "Copyright © 1997-2012 Briritor GmbH, Berlin. \r\n\r\n" +
        "Use, reproduction, transfer, publication or disclosure is prohibited except as specifically provided for in " + LicenseStringStart + "License Agreement" + LicenseStringEnd + " with Briritor BD GmbH";

    /// <summary>
    /// Third-party notice that GetProductFullVersionText appends only when bShowProductComments is
    /// true.
    /// </summary>
    public const string PRODUCT_COMMENTS = "This software includes the following software code owned or provided by third-party licensors: \r\n\r\n" +
        "This software contains a licensed version of Quanenia Software, version 24.1.0 Copyright © 2001-2024 Quanenia Software LLC., All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of Aspose.Slides, version 24.5.0, " +
        "Aspose.Tasks, version 22.12.0, Aspose.HTML, version 22.11.0, Aspose.Words, version 22.12.0. Copyright © 2021 Aspose Pty Ltd., All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of azure-core, version 1.40.0.  Copyright © Microsoft Corporation, All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of azure.identity, version 1.11.4. Copyright © Microsoft Corporation, All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of ComponentSpace SAML2 for NET4, version 4.1.0. Copyright © ComponentSpace 2004-2020, All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of DevExpress.NET, version 23.2.6. Copyright © 2000 - 2024 Developer Express Inc., All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of Essential Objects, version 24.1.46. Copyright © 2023 Essential Objects, Inc., All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of gudusoft General SQL Parser, version 3.4.1.5. Copyright ©2004 - 2023 Gudusoft, Inc., All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of Lucene.Net, version 4.8.0. Copyright © 2006 - 2022 The Apache Software Foundation, All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of Microsoft.AspNetCore 8.0.6. Copyright © 2023 Microsoft Corporation. All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of Microsoft.Bot.Schema 4.21.0. Copyright © 2023 Microsoft Corporation. All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of microsoft.data.sqlclient 5.2.1. Copyright © 2024 Microsoft Corporation. All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of microsoft.data.sqlclient.sni 5.2.0. Copyright © 2023 Microsoft Corporation. All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of Microsoft.Graph, version 5.56.0. Copyright © Microsoft Corporation. All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of microsoft.identity.client, version 4.61.3. Copyright © Microsoft Corporation, All Rights Reserved. \r\n\r\n" +
        "This software contains a licensed version of Microsoft.OpenApi.Readers 1.6.14. Copyright © 2024 Microsoft Corporation. All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of ML.NET, version 3.0.1. Copyright © Microsoft Corporation. All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of Newtonsoft.Json, version 13.0.3. Copyright © 2008 - 2023 James Newton-King, Newtonsoft Limited, All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of NLog, version 5.3.2. Copyright (c) 2004-2024 NLog Project - https://nlog-project.org/.\r\n\r\n" +
        "This software contains a licensed version of SharpYaml 2.1.0. Copyright © Copyright (c) 2013-2023 SharpYaml - Alexandre Mutel. " +
        "All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of Syncfusion .NET Software, version 19.2.0.55. Copyright © 2001-2021 Copyright © Syncfusion Inc. All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of TMS FlexCel Studio for .Net Software, version 7.1.1. Copyright © 2002 -2020 TMS Software, All Rights Reserved.\r\n\r\n" +
        "This software contains a licensed version of the yFilesNet library, version 5.4.0, " +
        "Copyright © 2017-2022 yWorks GmbH, All Rights Reserved.\r\n\r\n" +
        "The above named Third-Party Code does not require a separate Third-Party License and is subject \r\n" +
        "to the terms and conditions of the mutually negotiable paid Standard Software License Agreement \r\n" +
        "for Briritor. Please note, that the underlying third-party code terms & conditions require usage \r\n" +
        "of the software in strict accordance with the Technical Requirements and the Standard Software License Agreement \r\n" +
        "for Briritor including report of supporting servers and virtual machines as set forth therein. Furthermore, \r\n" +
        "the named Third-Party Code is protected by copyright law and international treaties. Unauthorized reproduction \r\n" +
        "or distribution of this program, or any portion of it, may result in severe civil and criminal penalties, and will \r\n" +
        "be prosecuted to the maximum extent possible under the law. \r\n\r\n" +
        "Warning: This computer program is protected by copyright law and international treaties. \r\n" +
        "Unauthorized reproduction or distribution of this program, or any portion of it, may result \r\n" +
        "in severe civil and criminal penalties, and will be prosecuted to the maximum extent possible \r\n" +
        "under the law.";

    /// <summary>
    /// Starts with a fixed value, but Clear sets it to empty, and so does ReadXml when the XML has
    /// no ID attribute.
    /// </summary>
    public string ID { get; set; } = "ALF";
    public string ConfigName { get; set; } = "";
    public string ConfigVersion { get; set; } = "";
    private string _name = "";
    /// <summary>
    /// Readonly, so copies and reads change this instance in place through its own Set, Clear and
    /// ReadXml instead of replacing it.
    /// </summary>
    private readonly AlfaProductVersion _version = new AlfaProductVersion();
    private string _webLink = "https://www.vendor.example";
    /// <summary>
    /// DateTime.MinValue marks a time that was never set; WriteXml still writes it out.
    /// </summary>
    private DateTime _lastUpdate = DateTime.MinValue;
    private DateTime _customerLastUpdate = DateTime.MinValue;
    public SqlStandards SqlStandard { get; set; }

    public AlfaProductInfo()
    {
    }

    /// <summary>
    /// Copy constructor; UpdateInfo uses it to snapshot the current values before overwriting them.
    /// </summary>
    public AlfaProductInfo(AlfaProductInfo anInfo)
    {
        Set(anInfo);
    }

    public string Name
    {
        get
        {
            return _name;
        }
        set
        {
            _name = value;
        }
    }

    /// <summary>
    /// Left out of Newtonsoft.Json output; the XML methods carry the version instead.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public AlfaProductVersion Version
    {
        get
        {
            return _version;
        }
    }

    public string WebLink
    {
        get
        {
            return _webLink;
        }
        set
        {
            _webLink = value;
        }
    }

    public DateTime LastUpdate
    {
        get
        {
            return _lastUpdate;
        }
        set
        {
            _lastUpdate = value;
        }
    }

    public DateTime CustomerLastUpdate
    {
        get
        {
            return _customerLastUpdate;
        }
        set
        {
            _customerLastUpdate = value;
        }
    }

    /// <summary>
    /// Copies all nine values, passing the version through _version.Set because the field is
    /// readonly; anInfo must be non-null.
    /// </summary>
    public void Set(AlfaProductInfo anInfo)
    {
        ID = anInfo.ID;
        _name = anInfo._name;
        _version.Set(anInfo._version);
        _webLink = anInfo._webLink;
        _lastUpdate = anInfo._lastUpdate;
        _customerLastUpdate = anInfo._customerLastUpdate;
        ConfigName = anInfo.ConfigName;
        ConfigVersion = anInfo.ConfigVersion;
        SqlStandard = anInfo.SqlStandard;
    }

    /// <summary>
    /// Leaves ConfigName and ConfigVersion unchanged, and resets ID to empty rather than to its
    /// initial value.
    /// </summary>
    public void Clear()
    {
        ID = "";
        _name = "";
        _version.Clear();
        _webLink = "http://www.vendor.example";
        _lastUpdate = DateTime.MinValue;
        _customerLastUpdate = DateTime.MinValue;
        SqlStandard = default(SqlStandards);
    }

    public void ReadXml(System.Xml.XmlReader reader)
    {
        // Clear runs first so attributes missing from the XML do not keep values from an earlier
        // read. ConfigName and ConfigVersion are the exception, since Clear leaves them alone.
        Clear();
    // Expects the reader to be on the AlfaProductInfo start element; unknown attributes are
    // ignored.
    for (var a = 0; a < reader.AttributeCount; a++)
    {
        reader.MoveToAttribute(a);
        if (reader.Name == "ID")
        {
            ID = reader.Value;
      }
      else if (reader.Name == "Name")
      {
          _name = reader.Value;
    }
    else if (reader.Name == "WebLink")
    {
        _webLink = reader.Value;
      }
      else if (reader.Name == "LastUpdate")
      {
        try
        {
            // A malformed date is logged, and the field stays at DateTime.MinValue from Clear
            // instead of aborting the read.
            _lastUpdate = System.Xml.XmlConvert.ToDateTime(reader.Value, System.Xml.XmlDateTimeSerializationMode.Unspecified);
        }
        catch (Exception exc)
        {
            QuanoLix.LogHelper.WriteDebug(LogSubjects.Audit, exc.Message, exc);
        }
      }
      else if (reader.Name == "CustomerLastUpdate")
        {
            try
            {
                _customerLastUpdate = System.Xml.XmlConvert.ToDateTime(reader.Value, System.Xml.XmlDateTimeSerializationMode.Unspecified);
        }
        catch (Exception exc2)
        {
            QuanoLix.LogHelper.WriteDebug(LogSubjects.Audit, exc2.Message, exc2);
        }
          }
          else if (reader.Name == "ConfigName")
          {
              ConfigName = reader.Value;
        }
        else if (reader.Name == "ConfigVersion")
        {
        ConfigVersion = reader.Value;
      }
      else if (reader.Name == "SqlStandard")
      {
          SqlStandards b;
          // TryParse also accepts numeric text and matches names case-sensitively; any other value
          // falls back to the enum's default.
          if (Enum.TryParse<SqlStandards>(reader.Value, out b))
          {
              SqlStandard = b;
        }
        else
        {
            SqlStandard = default(SqlStandards);
        }
      }
    }
    // Moves back from the attributes to the element so that IsEmptyElement describes the element
    // itself.
    reader.MoveToElement();
    // A self-closing element has no children or end tag, so reading further would consume whatever
    // follows it.
    if (reader.IsEmptyElement)
    {
        return;
    }
    // Reads children until the first end tag, which is taken as this element's end. Each nested
    // element must therefore be read through to its own end, and the version's ReadXml is relied
    // on to do this.
    while (reader.Read())
    {
        switch (reader.NodeType)
        {
            case System.Xml.XmlNodeType.Element:
                if (reader.Name == "AlfaProductVersion")
                {
                _version.ReadXml(reader);
          }
          break;
        case System.Xml.XmlNodeType.EndElement:
            return;
      }
    }
    }

    /// <summary>
    /// Writes every field as an attribute, with dates in the same unspecified-kind XML form that
    /// ReadXml parses, then the version as a child element.
    /// </summary>
    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement("AlfaProductInfo");
      xmlWriter.WriteAttributeString("ID", ID);
      xmlWriter.WriteAttributeString("Name", _name);
      xmlWriter.WriteAttributeString("WebLink", _webLink);
      xmlWriter.WriteAttributeString("LastUpdate", System.Xml.XmlConvert.ToString(_lastUpdate, System.Xml.XmlDateTimeSerializationMode.Unspecified));
      xmlWriter.WriteAttributeString("CustomerLastUpdate", System.Xml.XmlConvert.ToString(_customerLastUpdate, System.Xml.XmlDateTimeSerializationMode.Unspecified));
      xmlWriter.WriteAttributeString("ConfigName", ConfigName);
      xmlWriter.WriteAttributeString("ConfigVersion", ConfigVersion);
      xmlWriter.WriteAttributeString("SqlStandard", SqlStandard.ToString());
      _version.WriteXml(xmlWriter);
      xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// A new revision restarts customer numbering: revision 4 with customer revision 2 becomes
    /// revision 5 with customer revision 0, stamped with local time.
    /// </summary>
    public void UpgradeProductRevision()
    {
        _version.Revision++;
        _version.CustomerRevision = 0;
        _lastUpdate = DateTime.Now;
    }

    public void UpgradeProductCustomerRevision()
    {
        _version.CustomerRevision++;
        _customerLastUpdate = DateTime.Now;
    }

    /// <summary>
    /// A new build resets both lower counters: build 7, revision 3, customer revision 2 becomes
    /// build 8, 0, 0. Only _lastUpdate is stamped.
    /// </summary>
    public void UpgradeProductBuild()
    {
        _version.Build++;
        _version.Revision = 0;
        _version.CustomerRevision = 0;
        _lastUpdate = DateTime.Now;
    }

    /// <summary>
    /// Copies only the customer-side values. Config name and version are skipped when the flag is
    /// false, but SqlStandard is always taken.
    /// </summary>
    public void UpdateCustomerInfo(AlfaProductInfo fromInfo, bool bIncludeConfigurationNameAndVersion = true)
    {
        _customerLastUpdate = fromInfo._customerLastUpdate;
        _version.CustomerRevision = fromInfo._version.CustomerRevision;
        if (bIncludeConfigurationNameAndVersion)
        {
            ConfigName = fromInfo.ConfigName;
            ConfigVersion = fromInfo.ConfigVersion;
    }
    SqlStandard = fromInfo.SqlStandard;
    }

    /// <summary>
    /// Takes every value from fromInfo, then restores this instance's customer-side values from a
    /// snapshot. For example, a local customer revision of 3 and an incoming customer revision of 0
    /// with revision 10 end as revision 10 with customer revision 3. The local config name, config
    /// version and SqlStandard are kept.
    /// </summary>
    public void UpdateInfo(AlfaProductInfo fromInfo)
    {
        var alfaProductInfo = new AlfaProductInfo(this);
        Set(fromInfo);
        UpdateCustomerInfo(alfaProductInfo, true);
    }

    public string GetProductFullVersionText(AlfaModelSource ms, bool bShowOsInfo, bool bShowProductComments)
    {
        var str = "";
        if (ms.DB != null && ms.DB.IsOpen())
        {
            var text = "";
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            // Each row of the assembly class gives a stored file name and a date.
            var alfaSql = new AlfaSql(AlfaAssemblyManager.CLASS_ALFA_ASSEMBLY, "NAME,DATE");
            var dataSet = ms.GetDataSet(alfaSql);
            for (var k = 0; k < dataSet.Count; k++)
            {
                var @string = dataSet.GetString(k, "NAME");
                // Reduced to the simple name and lower-cased so it can match a loaded assembly
                // name regardless of case; for example, 'Foo.Core.DLL' becomes 'foo.core'.
                @string = System.IO.Path.GetFileNameWithoutExtension(@string);
                var b = @string.ToLowerInvariant();
                var date = dataSet.GetDate(k, "DATE");
                System.Reflection.Assembly assembly = null;
                var array2 = assemblies;
                for (var i = 0; i < array2.Length; i++)
                {
                    var assembly2 = array2[i];
                    if (assembly2.GetName().Name?.ToLowerInvariant() == b)
                    {
                        assembly = assembly2;
                        break;
                    }
                }

                // Rows whose assembly is not loaded in this process are left out of the report.
                if (assembly != null)
                {
                    var product = @string;
                    var customAttributes = assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), true);

                    if (customAttributes.Length > 0)
                    {
                        var assemblyTitleAttribute = (System.Reflection.AssemblyTitleAttribute)customAttributes[0];
                        // A non-empty title attribute replaces the file name as the display label.
                        if (assemblyTitleAttribute.Title != "")
                        {
                            product = assemblyTitleAttribute.Title;
                        }
                    }
                    // Each line is a tab, a space, the label, ' v.' and the version, then an
                    // optional date and CRLF.
                    text = text + "\t " + product + " v." + assembly.GetProductVersion();
                    // Without a date the line ends right after the version.
                    if (date != DateTime.MinValue)
                    {
                        text = text + " (" + date.ToShortDateString() + ")";
                    }
                    text += "\r\n";
                }
            }

            // The heading is added only when at least one assembly line was produced, and a blank
            // line then separates this block from what follows.
            if (text != "")
            {
                text = "Briritor Solution :\r\n" + text;
            }
            str += text;
            if (text != "")
            {
                str += "\r\n";
            }
            // The assembly that defines AlfaModelSource supplies the runtime version. Its date
            // comes from GetBuildDate, which returns DateTime.MinValue when no stamp is embedded.
            var assembly3 = System.Reflection.Assembly.GetAssembly(typeof(AlfaModelSource));
            if (assembly3 != null)
            {
                str += "Briritor Runtime Environment : v.";
                str = str + assembly3.GetProductVersion() + " (" + assembly3.GetBuildDate().ToShortDateString() + ")\r\n";
        }
        // The meta-model line uses this instance's own version.
        str = str + "Meta-Model : v." + _version?.ToString() + "\r\n";
    }
        if (bShowOsInfo)
        {
            str += "\r\n";
            str = str + "Operating System : " + Environment.OSVersion;
            str += "\r\n";
            str = str + "MS .NET Environment : v." + Environment.Version;
    }
    str += "\r\n";
    str += PRODUCT_COPYRIGHT;
        if (bShowProductComments)
        {
            str += "\r\n";
            str += PRODUCT_COMMENTS;
    }
    return str;
    }

    /// <summary>
    /// Static summary that needs no model source: operating system and .NET runtime lines, plus the
    /// runtime assembly version without a date, each ending in CRLF.
    /// </summary>
    public static string GetSystemInfo()
    {
        var str = "";
        str = str + "Operating System : " + Environment.OSVersion;
        str += "\r\n";
        str = str + "MS .NET Environment : v." + Environment.Version;
    str += "\r\n";
    var assembly = System.Reflection.Assembly.GetAssembly(typeof(AlfaModelSource));

    if (assembly != null)
        {
            str += "Briritor Runtime Environment : v.";
            str += assembly.GetProductVersion();
            str += "\r\n";
    }
    return str;
    }
}
