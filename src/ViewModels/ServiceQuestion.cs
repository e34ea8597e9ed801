/*
 * A question with a numeric id, a title and four answer texts, plus TrueAnswer, which is held as a
 * string while QuestionId is an int.
 */
namespace TVCompetition.ViewModels
{
    public class ServiceQuestion
    {
        public int QuestionId { get; set; }
        public string Title { get; set; }
        public string Answer1 { get; set; }
        public string Answer2 { get; set; }
        public string Answer3 { get; set; }
        public string Answer4 { get; set; }
        public string TrueAnswer { get; set; }
    }
}
