namespace RenneRio.Models
{
    public enum MenuType
    {
        /// <summary>
        /// Numbering starts at 1, so default(MenuType), which is 0, matches no menu choice.
        /// </summary>
        SelectLanguage = 1,
        SuggestHouseholds = 2,
        OnVacation = 3,
        SendComplaint = 4,
        LogOut = 5
    }
}
