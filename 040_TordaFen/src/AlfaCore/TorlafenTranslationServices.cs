using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using QuanoLix;
using System.Xml;
using AlfaCore;

namespace AlfaCore
{
    public class TranslatableString
    {
        public string Text = "";
        public string OwnerName = "";
        public string OwnerType = "";
        public AlfaAccessibility Accessibility = AlfaAccessibility.Public;
        public TranslatableString(string aText, string ownerType, string ownerName, AlfaAccessibility access = AlfaAccessibility.Public)
        {
            Text = aText;
            Accessibility = access;
            OwnerType = ownerType;
            OwnerName = ownerName;
        }
    }

    /// <summary>
    /// Add overload that wraps the text, owner and visibility in a TranslatableString.
    /// </summary>
    public class TranslatableStringArray : List<TranslatableString>
    {
        public void Add(string aText, string ownerType, string ownerName, AlfaAccessibility access = AlfaAccessibility.Public)
        {
            TranslatableString ts = new TranslatableString(aText, ownerType, ownerName, access);
            Add(ts);
        }
    }

    public class AutoTranslatorUtils
    {
        public static string GetExceptionMessage(Exception ex, string extendedDetails = "")
        {
            try
            {
                string status = "";
                string message = ex?.Message;

                // The innermost exception's message is preferred. If that message is empty, the
                // outer message set above is kept.
                while (ex != null && ex.InnerException != null) { ex = ex.InnerException; }
                if (ex != null && !string.IsNullOrEmpty(ex.Message)) { message = ex.Message; }

                if (!string.IsNullOrEmpty(extendedDetails) && !message.Contains(extendedDetails)) { message += "\r\n" + string.Format(Tr.Translate("Additional error details:\r\n{0}"), extendedDetails); }

                return GetExceptionMessage(status, message);
            }
            catch (Exception) { return GetExceptionMessage("", ex?.Message); }
        }

        /// <summary>
        /// A space is added only when both parts are present. Example: status "" with message
        /// "Timeout" gives "Timeout", and status "403" with message "Denied" gives "403 Denied".
        /// </summary>
        public static string GetExceptionMessage(string status, string message)
        {
            string extendedMessage = status;
            if (!string.IsNullOrEmpty(message))
            {
                if (!string.IsNullOrEmpty(extendedMessage))
                    extendedMessage += " ";
                extendedMessage += message;
            }
            return string.Format(Tr.Translate("The request to get automated translations returned an error: {0}"), extendedMessage);
        }


        /// <summary>
        /// The name must match an enum member exactly, including case. A null or unknown name gives
        /// AutoTranslator.None.
        /// </summary>
        public static AutoTranslator Convert(string type)
        {
            if (type == AutoTranslator.Azure.ToString())
                return AutoTranslator.Azure;
            else if (type == AutoTranslator.AWS.ToString())
                return AutoTranslator.AWS;
            else if (type == AutoTranslator.Google.ToString())
                return AutoTranslator.Google;
            else if (type == AutoTranslator.GoogleAdvanced.ToString())
                return AutoTranslator.GoogleAdvanced;
            else if (type == AutoTranslator.AzureCognitive.ToString())
                return AutoTranslator.AzureCognitive;
            else if (type == AutoTranslator.Test.ToString())
                return AutoTranslator.Test;
            else if (type == AutoTranslator.DeepL.ToString())
                return AutoTranslator.DeepL;
            else
                return AutoTranslator.None;
        }

        ///<summary>
        /// Prepare a string with HTML for translation 
        /// by ensuring that certain attributes will not be translated. 
        /// Search for and encode attributes in HTML that contain any data:image content.
        /// For example: src="data:image/jpeg;base64,asdafdsfdsdfsdsfdsfdsfdsf"
        ///</summary>
        public static Tuple<string, Dictionary<string, string>> EncodeAttributeContent(string inputString)
        {
            string toSearch = "data:image";
            string aKeyPrefix = "TORLAFEN-SRC-";

            // The returned dictionary maps each placeholder key to its original text. Pass it to
            // DecodeAttributeContent after translation to restore the content.
            return EncodeAttributeContent(inputString, toSearch, aKeyPrefix);
        }


        ///<summary>
        /// Prepare a string with HTML for translation 
        /// by ensuring that certain attributes will not be translated. 
        /// Search for and encode attributes in HTML based on a specific content.
        /// For example: src="data:image/jpeg;base64,asdafdsfdsdfsdsfdsfdsfdsf"
        ///</summary>
        private static Tuple<string, Dictionary<string, string>> EncodeAttributeContent(string inputString, string toSearch, string aKeyPrefix)
        {
            //The result is a stirng with the HTML with attributes replaced and a dictionary 
            //relating the keys that are in place of attributes and their original content.
            string retHtml = inputString;
            Dictionary<string, string> aList = new Dictionary<string, string>();

            XmlDocument doc = new XmlDocument();
            try
            {
                // LoadXml needs well-formed XML with a single root element. Many HTML fragments
                // fail here and fall through to the plain text search in the catch block.
                doc.LoadXml(inputString);
                int ctr = 0;
                XmlNodeList allNodes = doc.GetElementsByTagName("*");
                for (int n = 0; n < allNodes.Count; n++)
                {
                    for (int a = 0; a < allNodes[n].Attributes.Count; a++)
                    {
                        // The whole attribute value is keyed whenever it contains toSearch
                        // anywhere, not just at its start.
                        if (allNodes[n].Attributes[a].Value.Contains(toSearch))
                        {
                            // The counter keeps keys unique, so aList.Add never meets a duplicate
                            // key. Example: the third match gets "TORLAFEN-SRC-2".
                            string key = aKeyPrefix + ctr.ToString();
                            ctr++;
                            string original = allNodes[n].Attributes[a].Value;
                            allNodes[n].Attributes[a].Value = key;
                            aList.Add(key, original);
                        }
                    }
                }
                // OuterXml writes the document out again, so the formatting and quoting can differ
                // from inputString even when no attribute was replaced.
                retHtml = doc.OuterXml;
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.General, "EncodeAttributeContent: html content to transalte does not have a correct syntax: " + e.Message);
                return EncodeAttributeContentPlainSearch(inputString, toSearch, aKeyPrefix);
            }

