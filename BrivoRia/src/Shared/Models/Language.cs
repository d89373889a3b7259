/*
 * Translation table stored as a JSON string in Data and read through Dict, which parses it once
 * and caches the result. GetValue looks a key up and falls back to the key itself.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace BrivoRia.Shared.Models
{
    public class Language
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public bool IsRightToLeft { get; set; } = false;
        public string Data { get; set; }
        public int Revision { get; set; }

        private Dictionary<string, string> _dict;
        [NotMapped]
        [JsonIgnore]
        public Dictionary<string, string> Dict
        {
            // Parsed only on the first read, so a later change to Data is not seen. A null Data is
            // parsed as "{}", and a JSON null literal also yields an empty map.
            get
            {
                if (_dict == null)
                {
                    _dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(Data ?? "{}");
                    if (_dict == null)
                        _dict = new Dictionary<string, string>();
                }
                return _dict;
            }
        }

        /// <summary>
        /// A missing key returns the key itself, so GetValue("Save") with no such entry gives
        /// "Save".
        /// </summary>
        public string GetValue(string key)
        {
            return Dict.ContainsKey(key) ? Dict[key] : key;
        }
    }
}
