/*
 * Describes a block of HTML sent to the client: the element it targets, how it is inserted, and
 * the markup itself. The allowed insert modes are given as constants.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaHtmlBlockClientModel
    {
        #region inserttype definitions
        public const string InsertType_Inner = "inner";
        public const string InsertType_Outer = "outer";
        public const string InsertType_AddItem = "additem";
        public const string InsertType_OuterKeepStyle = "outer-keep-style";
        #endregion

        #region public members
        public string sourceid { get; set; }

        /// <summary>
        /// Expected to hold one of the InsertType_ constants, but nothing here checks the value.
        /// </summary>
        public string inserttype { get; set; }

        public string content { get; set; }
        #endregion
    }
}