            Tuple<string, Dictionary<string, string>> ret = new Tuple<string, Dictionary<string, string>>(retHtml, aList);
            return ret;
        }



        ///<summary>
        /// Prepare a string with HTML for translation 
        /// by ensuring that certain attributes will not be translated. 
        /// Search for and encode attributes in HTML based on a specific content.
        /// Plain search based on quote-mark enclosure and the first close quote-mark.
        /// For example: src="data:image/jpeg;base64,asdafdsfdsdfsdsfdsfdsfdsf"
        ///</summary>
        private static Tuple<string, Dictionary<string, string>> EncodeAttributeContentPlainSearch(string inputString, string toSearch, string aKeyPrefix)
        {
            string retHtml = inputString;
            Dictionary<string, string> aList = new Dictionary<string, string>();

            try
            {

                retHtml = inputString;
                aList = new Dictionary<string, string>();
                int ctr = 0;
                int prevPosition = 0;
                int currPosition = retHtml.IndexOf(toSearch);

                while (currPosition >= 0)
                {
                    string oKey = aKeyPrefix + ctr.ToString();
                    string part1 = retHtml.Substring(0, currPosition);
                    string part2 = retHtml.Substring(currPosition);

                    //Ensure the src content is defined within an HTML tag
                    int openingTagPos = part1.LastIndexOf("<");
                    int closingTagPos = part1.LastIndexOf(">");
                    // Outside a tag when the last '>' comes after the last '<'. With no '<' at all
                    // both positions are -1, so text that has no tag before it is also treated as
                    // outside and skipped.
                    if (closingTagPos >= openingTagPos)
                    {
                        //we are out of an html tag and we are not in a definition of an html attribute, look for another instanbce
                        prevPosition = currPosition + 1;

                        // This stops a match at the very end of the string from pushing the start
                        // index past the end.
                        if (prevPosition >= retHtml.Length)
                            break; //no more instances for this, break out

                        currPosition = retHtml.IndexOf(toSearch, prevPosition);

                        //we look for the next location
                        continue;
                    }


                    string macroText = "";
                    int pos2Dbl = part1.LastIndexOf('\"');
                    int pos2Sgl = part1.LastIndexOf('\'');
                    // The two positions are equal only when both are -1, meaning no quote came
                    // before this occurrence.
                    if (pos2Dbl > pos2Sgl)
                        macroText = "\""; //use a double quote for the macro control
                    else
                    if (pos2Dbl < pos2Sgl)
                        macroText = "\'"; //use a single quote for the macro control

                    // A missing quote stops processing of all later occurrences, not just this
                    // one. Whatever was replaced so far is still returned.
                    if (string.IsNullOrEmpty(macroText)) //we did not find a src value declared within quotation marks
                        break; //we do not serve any more instances

                    // The closing quote is looked up from the toSearch position onward. Any text
                    // in the attribute value before toSearch stays in part1, so the stored value
                    // starts at toSearch rather than at the opening quote. The XML path stores the
                    // whole attribute value instead.
                    int iClosePos = part2.IndexOf(macroText);

                    if (iClosePos < 0) //we did not find the end of the quote, invalid syntax, we cannot process this instanec
                        break; //no more instances to be processed

                    string sourceSrc = part2.Substring(0, iClosePos);
                    part2 = part2.Substring(iClosePos);

                    aList.Add(oKey, sourceSrc);

                    retHtml = part1 + oKey + part2;
                    // The search restarts at prevPosition, which only moves forward when an
                    // occurrence is skipped. Occurrences that were replaced no longer match,
                    // because the key text does not contain toSearch, so the loop still ends.
                    currPosition = retHtml.IndexOf(toSearch, prevPosition);

                    ctr++;
                }


                Tuple<string, Dictionary<string, string>> ret = new Tuple<string, Dictionary<string, string>>(retHtml, aList);
                return ret;
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.General, "EncodeAttributeContentPlainSearch: html content to transalte does not have a correct syntax: " + e.Message);
            }

            //Something went wrong, return the original string
            Tuple<string, Dictionary<string, string>> ret1 = new Tuple<string, Dictionary<string, string>>(inputString, new Dictionary<string, string>());
            return ret1;
        }



        ///<summary>
        /// Decode a string, previously encoded with EncodeAttributeContent 
        /// by ensuring that certain attributes will not be translated. 
        /// Search for and encode attributes in HTML that contain any data:image content.
        /// For example: src="data:image/jpeg;base64,asdafdsfdsdfsdsfdsfdsfdsf"
        ///</summary>
        public static string DecodeAttributeContent(string inputString, Dictionary<string, string> values)
        {
            string retHtml = inputString;

            // A null or empty input, or a null map, is returned as is.
            if (!string.IsNullOrEmpty(retHtml) && values != null)
            {
                foreach (var v in values.OrderByDescending(k => k.Key.Length))
                {
                    retHtml = retHtml.Replace(v.Key, v.Value);
                }
            }

            return retHtml;
        }
    }
}
