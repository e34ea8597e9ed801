/*
 * SQLite row pairing an auto-increment local Id with a separate CompetitionId value.
 */
using SQLite;

namespace TVCompetition.Models
{
    [Table("Competition")]
    public class Competition
    {
        [PrimaryKey, AutoIncrement]
      public int Id { get; set; }
        public int CompetitionId { get; set; }

    }
}
