/*
 * Resolves picture values to AlfaImage objects and deduplicates them by content. Picture values
 * are used directly and buffer values are deserialized; any other value is treated as a document
 * reference and downloaded under a size cap. Each resolved image is hashed with SHA-256. The first
 * image seen for a hash is cached, given a new GuidKey and returned for every later image with
 * equal bytes. Static WriteTmpFile helpers save an image to a temporary file, and Dispose releases
 * the hash algorithm and drops the cache.
 */
using QuanoLix;
using QuanoLix.Comparers;
using QuanoLix.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace AlfaCore
{
    public class PictureFactory : IDisposable
    {
        // byte[] array contents comparer, which is used to initialized the _hash.
        private static readonly IEqualityComparer<byte[]> _keyComparer = new ByteArrayEqualityComparer();

        /// <summary>
        /// 104857600 is 100 × 1024 × 1024 bytes.
        /// </summary>
        public const long DefaultMaxIDOCSize = 104857600; // 100 Mb image size - max allowed image size;

        private readonly long _maxIDOCSize;
        private readonly AlfaModelSource _ms;
        private bool disposedValue;
        /// <summary>
        /// Keyed by the SHA-256 digest of the image bytes, so every key is 32 bytes long whatever
        /// the image size.
        /// </summary>
        private Dictionary<byte[], AlfaImage> _hash = new Dictionary<byte[], AlfaImage>(_keyComparer);
        private HashAlgorithm _hasAlgorithm = SHA256.Create();

        public PictureFactory(AlfaModelSource aMs, long aMaxIDOCSize = 0)
        {
            _ms = aMs;
            // A zero or negative limit selects the default, e.g. passing -5 gives a limit of
            // 104857600 bytes.
            _maxIDOCSize = aMaxIDOCSize > 0 ? aMaxIDOCSize : DefaultMaxIDOCSize;
        }

        /// <summary>
        /// Returns null for an empty string, an empty reference or an unknown document. Throws
        /// TorlafenSolutionException when the download would exceed the size limit.
        /// </summary>
        private AlfaImage TryGettingFromIDOC(string anIDOCRefStr)
        {
            if (anIDOCRefStr.IsEmptyOrNull())
                return null;

            var aIDOCReference = new AlfaReference(anIDOCRefStr);
            if (AlfaReference.IsNullOrEmpty(aIDOCReference))
                return null;

            var aRec = _ms.DocManager.FindDocumentByReference(aIDOCReference);
            if (aRec == null) return null;

            // The capped stream throws as soon as a write would pass the limit, so an oversized
            // document fails during the download rather than after it.
            using (var aMemoryStream = SizedMemoryStream.Create(_maxIDOCSize))
            {
                try
                {
                    _ms.DocManager.DownloadDocument(aRec, aMemoryStream);
                    return new AlfaImage()
                    {
                        Name = aRec.Name,
                        Bytes = aMemoryStream.ToArray()
                    };
                }
                catch (MemoryStreamSizeExceededException)
                {
                    // The private overflow exception is turned into a translated solution
                    // exception naming the document and the limit, so the private type does not
                    // leave this class.
                    throw new AlfaSolutionException(Tr.Translate($"The size of the picture {aRec.ToString()} exceeds {_maxIDOCSize} bytes."));
                }
            }
        }
        public AlfaImage GetPictureAsAlfaImage(AlfaValue aValue)
        {
            // An undefined value returns null before any dispatch on its type.
            if (!aValue.Defined()) return null;

            AlfaImage aImg;
            switch (aValue)
            {
                case AlfaPicValue aPicValue:
                    aImg = aPicValue.Datum;
                    break;
                case AlfaBufferValue aBfrValue:
                    // The buffer holds a serialized picture value; GetFromStream reads it back,
                    // and an undefined result returns null.
                    using (MemoryStream aMemStream = new MemoryStream(aBfrValue.Datum))
                    using (BinaryReader aReader = new BinaryReader(aMemStream))
                    {
                        var aPicValue = new AlfaPicValue();
                        aPicValue.GetFromStream(aReader);
                        if (!aPicValue.Defined()) return null;
                        aImg = aPicValue.Datum;
                    }
                    break;
                default:                    
                    // Any other value kind is turned into text and tried as a document reference;
                    // an empty or unknown reference yields null.
                    aImg = TryGettingFromIDOC(aValue.ToString());
                    break;
            }

            if (aImg == null) return null;

            // The hash covers only the bytes, so two images with equal content but different names
            // resolve to the first cached image and its name.
            var aHashKey = _hasAlgorithm.ComputeHash(aImg.Bytes);
            if (!_hash.TryGetValue(aHashKey, out AlfaImage aCachedImg))
            {
                _hash.Add(aHashKey, aImg);
                // GuidKey is assigned only on first sight, so a cached image keeps the key it got
                // then.
                aImg.GuidKey = AlfaGuid.New();
                return aImg;
            }

            return aCachedImg;
        }

        public static List<string> WriteTmpFile(AlfaPicValue aVal)
        {
            return WriteTmpFile(aVal, "");
        }
        public static List<string> WriteTmpFile(AlfaPicValue aVal, string aFileName)
        {
            return WriteTmpFile(aVal.Defined() ? aVal.Datum : null, aFileName);
        }
        public static List<string> WriteTmpFile(AlfaImage anImage)
        {
            return WriteTmpFile(anImage, "");
        }
        /// <summary>
        /// The result always has two entries: the file name and the full temporary path. Both stay
        /// "" when the image is null or the write fails, and a failure is only logged. Without a
        /// file name, a new guid plus the image's extension is used.
        /// </summary>
        public static List<string> WriteTmpFile(AlfaImage anImage, string aFileName)
        {
            List<string> aRet = new List<string>();
            aRet.Add("");
            aRet.Add("");

            if (anImage != null)
            {
                try
                {
                    if (string.IsNullOrEmpty(aFileName))
                        aFileName = AlfaGuid.New() + anImage.GetFileExtension();

                    string aTmpName = AlfaRunTimeEnv.GetTmpPhysFileName(aFileName);

                    byte[] buffer = anImage.Bytes;

                    FileInfo aFileInfo = new FileInfo(aTmpName);
                    FileStream aWriter = null;
                    try
                    {
                        aWriter = aFileInfo.Create();
                        aWriter.Write(buffer, 0, buffer.Length);
                        aWriter.Flush();

                        aRet[0] = aFileName;
                        aRet[1] = aTmpName;
                    }
                    finally
                    {
                        if (aWriter != null) aWriter.Close();
                    }
                }
                catch (Exception anEx)
                {
                    LogHelper.WriteDebug(LogSubjects.Debug, anEx.Message, anEx);
                }
            }
            return aRet;
        }
        private class MemoryStreamSizeExceededException : Exception { }

        private class SizedMemoryStream : MemoryStream
        {
            private readonly long _maxSize;
            private SizedMemoryStream(long aMaxSize)
            {
                _maxSize = aMaxSize;
            }

            public static SizedMemoryStream Create(long aMaxStreamSize)
            {
                return new SizedMemoryStream(aMaxStreamSize);
            }
            private void CheckSize(int aCount)
            {
                // Compares against the current position rather than the length: with a limit of 10
                // and position 8, writing 3 bytes throws because 11 > 10.
                if (Position + aCount > _maxSize)
                {
                    throw new MemoryStreamSizeExceededException();
                };
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                CheckSize(count);
                base.Write(buffer, offset, count);
            }

            public override void WriteByte(byte value)
            {
                CheckSize(1);
                base.WriteByte(value);
            }
        }

        /// <summary>
        /// Standard dispose pattern: the cache is cleared even when disposing is false, and
        /// disposedValue turns a second call into a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_hasAlgorithm != null)
                    {
                        _hasAlgorithm.Dispose();
                        _hasAlgorithm = null;
                    }
                }

                if (_hash != null)
                {
                    _hash.Clear();
                    _hash = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
