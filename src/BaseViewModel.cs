/*
 * Gives the view models a common base type; adds nothing to BaseModel.
 */
using Xamarin.Forms;

namespace CALRILIO
{
    public class BaseViewModel : BaseModel
    {
        public BaseViewModel()
        {
        }
    }
}
