using System;
using BrivoRia.Models;
using BrivoRia.Shared.Models.Requests;
using RenneRio.Helpers;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace RenneRio.Services
{
    /// <summary>
    /// Sends the household's shopping baskets and week answers of a shopping diary to the server.
    /// </summary>
    public class BasketServices
    {
        /// <summary>
        /// Returns true once the post completes without throwing; the reply is not inspected.
        /// </summary>
        public async Task<bool> SendBasketAsync(Basket basket, bool isEditMode = false)
        {
            try
            {
                await ServiceHelper.CmosHttpPost(isEditMode ? "Basket/Update" : "Basket", JsonConvert.SerializeObject(basket));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public async Task<bool> SaveProjectWeekAnswerAsync(ProjectFamilyWeekAddAnswerRequest req)
        {
            try
            {
                await ServiceHelper.CmosHttpPost("AddProjectFamilyWeekAnswer", JsonConvert.SerializeObject(req));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Settings has no queue for household week answers, so nothing is stored and false is
        /// returned; the week stays unanswered.
        /// </summary>
        public bool SaveProjectWeekAnswerOffline(ProjectFamilyWeekAddAnswerRequest req)
        {
            return false;
        }
    }
}
