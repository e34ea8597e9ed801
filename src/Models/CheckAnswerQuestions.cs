/*
 * SQLite row that stores a competition question id under an auto-increment key; the database looks
 * it up by that question id.
 */
using SQLite;

namespace TVCompetition.Models
{
    [Table("CheckAnswerQuestions")]
    public class CheckAnswerQuestions
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int CompetitionQuestionId { get; set; }
    }
}
