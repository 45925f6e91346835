/*
 * Produces generated names for two login form fields and two generated keys, all made only of
 * letters and digits derived from new identifiers. The constructor fills all four values once, and
 * the properties let callers read or replace them. A static routine reads every eleventh character
 * of a string, starting at the eleventh.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using PrideRen;


namespace TelbeVo
   {
   public class EncryptedLoginData
      {
      string userAttr = "";
      string pwdAttr = "";
      string uKey = "";
      string pKey = "";
      public const string SessionKey = "lgnencrdt";

      public EncryptedLoginData()
         {
         userAttr=GetFieldId();
         pwdAttr=GetFieldId();
         pKey = GetEncrString(QuanoLix.AlfaGuid.New() + QuanoLix.AlfaGuid.New());
         uKey = GetEncrString(QuanoLix.AlfaGuid.New() + QuanoLix.AlfaGuid.New());
         }

      public string UserAttr { get => userAttr; set => userAttr = value; }
      public string PwdAttr { get => pwdAttr; set => pwdAttr = value; }
      public string UKey { get => uKey; set => uKey = value; }
      public string PKey { get => pKey; set => pKey = value; }

      /// <summary>
      /// Keeps the characters at indices 10, 21, 32 and so on, so a 22-character input gives the
      /// two characters at 10 and 21. Null returns null, and any input shorter than 11 characters
      /// gives an empty string because the loop never runs.
      /// </summary>
      public static string DecryptString(string aStr)
         {
         if (aStr == null) return null;
         string strOut = "";
         if (!string.IsNullOrEmpty(aStr) || (aStr.Length >= 11))
         for (int i = 10; i < aStr.Length; i += 11)
            {
            strOut += aStr[i].ToString();
            }
    
          return strOut;

         }

      /// <summary>
      /// The id is the first letter found in a new identifier, or 'p' when it has none, followed by
      /// the first 30 characters of the identifier's encoded form. Substring throws if that encoded
      /// form is shorter than 30 characters.
      /// </summary>
      string GetFieldId()
         {
         string guid = QuanoLix.AlfaGuid.New();
         char charToStart = 'p';
         for (int i = 0; i < guid.Length; i++)
            {
            char c = guid[i];
            if (char.IsLetter(c))
               {
               charToStart = c;
               break;
               }
            }
         return charToStart.ToString() + GetEncrString(guid).Substring(0, 30);
         }

      /// <summary>
      /// Base64-encodes the UTF-8 bytes, then replaces each character that is not a letter or digit
      /// ('+', '/' or '=') with a random decimal digit. The output keeps the Base64 length but
      /// contains only letters and digits.
      /// </summary>
      string GetEncrString(string fromString)
         {
        string base64String = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(fromString), Base64FormattingOptions.None);


         using (RandomNumberGenerator r = RandomNumberGenerator.Create())
            {
            byte[] randomByte = new byte[1];

            string outstring = "";
            for (int i = 0; i < base64String.Length; i++)
               {
               char c = base64String[i];
               if (!char.IsLetterOrDigit(c))
                  {
                  r.GetBytes(randomByte);
                  // A random byte modulo 10 gives 0 to 9, so byte 237 becomes the single character
                  // '7', formatted with the invariant culture.
                  c = (randomByte[0] % 10).ToString(CultureInfo.InvariantCulture)[0];
                  }

               outstring = outstring + c.ToString() ;
               }
            return (outstring);
            }
         }

      }
   }
