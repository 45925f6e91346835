/*
 * Contract for browsing a document store. Folders and documents are read one parent node at a
 * time. A document can be downloaded to a file path, a stream or a folder, or it can be opened. A
 * whole folder can also be downloaded, and a search pattern returns the matching paths.
 */
using System;

namespace AlfaCore
{
    public interface IDocBrowser : IDisposable
    {
        bool External { get; }
        bool CanSearchNodes { get; }
        void Init();
        DocNodeInfoArray ReadFolders(DocNodeInfo aParent);
        DocNodeInfoArray ReadDocuments(DocNodeInfo aParent);
        bool DownloadDocument(DocNodeInfo aNode, string destFilePath);
        bool DownloadDocument(DocNodeInfo aNode, System.IO.Stream aStream);
        void OpenDocument(DocNodeInfo aNode, bool bTmpName, ref string aFileName);
        bool DownloadDocumentToFolder(DocNodeInfo aNode, string destFolderPath);
        void DownloadFolder(DocNodeInfo aFolder, string destFolderPath);
        QuanoLix.AlfaStrArray GetFoundPaths(DocSearchPattern searchPattern);
    }
}
