/*
 * Two booleans, ActiveQuestion and ActiveTurnOffLight, plus two string identifiers for the
 * turn-off-light follower and key.
 */
namespace TVCompetition.ViewModels
{
    public class ServiceConfig
    {
        public bool ActiveQuestion { get; set; }
        public bool ActiveTurnOffLight { get; set; }
        public string UserIdFollowerTurnOffLight { get; set; }
        public string TurnLightOffKeyId { get; set; }
    }
}
