/*
 * Pairs a list of CompetitionUser entries with one more CompetitionUser, held apart in
 * CompetitionUserFollower.
 */
using System.Collections.Generic;
using TVCompetition.Models;

namespace TVCompetition.ViewModels
{
    public class CompetitionsPlayingViewModels
    {
        public List<CompetitionUser> CompetitionUsers { get; set; }
        public CompetitionUser CompetitionUserFollower { get; set; }
    }
}
