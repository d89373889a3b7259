/*
 * Plain id and name pair for a week period.
 */
namespace BrivoRia.Models
{
    public class WeekPeriod
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
