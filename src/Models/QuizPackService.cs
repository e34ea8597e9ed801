/*
 * Table row for a quiz pack question, with ids, a title, four answer texts and a TrueAnswer
 * integer. It declares no primary key.
 */
namespace TVCompetition.Models
{
    public class QuizPackService
    {
        public int QuizPackId { get; set; }
        public int QuizQuestionId { get; set; }
        public string QuizQuestionTitle { get; set; }
        public string Answer1 { get; set; }
        public string Answer2 { get; set; }
        public string Answer3 { get; set; }
        public string Answer4 { get; set; }
        public int TrueAnswer { get; set; }

    }
}
