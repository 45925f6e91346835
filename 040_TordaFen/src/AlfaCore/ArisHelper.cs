/*
 * Offers static lookups keyed by type codes (a display name, a number and a link kind), each read
 * from Hashtables that Init fills once on first use. CompressGuid repacks the hex digits of a GUID
 * string into a shorter text. Every lookup method calls Init before it reads, so callers need no
 * setup order. Unknown codes fall back to a default value rather than failing.
 */
using System.Collections;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// ARISHelper class
    /// </summary>
    public static class ArisHelper
    {
        private static Hashtable voc 		= null;
        private static Hashtable enums 		= null;
        private static Hashtable linkTypes 	= null;
        /// <summary>
        /// Guards the one-time fill in Init so that concurrent first calls cannot build the tables
        /// twice.
        /// </summary>
        private static readonly object lockObject = new object();

        /// <summary>
        /// Private Init method
        /// </summary>
        private static void Init()
        {
            lock (lockObject)
            {
                // voc also serves as the "already filled" flag; later calls take the lock, see it
                // set and return at once.
                if (voc == null)
                {
                    voc = new Hashtable();
                    enums = new Hashtable();
                    linkTypes = new Hashtable();
                
                    voc["OT_FUNC"] = "Function";
                    voc["OT_ERM_ATTR"] = "ERM attribute";
                    voc["OT_ENT_TYPE"] = "Entity type";
                    voc["OT_RELSHP_TYPE"] = "Relationship type";
                    voc["OT_ENUM"] = "Enumeration";			
                    voc["AT_NAME"] = "Name";
                    voc["AT_DESC"] = "Description";
                    voc["CT_DEF"] = "defines";
                    voc["CT_IS_DESC_FOR_1"] = "describes";
                    voc["CT_HAS_2"] = "is assigned to";
                    voc["MT_EERM"] = "eERM";
                    voc["MT_EEPC"] = "EPC";
                    voc["MT_IS_CONTEXT"] = "Service allocation diagram";
                    voc["MT_FUNC_ALLOC_DGM"] = "Function allocation diagram";
                    voc["MT_VAL_ADD_CHN_DGM"] = "Value-added chain diagram";
                    voc["MT_BPMN_COLLABORATION_DIAGRAM"] = "BPMN collaboration diagram (BPMN 2.0)";
                    voc["MT_STRATEGY_DIAGRAM"] = "Strategy diagram";
                    voc["MT_STRATEGY_ALLOCATION_DIAGRAM"] = "Strategy allocation diagram";
                    voc["MT_PERFORM_TREE"] = "Product/Service tree";
                    voc["MT_SWOT_DIAGRAM"] = "SWOT diagram";
                    voc["MT_BUSINESS_MODEL_CANVAS"] = "Business Model Canvas";
                    voc["MT_KPI_ALLOC_DGM"] = "KPI allocation diagram";
                    voc["MT_KPI_TREE"] = "KPI Tree";
                    
                    // Only these three model codes have numbers; GetEnumNum returns -1 for every
                    // other code.
                    enums["MT_VAL_ADD_CHN_DGM"] = 12;
                    enums["MT_EEPC"] = 13;
                    enums["MT_STRATEGY_DIAGRAM"] = 256;
                    
                    linkTypes["MT_VAL_ADD_CHN_DGM"] = "chain";
                    linkTypes["MT_EEPC"] = "process";
                }
            }
        }
    
        /// <summary>
        /// GetTypeName method
        /// </summary>
        public static string GetTypeName(string aStr)
        {
            Init();
            // An unknown code gives null, and an empty display name is treated the same way, so
            // the code itself is returned; for example "OT_X" comes back as "OT_X".
            string name = voc[aStr] as string;
            if (string.IsNullOrEmpty(name))
            {
                return aStr;
            }
            return name;
        }

        /// <summary>
        /// GetEnumNum method
        /// </summary>
        public static int GetEnumNum(string aStr)
        {
            Init();
            object enumNum = enums[aStr];
            if (enumNum != null)
            {
                return (int) enumNum;
            }
            return -1;
        }
    
        /// <summary>
        /// GetDiagramLinkType method
        /// </summary>
        public static string GetDiagramLinkType(string aStr)
        {
            Init();
            string linkType = linkTypes[aStr] as string;
            if (string.IsNullOrEmpty(linkType))
            {
                // Codes other than the two listed, such as "MT_EERM", get "default".
                return "default";
            }
            return linkType;
        }

        /// <summary>
        /// CompressGuid method
        /// </summary>
        public static string CompressGuid(string aGUID)
        {
            // The 64-entry alphabet lets each output character carry exactly 6 bits.
            char[] digits=("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_").ToCharArray();

            string s = string.Empty;
    
            int dwInputBuffer = 0;		//buffer for 32 bits
            int dwInputCount = 0;		//Number of vaild bits in the buffer
            int dwVal;
            char[]guidC =aGUID.ToCharArray();
            foreach(char c in guidC)
            {
    
                // Braces, dashes and any other non-hex characters are skipped, so braced and plain
                // forms of a GUID give the same result. 32 hex digits give 128 bits, which become
                // 21 full characters plus one padded character, 22 in all.
                if(c >= '0' && c <= '9')
                    dwVal = (int)(c - '0');
                else if(c >= 'a' && c <= 'f')
                    dwVal = (int)(10 + c - 'a');
                else if(c >= 'A' && c <= 'F')
                    dwVal = (int)(10 + c - 'A');
                // other char value will ignore
                else continue;
    
                // Each hex digit adds 4 bits. Whenever 6 or more are buffered, the top 6 become
                // one output character and are cleared from the buffer. At most 5 bits stay
                // behind, so the buffer never holds more than 9 bits and cannot overflow.
                dwInputBuffer = (dwInputBuffer << 4) + dwVal;
                dwInputCount += 4;
                while (dwInputCount >= 6)
                {
                    dwInputCount -= 6;
                    // Trace for "0F": '0' leaves the buffer at 0 with count 4. 'F' makes the
                    // buffer 15 with count 8, so 15>>2 = 3 is emitted as 'D', and the buffer
                    // becomes 3 with count 2.
                    int dwc = dwInputBuffer >> dwInputCount;
                    dwInputBuffer ^= dwc << dwInputCount;
    
                    s += digits[dwc].ToString();
                }
            }
            // Leftover bits are shifted up to fill 6 bits; continuing the "0F" trace, 3<<4 = 48 is
            // emitted as 'w', giving "Dw".
            if(dwInputCount >0)
                s +=digits[dwInputBuffer<<(6-dwInputCount)].ToString();
    
            return s;
        }
    }
}
