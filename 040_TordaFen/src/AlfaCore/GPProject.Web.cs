namespace AlfaCore
{
    public partial class GPProject
    {
        /// <summary>
        /// The pictures folder of the designer (DesignImgDirectoryPath's "images" of the project's
        /// design folder) as the web client addresses it: under the runtime's temp folder.
        /// </summary>
        public string DesignRelativeImgDirectoryPath
        {
            get { return AlfaRunTimeEnv.GetTmpRelFilePath(designDirectoryName + "/images"); }
        }
    }
}
