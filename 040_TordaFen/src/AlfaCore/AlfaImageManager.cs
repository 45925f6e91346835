/*
 * Caches decoded images downloaded from the document manager, keyed by path, with a per-entry
 * request count so that each path is downloaded and decoded once and its image is disposed when
 * the last holder releases it. GetImage finds an entry or creates one and raises its count,
 * DisposeImage lowers the count and drops the entry at zero, and GetDocNodeInfo reads the node
 * info of an entry already cached. These three share the images table under one lock.
 * ForceDisposeAll, reached through Dispose, disposes every entry whatever its count.
 * SaveNodeImages writes chosen kinds of node images into a folder and returns the file names it
 * produced.
 */
#region file using section
using System;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Xml.Serialization;
using MibeNor;
using QuanoLix;
#endregion //file using section

namespace AlfaCore
{
    public class AlfaImageManager : IDisposable
    {
        #region private fields
        /// <summary>
        /// Model source that supplies the document, image and icon managers used below.
        /// </summary>
        private AlfaModelSource ms;
        /// <summary>
        /// Maps a path to its AlfaImageManagerEntry; a path stays here from its first GetImage
        /// until its count falls back to zero or ForceDisposeAll empties the table.
        /// </summary>
        private Hashtable       images = new Hashtable();

        /// <summary>
        /// Taken around every read and change of images in GetDocNodeInfo, GetImage and
        /// DisposeImage.
        /// </summary>
        private readonly object lockObj = new object();
        #endregion //private fields

        #region constructor / destructor

        public AlfaImageManager(AlfaModelSource aMs)
        {
            ms = aMs;
        }

        public void Dispose()
        {
            ForceDisposeAll();
        }
        #endregion //constructor / destructor

        #region public methods

        /// <summary>
        /// Disposes each cached image regardless of its request count, so Image objects already
        /// handed out by GetImage are disposed as well, then empties the table.
        /// </summary>
        public void ForceDisposeAll()
        {
            IDictionaryEnumerator ide = images.GetEnumerator();
            while (ide.MoveNext())
                ((AlfaImageManagerEntry)ide.Value).Dispose();
            images.Clear();
        }

        /// <summary>
        /// Answers only for a path currently cached by GetImage and returns null otherwise; it
        /// leaves the request count unchanged.
        /// </summary>
        public DocNodeInfo GetDocNodeInfo(string path)
        {
            lock (lockObj)
            {
                AlfaImageManagerEntry entry = (AlfaImageManagerEntry)images[path];
                if (entry != null)
                    return entry.DocNodeInfo;

                return null;
            }
        }

        public System.Drawing.Image GetImage(string path)
        {
            lock (lockObj)
            {
                AlfaImageManagerEntry entry = (AlfaImageManagerEntry)images[path];
                if (entry != null)
                {
                    // A cache hit hands back the same shared Image instance and counts one more
                    // holder, to be matched by one DisposeImage call.
                    entry.Requests = entry.Requests + 1;
                    return entry.Image;
                }

                AlfaDocMan docMan = ms.DocManager;

                DocNodeInfo dni = docMan.FindDocumentByPath(path);

                if (dni == null)
                    throw new AlfaCoreException(Tr.Translate("The path has not been found."));

                if (!dni.IsDocument)
                    throw new AlfaCoreException(Tr.Translate("Attempt to handle a document that is not an instance of the class ALFA_IDOCUMENT."));

                Image img = null;
                MemoryStream stream = new MemoryStream();
                // A failed download returns null and caches nothing, so a later call for the same
                // path tries the download again.
                if (!docMan.DownloadDocument(dni, stream))
                    return null;
                try
                {
                    img = Image.FromStream(stream);
                }
                catch
                {
                    // The stream stays open once the image is decoded, since System.Drawing may
                    // need its source stream for the image's lifetime; it is closed only when
                    // decoding fails.
                    stream.Close();
                    throw;
                }
                // A new entry starts at zero and is raised to one for this caller; Add cannot meet
                // an existing key because the lookup above and this insert run under the same
                // lock.
                entry = new AlfaImageManagerEntry(img);
                entry.DocNodeInfo = dni;
                entry.Requests = entry.Requests + 1;
                images.Add(path, entry);
                return entry.Image;
            }
        }

