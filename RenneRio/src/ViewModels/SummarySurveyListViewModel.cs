/*
 * Declares a view model class with only an empty constructor.
 */
namespace RenneRio.ViewModels
{
    class SummarySurveyListViewModel
    {
        public SummarySurveyListViewModel()
        {
        }
    }
}
