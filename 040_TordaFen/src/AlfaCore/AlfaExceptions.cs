using System;
using System.ComponentModel;

namespace AlfaCore;

/// <summary>
/// Failures of the user management (login, password, license, user records) that are not
/// numbered AlfaError codes. The description is the untranslated message shown to the user.
/// </summary>
[Serializable]
public enum AlfaExceptions
{
    [Description("The login has failed.")] LOGIN_EXCEPTION,
    [Description("The login has failed.")] UNMANAGED_LOGIN_EXCEPTION,
    [Description("The user name is invalid.")] INVALID_USERNAME,
    [Description("The user name is not known to the Active Directory.")] INVALID_USERNAME_ADEXCEPTION,
    [Description("The password is invalid.")] INVALID_PASSWORD_EXCEPTION,
    [Description("The password does not satisfy the password criteria.")] PASSWORD_CRITERIAS,
    [Description("The login is locked.")] LOGIN_LOCKED,
    [Description("The login of visitors has been denied.")] VISITOR_LOGIN_DENIED,
    [Description("The login details of the user are not available.")] USER_LOGIN_DETAILS_NOT_AVAILABLE,
    [Description("Invalid object reference.")] INVALID_OBJECT_REFERENCE,
    [Description("The class was not found.")] CLASS_NOT_FOUND_EXCEPTION,
    [Description("The number of licensed users has been exceeded.")] LICENSE_NUMBER_EXCEEDED,
}
