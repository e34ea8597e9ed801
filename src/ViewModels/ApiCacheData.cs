/*
 * Groups a competition id, a list of user entries, an app version string and an integer
 * ChangeFollower.
 */
using System.Collections.Generic;

namespace TVCompetition.ViewModels
{
    public class ApiCacheData
    {
        public int CompetitionsId { get; set; }
        public List<ApiCacheDataUsers> ApiCacheDataUsers { get; set; }
        public string VersionApp { get; set; }
        public int ChangeFollower { get; set; }
    }
}
