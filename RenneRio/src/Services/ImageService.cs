/*
 * Posts a family code and a week's Id to Basket/Images and deserializes the reply as a list of
 * files. A null week throws before any request is sent.
 */
using BrivoRia.Shared.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RenneRio.Services
{
    public class ImageService
    {
        public async Task<List<BrivoRia.Models.File>> GetImageAsync(string familyCode, Week week)
        {
            string resstr = await Helpers.ServiceHelper.CmosHttpPost("Basket/Images", JsonConvert.SerializeObject(new { FamilyCode = familyCode, WeekId = week.Id }));
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<BrivoRia.Models.File>>(resstr);
        }
    }
}
