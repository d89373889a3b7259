/*
 * Asks the master service to send a code to an e-mail address or to reset a password, and reports
 * the outcome as a bool.
 */
using System;
using BrivoRia.Shared.Models;
using System.Threading.Tasks;
using RenneRio.Resources;
using Xamarin.Forms;
using BrivoRia.Shared.Models.Requests;
using RenneRio.Helpers;
using Newtonsoft.Json;

namespace RenneRio.Services
{
    public class UserService
    {
        public async Task<bool> SendCodeAsync(string eMail)
        {
            try
            {
                SendCodeRequest model = new SendCodeRequest();
                model.Email = eMail;
                var resstr = await ServiceHelper.CmosMasterHttpPost("User/SendCode", JsonConvert.SerializeObject(model));
                // A reply counts as failure only when it is non-empty and does not contain "true"
                // anywhere; an empty or null reply counts as success. On failure, the reply text
                // is shown in an alert on the main page before false is returned.
                if (!string.IsNullOrEmpty(resstr) && !resstr.Contains("true"))
                {
                    await Application.Current.MainPage.DisplayAlert("Uyarı", resstr, "Tamam");
                    return await Task.FromResult(false);
                }
                else
                {
                    return await Task.FromResult(true);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one raised while showing the alert, gives false.
                return await Task.FromResult(false);
            }
        }

        public async Task<bool> ResetPasswordAsync(ResetPassRequest resetPassRequest)
        {
            try
            {
                var resstr = await ServiceHelper.CmosMasterHttpPost("User/ResetPassword", JsonConvert.SerializeObject(resetPassRequest));
                // Uses the same reply rule as SendCodeAsync.
                if (!string.IsNullOrEmpty(resstr) && !resstr.Contains("true"))
                {
                    await Application.Current.MainPage.DisplayAlert("Uyarı", resstr, "Tamam");
                    return await Task.FromResult(false);
                }
                else
                {
                    return await Task.FromResult(true);
                }
            }
            catch (Exception ex)
            {
                return await Task.FromResult(false);
            }
        }
    }
}
