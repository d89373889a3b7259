/*
 * Edits the numeric answer to one survey question and writes it back into that question's Answer.
 * The constructor stores the question and parses its unit-code string into the picker's list. It
 * then picks a whole-number or decimal entry by question type and preloads any earlier answer and
 * unit. Picking a unit stores the choice in SelectedItem1. Saving, from the button or from
 * completing the entry, checks the amount against the question's GreatherThan limit with alerts,
 * stores value, text and unit, marks the question answered and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenneRio.Models;
using RenneRio.Services;
using Xamarin.Forms;

namespace RenneRio.Views.Survey
{
   [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DecimalAnswerPage : global::Xamarin.Forms.ContentPage
    {
        #region Translation Strings

        /// <summary>
        /// Each translation property asks LanguageManager on every read, and the ?? "" gives
        /// bindings and alerts an empty string instead of null.
        /// </summary>
        public string decimalAnswer_button_save => LanguageManager.Instance.GetValue("decimalAnswer_button_save") ?? "";
        public string error => LanguageManager.Instance.GetValue("error") ?? "";
        public string warning => LanguageManager.Instance.GetValue("warning") ?? "";
        public string ok => LanguageManager.Instance.GetValue("ok") ?? "";
        public string cancel => LanguageManager.Instance.GetValue("cancel") ?? "";
        public string amountAreYouSure => LanguageManager.Instance.GetValue("amountAreYouSure") ?? "";
        public string areYouSure => LanguageManager.Instance.GetValue("areYouSure") ?? "";
        public string decimalAnswerPage_greaterThanTenThousand => LanguageManager.Instance.GetValue("decimalAnswerPage_greaterThanTenThousand") ?? "";
        public string decimalanswerPage_amountBigger => LanguageManager.Instance.GetValue("decimalanswerPage_amountBigger") ?? "";
        public string newBillPage_greaterThanFiveHundred => LanguageManager.Instance.GetValue("newBillPage_greaterThanFiveHundred") ?? "";
        public string newBillPage_greaterThanHundred => LanguageManager.Instance.GetValue("newBillPage_greaterThanHundred") ?? "";
        public string decimalAnswerPage_greatherThanZero => LanguageManager.Instance.GetValue("decimalAnswerPage_greatherThanZero") ?? "";
        public string decimalAnswerPage_unitcode => LanguageManager.Instance.GetValue("decimalAnswerPage_unitcode") ?? "";

        /// <summary>
        /// Puts the decimal entry's Type in place of the {ENTRY_CODE} placeholder.
        /// </summary>
        public string decimalAnswerPage_message => LanguageManager.Instance.GetValue("decimalAnswerPage_message").Replace("{ENTRY_CODE}", Entry.Type);
        /// <summary>
        /// The three MaxValue strings are parsed with int.Parse in SaveButton, so they must hold
        /// whole-number text; they are then compared with the question's GreatherThan to choose a
        /// warning.
        /// </summary>
        public string decimalAnswerPage_MaxValueFiveHundred => LanguageManager.Instance.GetValue("decimalAnswerPage_MaxValueFiveHundred");
        public string decimalAnswerPage_MaxValueTenThousand => LanguageManager.Instance.GetValue("decimalAnswerPage_MaxValueTenThousand");
        public string decimalAnswerPage_MaxValueOther => LanguageManager.Instance.GetValue("decimalAnswerPage_MaxValueOther");
        /// <summary>
        /// Layout direction follows the language manager's right-to-left setting.
        /// </summary>
        public global::Xamarin.Forms.FlowDirection rightToLeft => LanguageManager.Instance.IsRightToLeft() ? global::Xamarin.Forms.FlowDirection.RightToLeft : global::Xamarin.Forms.FlowDirection.LeftToRight;

        #endregion
        public SurveyQuestion SurveyQuestion { get; }
        public string[] UnitCodes { get; set; }
        /// <summary>
        /// Holds the question's raw unit string: one or more "name:key" parts joined by '|'.
        /// </summary>
        public string _unitCode { get; set; }
        /// <summary>
        /// Filled only by GetValueFromUnitCode and used as the picker's ItemsSource; it stays empty
        /// for AmountWithUnitCodeInt.
        /// </summary>
        List<UnitCode> ListOfUnitCodes = new List<UnitCode>();
        /// <summary>
        /// Set from the picker's selection; SaveButton refuses to save while it is null, except for
        /// AmountWithUnitCodeInt.
        /// </summary>
        public UnitCode SelectedItem1 { get; set; }
        /// <summary>
        /// Turned false only for AmountWithUnitCodeInt, where it hides the unit picker.
        /// </summary>
        public bool OnlyDecimalCond { get; set; } = true;
        public int MaxValueFiveHundred { get; set; }
        public int MaxValueTenThousand { get; set; }
        public int MaxValueOther { get; set; }
        public string other { get; set; }
        public string fiveHundred { get; set; }
        public string tenThousand { get; set; }

        public DecimalAnswerPage(SurveyQuestion item)
        {
            try
            {
                SurveyQuestion = item;
                _unitCode = SurveyQuestion.Question.UnitCode;
                
                
                // The page is its own binding source, so the XAML reads the translation and state
                // properties declared here.
                BindingContext = this;
                // Creates the named controls (EntryInteger, Entry, unitCodeList), so every step
                // below must come after this call.
                InitializeComponent();

                // Float uses the whole-number entry but keeps the unit picker.
                if (SurveyQuestion.Question.Type == BrivoRia.Shared.Models.QuestionType.Float)
                {
                    EntryInteger.IsVisible = true;
                    Entry.IsVisible = false;
                }
                else if (SurveyQuestion.Question.Type == BrivoRia.Shared.Models.QuestionType.AmountWithUnitCodeInt)
                {
                    // AmountWithUnitCodeInt takes a whole number with no unit, so the picker is
                    // hidden as well.
                    OnlyDecimalCond = false;
                    unitCodeList.IsVisible = OnlyDecimalCond;
                    EntryInteger.IsVisible = true;
                    Entry.IsVisible = false;
                }
                if (SurveyQuestion.Question.Type != BrivoRia.Shared.Models.QuestionType.AmountWithUnitCodeInt)
                {
                    GetValueFromUnitCode();
                }


                // A stored value of zero counts as no earlier answer, and nothing is preloaded.
                if (SurveyQuestion.Answer.DecimalValue != 0)
                {
                    if (SurveyQuestion.Question.Type == BrivoRia.Shared.Models.QuestionType.AmountWithUnitCode)
                    {
                        // Formatting with "0.00" in the invariant culture always yields a '.'
                        // separator and exactly two decimals, so parts[1] exists; 12.5 gives
                        // "12.50", split into "12" and "50".
                        string[] parts = SurveyQuestion.Answer.DecimalValue.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture).Split('.');
                        Entry.MainPart = parts[0];
                        Entry.DecimalPart = parts[1];
                        Entry.Value = SurveyQuestion.Answer.DecimalValue;
                    }
                    else
                    {
                        // For the whole-number types the saved Text is shown; SaveButton wrote it
                        // as the rounded number, such as "150".
                        EntryInteger.Text = SurveyQuestion.Answer.Text;
                    }

                }

                // With a single unit it is preselected whatever was stored. Otherwise the unit
                // whose key matches the stored UnitCode is chosen, and Find gives null when none
                // matches.
                if (ListOfUnitCodes.Count == 1)
                {
                    unitCodeList.SelectedItem = ListOfUnitCodes.FirstOrDefault();
                }
                else
                {
                    unitCodeList.SelectedItem = ListOfUnitCodes.Find(x => x.keyOfUnit == SurveyQuestion.Answer.UnitCode);
                }


            }
            catch (Exception e)
            {
                // Setup failures surface as an alert with the exception message rather than
                // escaping the constructor.
                DisplayAlert(error, e.Message, ok);

            }
        }

        /// <summary>
        /// For example, "kg:1|g:2" yields two entries: "kg" with key 1 and "g" with key 2. In the
        /// '|' form, parts without ':' are skipped. A single string without ':' becomes one entry
        /// with key 0. Keys go through Convert.ToInt32.
        /// </summary>
        public void GetValueFromUnitCode()
        {
            if (_unitCode != null)
            {
                if (_unitCode.IndexOf('|') != -1)
                {
                    UnitCodes = _unitCode.Split('|');
                    for (int i = 0; i < UnitCodes.Length; i++)
                    {
                        // The split is made before the ':' check, but its result is used only when
                        // a colon is present.
                        var item = UnitCodes[i].Split(':');
                        if (UnitCodes[i].IndexOf(':') != -1)
                        {
                            ListOfUnitCodes.Add(new UnitCode
                            {
                                keyOfUnit = Convert.ToInt32(item[1]),
                                valueOfUnit = item[0]
                            });
                        }
                    }
                }
                else
                {
                    if (_unitCode.IndexOf(':') != -1)
                    {
                        string[] item = _unitCode.Split(':');
                        ListOfUnitCodes.Add(new UnitCode
                        {
                            keyOfUnit = Convert.ToInt32(item[1]),
                            valueOfUnit = item[0]
                        });
                    }
                    else
                    {
                        ListOfUnitCodes.Add(new UnitCode
                        {
                            keyOfUnit = 0,
                            valueOfUnit = _unitCode
                        });
                    }
                }
                // The picker gets its items only when _unitCode is not null; otherwise it stays
                // empty.
                unitCodeList.ItemsSource = ListOfUnitCodes;
            }

        }
        protected override void OnAppearing()
        {
            // Float and AmountWithUnitCodeInt show the whole-number entry in place of the decimal one.
            if (EntryInteger.IsVisible)
                EntryInteger.Focus();
            else
                Entry.Focus();

        }

        /// <summary>
        /// Completing the entry runs the same save path as the button; the sender and event args
        /// are not used by SaveButton.
        /// </summary>
        private void CompletedEntry(object sender, EventArgs e)
        {
            SaveButton(null, new TextChangedEventArgs(string.Empty, null));
        }

        private async void SaveButton(object sender, EventArgs e)
        {
            // A unit must be picked for every type except AmountWithUnitCodeInt.
            if (SurveyQuestion.Question.Type != BrivoRia.Shared.Models.QuestionType.AmountWithUnitCodeInt)
            {
                if (SelectedItem1 == null)
                {
                    await DisplayAlert(error, decimalAnswerPage_unitcode, ok);
                    return;
                }
            }
            if (SurveyQuestion.Question.Type == BrivoRia.Shared.Models.QuestionType.Float || SurveyQuestion.Question.Type == BrivoRia.Shared.Models.QuestionType.AmountWithUnitCodeInt)
            {
                decimal decimalAmount;
                // When the text does not parse, TryParse leaves decimalAmount at 0, which the zero
                // check below rejects.
                bool parsed = decimal.TryParse(EntryInteger.Text, out decimalAmount);
                // Decimal Math.Round rounds halves to even: 2.5 becomes 2, 3.5 becomes 4, and 0.4
                // becomes 0 and is rejected.
                decimalAmount = Math.Round(decimalAmount);

                if (decimalAmount <= 0)
                {
                    await DisplayAlert(error, decimalAnswerPage_greatherThanZero, ok);
                    return;
                }
                    
                // The limit applies only when GreatherThan is not zero. With AnswerControl the
                // amount is refused outright; otherwise the user confirms. For example, limit 100
                // and amount 150 prompt with "100" followed by amountAreYouSure.
                if (decimalAmount > SurveyQuestion.Question.GreatherThan)
                {
                    if (SurveyQuestion.Question.GreatherThan != 0)
                    {
                        if (SurveyQuestion.Question.AnswerControl)
                        {
                            await DisplayAlert(warning, newBillPage_greaterThanHundred, cancel);
                            return;
                        }
                        bool res = await DisplayAlert(warning, $"{SurveyQuestion.Question.GreatherThan}" + amountAreYouSure, ok, cancel);
                        if (!res) return;
                    }
                }
                SurveyQuestion.Answer.DecimalValue = decimalAmount;
                SurveyQuestion.Answer.Text = decimalAmount.ToString();
            }
            else
            {
                other = decimalAnswerPage_MaxValueOther;
                fiveHundred = decimalAnswerPage_MaxValueFiveHundred;
                tenThousand = decimalAnswerPage_MaxValueTenThousand;
                
                // The decimal path's limits come from translated text, parsed on each save.
                MaxValueFiveHundred = int.Parse(fiveHundred) ;
                MaxValueTenThousand = int.Parse(tenThousand) ;
                MaxValueOther = int.Parse(other) ;

                // As for the whole-number entry, an amount of zero or less is rejected.
                if (Entry.Value <= 0)
                {
                    await DisplayAlert(error, decimalAnswerPage_greatherThanZero, ok);
                    return;
                }

                // When the amount is out of range, the message depends on which configured maximum
                // equals GreatherThan. The five-hundred and "other" cases refuse, and ten-thousand
                // asks for confirmation. A GreatherThan matching none of them saves without a
                // warning. For example, GreatherThan 500 equal to MaxValueFiveHundred with a value
                // of 600 refuses.
                if (Entry.Value < 1 || Entry.Value > SurveyQuestion.Question.GreatherThan)
                {
                    if (SurveyQuestion.Question.GreatherThan == MaxValueFiveHundred)
                    {
                        await DisplayAlert(warning, newBillPage_greaterThanFiveHundred, ok);
                        return;
                    }
                    else if (SurveyQuestion.Question.GreatherThan == MaxValueTenThousand)
                    {
                        bool res = await DisplayAlert(warning, $"{decimalAnswerPage_greaterThanTenThousand + areYouSure}" , ok, cancel);
                        if (!res) return;
                    }
                    else if (SurveyQuestion.Question.GreatherThan == MaxValueOther)
                    {
                        await DisplayAlert(warning, decimalanswerPage_amountBigger, ok, cancel);
                        return;
                    }
                }
                SurveyQuestion.Answer.DecimalValue = Entry.Value;
                // Text keeps two decimals in the invariant culture, so 12.5 is stored as "12.50".
                SurveyQuestion.Answer.Text = Entry.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            }
            if (SurveyQuestion.Question.Type != BrivoRia.Shared.Models.QuestionType.AmountWithUnitCodeInt)
            {
                // The picked unit's key is stored; the constructor later finds the picker entry
                // again by this key.
                SurveyQuestion.Answer.UnitCode = SelectedItem1.keyOfUnit;
            }

            // The question is marked answered only after every check has passed, and then the page
            // is popped off the navigation stack.
            SurveyQuestion.IsAnswered = true;
            await Navigation.PopAsync();
        }

        private void UnitCodeList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The cast relies on the picker's items being the UnitCode objects set as ItemsSource.
            Picker picker = (Picker)sender;
            // get the selected item
            SelectedItem1 = (UnitCode)picker.SelectedItem;
        }
    }
}
