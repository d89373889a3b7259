/*
 * Fetches the answered state of project weeks for one person or one family, mapping each server
 * row to a ProjectWeek. When the device is connected, the server list is returned. For households
 * that work offline, it is also stored in the shared Settings.ProjectWeeks dictionary. When the
 * device is not connected, the stored list is returned, or an empty list if none exists. Person
 * and family lists share that dictionary and differ only by the code appended to the project id.
 */
using BrivoRia.Shared.Models.Requests;
using BrivoRia.Shared.Models.Responses;
using RenneRio.Helpers;
using RenneRio.Models;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RenneRio.Services
{
    public class ProjectWeekServices
    {
        //Project Week and Answered

        public async Task<List<ProjectWeek>> GetProjectWeeksAsync(int projectId, string personCode)
        {
            // The choice between server and cache rests on CrossConnectivity alone. A failing
            // request while connected throws to the caller rather than falling back to the cache.
            if (CrossConnectivity.Current.IsConnected)
            {
                List<ProjectWeek> projectWeeks = new List<ProjectWeek>();
                // Queries by person code, with UserId sent empty.
                string res = await Helpers.ServiceHelper.CmosHttpPost("ProjectWeeksForUser",
                    JsonConvert.SerializeObject(new ProjectUserWeekRequest { ProjectId = projectId, PersonCode = personCode, SearchByPersonCode = true, UserId = "" }));

                var resList = JsonConvert.DeserializeObject<List<ProjectUserWeekResponse>>(res);

                foreach (var week in resList)
                {
                    projectWeeks.Add(new ProjectWeek { Week = week.Week, IsAnswered = week.AnsweredForConsumption, ConsumedAnyGoods = week.ConsumedAnyGoods });
                }

                if (Settings.WorksOffline)
                {
                    Dictionary<string, List<ProjectWeek>> pws = Settings.ProjectWeeks;
                    // The key is the project id followed by the code; for example, project 12 and
                    // person P3 give 12P3.
                    string key = projectId + personCode;
                    pws[key] = projectWeeks;
                    // The dictionary is assigned back so the change goes through the Settings
                    // setter.
                    Settings.ProjectWeeks = pws;
                }

                return projectWeeks;
            }
            else
            {
                if (Settings.WorksOffline)
                {
                    Dictionary<string, List<ProjectWeek>> pws = Settings.ProjectWeeks;
                    string key = projectId + personCode;
                    if (pws.ContainsKey(key))
                    {
                        return pws[key];
                    }
                }
                // When offline with no stored entry, or when the household does not work offline,
                // an empty list is returned.
                return new List<ProjectWeek>();
            }

        }

        public async Task<List<ProjectWeek>> GetFamilyProjectWeeksAsync(int projectId, string familyCode)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                List<ProjectWeek> projectWeeks = new List<ProjectWeek>();
                string res = await Helpers.ServiceHelper.CmosHttpPost("ProjectWeeksForFamily",
                    JsonConvert.SerializeObject(new ProjectFamilyWeekRequest { ProjectId = projectId, FamilyCode = familyCode, SearchByFamilyCode = true }));

                var resList = JsonConvert.DeserializeObject<List<ProjectFamilyWeekResponse>>(res);

                foreach (var week in resList)
                {
                    // Unlike the person list, the family list also carries BasketCount, converted
                    // to a string.
                    projectWeeks.Add(new ProjectWeek { Week = week.Week, IsAnswered = week.AnsweredForConsumption, ConsumedAnyGoods = week.ConsumedAnyGoods, BasketCount = week.BasketCount.ToString() });
                }

                if (Settings.WorksOffline)
                {
                    Dictionary<string, List<ProjectWeek>> pws = Settings.ProjectWeeks;
                    // Uses the same key form as GetProjectWeeksAsync, with the family code in
                    // place of the person code.
                    string key = projectId + familyCode;
                    pws[key] = projectWeeks;
                    Settings.ProjectWeeks = pws;
                }

                return projectWeeks;
            }
            else
            {
                if (Settings.WorksOffline)
                {
                    Dictionary<string, List<ProjectWeek>> pws = Settings.ProjectWeeks;
                    string key = projectId + familyCode;
                    if (pws.ContainsKey(key))
                    {
                        return pws[key];
                    }
                }
                return new List<ProjectWeek>();
            }

        }
    }
}
