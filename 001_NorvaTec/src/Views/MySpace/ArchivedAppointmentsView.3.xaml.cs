using NorvaTec.ViewModels;
using Microsoft.Maui.Storage;

namespace NorvaTec.Views.MySpace
{
    public partial class ArchivedAppointmentsView : ContentView
    {
        AppointmentsViewModel ViewModel;

        /// <summary>
        /// Static, so every instance shares one template; the factory builds a new cell per header.
        /// </summary>
        static readonly DataTemplate GroupHeaderTemplate = new DataTemplate(() =>
        {
            var label = new Label
            {
                TextColor = Color.FromArgb("#0071B9"),
                FontAttributes = FontAttributes.None,
                Margin = new Thickness(24, 22, 0, 8)
            };
            // Header text is each group's Key.
            label.SetBinding(Label.TextProperty, new Binding("Key"));
            label.FontSize = Device.GetNamedSize(NamedSize.Medium, label.GetType());

            var layout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5),
                BackgroundColor = Color.FromArgb("#E5F3FD")
            };
            layout.Children.Add(label);

            return new ViewCell
            {
                Height = 56,
                View = layout
            };
        });

        public ArchivedAppointmentsView()
        {
            InitializeComponent();
            // ViewModel is assigned before BindingContext, so the OnBindingContextChanged call
            // this assignment triggers already finds the field set.
            BindingContext = ViewModel = new AppointmentsViewModel(true);
            ViewModel.Title = lb_title.Text = LabelResources.MySpace_Appointments;
        }

        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is AppointmentsViewModel appointmentsViewModel)
                await appointmentsViewModel.UpdateKanbanData();

            // Runs after the kanban load completes, and always on the field's view model, even
            // when BindingContext holds another object.
            ViewModel.CommandAppointments();
        }
    }
}
