/*
 * Declares only an empty constructor, with no fields or properties.
 */
using Xamarin.Essentials;

namespace TVCompetition.ViewModels
{
    public class LoadingVM
    {
        #region Constructor
        public LoadingVM()
        {

        }
        #endregion
    }
}
