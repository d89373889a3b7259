/*
 * One person's weekly answer on whether any goods were consumed, keyed by project id, week and
 * family code, with an integer Sync field.
 */
namespace BrivoRia.Shared.Models
{
    public class FamilyWeekAnswer
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }
        public Week Week { get; set; }
        public int WeekCode { get; set; }
        public string FamilyCode { get; set; }
        public string PersonCode { get; set; }
        public bool ConsumedAnyGoods { get; set; }
        public int Sync { get; set; }
    }
}
