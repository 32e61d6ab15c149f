// Plain stand-in for the NuGet package Acr.UserDialogs, which the registry does not serve. Only the
// members that the app calls. Alerts and confirms are shown as MAUI page alerts on the app's current
// page (the device stand-in answers those); the loading overlay is only kept as state
// (UserDialogs.LoadingTitle) for the device to show.
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        Clear,
        Gradient,
        None
    }

    public interface IUserDialogs
    {
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        void Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
    }

    /// <summary>
    /// Default button text of alerts, used when an alert is given no okText.
    /// </summary>
    public static class AlertConfig
    {
        public static string DefaultOkText { get; set; } = "Ok";
    }

    /// <summary>
    /// Default button texts of confirms, used when a confirm is given no okText or cancelText.
    /// DefaultYes is kept for the callers that set it; a confirm here always has Ok/Cancel buttons.
    /// </summary>
    public static class ConfirmConfig
    {
        public static string DefaultOkText { get; set; } = "Ok";
        public static string DefaultCancelText { get; set; } = "Cancel";
        public static string DefaultYes { get; set; } = "Yes";
    }

    public class UserDialogs : IUserDialogs
    {
        static volatile string loadingTitle;

        static UserDialogs()
        {
            AndroidLauncher.NewProcess += () => loadingTitle = null;
        }

        public static IUserDialogs Instance { get; } = new UserDialogs();

        /// <summary>
        /// The title of the loading overlay while it is shown, null when it is hidden.
        /// </summary>
        public static string LoadingTitle
        {
            get { return loadingTitle; }
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            loadingTitle = title ?? string.Empty;
        }

        public void HideLoading()
        {
            loadingTitle = null;
        }

        public void Alert(string message, string title = null, string okText = null)
        {
            // Fired without waiting, as the caller does not wait for the alert to be closed.
            _ = AlertAsync(message, title, okText);
        }

        public async Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            cancelToken?.ThrowIfCancellationRequested();
            string ok = okText ?? AlertConfig.DefaultOkText;

            await OnUIThread(() => CurrentPage().DisplayAlertAsync(title, message, ok));
        }

        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            cancelToken?.ThrowIfCancellationRequested();
            string ok = okText ?? ConfirmConfig.DefaultOkText;
            string cancel = cancelText ?? ConfirmConfig.DefaultCancelText;

            return await OnUIThread(() => CurrentPage().DisplayAlertAsync(title, message, ok, cancel));
        }

        /// <summary>
        /// The page the user sees: the top modal page if there is one, else the window's page,
        /// and the current page of a NavigationPage.
        /// </summary>
        static Page CurrentPage()
        {
            Page page = Application.Current?.Windows.FirstOrDefault()?.Page;
            if (page == null)
            {
                throw new InvalidOperationException("There is no window page to show the dialog on.");
            }

            IReadOnlyList<Page> modalStack = page.Navigation.ModalStack;
            if (modalStack.Count > 0)
            {
                page = modalStack[modalStack.Count - 1];
            }

            while (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
            {
                page = navigationPage.CurrentPage;
            }

            return page;
        }

        static Task OnUIThread(Func<Task> action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || !dispatcher.IsDispatchRequired)
            {
                return action();
            }

            return dispatcher.DispatchAsync(action);
        }

        static Task<T> OnUIThread<T>(Func<Task<T>> action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || !dispatcher.IsDispatchRequired)
            {
                return action();
            }

            return dispatcher.DispatchAsync(action);
        }
    }
}
