/*
 * Checks an HMAC authorization header on an incoming message. Validate rejects a missing sender
 * ID, a missing header, a scheme other than HMAC and an empty body. It then resolves the sender's
 * key and compares the header's value with an HMAC-SHA256 of the body. The outcome is returned as
 * a TeamsAuthResponse holding a success flag and a translated error message.
 */
using System;
using System.IdentityModel.Tokens;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using QuanoLix;
using AlfaCore;
using Newtonsoft.Json;

namespace SolnoLor.Code
{
  public class TeamsAuthResponse
  {
    public TeamsAuthResponse(bool authSuccessful, string errorMessage)
    {
      AuthSuccessful = authSuccessful;
      ErrorMessage = errorMessage;
    }
    public bool AuthSuccessful { get; private set; }

    public string ErrorMessage { get; private set; }
  }

  public class TeamsAuthProvider
  {
    public static TeamsAuthResponse Validate(AuthenticationHeaderValue authenticationHeaderValue, string messageContent, string claimedSenderId)
    {
      if (string.IsNullOrEmpty(claimedSenderId))
      {
        return new TeamsAuthResponse(false, Tr.Translate("ID not valid"));
      }

      if (authenticationHeaderValue == null)
      {
        return new TeamsAuthResponse(false, Tr.Translate("Authentication header not present on request."));
      }

      // The scheme test is ordinal and case-sensitive, so a scheme of hmac is rejected.
      if (!string.Equals("HMAC", authenticationHeaderValue.Scheme))
      {
        return new TeamsAuthResponse(false, Tr.Translate("Incorrect authorization header scheme."));
      }

      if (string.IsNullOrEmpty(messageContent))
      {
        return new TeamsAuthResponse(false, Tr.Translate("Unable to validate authentication header for messages with empty body."));
      }

      string hmacValue = authenticationHeaderValue.Parameter;
      string aKeyRef = "";
      // The key comes from passing $ plus the sender ID through the application's server
      // variables; an empty result makes ValidateCurrentKey return false.
      if (!string.IsNullOrEmpty(claimedSenderId)) aKeyRef = AlfaWebApplication.Alias.ApplyServerVarsTo("$" + claimedSenderId, false);

      if (ValidateCurrentKey(aKeyRef, hmacValue, messageContent))
      {
        return new TeamsAuthResponse(true, null);
      }
      return new TeamsAuthResponse(false, Tr.Translate("Unauthorized."));
    }

    /// <summary>
    /// The key must be base64. The body is hashed as UTF-8 and the hash is base64-encoded before
    /// comparison. A key that is not valid base64 throws, is logged and counts as a mismatch.
    /// </summary>
    private static bool ValidateCurrentKey(string aKey, string providedHmacValue, string messageContent)
    {
      if (!string.IsNullOrEmpty(aKey))
      {
        string computedHmacValue = null;

        try
        {
          var messageBytes = Encoding.UTF8.GetBytes(messageContent);
          var keyBytes = Convert.FromBase64String(aKey);
          using (var hmacsha256 = new HMACSHA256(keyBytes))
          {
            byte[] hash = hmacsha256.ComputeHash(messageBytes);
            computedHmacValue = Convert.ToBase64String(hash);
          }
          if (FixedTimeEquals(providedHmacValue, computedHmacValue))
          {
            return true;
          }
        }
        catch (Exception ex)
        {
          LogHelper.WriteDebug(LogSubjects.None, ex.Message);
        }
      }
      return false;
    }

    /// <summary>
    /// Does not stop at the first mismatch: a length difference or any differing character sets
    /// bits in diff. For ab against ac, the lengths XOR to 0 and b XOR c gives 1, so the result is
    /// false.
    /// </summary>
    private static bool FixedTimeEquals(string a, string b)
    {
      if (a == null || b == null) return false;
      int diff = a.Length ^ b.Length;
      for (int i = 0; i < a.Length && i < b.Length; i++)
      {
        diff |= a[i] ^ b[i];
      }
      return diff == 0;
    }
  }
}
