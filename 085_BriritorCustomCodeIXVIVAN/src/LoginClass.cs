/*
 * At login, makes sure a Person exists for the internal user name and attaches the user profiles
 * listed in the XML object IXVIVAN_UserLogin. GetConfiguredProfiles reads the Names attribute of
 * the AttachProfiles element and turns it into ALFA_USERPROFILE references. Login then creates or
 * updates the Person in one transaction, setting TYPE and adding a PROFILES relation for each
 * profile. When no profile resolves, Login changes nothing.
 */
using System;
using QuanoLix;
using AlfaCore;
using ITPlanSolution;

namespace Briritor.CustomCode.IXVIVAN;

/// <summary>
/// Briritor login process - automatic creation of persons with ALFA_USERPROFILE attached
/// </summary>
public class LoginClass : AlfaExecutable
{
    /// <summary>
    /// True when the name begins with "WS", "T" or "S", compared ordinally and so case-sensitively.
    /// An empty name gives false.
    /// </summary>
    protected bool IsAllowedDepartment(string depName)
    {
        return depName.IndexOf("WS", StringComparison.Ordinal) == 0
               || depName.IndexOf("T", StringComparison.Ordinal) == 0
               || depName.IndexOf("S", StringComparison.Ordinal) == 0;
    }

    /// <summary>
    /// reads the list of names of attachable user profiles from the XMLDef of the object named "IXVIVAN_UserLogin" of type "UserLogin"
    /// </summary>
    /// <returns>list of attachable user profiles</returns>
    private AlfaRefArray GetConfiguredProfiles()
    {
        var profilesXml = Cntx.ModelSource.ViewManager.GetXmlObjectDef("IXVIVAN_UserLogin");

        if (profilesXml == null)
        {
            // A missing configuration object makes Login throw before any transaction starts.
            throw new Exception(SolTr.Translate("login error: xml object IXVIVAN_UserLogin not found in database."));
        }

        var userLoginDef = profilesXml.XmlDef;

        //parse xml document and get value of attribute "Names" of element "AttachProfiles"
        var profileNames = "";

        var memStream = (System.IO.MemoryStream)null;
        var writer = (System.IO.StreamWriter)null;
        var reader = (System.Xml.XmlTextReader)null;

        try
        {
            memStream = new System.IO.MemoryStream();
            writer = new System.IO.StreamWriter(memStream);
            writer.Write(userLoginDef);
            writer.Flush();

            memStream.Position = 0;

            reader = new System.Xml.XmlTextReader(memStream);
            reader.DtdProcessing = System.Xml.DtdProcessing.Ignore;
            reader.XmlResolver = null;

            while (reader.Read())
            {
                // If several AttachProfiles elements carry Names, the last one read wins.
                if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "AttachProfiles")
                {
                    for (var i = 0; i < reader.AttributeCount; i++)
                    {
                        reader.MoveToAttribute(i);
                        if (reader.Name == "Names")
                        {
                            profileNames = reader.Value;
                        }
                    }
                }
            }
        }
        finally
        {
            //release resources
            if (memStream != null)
            {
                memStream.Close();
            }

            if (writer != null)
            {
                writer.Close();
            }

            if (reader != null)
            {
                reader.Close();
            }
        }

        var names = new AlfaStrArray(profileNames, ",");

        if (names.Count == 0)
        {
            return new AlfaRefArray();
        }

        var sql = new AlfaSql("ALFA_USERPROFILE", "")
        {
            Where = "(OR "
        };

        // For Names "P1,P2" the filter becomes "(OR  NAME like 'P1' NAME like 'P2' )", with single
        // quotes doubled.
        foreach (var name in names)
        {
            sql.Where = sql.Where + " NAME like '" + name?.Replace("'", "''") + "'";
        }

        sql.Where += " )";

        var ds = Cntx.GetDataSet(sql);

        if (ds == null)
        {
            return new AlfaRefArray();
        }

        return ds.GetRowsReferences();
    }

    /// <summary>
    /// Authomatically create user logins and assign user profiles configured in xml document "UserLogin"
    /// </summary>
    /// <param name="anInfo"></param>
    public void Login(AlfaLoginInfo anInfo)
    {
        // The internal user name is compared for equality after doubling quotes, so wildcard
        // characters in it match only themselves.
        var userName = AlfaUserManager.GetInternalUserName(anInfo.Username, true);
        var sql = new AlfaSql("Person", "USER_NAME")
        {
            Where = "USER_NAME = '" + userName?.Replace("'", "''") + "'"
        };

        var ds = Cntx.GetDataSet(sql);
        var profileRefArray = GetConfiguredProfiles();

        // Without configured profiles, no person is created or changed.
        if (profileRefArray.Count == 0)
        {
            return;
        }

        Cntx.StartTransaction();
        var success = false;

        try
        {
            AlfaReference personRef;

            // When no Person has this USER_NAME, a new one is created with it. Otherwise the first
            // matching row is fetched for update before its values change.
            if (ds == null || ds.Count == 0)
            {
                var inst = Cntx.CreateInstance("Person");
                inst.PutValue("USER_NAME", userName);
                personRef = inst.Reference;
            }
            else
            {
                personRef = ds[0].Reference;
                Cntx.GetInstanceForUpdate(personRef);
            }

            Cntx.PutValue(personRef, "TYPE", 1);

            // Each configured profile is related to the person, whether the person is new or
            // already existed.
            for (var i = 0; i < profileRefArray.Count; i++)
            {
                Cntx.AddRelation(personRef, "PROFILES", profileRefArray[i]);
            }

            success = true;
        }
        finally
        {
            // Commits only if every step before it completed. When any call throws, the
            // transaction ends with false and the exception still propagates.
            Cntx.EndTransaction(success);
        }
    }
}
