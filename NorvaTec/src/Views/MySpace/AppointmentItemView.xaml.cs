/*
 * Shows a single appointment as a reusable MAUI view. Setting the Appointment bindable property to
 * a non-null value makes that object the view's BindingContext, so the XAML bindings resolve
 * against the appointment itself. ShowDetailsCommand is a second bindable property through which a
 * parent can pass in a command.
 */
using NorvaTec.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Windows.Input;

namespace NorvaTec.Views.MySpace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppointmentItemView : ContentView
    {
        public AppointmentItemView()
        {
            InitializeComponent();
        }

        public Appointment Appointment
        {
            get => (Appointment)GetValue(AppointmentProperty);
            set => SetValue(AppointmentProperty, value);
        }

        /// <summary>
        /// Starts as null and flows one way from the source; every change runs
        /// OnAppointmentChanged.
        /// </summary>
        public static readonly BindableProperty AppointmentProperty =
            BindableProperty.Create(nameof(Appointment), typeof(Appointment), typeof(AppointmentItemView), null, BindingMode.OneWay, propertyChanged: OnAppointmentChanged);

        static void OnAppointmentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is AppointmentItemView itemView)
            {
                var appointment = newValue as Appointment;
                // A null value is ignored, so clearing Appointment keeps the previous appointment
                // as BindingContext.
                if (appointment != null)
                {
                    itemView.BindingContext = appointment;
                }
            }
        }
        public ICommand ShowDetailsCommand
        {
            get => (ICommand)GetValue(ShowDetailsCommandProperty);
            set => SetValue(ShowDetailsCommandProperty, value);
        }

        /// <summary>
        /// Defaults to null until a parent binds or assigns a command.
        /// </summary>
        public static readonly BindableProperty ShowDetailsCommandProperty =
            BindableProperty.Create(nameof(ShowDetailsCommand), typeof(ICommand), typeof(AppointmentItemView), null, BindingMode.OneWay);
    }
}
