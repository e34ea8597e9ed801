/*
 * SQLite row describing a competition user, with names, image and video URLs and a description,
 * under an auto-increment local Id.
 */
using SQLite;

namespace TVCompetition.Models
{
    [Table("CompetitionUser")]
    public class CompetitionUser
    {
        [PrimaryKey,AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// This is the key the database's user lookups match on; it is separate from the primary
        /// key Id.
        /// </summary>
        public int CompetitionUserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ImgUrlStart { get; set; }
        public string ImgUrlloser { get; set; }
        public string ImgUrlwinner { get; set; }
        public string Description { get; set; }
        public string ImgInformation { get; set; }
        public string VideoUrl { get; set; }
        /// <summary>
        /// Computed value, not set directly. A null name counts as empty, and the result is
        /// trimmed: FirstName "Sam" with LastName null gives "Sam".
        /// </summary>
        public string FullName
        {
            get
            {
                return ((FirstName ?? "") + " " + (LastName ?? "")).Trim();
            }
        }
    }
}
