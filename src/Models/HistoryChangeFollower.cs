/*
 * SQLite row storing a competitions id and a count; updates find the row by its Id.
 */
using SQLite;

namespace TVCompetition.Models
{
    public class HistoryChangeFollower
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int CompetitionsId { get; set; }
        public int ChangeFollwer { get; set; }
    }
}
