namespace NorvaTec.ViewModels
{
    /// <summary>
    /// Registered for the urgencies information view, whose two store links are handled by the
    /// view itself, so it holds no state.
    /// </summary>
    public class InformationViewModel : BaseViewModel
    {
    }
}
