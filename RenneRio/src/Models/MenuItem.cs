/*
 * Describes one drawer menu entry by its title, icon, optional page type and action kind, and
 * lists the kinds of action; an entry stays visible unless it is set otherwise.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Xamarin.Forms;

namespace RenneRio.Models
{
    public class MasterPageItem
    {
        public MasterPageItem()
        {
            // Defaulting to true keeps entries that set no visibility flag, such as log out, in
            // the menu.
            IsVisible = true;
        }
        [NotMapped]
        public string Title { get; set; }

        [NotMapped]
        public string Icon { get; set; }

        [NotMapped]
        public Type TargetType { get; set; }
        [NotMapped]
        public MenuType MenuType { get; set; }

        [NotMapped]
        public bool IsVisible { get; set; }

    }

    public enum MenuType
    {
        WelcomePage,
        Vacation,
        Complaints,
        DailyDirectives,
        ProjectPersons,
        ShoppingList,
        ShoppingPriceList,
        SuggestHouseholds,
        MessagesBetweenHouseholdManagers,
        MessagesBetweenMembers,
        OnVacation,
        SendComplaint,
        LogOut,
        SelectLanguage
    }

}
