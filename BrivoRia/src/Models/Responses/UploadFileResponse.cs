/*
 * Upload result where Data lists one item per file, each with an id, a type and its Attributes.
 * Data starts as an empty list.
 */
using System.Collections.Generic;

namespace BrivoRia.Models.Responses
{
    public class UploadFileResponseItem
    {
        public string Id { get; set; }

        public string Type { get; set; }

        public Attributes Attributes { get; set; }
    }

    public class UploadFileResponse
    {
        public List<UploadFileResponseItem> Data { get; set; } = new List<UploadFileResponseItem>();
    }
}
