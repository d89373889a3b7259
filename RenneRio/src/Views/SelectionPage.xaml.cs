/*
 * Collects a shop, week, day and person for the basket held by SelectionViewModel, checks each
 * choice, and moves on to the next page. The tag passed in picks the route. Tag 2 goes straight to
 * the camera page from the constructor. Tag 1 waits for Go_BillPage, which fills the basket
 * through FillBasket and then pushes FastBarcodePage. The week and day pickers reject choices that
 * lie after the current time, and the page closes itself on appearing when there is no connection.
 */
using RenneRio.Helpers;
using RenneRio.ViewModels;
using BrivoRia.Shared.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneRio.Views.Diary;
using Plugin.Connectivity;

namespace RenneRio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectionPage : ContentPage
	{
		public DiaryWelcomePage _diaryPage { get; set; }

		int _tag { get; set; }
		private int _projectId { get; set; }
        private SelectionViewModel viewModel;

        public SelectionPage (int tag, int projectId, Week week, DiaryWelcomePage diaryPage)
		{
			_diaryPage = diaryPage;
			this._tag = tag;
			// The view model is set as BindingContext before InitializeComponent, so the XAML
			// bindings resolve against it as soon as the page loads.
			BindingContext = viewModel = new SelectionViewModel(Settings.PersonCodes, projectId, week, _tag == 2);
			_projectId = projectId;
			InitializeComponent ();

			if (_tag == 2)
			{
				this.GoCameraPage();
			}
		}
		protected override async void OnAppearing()
		{
			base.OnAppearing();

			if (!CrossConnectivity.Current.IsConnected)
			{
				// The alert is awaited before the pop, so the page leaves the stack only after the
				// user dismisses the message.
				await DisplayAlert(viewModel.error, viewModel.selectionPage_InternetError, viewModel.ok);
				await Navigation.PopAsync();
			}
		}
		private async void MarketSL_Tapped(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new ShopsPage());
		}
		private async void GoCameraPage()
		{
			// Pushes onto the main page's stack with the current basket, then closes this page as
			// a modal.
			await Application.Current.MainPage.Navigation.PushAsync(new CameraPage(viewModel.Basket));
			await this.Navigation.PopModalAsync();
        }

		private async void Go_BillPage(object sender, EventArgs e)
		{
			if (await FillBasket()) 
			{
				// Only tag 1 has a route here; with any other tag a filled basket leads nowhere.
				switch (_tag)
				{	
					case 1:
						await Navigation.PushAsync(new RenneRio.Views.Diary.FastBarcodePage(viewModel.Basket, _diaryPage));
						break;
				}
			}
		}

		/// <summary>
		/// Checks the choices in order and stops at the first missing one, showing its warning and
		/// returning false. Without market details only the week is needed. Otherwise it needs a
		/// shop, a name for a custom-entry shop, a week, a day and a person.
		/// </summary>
		public async Task<bool> FillBasket()
		{
			if(!viewModel.ShouldEnterMarketDetails)
			{
                if (viewModel.WeekOf == null)
                {
                    await DisplayAlert(viewModel.warning, viewModel.selectionPage_chooseWeek, viewModel.ok);
                    return false;
                }

                viewModel.Basket.WeekDef = viewModel.WeekOf;
                return true;
            }

			if (viewModel.Basket.Shop == null)
			{
				await DisplayAlert(viewModel.warning, viewModel.selectionPage_chooseMarket, viewModel.ok);
				return false;
			}

			if (viewModel.Basket.Shop.IsCustomEntry && string.IsNullOrEmpty(viewModel.Basket.CustomShopName))
			{
				await DisplayAlert(viewModel.warning, viewModel.selectionPage_writeMarketName, viewModel.ok);
				return false;
			}

			if (viewModel.WeekOf == null)
			{
				await DisplayAlert(viewModel.warning, viewModel.selectionPage_chooseWeek, viewModel.ok);
				return false;
			}

			if (DayPicker.SelectedIndex == -1)
			{
				await DisplayAlert(viewModel.warning, viewModel.selectionPage_chooseDay, viewModel.ok);
				return false;
			}

			if (PeoplePicker.SelectedIndex == -1)
			{
				await DisplayAlert(viewModel.warning, viewModel.selection_label_errorPerson, viewModel.ok);
				return false;
			}
			viewModel.Basket.WeekDef = viewModel.WeekOf;
			// The day index counts from the week's start, so index 3 gives StartDay plus three
			// days.
			viewModel.Basket.ShoppingDate = viewModel.Basket.WeekDef.StartDay.AddDays(DayPicker.SelectedIndex);
			return true;
		}

		private async void WeekPicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (viewModel.WeekOf == null)
				return;

			var selectedWeek = viewModel.WeekOf;
			// A week that has not started yet is cleared together with the day, since any day in
			// it would also lie in the future.
			if (selectedWeek.StartDay > DateTime.Now)
			{
				viewModel.WeekOf = null;
				DayPicker.SelectedIndex = -1; 
				await DisplayAlert(viewModel.warning, viewModel.selectionPage_noStartWeek, viewModel.ok);
				return;
			}
		}

		private async void DayPicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Setting the index back to -1 below raises this handler again, and this check ends
			// that pass.
			if (DayPicker.SelectedIndex == -1)
				return;
			Week week = viewModel.WeekOf;
			// A day counts from its week's start, so it waits for the week.
			if (week == null)
			{
				DayPicker.SelectedIndex = -1;
				await DisplayAlert(viewModel.warning, viewModel.selectionPage_chooseWeek, viewModel.ok);
				return;
			}
			var day = week.StartDay.AddDays(DayPicker.SelectedIndex);

			// With StartDay on a Monday and index 4, the day is Friday; if that is still ahead of
			// now, the choice is undone.
			if (day > DateTime.Now)
			{
				DayPicker.SelectedIndex = -1;
				await DisplayAlert(viewModel.warning, viewModel.selectionPage_noDataEntry, viewModel.ok);
				return;
			}
		}

		private void PeoplePicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The chosen person is kept in Settings, not in the basket.
			Settings.DiarySelectedPerson = viewModel.PersonName;
        }

		private async void Cancel_Clicked(object sender, EventArgs e)
		{
			await this.Navigation.PopModalAsync();
		}
	}
}
