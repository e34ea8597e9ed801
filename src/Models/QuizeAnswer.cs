/*
 * Pairs a question id and a true-answer id, both as strings.
 */
namespace TVCompetition.Models
{
    public class QuizeAnswer
    {
        public string QuizQuiestionId { get; set; }
        public string TrueAnswerId { get; set; }
    }
}
