/*
 * Modal page for asking that one appointment be cancelled. The send handler hands off to a view
 * model built with the API client, this page and the appointment id. The dismiss handler closes
 * the modal, but first tells the caller's handler to reload appointments, and only when
 * RequestSent is true.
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
public partial class AppointmentRequestCancelPage : ZenratoContentPage
{
    readonly AppointmentsRestAPIClientService appointmentsRestAPIClientService;
    string AppointmentId;
    public Boolean RequestSent;
    AppointmentRequestCancelViewModel viewModel;
    private event EventHandler OnDismissPage;

    /// <summary>
    /// The caller's handler becomes the only subscriber of the private event.
    /// </summary>
    public AppointmentRequestCancelPage(AppointmentsRestAPIClientService _appointmentsRestAPIClientService, string _appointmentId, EventHandler _onDismissPage)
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
        // Because this starts false, dismissing before any send skips the handler.
        RequestSent = false;

        Title = "Sol·licitar anul·lació";
        InitializeComponent();
        // Bound controls exist only after InitializeComponent; the view model receives this page,
        // whose RequestSent field is public.
        BindingContext = viewModel = new AppointmentRequestCancelViewModel(appointmentsRestAPIClientService, this, AppointmentId);
    }

    public override bool ContentIsRestricted()
    {
        return true;
    }

    async void OnDismissButtonClicked(object sender, EventArgs _args)
    {
        if (RequestSent)
        {
            // NeedReloadAppointments is always true here, since this branch runs only when
            // RequestSent is true.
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
        await viewModel.SendAppointmentCancelRequest();
    }

    
}
