/*
 * Signs a household in against a master server, copies the returned account, feature and user data
 * into Helpers.Settings, and sets Constants.BaseApiAddress to the server URL that server returns
 * before the further calls are made. LoginAsync then checks the server clock and loads the
 * projects. For households that work offline, it caches question images and project weeks. It also
 * resends answers and surveys saved while offline, and keeps only the failed ones for the next
 * login. When any step throws, the catch block chooses between an internet error, an offline
 * sign-in from stored settings and a login error. RegisterAsync creates an account in two posts,
 * first on the master server and then on the server it names, and OnVacationAsync sends the
 * vacation flag and stores it.
 */
using BrivoRia.Models.Requests;
using BrivoRia.Models.Responses;
using BrivoRia.Shared.Models.Requests;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenneRio.Services
{
    public class LoginServices
    {
        /// <summary>
        /// Looks up alert titles, messages and button captions by resource key for every alert
        /// shown here.
        /// </summary>
        public Helpers.TranslateExtension translate { get; set; } = new Helpers.TranslateExtension();

        /// <summary>
        /// Returns true after a full online sign-in or an allowed offline sign-in, and false only
        /// after an error alert has been shown.
        /// </summary>
        public async Task<bool> LoginAsync(string familyCode,string password) {
            // Stays false when the server refused the sign-in or its answer is no login, so that no
            // offline sign-in follows.
            bool notRefused = false;
            try
            {
                LoginRequest model = new LoginRequest
                {
                    FamilyCode = familyCode,
                    Password = password,
                    IsDemo = false
                };

                // Posts the credentials to the master Login endpoint. A null result here is what
                // later leads to the offline path.
                string resstr = await Helpers.ServiceHelper.CmosMasterHttpPost("Login", JsonConvert.SerializeObject(model));

                // null: the server could not be reached and the household works offline.
                MasterLoginResponse loginResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<MasterLoginResponse>(resstr ?? string.Empty);
                // Example: an unreachable server gives resstr null, so notRefused is true. An
                // empty string or a JSON null gives a null loginResponse with a non-null resstr,
                // so notRefused is false and the catch shows a login error.
                notRefused = loginResponse != null || resstr == null;

                // Settings are overwritten only when the server answered. On a null answer the
                // values from the last successful login stay in place for the offline check in the
                // catch.
                if (!string.IsNullOrEmpty(resstr))
                {
                    Helpers.Settings.AccessToken = loginResponse.Token;
                    Helpers.Settings.FamilyCode = loginResponse.FamilyCode;
                    Helpers.Settings.IndividualCode = loginResponse.IndividualCode;
                    Helpers.Settings.FirstName = loginResponse.FirstName;
                    Helpers.Settings.LastName = loginResponse.LastName;
                    Helpers.Settings.ServerUrl = loginResponse.ServerUrl;
                    // The password stored is the one typed, not a value from the response.
                    Helpers.Settings.Password = model.Password;
                    Helpers.Settings.IsLanguage = loginResponse.IsLanguage;
                    Helpers.Settings.IsSuggestHolds = loginResponse.IsSuggestHolds;
                    Helpers.Settings.IsSendComplaint = loginResponse.IsSendComplaint;
                    Helpers.Settings.IsVacation = loginResponse.IsVacation;
                    Helpers.Settings.IsEmailHelp = loginResponse.IsEmailHelp;
                    Helpers.Settings.IsPhoneHelp = loginResponse.IsPhoneHelp;
                    Helpers.Settings.IsHouseInfo = loginResponse.IsHouseInfo;
                    Helpers.Settings.IsActiveLabel = loginResponse.IsActiveLabel;
                    Helpers.Settings.IsGiftSystem = loginResponse.IsGiftSystem;
                    Helpers.Settings.HelpEmail = loginResponse.HelpEmail;
                    Helpers.Settings.HelpPhoneNumber = loginResponse.HelpPhone;

                    Constants.BaseApiAddress = Helpers.Settings.ServerUrl;
                }
                

                // Stops the app when the server clock and the device's UTC clock differ by more
                // than 30 minutes either way. With ServerTime 12:00, a device time of 12:31 fails
                // the first test and 11:29 fails the second. When resstr was null, loginResponse
                // is null here, so this line throws and the catch block handles the offline case.
                if (loginResponse.ServerTime.AddMinutes(30) < DateTime.UtcNow || loginResponse.ServerTime.AddMinutes(-30) > DateTime.UtcNow) {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(translate.ValueFromAppResource("Error"), translate.ValueFromAppResource("MessageErrorServerTime"), translate.ValueFromAppResource("OK"));
                    // Ends the process once the alert is dismissed, so LoginAsync does not return
                    // in this case.
                    Environment.Exit(0);
                }
    


                // These reads run after BaseApiAddress was set above. Any failure from here on
                // still has notRefused true, so the catch can grant an offline sign-in.
                var getUserDataStr = await Helpers.ServiceHelper.CmosHttpGet("GetUserData");
                var UserData = Newtonsoft.Json.JsonConvert.DeserializeObject<LoginValidationResponse>(getUserDataStr);
                Helpers.Settings.PersonProjects = UserData.PersonProjects;
                Helpers.Settings.PersonCodes = UserData.PersonCodes;
                // Replaces the family code taken from the master response with the one in the user
                // data.
                Helpers.Settings.FamilyCode = UserData.FamilyCode;
                Helpers.Settings.FamilyName = UserData.FamilyName;
                Helpers.Settings.UserProjects = UserData.Projects.ToList();
                Helpers.Settings.WorksOffline = UserData.WorksOffline;
                // Records the time of this online sign-in.
                Helpers.Settings.LastOnline = DateTime.UtcNow;
                Helpers.Settings.UsersShouldAcceptTerms = UserData.UsersShouldAcceptTerms;
                Helpers.Settings.AcceptedTerms = UserData.AcceptedTerms;
                Helpers.Settings.TermsText = UserData.TermsText;
                Helpers.Settings.OnVacation = UserData.OnVacation;

                Helpers.Settings.GifySystemURL = UserData.GiftSystemURL;

                var projectResponse = await Helpers.ServiceHelper.CmosHttpGet("Projects");
                var projects = Newtonsoft.Json.JsonConvert.DeserializeObject<List<BrivoRia.Shared.Models.Project>>(projectResponse);
                Helpers.Settings.AllProjects = projects;

                // Caching runs only when the user data marks the household as working offline. It
                // handles one project at a time, images before weeks.
                if (Helpers.Settings.WorksOffline)
                {
                    foreach (var project in projects)
                    {
                        await CacheQuestionImages(project);
                        await CacheProjectWeeks(project);
                    }
                    
                }
                // offlinedan online gelirken offline answerı busendler
                var surveyServices = new SurveyServices();
                WeeklySurveyServices weeklySurveyServices = new WeeklySurveyServices();

                // Answers saved while offline are resent one by one. Accepted ones are collected
                // and removed after the loop, so the collection is not changed while foreach walks
                // it. The rest are written back for the next login; for example, with three
                // pending and two accepted, one stays.
                var offlinePwas = Helpers.Settings.NonsentPwas;
                if (offlinePwas.Count > 0)
                {
                    var pwasToRemove = new List<ProjectUserWeekAddAnswerRequest>();
                    foreach (var pwa in offlinePwas)
                    {
                        bool res = await surveyServices.SaveProjectWeekAnswerAsync(pwa);
                        if (res)
                        {
                            pwasToRemove.Add(pwa);
                        }
                    }
                    foreach (var pwa in pwasToRemove)
                    {
                        offlinePwas.Remove(pwa);
                    }
                    Helpers.Settings.NonsentPwas = offlinePwas;
                }

                // Both lists are read before either upload runs.
                var offlineSurveys = Helpers.Settings.NonsentSurveys;
                var offlineWeeklySurveys = Helpers.Settings.NonsentWeeklySurveys;
                if (offlineSurveys.Count > 0)
                {
                    var surveysToRemove = new List<BrivoRia.Shared.Models.Survey>();
                    foreach (var s in offlineSurveys)
                    {
                        bool res = await surveyServices.SaveSurveyAsync(s);
                        if (res)
                        {
                            surveysToRemove.Add(s);
                        }
                    }
                    foreach (var s in surveysToRemove)
                    {
                        offlineSurveys.Remove(s);
                    }
                    Helpers.Settings.NonsentSurveys = offlineSurveys;
                    // This alert appears whenever surveys were pending. {COUNT} becomes the number
                    // accepted, which is 0 when every upload failed.
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(translate.ValueFromAppResource("SuccessRecord"), translate.ValueFromAppResource("MessageSaveOfflineRecord").Replace("{COUNT}", surveysToRemove.Count.ToString()), translate.ValueFromAppResource("OK"));
                }
                // Weekly surveys go through the same resend, remove and write-back steps, with
                // their own alert.
                if (offlineWeeklySurveys.Count > 0)
                {
                    var WeeklysurveysToRemove = new List<BrivoRia.Shared.Models.WeeklySurvey>();
                    foreach (var s in offlineWeeklySurveys)
                    {
                        bool res = await weeklySurveyServices.SaveWeeklySurveyAsync(s);
                        if (res)
                        {
                            WeeklysurveysToRemove.Add(s);
                        }
                    }
                    foreach (var s in WeeklysurveysToRemove)
                    {
                        offlineWeeklySurveys.Remove(s);
                    }
                    Helpers.Settings.NonsentWeeklySurveys = offlineWeeklySurveys;
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(translate.ValueFromAppResource("SuccessRecord"), translate.ValueFromAppResource("MessageSaveOfflineRecord").Replace("{COUNT}", WeeklysurveysToRemove.Count.ToString()), translate.ValueFromAppResource("OK"));
                }

                return true;
            }
            catch (Exception ex)
            {
                // Without a connection and with no family code stored from an earlier login, there
                // is nothing to sign in offline with.
                if (!CrossConnectivity.Current.IsConnected && string.IsNullOrEmpty(Helpers.Settings.FamilyCode))
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(translate.ValueFromAppResource("Error"), translate.ValueFromAppResource("MessageInternetError"), translate.ValueFromAppResource("OK"));
                    return false;
                }
                // An offline sign-in needs a household flagged as working offline, a stored family
                // code, and a master answer that was either missing or a login. A refused login
                // ends in one of the two error alerts.
                if (Helpers.Settings.WorksOffline && !string.IsNullOrEmpty(Helpers.Settings.FamilyCode) && notRefused)
                {
                    return true;
                }
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(translate.ValueFromAppResource("Error"), translate.ValueFromAppResource("MessageUnsuccessLogin"), translate.ValueFromAppResource("OK"));
                return false;
            }
        }

        // Giriş sonrası Online olmadığı durumlar için, giriş sonrası cachleme işlemleri

        private async Task CacheQuestionImages(BrivoRia.Shared.Models.Project project) {
            // Only personal projects are cached.
            if (project.IsPersonalProject)
            {
                // Gathers every non-empty choice image URL across all questions, each URL once.
                var images = project.Questions.SelectMany(q => q.Choices).Where(c => !string.IsNullOrEmpty(c.ImageUrl)).Select(c => c.ImageUrl).Distinct();
                foreach (var i in images)
                {
                    // Opens each image through a caching UriImageSource valid for 30 days, and
                    // disposes the stream unread, so the download itself is the only effect. A URL
                    // that is not absolute makes new Uri throw, and that exception reaches
                    // LoginAsync's catch.
                    UriImageSource source = new UriImageSource { Uri = new Uri(i), CachingEnabled = true, CacheValidity = new TimeSpan(30, 0, 0, 0) };
                    using (Stream stream = await source.GetStreamAsync(CancellationToken.None))
                    {
                    }
                    // Waits 100 ms between image downloads.
                    await Task.Delay(100);
                }
            }
        }

        /// <summary>
        /// Fetches the weeks for each person code key of a personal project and discards the
        /// results. GetProjectWeeksAsync itself stores them in Settings.ProjectWeeks when the
        /// household works offline, as it does on every call from LoginAsync.
        /// </summary>
        private async Task CacheProjectWeeks(BrivoRia.Shared.Models.Project project)
        {
            if (project.IsPersonalProject)
            {
                
                ProjectWeekServices projectWeekServices = new ProjectWeekServices();
                foreach (var person in Helpers.Settings.PersonCodes)
                {
                    await projectWeekServices.GetProjectWeeksAsync(project.Id, person.Key);
                }
            }
        }

        
        /// <summary>
        /// Posts the vacation flag, then stores it locally. The response body is not read, so only
        /// an exception returns false, and in that case the local flag keeps its old value.
        /// </summary>
        public async Task<bool> OnVacationAsync(bool onVacation)
        {
            try
            {
                BrivoRia.Shared.Models.Requests.VacationRequest req = new BrivoRia.Shared.Models.Requests.VacationRequest();
                req.OnVacation = onVacation;
                string resstr = await Helpers.ServiceHelper.CmosHttpPost("Vacation", JsonConvert.SerializeObject(req));

                Helpers.Settings.OnVacation = onVacation;


                

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Registers in two steps. The master server creates the account and returns the household
        /// codes and server URL, then the Login/Register endpoint returns the user data. Settings
        /// written before a failing step are kept.
        /// </summary>
        public async Task<bool> RegisterAsync(string Name, string LastName, string Password) {
            try
            {
                MasterRegisterRequest modelMaster = new MasterRegisterRequest
                {
                    Name = Name,
                    Surname = LastName,
                    Password = Password
                };
                string resstr = await Helpers.ServiceHelper.CmosMasterHttpPost("Register", JsonConvert.SerializeObject(modelMaster));

                MasterLoginResponse loginResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<MasterLoginResponse>(resstr);

                Helpers.Settings.AccessToken = loginResponse.Token;
                Helpers.Settings.FamilyCode = loginResponse.FamilyCode;
                Helpers.Settings.IndividualCode = loginResponse.IndividualCode;
                Helpers.Settings.FirstName = loginResponse.FirstName;
                Helpers.Settings.LastName = loginResponse.LastName;
                Helpers.Settings.ServerUrl = loginResponse.ServerUrl;
                Helpers.Settings.Password = modelMaster.Password;

                // Set from the master response before the second post, in the same order as in
                // LoginAsync.
                Constants.BaseApiAddress = Helpers.Settings.ServerUrl;

                // Built from the values just stored, so the second request carries the codes the
                // master server assigned.
                RegisterRequest model = new RegisterRequest
                {
                    Name = Helpers.Settings.FirstName,
                    LastName = Helpers.Settings.LastName,
                    Password = Helpers.Settings.Password,
                    FamilyCode = Helpers.Settings.FamilyCode,
                    IndCode = Helpers.Settings.IndividualCode
                };

                string responseRegister = await Helpers.ServiceHelper.CmosHttpPost("Login/Register", JsonConvert.SerializeObject(model));

                LoginValidationResponse userData = Newtonsoft.Json.JsonConvert.DeserializeObject<LoginValidationResponse>(responseRegister);

                Helpers.Settings.PersonProjects = userData.PersonProjects;
                Helpers.Settings.PersonCodes = userData.PersonCodes;
                Helpers.Settings.UserProjects = userData.Projects.ToList();
                Helpers.Settings.WorksOffline = userData.WorksOffline;
                Helpers.Settings.LastOnline = DateTime.UtcNow;
                Helpers.Settings.UsersShouldAcceptTerms = userData.UsersShouldAcceptTerms;
                Helpers.Settings.AcceptedTerms = userData.AcceptedTerms;
                Helpers.Settings.TermsText = userData.TermsText;
                Helpers.Settings.OnVacation = userData.OnVacation;

                // Unlike LoginAsync, registering does no clock check, no offline caching and no
                // upload of offline records.
                var projectResponse = await Helpers.ServiceHelper.CmosHttpGet("Projects");
                var projects = Newtonsoft.Json.JsonConvert.DeserializeObject<List<BrivoRia.Shared.Models.Project>>(projectResponse);
                Helpers.Settings.AllProjects = projects;

                return true;
            }
            catch (Exception ex) {
                // Any exception in either step, including a null or unparsable response, shows the
                // registration error and returns false.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(translate.ValueFromAppResource("Error"), translate.ValueFromAppResource("MessageUnsuccessRegister"), translate.ValueFromAppResource("OK"));
                return false; 
            }
        }
    }
}
