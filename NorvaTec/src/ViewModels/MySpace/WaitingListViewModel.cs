/*
 * Backs the waiting-list page. The load command clears the current state, shows a loading dialog,
 * asks the pending-requests REST client for PatientId's requests and fills the PendingRequests
 * collection. Two flags drive the layout: ShowContentContainer when at least one request is
 * listed, and ShowNoPendingRequestsMsg when the server returns an empty list. A null or invalid
 * response leaves both flags false and shows an alert instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using NorvaTec.Classes.Utils;
using NorvaTec.Services;
using NorvaTec.Views.MySpace;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Platform;
using NorvaTec.Models;

namespace NorvaTec.ViewModels.MySpace
{
    public class WaitingListViewModel : BaseViewModel
    {
        private readonly PendingRequestsRestAPIClientService pendingRequestsRestAPIClientService;

        public string PatientId;

        WaitingListPage PageDelegate;

        private ObservableCollection<PendingRequest> _pendingRequests;
        /// <summary>
        /// The collection instance is reused across loads and changed in place with Clear and Add,
        /// so bound lists see item changes without a new collection being assigned.
        /// </summary>
        public ObservableCollection<PendingRequest> PendingRequests { get => _pendingRequests; set => SetProperty(ref _pendingRequests, value); }

        private bool _showNoPendingRequestsMsg;
        public bool ShowNoPendingRequestsMsg { get => _showNoPendingRequestsMsg;
            set => SetProperty(ref _showNoPendingRequestsMsg, value); }

        private bool _showContentContainer;
        public bool ShowContentContainer { get => _showContentContainer;
            set => SetProperty(ref _showContentContainer, value); }

        public Command LoadPendingRequestsCommand { get; set; }

        public WaitingListViewModel(PendingRequestsRestAPIClientService _pendingRequestsRestAPIClientService, WaitingListPage pageDelegate)
        {
            pendingRequestsRestAPIClientService = _pendingRequestsRestAPIClientService;
            PageDelegate = pageDelegate;

            ShowNoPendingRequestsMsg = false;
            PendingRequests = new ObservableCollection<PendingRequest>();
            LoadPendingRequestsCommand = new Command(async () => await ExecuteLoadPendingRequestsCommand());
        }

        public void CleanData()
        {
            // Hiding both the content and the empty message first means a failed load shows
            // neither stale items nor a stale empty state.
            ShowContentContainer = false;
            PendingRequests.Clear();
            ShowNoPendingRequestsMsg = false;
        }

        public async Task ExecuteLoadPendingRequestsCommand()
        {
            try
            {
                CleanData();
                ShowNoPendingRequestsMsg = false;

                Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
                {
                    Dialog.ShowLoading("Carregant");
                });

                PendingRequestsResponse pendingRequestsResponse = await getPendingRequests();
                
                string errorMsg = "No s'han pogut carregar les peticions pendents, provi-ho més tard.";
                if (pendingRequestsResponse == null)
                {
                    Dialog.HideLoading();
                    Dialog.Alert(errorMsg);
                    return;
                }

                if (!pendingRequestsResponse.Valid)
                {
                    Dialog.HideLoading();
                    Dialog.Alert(errorMsg);
                    return;
                }

                List<PendingRequest> pendingRequestsResult = pendingRequestsResponse.PendingRequests;

                // Cleared again right before filling so the list holds exactly the items of this
                // response.
                PendingRequests.Clear();

                // Example: a response with 0 requests shows only the message; with 3 requests, all
                // 3 are added and only the container is shown.
                if (pendingRequestsResult.Count == 0)
                {
                    ShowNoPendingRequestsMsg = true;
                    ShowContentContainer = false;
                }
                else
                {
                    pendingRequestsResult.ForEach(PendingRequests.Add);
                    ShowContentContainer = true;
                }
                
                Dialog.HideLoading();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                Dialog.HideLoading();
            }
        }

        public async Task<PendingRequestsResponse> getPendingRequests()
        {
            // Sends whatever PatientId holds at call time; the constructor does not set it.
            return await pendingRequestsRestAPIClientService.GetPendingRequests(PatientId);
        }

    }
}
