using System;

namespace TVCompetition.ViewModels
{
    /// <summary>
    /// Per-user display data, where the start image and start video are given as URL strings.
    /// </summary>
    public class ApiCacheDataUsers
    {
        /// <summary>
        /// id for show username
        /// </summary>
        public Int32 CompetitionUserId { get; set; }
        /// <summary>
        /// Accompaniment for show username
        /// </summary>
        public string LastName { get; set; }
        /// <summary>
        /// image active start competition for user
        /// </summary>
        public string ImgUrlStart { get; set; }
        /// <summary>
        /// video active start competition for user
        /// </summary>
        public string VideoUrl { get; set; }
        /// <summary>
        /// Information line below user name
        /// </summary>
        public string ImgInformation { get; set; }
    }
}
