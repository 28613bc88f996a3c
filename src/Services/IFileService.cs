/*
 * File access contract covering folder paths by kind, resource paths and URLs, and embedded
 * resource streams. It also copies streams to files in sync and async form, sets skip-backup flags
 * and writes debug listings of resources.
 */
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace CALDATO.Xamarin.Common.Services
{
    public enum Folder
    {
        MyDocuments,
        TempFiles,
        BundledResources,
        EmbeddedResources
    }

    public interface IFileService
    {
        void Initialize(Assembly assembly);
        string GetFolderPath(Folder folder);
        string GetResourceFilePath(string name, string extension);
        string GetResourceUrl(string name, string extension);
        /// <summary>
        /// .NET names embedded resources by joining namespace, folders and file name with dots,
        /// which is why the folder path is passed dot-separated.
        /// </summary>
        Stream GetManifestResourceStream(Assembly assembly, string assemblyNamespace, string dotSeparatedFolderPath, string fileName);
        void CopyStreamToFile(Stream stream, string destFile);
        Task CopyStreamToFileAsync(Stream stream, string destFile);
        object SetSkipBackup(string filename, bool skipBackup);
        void DebugWriteAppResources();
        void DebugWriteResources(Assembly assembly);
    }
}
