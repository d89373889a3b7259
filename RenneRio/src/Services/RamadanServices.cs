/*
 * Posts a person code to the Ramadan questions endpoint and returns the parsed RamadanResponse.
 * Nothing is caught, so a failed request or an unparsable body throws to the caller.
 */
using BrivoRia.Models.Responses;
using BrivoRia.Shared.Models.Requests;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace RenneRio.Services
{
    public class RamadanServices
    {
        public async Task<RamadanResponse> GetDateData(string personCode)
        {
            RamadanRequestPerson person = new RamadanRequestPerson();
            person.PersonCode = personCode;
            string resstr = await Helpers.ServiceHelper.CmosHttpPost("Ramadan/GetUserRamadanQuestions", JsonConvert.SerializeObject(person));
            return Newtonsoft.Json.JsonConvert.DeserializeObject<RamadanResponse>(resstr);
        }
    }
}
