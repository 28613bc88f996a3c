/*
 * Sets a named file's skip-backup flag; IFileService declares the same method.
 */
namespace CALDATO.Xamarin.Common.Services
{
    public interface ISkipBackupService
    {
        object SetSkipBackup(string filename, bool skipBackup);
    }
}
