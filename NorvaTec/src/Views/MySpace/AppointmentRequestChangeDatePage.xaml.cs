/*
 * Modal page for asking to move one appointment to another date. Sending goes through a view model
 * that holds the API client, this page and the appointment id. Dismissing pops the modal, and only
 * if RequestSent is true does it first raise the caller's handler with a reload flag.
 */
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;
using Microsoft.Maui.Controls;
using System;
using Microsoft.Maui.Controls.Xaml;

namespace NorvaTec.Views.MySpace;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AppointmentRequestChangeDatePage : ZenratoContentPage
{
    AppointmentsRestAPIClientService appointmentsRestAPIClientService;
    string AppointmentId;
    public Boolean RequestSent;
    AppointmentRequestChangeDateViewModel viewModel;
    private event EventHandler OnDismissPage;

    /// <summary>
    /// The passed handler is the private event's sole subscriber and fires only on dismissal after
    /// a send.
    /// </summary>
    public AppointmentRequestChangeDatePage(AppointmentsRestAPIClientService _appointmentsRestAPIClientService, string _appointmentId, EventHandler _onDismissPage)
    {
        appointmentsRestAPIClientService = _appointmentsRestAPIClientService;
        Section = new Section
        {
            Id = SectionIdentificator.CITES,
            Title = "Cites",
            IsRoot = false,
            Image = "icona_menu_tramits_zenrato_cites",
            IsRestricted = true
        };

        AppointmentId = _appointmentId;
        OnDismissPage = _onDismissPage;
        // With this false, closing the page without sending raises nothing.
        RequestSent = false;

        Title = "Sol·licitar canvi de data";
        InitializeComponent();
        // This runs after InitializeComponent so the XAML controls are built; passing this lets
        // the view model reach the public RequestSent.
        BindingContext = viewModel = new AppointmentRequestChangeDateViewModel(appointmentsRestAPIClientService, this, AppointmentId);
    }

    public override bool ContentIsRestricted()
    {
        return true;
    }

    async void OnDismissButtonClicked(object sender, EventArgs _args)
    {
        if (RequestSent)
        {
            // Inside this branch RequestSent is true, so the flag sent is always true.
            OnDismissAppointmentRequestChangeModalEventArgs eventArgs = new OnDismissAppointmentRequestChangeModalEventArgs
            {
                NeedReloadAppointments = RequestSent
            };
            OnDismissPage?.Invoke(this, eventArgs);
        }
        await Navigation.PopModalAsync();
    }

    async void OnSendRequestSelected(object sender, EventArgs args)
    {
        await viewModel.SendAppointmentChangeDateRequest();
    }

}
