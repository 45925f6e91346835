namespace PrideRen
{
    /// <summary>
    /// Large text a presentation object hands to the web client in chunks (033's BigDataReader asks
    /// for the next chunk until none is left).
    /// </summary>
    public class WebBigData
    {
        private readonly string data;
        private int position;

        public WebBigData(string aData)
        {
            data = aData ?? "";
        }

        /// <summary>
        /// True for no data, or when every chunk has been read.
        /// </summary>
        public static bool IsNullOrEmpty(WebBigData aData)
        {
            return aData == null || aData.position >= aData.data.Length;
        }

        /// <summary>
        /// The next aChunkSize characters (fewer at the end), after which the read position moves on.
        /// </summary>
        public string GetNextChunk(int aChunkSize)
        {
            int length = System.Math.Min(aChunkSize, data.Length - position);
            string chunk = data.Substring(position, length);
            position += length;
            return chunk;
        }
    }
}
