/*
 * Pairs a true or false answer with the ProjectWeek it applies to.
 */
using BrivoRia.Shared.Models;

namespace RenneRio.Models
{
    public class WeekAnswerSelectionResult
    {
		public bool Answer { get; set; }
		public ProjectWeek ProjectWeek { get; set; }
	}
}
