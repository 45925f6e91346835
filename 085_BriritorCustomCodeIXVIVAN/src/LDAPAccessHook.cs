/*
 * On LDAP create or update of a Person, fills TECH_NAME with a display name built from the
 * person's fields; other classes are ignored. When Name is set, only TECH_NAME is written.
 * Otherwise Name, FirstName and TECH_NAME are derived from the e-mail address or the user name,
 * and an external marker is added for user names with the configured prefix.
 */
using System;
using QuanoLix;
using AlfaCore;
using ITPlanSolution;

namespace Briritor.CustomCode.IXVIVAN;

/// <summary>
/// Hook for LDAPAccess
/// </summary>
class LDAPAccessHook : AlfaExecutable
{
    private readonly string _personExternalPrefix = "qx";

    /// <summary>
    /// Hook method for LDAP operation
    /// </summary>
    /// <param name="anInstRef"></param>
    /// <param name="aClassMap"></param>
    public void OnCreateLDAPInstance(AlfaReference anInstRef, AlfaExternalObject aClassMap)
    {
        OnLDAPInstanceOperation(anInstRef, aClassMap);
    }

    /// <summary>
    /// Hook method for LDAP operation
    /// </summary>
    /// <param name="anInstRef"></param>
    /// <param name="aClassMap"></param>
    public void OnUpdateLDAPInstance(AlfaReference anInstRef, AlfaExternalObject aClassMap)
    {
        OnLDAPInstanceOperation(anInstRef, aClassMap);
    }

    /// <summary>
    /// Set first letter to upper case
    /// </summary>
    /// <param name="aStr"></param>
    /// <returns></returns>
    private string SetUpperLetter(string aStr)
    {
        // Strings of at most one character are uppercased whole, and longer ones only at the first
        // character, so "abc" becomes "Abc".
        if (aStr.Length <= 1)
        {
            aStr = aStr.ToUpper();
        }
        else
        {
            aStr = char.ToUpper(aStr[0]) + aStr.Substring(1);
        }

        return aStr;
    }

    /// <summary>
    /// Update user profile
    /// </summary>
    /// <param name="instRef"></param>
    /// <param name="classMap"></param>
    private void OnLDAPInstanceOperation(AlfaReference instRef, AlfaExternalObject classMap)
    {
        if (classMap.AlfaClass != "Person")
        {
            return;
        }

        var name = Cntx.GetStrValue(instRef, "Name");
        var firstName = Cntx.GetStrValue(instRef, "FirstName");
        var userName = Cntx.GetStrValue(instRef, "USER_NAME");


        name = SetUpperLetter(name);
        firstName = SetUpperLetter(firstName);


        var techName = name;

        // With a Name, TECH_NAME is "Name, FirstName": Name "abc" and FirstName "xyz" give "Abc,
        // Xyz". The capitalised Name and FirstName are not written back.
        if (techName != "")
        {
            techName = techName + ", " + firstName;
        }
        else
        {
            var eMail = Cntx.GetStrValue(instRef, "EMail");

            if (eMail != "")
            {
                // For "first.last@host", the part before '@' is split at '.', giving FirstName
                // "First", Name "Last" and TECH_NAME "Last, First". A part without a dot fills
                // only Name.
                var email = new AlfaStrArray(eMail, '@');

                if (email.Count > 1)
                {
                    var name1 = new AlfaStrArray(email[0], '.');
                    firstName = "";
                    name = "";

                    if (name1.Count > 1)
                    {
                        firstName = SetUpperLetter(name1[0]);
                        name = SetUpperLetter(name1[1]);
                    }
                    else
                    {
                        name = SetUpperLetter(name1[0]);
                    }

                    if (name != "")
                    {
                        techName = name;
                    }

                    if (techName != "" && firstName != "")
                    {
                        if (techName != "")
                        {
                            techName += ", ";
                        }

                        techName += firstName;
                    }
                }

                // When neither Name nor the address yields anything, the capitalised user name
                // serves as both TECH_NAME and Name.
                if (techName == "")
                {
                    userName = SetUpperLetter(userName);
                    techName = userName;
                    name = userName;
                }
            }

            // A user name starting with "qx" in any letter case, such as "QX100", gets " (extern)"
            // appended. This applies only when Name was empty.
            if (userName.ToUpper().IndexOf(_personExternalPrefix.ToUpper(), StringComparison.Ordinal) == 0)
            {
                techName += " (extern)";
            }

            Cntx.PutValue(instRef, "TECH_NAME", techName);
            Cntx.PutValue(instRef, "FirstName", firstName);
            Cntx.PutValue(instRef, "Name", name);
        }

        Cntx.PutValue(instRef, "TECH_NAME", techName);
    }
}
