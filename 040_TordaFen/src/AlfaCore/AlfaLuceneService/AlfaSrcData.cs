using System;

namespace AlfaLuceneService.SearchEngine
{
    /// <summary>
    /// One indexed document as stored in the full-text index. The field names are the names of
    /// the index fields.
    /// </summary>
    public class AlfaSrcData
    {
        /// <summary>
        /// Reference string of the object, or the file name of a help topic.
        /// </summary>
        public string anID = "";

        /// <summary>
        /// Display image (caption) of the object.
        /// </summary>
        public string image = "";

        /// <summary>
        /// Image as read from the database, without translation.
        /// </summary>
        public string image_native = "";

        /// <summary>
        /// Whole indexed text.
        /// </summary>
        public string text = "";

        /// <summary>
        /// Mandate mask of the object as a decimal string, empty when it has none.
        /// </summary>
        public string mandates = "";

        /// <summary>
        /// Score of the hit in percent of the best hit's score.
        /// </summary>
        public int score_percent = 0;
    }
}
