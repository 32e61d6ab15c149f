/*
 * Empty view model for the health section that adds nothing to BaseViewModel.
 */
namespace NorvaTec.ViewModels
{
    public class MyHealthViewModel: BaseViewModel
    {
        public MyHealthViewModel()
        {
        }
    }
}
