/*
 * Contract for reading the app version, build number and OS name, and for checking the OS version
 * against a threshold.
 */
namespace RenneRio.Common
{
    public interface IAppVersion
    {
        string GetVersion();
        int GetBuild();
        string GetOs();
        bool IsOsVersionBiggerThan(int sdk);
    }
}
