/*
 * A view model with no members beyond those it inherits from BaseViewModel.
 */
using Xamarin.Forms;

namespace CALRILIO
{
    public class CALRILIOTabPageViewModel : BaseViewModel
    {
        public CALRILIOTabPageViewModel()
        {
        }
    }
}
