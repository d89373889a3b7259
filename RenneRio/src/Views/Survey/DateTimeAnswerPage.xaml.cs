/*
 * Lets the user pick a day from a given week and, for some question types, a whole hour, then
 * writes the choice into the survey question's answer text and closes the page. The constructor
 * fills two string lists for the XAML pickers. Each list starts with a localized placeholder. It
 * then preselects either entries rebuilt from an existing answer or the placeholders. SaveButton
 * checks the selections against those placeholders and rebuilds a "dd.MM.yyyy - HH:mm" string from
 * the chosen entries. It parses that string, rejects moments after the current local time and
 * stores the result in the short or long format picked by displaysTime.
 */
using RenneRio.Models;
using RenneRio.Services;
using BrivoRia.Shared.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views.Survey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateTimeAnswerPage : ContentPage
    {
        private DateTime _date;
        private TimeSpan _time;
        /// <summary>
        /// Chooses the answer format: "dd.MM.yyyy - HH:mm" when true, otherwise "dd.MM.yyyy". It
        /// applies both when reading an existing answer and when saving.
        /// </summary>
        private readonly bool displaysTime;

        /// <summary>
        /// Each localized text falls back to an empty string when the key has no value, so the
        /// placeholder comparisons in SaveButton never meet null.
        /// </summary>
        public string dateTimeAnswer_button_save => LanguageManager.Instance.GetValue("dateTimeAnswer_button_save") ?? "";

        public string loadingSuccess => LanguageManager.Instance.GetValue("loadingSuccess") ?? "";

        public string error => LanguageManager.Instance.GetValue("error") ?? "";

        public string ok => LanguageManager.Instance.GetValue("ok") ?? "";

        public string dateTimeAnswerPage_chooseDayAndHour => LanguageManager.Instance.GetValue("dateTimeAnswerPage_chooseDayAndHour") ?? "";

        public string dateTimeAnswerPage_currentTime => LanguageManager.Instance.GetValue("dateTimeAnswerPage_currentTime") ?? "";

        public string dateTimeAnswerPage_chooseDay => LanguageManager.Instance.GetValue("dateTimeAnswerPage_chooseDay") ?? "";

        public string dateTimeAnswerPage_chooseHour => LanguageManager.Instance.GetValue("dateTimeAnswerPage_chooseHour") ?? "";

        public string dateTimeAnswerPage_morning => LanguageManager.Instance.GetValue("dateTimeAnswerPage_morning") ?? "";

        public FlowDirection rightToLeft => LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

        public SurveyQuestion SurveyQuestion { get; }

        public List<string> DateSelection { get; set; } = new List<string>();

        public List<string> TimeSelection { get; set; } = new List<string>();

        /// <summary>
        /// Raises a change notification on set. The constructor turns it off for plain date
        /// questions.
        /// </summary>
        public bool ShowHour
        {
            get
            {
                return _showHour;
            }
            set
            {
                _showHour = value;
                OnPropertyChanged("ShowHour");
            }
        }

        public DateTime CompleteDateTime { get; set; }
        public DateTime Date
        {
            get => _date;
            set
            {
                _date = value;
                this.OnPropertyChanged(nameof(Date));
            }
        }
        public TimeSpan Time
        {
            get => _time;
            set
            {
                _time = value;
                this.OnPropertyChanged(nameof(Time));
            }
        }

        private bool _showHour = true;

        /// <summary>
        /// Holds the exact picker entry text, weekday and morning prefix included, and SaveButton
        /// compares it with the placeholders. It raises no change notification.
        /// </summary>
        public string SelectedDate { get; set; } = string.Empty;

        public string SelectedTime { get; set; } = string.Empty;

        public DateTimeAnswerPage(SurveyQuestion item, Week week, bool displaysTime)
        {
            SurveyQuestion = item;

            if (SurveyQuestion.Question.Type == QuestionType.Date)
            {
                ShowHour = false;
            }
            this.displaysTime = displaysTime;

            DateSelection.Add(dateTimeAnswerPage_chooseDay);
            TimeSelection.Add(dateTimeAnswerPage_chooseHour);
            // Both ends are cut to midnight and the loop is inclusive, so a seven-day week yields
            // seven "dd.MM.yyyy dddd" entries after the placeholder.
            for (DateTime dt = week.StartDay.Date; dt <= week.EndDay.Date; dt = dt.AddDays(1.0))
            {
                DateSelection.Add(dt.ToString("dd.MM.yyyy dddd", CultureInfo.CurrentUICulture));
            }

            var minute = 0;
            // Hours run 6 through 29 and wrap with % 24, giving 06:00 to 23:00 and then 00:00 to
            // 05:00. Minute stays 0, so only whole hours are offered.
            for (int i = 6; i < 6 + 24; i++)
            {
                string morningPrefix = string.Empty;
                // Only the first entry, 06:00, carries the morning prefix. SaveButton strips it
                // again before parsing.
                if (i == 6)
                {
                    morningPrefix = dateTimeAnswerPage_morning;
                }

                TimeSelection.Add(morningPrefix + (i % 24).ToString("00") + ":" + minute.ToString("00"));
            }

            // TimeSelector exists only after InitializeComponent, so hiding it must follow this
            // call.
            InitializeComponent();

            if (item.Question.Type == QuestionType.WeeklyDate)
            {
                this.TimeSelector.IsVisible = false;
            }

            // ParseExact throws a FormatException if the stored text does not match the format
            // implied by displaysTime. The date is reformatted with the weekday so it equals a
            // DateSelection entry.
            if (!string.IsNullOrEmpty(SurveyQuestion.Answer.Text))
            {
                string format = "dd.MM.yyyy";
                if (this.displaysTime)
                {
                    format = "dd.MM.yyyy - HH:mm";
                }

                CompleteDateTime = DateTime.ParseExact(SurveyQuestion.Answer.Text, format, CultureInfo.CurrentUICulture);

                SelectedDate = CompleteDateTime.ToString("dd.MM.yyyy dddd", CultureInfo.CurrentUICulture);
                SelectedTime = CompleteDateTime.ToString("HH:mm");
            }
            else
            {
                // With no stored answer both pickers start on their placeholders, which SaveButton
                // treats as nothing chosen.
                SelectedDate = DateSelection[0];
                SelectedTime = TimeSelection[0];
            }
            // Set last so the bindings read the selection values assigned above, since those
            // properties do not notify.
            BindingContext = this;
        }

        private async void SaveButton(object sender, EventArgs e)
        {
            if (SurveyQuestion.Question.Type == QuestionType.WeeklyDate)
            {
                if (SelectedDate == dateTimeAnswerPage_chooseDay)
                {
                    // The hour picker is hidden for a weekly date, so only the day is asked for.
                    if (SurveyQuestion.Question.Type == QuestionType.WeeklyDate)
                    {
                        await DisplayAlert(error, dateTimeAnswerPage_chooseDay, ok);
                    }
                    else
                    {
                        await DisplayAlert(error, dateTimeAnswerPage_chooseDayAndHour, ok);
                    }

                    return;
                }
                // A weekly date without a chosen hour defaults to midnight instead of being
                // refused.
                if (SelectedTime == dateTimeAnswerPage_chooseHour)
                {
                    SelectedTime = "00:00";
                }
            }
            else
            {
                // Plain date questions always use midnight, whatever hour is selected.
                if (SurveyQuestion.Question.Type == QuestionType.Date)
                {
                    if (SelectedDate == dateTimeAnswerPage_chooseDay)
                    {
                        SelectedTime = "00:00";
                        await DisplayAlert(error, dateTimeAnswerPage_chooseDay, ok);
                        return;
                    }
                    else
                    {
                        SelectedTime = "00:00";
                    }

                }
                else
                {
                    // All other types need both a day and an hour.
                    if (SelectedDate == dateTimeAnswerPage_chooseDay || SelectedTime == dateTimeAnswerPage_chooseHour)
                    {
                        await DisplayAlert(error, dateTimeAnswerPage_chooseDayAndHour, ok);
                        return;
                    }
                }
            }

            string tempAnswer = "";
            // string.Replace throws on an empty old value, so the prefix is only removed when it
            // is non-empty. For example, "dd.MM.yyyy Weekday" is split down to "dd.MM.yyyy", and
            // with "07:00" this yields "dd.MM.yyyy - 07:00".
            if (!string.IsNullOrEmpty(dateTimeAnswerPage_morning))
            {
                tempAnswer = SelectedDate.Split(' ')[0] + " - " + SelectedTime.Replace(dateTimeAnswerPage_morning, string.Empty);
            }
            else
            {
                tempAnswer = SelectedDate.Split(' ')[0] + " - " + SelectedTime.Trim();
            }

            // Throws a FormatException if the rebuilt text does not match this format.
            CompleteDateTime = DateTime.ParseExact(tempAnswer, "dd.MM.yyyy - HH:mm", CultureInfo.CurrentUICulture);

            // Compared with local time, so a date-only answer for today at 00:00 passes, while a
            // later hour today is refused.
            if (CompleteDateTime > DateTime.Now)
            {
                await DisplayAlert(error, dateTimeAnswerPage_currentTime, ok);
                return;
            }
            string format = "dd.MM.yyyy";
            if (displaysTime)
            {
                format = "dd.MM.yyyy - HH:mm";
            }
            // When displaysTime is false the chosen hour is dropped from the stored text.
            SurveyQuestion.Answer.Text = CompleteDateTime.ToString(format, CultureInfo.CurrentUICulture);
            SurveyQuestion.IsAnswered = true;
            // The answer is written into the SurveyQuestion object passed to the constructor, so
            // the change outlives this page.
            await Navigation.PopAsync();
        }
    }


}
