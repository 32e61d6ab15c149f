/*
 * Base content page that opens appointment and waiting-room screens as modal pages. Each modal is
 * wrapped in a NavigationPage with the same bar colour and is pushed through the dispatcher.
 * ShowAppointmentDetailsModal keeps the details page it creates in activeAppointmentDetailsPage.
 * The private dismiss handlers of the cancel, change-date and confirmation modals reload that
 * stored page, so a details modal is expected to have been shown before them. Subclasses can
 * override ContentIsRestricted and ShowAppointmentDetailsModal.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using NorvaTec.Classes.Utils;
using NorvaTec.Views.MySpace;
using NorvaTec.Models;

namespace NorvaTec.Views.Shared;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ZenratoContentPage : ContentPage
{
    public Section Section;

    /// <summary>
    /// This is assigned by ShowAppointmentDetailsModal and read by the dismiss handlers of the
    /// cancel, change-date and confirmation modals. It stays null until a details modal has been
    /// shown.
    /// </summary>
    public AppointmentDetailsPage activeAppointmentDetailsPage = null;

    public ZenratoContentPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The base page reports no restriction. Subclasses override this method to change that.
    /// </summary>
    public virtual bool ContentIsRestricted()
    {
        return false;
    }

    /// <summary>
    /// The details page is created and stored in the field before the push is queued, and
    /// OnDismissAppointmentDetailsModal is handed to the factory as its dismiss callback.
    /// </summary>
    public virtual void ShowAppointmentDetailsModal(string appointmentId, bool isUpcomingAppointment)
    {
        // Use PageFactory to create the AppointmentDetailsPage
        activeAppointmentDetailsPage = PageFactory.CreateAppointmentDetailsPage(
            this,
            appointmentId,
            isUpcomingAppointment,
            new EventHandler(this.OnDismissAppointmentDetailsModal)
        );

        Dispatcher.Dispatch(async () =>
        {
            await Navigation.PushModalAsync(new NavigationPage(activeAppointmentDetailsPage)
            {
                BarBackgroundColor = Color.FromArgb("#0071b9")
            });
        });
    }

    public void ShowWaitingRoomDetailsModal(string referenceId, bool isRegisteredUser)
    {
        Dispatcher.Dispatch(async () =>
        {
            // Unlike the details page, this page is created inside the dispatched lambda and is
            // not stored, and no handler here reacts to its dismissal.
            var page = PageFactory.CreateWaitingRoomPage(isRegisteredUser, referenceId);

            await Navigation.PushModalAsync(new NavigationPage(page)
            {
                BarBackgroundColor = Color.FromArgb("#0071b9")
            });
        });
    }

    private void OnDismissAppointmentDetailsModal(object sender, EventArgs args)
    {
        // This is a direct cast, so args of any other type throw InvalidCastException.
        OnDismissAppointmentRequestChangeModalEventArgs eventArgs = (OnDismissAppointmentRequestChangeModalEventArgs)args;
        _ = eventArgs.NeedReloadAppointments;
    }

    public void ShowAppointmentRequestCancelModal(string appointmentId)
    {
        Dispatcher.Dispatch(async () =>
        {
            await Navigation.PushModalAsync(new NavigationPage(PageFactory.CreateAppointmentRequestCancelPage(appointmentId, this.OnDismissAppointmentRequestChangeModal))
            {
                BarBackgroundColor = Color.FromArgb("#0071b9")
            });
        });
    }

    private void OnDismissAppointmentRequestChangeModal(object sender, EventArgs args)
    {
        OnDismissAppointmentRequestChangeModalEventArgs eventArgs = (OnDismissAppointmentRequestChangeModalEventArgs)args;
        // The stored details page is reloaded and its list flagged only when the modal reports a
        // change. For example, if NeedReloadAppointments is false, both stay untouched.
        if (eventArgs.NeedReloadAppointments)
        {
            activeAppointmentDetailsPage.ReloadAppointment();
            activeAppointmentDetailsPage.NeedReloadAppointmentsList = true;
        }
    }

    public void ShowAppointmentRequestChangeDateModal(string appointmentId)
    {
        Dispatcher.Dispatch(async () =>
        {
            await Navigation.PushModalAsync(new NavigationPage(PageFactory.CreateAppointmentRequestChangeDatePage(appointmentId, this.OnDismissAppointmentRequestChangeModal))
            {
                BarBackgroundColor = Color.FromArgb("#0071b9")
            });
        });
    }

    public void ShowAppointmentSuccessConfirmationModal()
    {
        Dispatcher.Dispatch(async () =>
        {
            // The dismiss callback reloads the stored details page.
            await Navigation.PushModalAsync(new NavigationPage(new ConfirmationPage("", "Has acceptat la cita proposada", "", false, OnDismissAppointmentSuccessConfirmationModal))
            {
                BarBackgroundColor = Color.FromArgb("#0071b9")
            });
        });
    }

    private void OnDismissAppointmentSuccessConfirmationModal(object sender, EventArgs args)
    {
        // This reloads the details page without setting NeedReloadAppointmentsList, unlike the
        // request-change handler.
        activeAppointmentDetailsPage.ReloadAppointment();
    }
}
