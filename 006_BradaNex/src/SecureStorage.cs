/*
 * Keeps files for the current user in an isolated storage store scoped to the application domain,
 * and loads an assembly from that store into the running domain once its public key matches the
 * executing assembly's key. Files enter the store through copy methods that take a disk path, a
 * name beside the calling assembly, or a byte array. Each copy creates its entry with
 * FileMode.CreateNew, so reusing a name makes the copy fail and return false. The constructor
 * wipes the domain and assembly stores before opening the store held in isf, and Dispose wipes
 * them again. Loading finds the file's real disk path through a non-public field of the stream,
 * checks the key with ValidateDll, then reads the bytes and calls Assembly.Load.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;

namespace BradaNex;

public class SecureStorage : IDisposable
{
    /// <summary>
    /// Opened once in the constructor; the null checks in the methods below guard every use of it.
    /// </summary>
    private readonly IsolatedStorageFile isf;
    /// <summary>
    /// An assembly from storage passes ValidateDll only when its public key has exactly these
    /// bytes.
    /// </summary>
    private readonly byte[] callingPublicKeyByteArray;
    /// <summary>
    /// Compared only when ValidateDll is called with withVersion set to true; the load path uses
    /// the default of false.
    /// </summary>
    private readonly Version version;

    public SecureStorage()
    {
        var assemblyName = Assembly.GetExecutingAssembly().GetName();
        version = assemblyName.Version;
        callingPublicKeyByteArray = assemblyName.GetPublicKey();
        // Runs before the store is opened, so the new store starts empty.
        CleanIsolatedStorage();
        isf = IsolatedStorageFile.GetUserStoreForDomain();
    }

    public string[] GetStorageFiles(string searchPattern)
    {
        // Returns null when no store is open.
        return isf?.GetFileNames(searchPattern);
    }

    public void CleanIsolatedStorage()
    {
        try
        {
            // Both removals share one try, so a failure on the first skips the second; errors are
            // swallowed so that construction and disposal go on.
            IsolatedStorageFile.GetUserStoreForDomain().Remove();
            IsolatedStorageFile.GetUserStoreForAssembly().Remove();
        }
        catch (Exception)
        {
        }
    }

    public bool LoadIsolatedStorageFileToApplicationDomain(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return false;
        }

        if (isf == null)
        {
            return false;
        }

        // ValidateDll opens the file with FileMode.Open before checking it, so a name that isn't
        // in the store comes out of this method as an exception rather than false.
        if (ValidateDll(fileName) && isf != null)
        {
            using IsolatedStorageFileStream isolatedStorageStream = new(fileName, FileMode.Open, isf);
            byte[] assemblyBytes;
            using (BinaryReader br = new BinaryReader(isolatedStorageStream))
            {
                var length = isolatedStorageStream.Length;
                // The stream length is cast to int and the whole file is read in one call.
                assemblyBytes = br.ReadBytes((int)length);
            }

            try
            {
                // The returned Assembly isn't kept; the method reports only success or failure.
                Assembly.Load(assemblyBytes);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: " + e.Message);
                return false;
            }

            return true;
        }

        return false;
    }

    private bool ValidateDll(string fileName, bool withVersion = false)
    {
        if (isf != null && !string.IsNullOrWhiteSpace(fileName))
        {
            var isolatedStorageStream = new IsolatedStorageFileStream(fileName, FileMode.Open, isf);
            // If the field isn't found, fullPath is null and validation returns false.
            var fullPath = isolatedStorageStream.GetType().GetField("m_FullPath", BindingFlags.Instance | BindingFlags.NonPublic)
                ?.GetValue(isolatedStorageStream)
                ?.ToString();
            isolatedStorageStream.Close();

            if (!string.IsNullOrWhiteSpace(fullPath))
            {
                // GetAssemblyName reads the file's metadata without loading it into the domain.
                var name = AssemblyName.GetAssemblyName(fullPath);
                if (withVersion)
                {
                    if (name?.Version == null || !name.Version.Equals(version))
                    {
                        return false;
                    }
                }

                var name1 = name?.GetPublicKey();
                return CompareByteArrays(callingPublicKeyByteArray, name1);
            }
        }

        return false;
    }

    /// <summary>
    /// Uses the same non-public field as ValidateDll and returns "" when the store, the name or the
    /// field is missing.
    /// </summary>
    public string GetFullFilePath(string fileName)
    {
        if (isf != null && !string.IsNullOrWhiteSpace(fileName))
        {
            var isolatedStorageStream = new IsolatedStorageFileStream(fileName, FileMode.Open, isf);
            var path = isolatedStorageStream.GetType().GetField("m_FullPath", BindingFlags.Instance | BindingFlags.NonPublic)
                ?.GetValue(isolatedStorageStream)
                ?.ToString();
            isolatedStorageStream.Close();
            if (!string.IsNullOrWhiteSpace(path))
            {
                return path;
            }
        }

        return "";
    }

    /// <summary>
    /// Compares length first and then byte by byte, so {1,2} against {1,2,3} fails on length, and a
    /// null on either side fails too.
    /// </summary>
    private static bool CompareByteArrays(byte[]? in1, byte[]? in2)
    {
        if (in1 == null || in2 == null)
        {
            return false;
        }

        if (in1.Length != in2.Length)
        {
            return false;
        }

        for (var i = 0; i < in1.Length; i++)
        {
            if (in1[i] != in2[i])
            {
                return false;
            }
        }

        return true;
    }

    private bool CopyLocalFileToIsolatedStorage(string fileName)
    {
        if (isf != null && !string.IsNullOrWhiteSpace(fileName))
        {
            try
            {
                using IsolatedStorageFileStream isolatedOutputFile = new(fileName, FileMode.CreateNew, isf);
                // fileName is resolved against the directory of the assembly that
                // GetCallingAssembly reports.
                FileInfo fileInfo = new(Assembly.GetCallingAssembly().Location);
                var di = fileInfo.DirectoryName;

                if (string.IsNullOrWhiteSpace(di))
                {
                    return false;
                }

                using FileStream originalFileStream = new(Path.Combine(di, fileName), FileMode.Open);
                return CopyStreamToNewFile(originalFileStream, isolatedOutputFile);
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception : " + exception.Message);
                return false;
            }
        }

        return false;
    }

    public bool CopyFileToIsolatedStorage(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return false;
        }

        FileInfo fileInfo = new(filePath);

        if (!fileInfo.Exists)
        {
            return false;
        }

        // The entry takes only the file's name, so a path ending in Plugin.dll is stored as
        // Plugin.dll.
        if (isf != null)
        {
            try
            {
                using IsolatedStorageFileStream isolatedOutputFile = new(fileInfo.Name, FileMode.CreateNew, isf);
                using FileStream originalFileStream = new(filePath, FileMode.Open);
                return CopyStreamToNewFile(originalFileStream, isolatedOutputFile);
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception : " + exception.Message);
                return false;
            }
        }

        return false;
    }

    public bool CopyBytesToIsolatedStorageFile(string fileName, byte[] fileBytes)
    {
        if (isf != null && !string.IsNullOrWhiteSpace(fileName))
        {
            try
            {
                using IsolatedStorageFileStream isolatedOutputFile = new(fileName, FileMode.CreateNew, isf);
                return CopyBytesToNewFile(fileBytes, isolatedOutputFile);
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception : " + exception.Message);
                return false;
            }
        }

        return false;
    }

    private static bool CopyBytesToNewFile(byte[] originalFileBytes, IsolatedStorageFileStream isolatedStorageFileStream)
    {
        // A null or empty array returns false and writes nothing.
        if (originalFileBytes == null || originalFileBytes.Length == 0 || isolatedStorageFileStream == null)
        {
            return false;
        }


        using BinaryWriter bw = new(isolatedStorageFileStream);

        // The whole array is written in one call; disposing the writer also closes the isolated
        // stream.
        bw.Write(originalFileBytes, 0, originalFileBytes.Length);

        return true;
    }

    public static bool CopyStreamToNewFile(FileStream originalFileStream, IsolatedStorageFileStream isolatedStorageFileStream)
    {
        if (originalFileStream == null || isolatedStorageFileStream == null)
        {
            return false;
        }

        using BinaryReader br = new(originalFileStream);
        using BinaryWriter bw = new(isolatedStorageFileStream);
        // The copy goes in 1024-byte chunks: a 2500-byte file is read as 1024, 1024 and 452 bytes,
        // and then a read of 0 ends the loop.
        byte[] buffer = new byte[1024];

        int length;

        while ((length = br.Read(buffer, 0, 1024)) > 0)
        {
            bw.Write(buffer, 0, length);
        }

        return true;
    }

    /// <summary>
    /// Only the disposing path does any work, and it removes the stores before releasing isf.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            CleanIsolatedStorage();
            isf?.Dispose();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        // The class has no finalizer, so suppressing finalization changes nothing.
        GC.SuppressFinalize(this);
    }
}
