/*
 * Contract for reading the current culture and for setting the app locale to a given CultureInfo.
 */
namespace RenneRio
{
    public interface ILocalize
    {
        System.Globalization.CultureInfo GetCurrentCultureInfo();

        void SetLocale(System.Globalization.CultureInfo ci);
    }
}
