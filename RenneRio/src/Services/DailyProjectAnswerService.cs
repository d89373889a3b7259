using BrivoRia.Models.Responses;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace RenneRio.Services
{
    /// <summary>
    /// Asks the server about a person's daily answers for a project week.
    /// </summary>
    public class DailyProjectAnswerService
    {
        public async Task<bool> ControlForSurveyWelcome(string personCode, int projectId, int weekId)
        {
            string resstr = await Helpers.ServiceHelper.CmosHttpGet(string.Format("DailyProjectAnswer/Control?personCode={0}&projectId={1}&weekId={2}", personCode, projectId, weekId));
            // An empty reply (no connection) counts as false.
            return JsonConvert.DeserializeObject<bool?>(resstr) ?? false;
        }

        public async Task<DailyProjectAnswerResponse> GetDateData(string personCode, int projectId, int weekId)
        {
            string resstr = await Helpers.ServiceHelper.CmosHttpGet(string.Format("DailyProjectAnswer/DateData?personCode={0}&projectId={1}&weekId={2}", personCode, projectId, weekId));
            return JsonConvert.DeserializeObject<DailyProjectAnswerResponse>(resstr);
        }
    }
}
