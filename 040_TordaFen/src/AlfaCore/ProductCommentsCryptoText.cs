/*
 * Finds the encrypted product-comments file in the directory of the loaded assembly, then either
 * reports whether it exists or decrypts its text with the base class's default key and vector. Any
 * exception is logged and turned into false or an empty string rather than thrown.
 */
using System;
using System.IO;
using QuanoLix;

namespace AlfaCore
{
    public class ProductCommentsCryptoText:AlfaCryptoText
    {
        public const string FileName = "ProductComments.actxt";
        public bool Exists()
        {
            try
            {
                string myfolder = Path.GetDirectoryName(typeof(ProductCommentsCryptoText).Assembly.Location);
                string path = myfolder + "\\" + FileName;
                var fileinfo = new FileInfo(path);
                return fileinfo.Exists;
            }
            catch (Exception lEx)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, lEx.Message, lEx);
                return false;
            }
        }

        public string GetText()
        {
            try
            {
                string myfolder = Path.GetDirectoryName(typeof(ProductCommentsCryptoText).Assembly.Location);
                string path = myfolder + "\\" + FileName;
                // The base class already catches and logs decryption and file-open errors and
                // returns an empty string, so this catch only sees errors from building the path.
                return DecryptTextFromFile(path);
            }
            catch (Exception lEx)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, lEx.Message, lEx);
                return "";
            }
        }
    }
}
