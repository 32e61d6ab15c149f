namespace NorvaTec.ViewModels
{
    /// <summary>
    /// Grid position and visibility of one tràmits shortcut. TramitsView changes IsVisible after
    /// the cells are bound, so every property notifies.
    /// </summary>
    public class MenuOptionCell : BaseViewModel
    {
        int row;
        public int Row
        {
            get => row;
            set => SetProperty(ref row, value);
        }

        int col;
        public int Col
        {
            get => col;
            set => SetProperty(ref col, value);
        }

        bool isVisible;
        public bool IsVisible
        {
            get => isVisible;
            set => SetProperty(ref isVisible, value);
        }
    }
}
