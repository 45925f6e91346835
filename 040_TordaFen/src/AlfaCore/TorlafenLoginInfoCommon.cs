/*
 * Holds one user's login data (username, password bytes, password-check and visitor flags, and an
 * authentication GUID string), with a constructor that copies these from an AlfaLoginInfo.
 */
using System;
using System.Security.Cryptography;
using QuanoLix;



namespace AlfaCore
{
    [Serializable]
    /// <summary>
    /// Use this class instead of TorlafenLoginInfo
    /// </summary>
    public class AlfaLoginInfoCommon
    {
        /// <summary>
        /// Defaults when nothing is assigned: a fixed username literal, no password, password
        /// checking on, not a visitor and an empty AuthGuid.
        /// </summary>
        private string username = "BRIRITOR";
        private byte[] password = null;
        private bool bCheckPwd = true;
        private bool bVisitor = false;

        public AlfaProducts AlfaProduct;

        private string authGuid = "";

        public AlfaLoginInfoCommon()
        {

        }

        /// <summary>
        /// Copies everything except Password and TorlafenProduct, which keep their defaults.
        /// Username is assigned to the field directly, so it is not upper-cased.
        /// </summary>
        public AlfaLoginInfoCommon(AlfaLoginInfo anInfo)
        {

            username = anInfo.Username;
            bCheckPwd = anInfo.IsCheckPassword;
            bVisitor = anInfo.IsVisitor;
            authGuid = anInfo.AuthGuid;
        }
        public string AuthGuid
        {
            get { return authGuid; }
            set { authGuid = value; }
        }


        public string Username
        {
            get
            {
                return username;
            }

            set
            {
                // Every name set through this property is upper-cased culture-invariantly, so abc
                // is stored as ABC; a null value throws NullReferenceException.
                username = value.ToUpperInvariant();
            }
        }


        public byte[] Password
        {
            get
            {
                return password;
            }

            set
            {
                // Stores the caller's array reference, so later changes to that array show here.
                password = value;
            }
        }

        public bool IsCheckPassword
        {
            get
            {
                return bCheckPwd;
            }

            set
            {
                bCheckPwd = value;
            }
        }

        public bool IsVisitor
        {
            get
            {
                return bVisitor;
            }

            set
            {
                bVisitor = value;
            }
        }

        public override string ToString()
        {
            // Concatenating the byte array adds its type name, or nothing when it is null, never
            // the password bytes.
            return "Username: " + this.username + "\r\n" + "Password: " + this.password + "\r\n";
        }
    }
}
