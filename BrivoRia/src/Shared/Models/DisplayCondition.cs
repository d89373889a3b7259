/*
 * Holds a long id and a string value for one display condition.
 */
namespace BrivoRia.Shared.Models
{
    public class DisplayCondition
    {
        public long Id { get; set; }
        public string Value { get; set; }
    }
}
