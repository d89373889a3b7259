/*
 * Shows the persons recorded for one project and hands the tapped one back to the caller. The
 * constructor gathers the person pairs from every stored person-project entry whose project Id
 * matches, then binds the page to itself. A tap raises PersonCodeSelected with the pair and the
 * project, then removes this popup.
 */
using BrivoRia.Shared.Models;
using RenneRio.Helpers;
using RenneRio.Models;
using RenneRio.Services;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views.Shared
{
    /// <summary>
    /// Lists the household's persons of a panel; a tap raises PersonCodeSelected and closes the popup.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPersonCodePage : PopupPage
    {
        public event EventHandler<PersonCodeResult> PersonCodeSelected;

        /// <summary>
        /// Falls back to an empty string when the language manager has no value, so the bound title
        /// is never null.
        /// </summary>
        public string selectPersonCodePage_title { get => LanguageManager.Instance.GetValue("selectPersonCodePage_title") ?? ""; }
        public FlowDirection rightToLeft { get => LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight; }

        private readonly Project _project;
        public List<KeyValuePair<string, string>> Persons { get; }

        public SelectPersonCodePage(Project project)
        {
            _project = project;
            // If several stored entries share the project Id, their FamInfos are joined in order
            // and duplicates are kept; with no match the list is empty. Persons has no change
            // notice, so it must be filled before the binding below.
            Persons = Settings.PersonProjects.Where(p => p.Project.Id == project.Id).SelectMany(p => p.FamInfos).ToList();
            BindingContext = this;
            InitializeComponent();
        }

        private async void PersonList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The cast holds because the list's items come from Persons; any other item type would
            // throw here.
            var person = (KeyValuePair<string, string>)e.Item;
            // Handlers run while the popup is still on the stack; the popup is removed only after
            // they return.
            PersonCodeSelected?.Invoke(this, new PersonCodeResult { PersonCode = person, Project = _project });
            await Navigation.RemovePopupPageAsync(this);
        }
    }
}
