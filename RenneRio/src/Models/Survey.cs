/*
 * Data models for a survey: a project and its week, a person code and captured media files, plus a
 * holder for a photo path.
 */
using BrivoRia.Shared.Models;
using Plugin.Media.Abstractions;
using System.Collections.Generic;

namespace RenneRio.Models
{
    public class SurrveyFilesPathModel
    {
        public string PhotoFilePath { get; set; }
    }

    public class Survey
    {
		public Project Project { get; set; }

		public ProjectWeek Week { get; set; }

		public string PersonCode { get; set; }

		/// <summary>
		/// The list starts empty rather than null, so files can be added to it directly.
		/// </summary>
		public List<MediaFile> MediaFileList { get; set; } = new List<MediaFile>();

	}
}
