/*
 * Plain record with an id, image URL, title, description, an optional start date and an active
 * flag.
 */
using System;

namespace TVCompetition.Models
{
    public class PageBeforeStartComp
    {
        public int PageBeforeStartCompId { get; set; }
        public string ImgUrl { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public DateTime? StartDate { get; set; }
        public bool IsActive { get; set; }
    }
}
