/*
 * Bundles one CompetitionConfiguration with a list of CompetitionUser entries in a single object.
 */
using System.Collections.Generic;
using TVCompetition.Models;

namespace TVCompetition.ViewModels
{
   public class PlayingTVAppViewModel
    {
        public CompetitionConfiguration CompetitionConfiguration { get; set; }
        public List<CompetitionUser> CompetitionUsersList { get; set; }
    }
}
