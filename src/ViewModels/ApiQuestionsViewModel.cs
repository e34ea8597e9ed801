namespace TVCompetition.ViewModels
{
    /// <summary>
    /// One question with four answer texts. The Persian note says the id is kept for local storage
    /// in the marking table.
    /// </summary>
    public class ApiQuestionsViewModel
    {
        /// <summary>
        /// شماره سوال جهت ذخیره سازی محلی در جدول علامت گذاری
        /// </summary>
        public int CompetitionQuestionId { get; set; }
        public string Title { get; set; }
        public string Answer1 { get; set; }
        public string Answer2 { get; set; }
        public string Answer3 { get; set; }
        public string Answer4 { get; set; }
    }
}
