/*
 * SQLite row for a question: an auto-increment Id, the CompetitionQuestionId that the database
 * queries match on, a title and four answer texts.
 */
using SQLite;

namespace TVCompetition.Models
{
    [Table("CompetitionQuestion")]
    public class CompetitionQuestion
    {
        [PrimaryKey,AutoIncrement]
        public int Id { get; set; }
        public int CompetitionQuestionId { get; set; }
        public string Title { get; set; }
        public string Answer1 { get; set; }
        public string Answer2 { get; set; }
        public string Answer3 { get; set; }
        public string Answer4 { get; set; }
    }
}
