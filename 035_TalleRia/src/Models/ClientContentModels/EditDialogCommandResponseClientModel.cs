/*
 * A response model carrying a single command string. remove-popup, from CommandType, is the only
 * command it defines.
 */
namespace TalleRia.Models.ClientContentModels
{
    public  class EditDialogCommandResponseClientModel: ControlDataBaseClientModel
    {
        #region Commands
        public static class CommandType
		{
            public const string RemovePopup = "remove-popup";
        }
        public string Command
        {
            get;
            set;
        }
        #endregion
    }


}
