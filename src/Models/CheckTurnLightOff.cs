/*
 * SQLite row storing one string key, which the database looks up by exact match.
 */
using SQLite;

namespace TVCompetition.Models
{
    public class CheckTurnLightOff
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string TurnLightOffKey { get; set; }
    }
}
