/*
 * All four fields are strings; SendUserAnswer reads only UserRegisterId from this model.
 */
namespace TVCompetition.ViewModels
{
    public class ApiSendUserAnswer
    {
        public string CompetitionQuestionId { get; set; }
        public string UserRegisterId { get; set; }
        public string AnswerNumber { get; set; }
        public string True { get; set; }
    }
}
