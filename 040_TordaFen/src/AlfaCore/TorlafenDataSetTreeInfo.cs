/*
 * Describes one tree entry of a data set: a type tag plus a row number, a level, a reference with
 * an image name, and a row ID. Each constructor sets the type and one way to place the entry: by
 * row, by reference, or by a reference with an image. The other fields keep their defaults.
 */
using QuanoLix;

namespace AlfaCore
{
    public class AlfaDataSetTreeInfo
    {
        /// <summary>
        /// Defaults are the RowNumber type, row 0, level 0, an empty reference, an empty image and
        /// a row ID of -1; the one-argument constructor changes only the type.
        /// </summary>
        private DSTreeInfoType infoType = DSTreeInfoType.RowNumber;
        private int iRow;
        private int level;
        private AlfaReference reference = AlfaReference.Empty;
        private string image = "";
        /// <summary>
        /// No constructor sets this, so it stays -1 until it is assigned through RowID.
        /// </summary>
        private int rowID = -1;

        public AlfaDataSetTreeInfo(DSTreeInfoType anInfoType)
        {
            infoType = anInfoType;
        }

        public AlfaDataSetTreeInfo(DSTreeInfoType anInfoType, int aRow, int aLevel)
        {
            infoType = anInfoType;
            iRow = aRow;
            level = aLevel;
        }

        public AlfaDataSetTreeInfo(DSTreeInfoType anInfoType, AlfaReference aRef, int aLevel)
        {
            infoType = anInfoType;
            reference = aRef;
            level = aLevel;
        }

        /// <summary>
        /// Takes both the reference and the image from aRefImage, so a null aRefImage throws.
        /// </summary>
        public AlfaDataSetTreeInfo(DSTreeInfoType anInfoType, AlfaRefImage aRefImage, int aLevel)
        {
            infoType = anInfoType;
            reference = aRefImage.Reference;
            level = aLevel;
            image = aRefImage.Image;
        }

        public DSTreeInfoType InfoType
        {
            get => infoType;
            set => infoType = value;
        }

        public int Row
        {
            get => iRow;
            set => iRow = value;
        }

        public int RowID
        {
            get => rowID;
            set => rowID = value;
        }

        public int Level
        {
            get => level;
            set => level = value;
        }

        public AlfaReference Reference
        {
            get => reference;
            set => reference = value;
        }

        public string Image
        {
            get => image;
            set => image = value;
        }
    }
}
