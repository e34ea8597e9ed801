/*
 * SQLite-mapped row with an auto-increment key and an optional DateTime, which is null when unset.
 */
using System;
using SQLite;

namespace TVCompetition.Models
{
    [Table("CompetitionCashTime")]
    public  class CompetitionCashTime
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public DateTime? TimeCash { get; set; }
    }
}
