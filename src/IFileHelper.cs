/*
 * Contract for implementers: a filename-to-path lookup, two parameterless string queries, and two
 * parameterless actions.
 */
namespace CALRILIO
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);

        string PhoneId();

        string ApplicationVer();

        void OpenSettings();

        void OpenAppSettings();

    }
}
