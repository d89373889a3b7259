/*
 * Fetches and saves a person's weekly survey for a project and week, in the same way as
 * SurveyServices. Offline image answers carry a "$BASE64" string; SaveWeeklySurveyAsync uploads
 * them through SaveSurveyImageAsync and replaces them with server paths before posting.
 * SaveWeeklySurveyOffline appends unsent weekly surveys to a list in Settings.
 */
using BrivoRia.Models.Responses;
using BrivoRia.Shared.Models;
using BrivoRia.Shared.Models.Requests;
using RenneRio.Helpers;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace RenneRio.Services
{
    public class WeeklySurveyServices
    {
        /// <summary>
        /// Any failure of the request or of parsing the reply gives null.
        /// </summary>
        public async Task<WeeklySurvey> GetWeeklySurveyAsync(string PersonCode,int WeekId,int ProjectId)
        {
            WeeklySurveyRequest request = new WeeklySurveyRequest();
            request.PersonCode = PersonCode;
            request.WeekId = WeekId;
            request.ProjectId = ProjectId;

            try
            {
                var res = await ServiceHelper.CmosHttpPost("WeeklySurvey/UserWeeklySurvey", JsonConvert.SerializeObject(request));
                return JsonConvert.DeserializeObject<WeeklySurvey>(res);
            }
            catch (Exception ex)
            {
                return null;
            }

           
        }
        public async Task<bool> SaveWeeklySurveyAsync(WeeklySurvey weeklySurvey)
        {
            try
            {
                // Offline "$BASE64" image and photo answers are uploaded and replaced by their server
                // path before posting. Any failure, including an upload, gives false.
                var imageFiles = weeklySurvey.Answers.Where(a => a.Question.Type == QuestionType.Image || a.Question.Type == QuestionType.Photo || a.Question.Type == QuestionType.OnlyPhoto).ToList();
                foreach (var ans in imageFiles)
                {
                    if (ans.Text?.StartsWith("$BASE64") ?? false)
                    {
                        var newImg = ans.Text.Replace("$BASE64", string.Empty);
                        var byteArray = Convert.FromBase64String(newImg);
                        // Text is overwritten on the caller's object, so after a failed post the
                        // survey holds paths and a retry does not upload again. An upload that
                        // reports no file leaves "".
                        ans.Text = await SaveSurveyImageAsync(weeklySurvey.PersonCode, weeklySurvey.Project.Id, image: byteArray);
                    }
                }
                // The reply is ignored; true means only that nothing threw.
                var res = await ServiceHelper.CmosHttpPost("WeeklySurvey", JsonConvert.SerializeObject(weeklySurvey));
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Uploads one MediaFile or byte array to /PersonalProjects/{projectId}/{personCode},
        /// preferring mediaFile when both are given. Returns the first returned path, or "" if
        /// there is none; errors reach the caller.
        /// </summary>
        public async Task<string> SaveSurveyImageAsync(string personCode, int projectId, MediaFile mediaFile = null, byte[] image = null)
        {
            List<byte[]> byteList = null;
            List<MediaFile> mediaList = null;
            if (mediaFile != null)
            {
                mediaList = new List<MediaFile>();
                mediaList.Add(mediaFile);
            }
            else if (image != null)
            {
                byteList = new List<byte[]>();
                byteList.Add(image);
            }
            var resStr = await ServiceHelper.CmosFileHttp($"File?mode=upload&path=/PersonalProjects/{projectId}/{personCode}", mediaList, byteList);
            var result = JsonConvert.DeserializeObject<UploadFileResponse>(resStr);
            var files = result.Data;
            if (files.Count > 0)
            {
                return files[0].Attributes.Path;
            }
            return "";
        }
        public bool SaveWeeklySurveyOffline(WeeklySurvey weeklySurvey)
        {
            // Reads the list, appends to it and assigns it back through Settings; always returns
            // true.
            var list = Settings.NonsentWeeklySurveys;
            list.Add(weeklySurvey);
            Settings.NonsentWeeklySurveys = list;
            return true;
        }
    }
}
