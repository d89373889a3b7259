/*
 * Client calls for surveys, product search, shop lists, weekly project answers and survey counts,
 * each sending JSON through ServiceHelper and parsing the reply with Newtonsoft.Json. Offline work
 * is kept on the device: SaveSurveyImageOffline turns an image into a "$BASE64"-prefixed string
 * held in an answer, and whole surveys or week answers are appended to lists in Settings.
 * SaveSurveyAsync uploads those strings through SaveSurveyImageAsync and swaps them for server
 * paths before posting. Some calls turn any exception into false or null, while search, product,
 * shop and upload calls let it reach the caller.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BrivoRia.Models.Responses;
using BrivoRia.Shared.Models;
using BrivoRia.Shared.Models.Requests;
using BrivoRia.Shared.Models.Responses;
using RenneRio.Helpers;
using Newtonsoft.Json;
using System.IO;
using Plugin.Media.Abstractions;
using System.Threading.Tasks;

namespace RenneRio.Services
{
    public class SurveyServices
    {
        /// <summary>
        /// Localized texts are looked up by key on every read; a missing key gives an empty string
        /// rather than null.
        /// </summary>
        public string success
        {
            get { return LanguageManager.Instance.GetValue("success") ?? string.Empty; }
        }
        public string error
        {
            get { return LanguageManager.Instance.GetValue("error") ?? string.Empty; }
        }
        public string ok
        {
            get { return LanguageManager.Instance.GetValue("ok") ?? string.Empty; }
        }
        public string basketService_successResponse
        {
            get { return LanguageManager.Instance.GetValue("basketService_successResponse") ?? string.Empty; }
        }
        public string basketService_errorResponse
        {
            get { return LanguageManager.Instance.GetValue("basketService_errorResponse") ?? string.Empty; }
        }
        public async Task<bool> SaveSurveyAsync(Survey survey)
        {
            try
            {
                // Offline image and photo answers hold "$BASE64" plus the encoded bytes (see
                // SaveSurveyImageOffline). Each is uploaded and its Text replaced by the server
                // path before the survey is serialized; posting first would send the inline bytes.
                var imageFiles = survey.Answers.Where(a => a.Question.Type == QuestionType.Image || a.Question.Type == QuestionType.Photo || a.Question.Type == QuestionType.OnlyPhoto).ToList();
                foreach (var ans in imageFiles)
                {
                    if (ans.Text?.StartsWith("$BASE64") ?? false)
                    {
                        var newImg = ans.Text.Replace("$BASE64", string.Empty);
                        var byteArray = Convert.FromBase64String(newImg);
                        // The survey passed in is changed in place. Text now holds the returned
                        // path, or "" if the upload reports no file, so a retry after a failed
                        // post does not upload the image again.
                        ans.Text = await SaveSurveyImageAsync(survey.PersonCode, survey.Project.Id, image: byteArray);
                    }
                }
                var res = await ServiceHelper.CmosHttpPost("Survey", JsonConvert.SerializeObject(survey));
                // The server reply is not inspected; true only means nothing threw.
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// True means that neither the post nor the parse of the reply as SuccessResponse threw.
        /// </summary>
        public async Task<bool> SendSurveyFilesAsync(SurveyFilesRequest req)
        {
            try
            {
                var resstr = await ServiceHelper.CmosHttpPost("Survey/SurveyFiles", JsonConvert.SerializeObject(req));
                var res = JsonConvert.DeserializeObject<SuccessResponse>(resstr);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Errors from the request or the parse reach the caller.
        /// </summary>
        public async Task<List<SearchProduct>> SearchProduct(SearchProductRequest request)
        {
            var resstr = await ServiceHelper.CmosHttpPost("Survey/SearchProduct", JsonConvert.SerializeObject(request));
            return JsonConvert.DeserializeObject<List<SearchProduct>>(resstr);
        }
        public async Task<SearchProduct> GetOtherProduct()
        {
            var resstr = await ServiceHelper.CmosHttpGet("Survey/GetProducts");
            return JsonConvert.DeserializeObject<SearchProduct>(resstr);
        }
        public async Task<List<SurveyShops>> GetSurveyShops()
        {
            try
            {
                var response = await ServiceHelper.CmosHttpGet("Survey/GetSurveyShops");
                return JsonConvert.DeserializeObject<List<SurveyShops>>(response);
            }
            catch (Exception ex)
            {

                // Rethrows unchanged, so callers see the same exception they would get without the
                // try.
                throw;
            }
        }
        public async Task<bool> SaveProjectWeekAnswerAsync(ProjectUserWeekAddAnswerRequest req)
        {
            try
            {
                var res = await ServiceHelper.CmosHttpPost("AddProjectWeekAnswer", JsonConvert.SerializeObject(req));
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Uploads one image, given either as a picked MediaFile or as raw bytes. mediaFile wins
        /// when both are set, and neither list is built when both are null. Returns the first
        /// uploaded file's path, or "" when the reply lists none.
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
            // Values are inserted as they are; for example, project 7 and code AB12 upload to
            // /PersonalProjects/7/AB12.
            var resStr = await ServiceHelper.CmosFileHttp($"File?mode=upload&path=/PersonalProjects/{projectId}/{personCode}", mediaList, byteList);
            var result = JsonConvert.DeserializeObject<UploadFileResponse>(resStr);
            var files = result.Data;
            if (files.Count > 0)
            {
                return files[0].Attributes.Path;
            }
            return "";
        }
        /// <summary>
        /// Builds the offline form of an image: the whole stream is read into memory and
        /// Base64-encoded behind the "$BASE64" marker that SaveSurveyAsync looks for.
        /// </summary>
        public async Task<string> SaveSurveyImageOffline(string personCode, int projectId, MediaFile mediaFile)
        {
            var stream = mediaFile.GetStream();
            byte[] ImageData = new byte[stream.Length];
            // A read may return fewer bytes than asked, so reading goes on until all are in.
            int read = 0, count;
            while (read < ImageData.Length && (count = await stream.ReadAsync(ImageData, read, ImageData.Length - read)) > 0)
                read += count;
            stream.Close();
            string base64String = Convert.ToBase64String(ImageData);
            return "$BASE64" + base64String;
        }
        public bool SaveProjectWeekAnswerOffline(ProjectUserWeekAddAnswerRequest req)
        {
            // Reads the list, appends to it and assigns it back through the Settings property;
            // always returns true.
            var list = Settings.NonsentPwas;
            list.Add(req);
            Settings.NonsentPwas = list;
            return true;
        }
        public bool SaveSurveyOffline(Survey survey)
        {
            var list = Settings.NonsentSurveys;
            list.Add(survey);
            Settings.NonsentSurveys = list;
            return true;
        }
        /// <summary>
        /// Any exception gives null.
        /// </summary>
        public async Task<List<SurveyCountResponse>> GetSurveyCounts(SurveyCountRequest request)
        {
            try
            {
                var resstr = await ServiceHelper.CmosHttpPost("Survey/SurveyCounts", JsonConvert.SerializeObject(request));
                return JsonConvert.DeserializeObject<List<SurveyCountResponse>>(resstr);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Any exception gives null, so a failure can be told apart from an empty list.
        /// </summary>
        public async Task<List<Survey>> GetSurveyAnswer(AnswersBySurveyRequest request)
        {
            try
            {
                var resstr = await ServiceHelper.CmosHttpPost("AnswerListBySurvey", JsonConvert.SerializeObject(request));
                return JsonConvert.DeserializeObject<List<Survey>>(resstr);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