        /// <summary>
        /// An unknown path is ignored. Example: two GetImage calls for one path give Requests 2;
        /// the first DisposeImage leaves 1 and the image alive, the second reaches 0, removes the
        /// key and disposes the image.
        /// </summary>
        public void DisposeImage(string path)
        {
            lock (lockObj)
            {
                AlfaImageManagerEntry entry = (AlfaImageManagerEntry)images[path];
                if (entry == null)
                    return;
                entry.Requests = entry.Requests - 1;
                if (entry.Requests == 0)
                {
                    images.Remove(path);
                    entry.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes only the nodes whose Type is a flag set in types, so types of SmallIcon|SVGIcon
        /// skips every DocImage node. A failure on one node is logged and the loop goes on, and the
        /// returned list holds only the names produced by nodes whose branch finished without
        /// throwing.
        /// </summary>
        public AlfaStrArray SaveNodeImages(Hashtable nodeImages, string aRootPath, NodeImage.ImageType types, bool bUseReferenceFileName = false)
        {
            AlfaStrArray ftapNames = new AlfaStrArray();

            var ide = nodeImages.GetEnumerator();
            while (ide.MoveNext())
            {
                NodeImage nodeImage = (NodeImage)ide.Value;
                if (types.HasFlag(nodeImage.Type))
                {
                    try
                    {
                        // Stays empty for a node that yields no file, and the check after the
                        // switch keeps such nodes out of the result.
                        string ftapName = "";
                        Assembly assembly;
                        switch (nodeImage.Type)
                        {
                            case NodeImage.ImageType.DocImage:
                                // Only document images can take ReferenceFileName instead of
                                // UrlName as the file name.
                                if (bUseReferenceFileName)
                                {
                                    ftapName = Path.Combine(aRootPath, nodeImage.ReferenceFileName);
                                }
                                else
                                {
                                    ftapName = Path.Combine(aRootPath, nodeImage.UrlName);
                                }
                                // The node info comes from the cache of ms.ImageManager, so a
                                // document whose path is not cached there produces no file.
                                DocNodeInfo docNodeInfo = ms.ImageManager.GetDocNodeInfo(nodeImage.RequestPathName);
                                if (docNodeInfo != null)
                                {
                                    ms.DocManager.DownloadDocument(docNodeInfo, ftapName);
                                }
                                else
                                {
                                    ftapName = "";
                                }
                                break;
                            case NodeImage.ImageType.SmallIcon:
                            case NodeImage.ImageType.FreeIcon:
                            case NodeImage.ImageType.LargeIcon:
                                ftapName = Path.Combine(aRootPath, nodeImage.UrlName);
                                Image image = nodeImage.Image;
                                // A node without its own image falls back to the icon manager's
                                // icon for its request path, with the icon type taken from the
                                // node.
                                if (image == null)
                                {
                                    QuanoLix.AlfaIconType aIconType = nodeImage.GetIconType();
                                    AlfaIcon icon = ms.IconManager.GetIcon(nodeImage.RequestPathName, aIconType);
                                    if (icon != null)
                                        image = icon.Image;
                                }
                                if (image != null)
                                {
                                    // Icons are always written as PNG with transparency kept.
                                    QuanoLixImageUtils.SaveTransparentPNG(image, ftapName);
                                }
                                else
                                {
                                    ftapName = "";
                                }
                                break;
                            case NodeImage.ImageType.SVGIcon:
                                {
                                    ftapName = Path.Combine(aRootPath, nodeImage.UrlName);
                                    // SVG icons are looked up with the Unknown icon type and their
                                    // raw ImageBuffer bytes are written unchanged.
                                    AlfaIcon icon = ms.IconManager.GetIcon(nodeImage.RequestPathName, QuanoLix.AlfaIconType.Unknown);
                                    if (icon != null && icon.ImageBuffer != null)
                                    {
                                        // Only an icon with a buffer writes a file and returns
                                        // its name.
                                        SaveImageToFile(ftapName, icon.ImageBuffer);
                                    }
                                    else
                                    {
                                        ftapName = "";
                                    }
                                }
                                break;
                            case NodeImage.ImageType.EmbeddedResourceImage:
                                // The resource named by RequestPathName is copied out of the
                                // node's assembly into the folder and file name split from the
                                // target path; with no assembly the name stays empty.
                                assembly = nodeImage.GetEmbeddedResourceAssembly();
                                if (assembly != null)
                                {
                                    ftapName = Path.Combine(aRootPath, nodeImage.UrlName);
                                    string folderPath = Path.GetDirectoryName(ftapName);
                                    string fileName = Path.GetFileName(ftapName);
                                    AlfaEmbeddedResources.WriteEmbeddedResource(assembly, nodeImage.RequestPathName, folderPath, fileName);
                                }
                                break;
                            case NodeImage.ImageType.SaveImageExplicitly:
                                // The node saves its own image under its ReferenceFileName; a node
                                // with no image adds nothing.
                                if (nodeImage.Image != null)
                                {
                                    ftapName = Path.Combine(aRootPath, nodeImage.ReferenceFileName);
                                    nodeImage.Save(ftapName);
                                }
                                break;
                        }
                        if (ftapName != "")
                        {
                            ftapNames.Add(ftapName);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message and object are logged at debug level; the
                        // node's file name is not added to the result.
                        LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                    }
                }
            }

            return ftapNames;
        }
        #endregion 

        #region private methods
        /// <summary>
        /// FileInfo.Create creates the file or overwrites an existing one; a null buffer returns
        /// before anything is created.
        /// </summary>
        private void SaveImageToFile(string aFileName, Byte[] bytes)
        {
            if (bytes == null)
                return;
            FileInfo fileInfo = new FileInfo(aFileName);
            using (FileStream binFile = fileInfo.Create())
            {
                binFile.Write(bytes, 0, bytes.Length);
                binFile.Flush();
                binFile.Close();
            }
        }
        #endregion
    }

    /// <summary>
    /// Pairs one decoded image with its node info and holder count; Dispose releases the image
    /// only.
    /// </summary>
    internal class AlfaImageManagerEntry : IDisposable
    {
        #region private fields
        private int requests;
        private Image image;
        private DocNodeInfo docNodeInfo;
        #endregion

        #region constructors / destructor
        private AlfaImageManagerEntry()
        {
            requests = 0;
            image = null;
        }

        public AlfaImageManagerEntry(Image anImage)
            : this()
        {
            image = anImage;
        }

        public DocNodeInfo DocNodeInfo
        {
            get { return docNodeInfo; }
            set { docNodeInfo = value; }
        }

        public void Dispose()
        {
            if (image != null)
                image.Dispose();
        }
        #endregion constructors

        #region public properties

        public Image Image
        {
            get { return image; }
        }

        /// <summary>
        /// Read and changed only by AlfaImageManager, which removes the entry once this reaches
        /// zero.
        /// </summary>
        public int Requests
        {
            get { return requests; }
            set { requests = value; }
        }
        #endregion
    }
}
