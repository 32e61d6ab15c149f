/*
 * Builds the display data for one hospital's details. The constructor looks the hospital up by id
 * in the persistent data store once. It wraps each info entry as an item view model and groups the
 * service entries by category into bindable groups. ServiceItemsCount totals the services across
 * all groups, and CenterServicesView reads that total.
 */
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NorvaTec.ViewModels;

public class CenterDetailsViewModel : BaseViewModel
{
    private readonly HospitalPersistentDataStore hospitalPersistentDataStore;
    private string HospitalId;
    private Hospital Hospital;

    public ObservableCollection<CenterInfoItemViewModel> Info { get; set; }
    public ObservableCollection<BindableGroup<string, CenterServiceItemViewModel>> Services { get; set; }
    public int ServiceItemsCount = 0;

    public CenterDetailsViewModel(HospitalPersistentDataStore _hospitalPersistentDataStore, string hospitalId)
    {
        hospitalPersistentDataStore = _hospitalPersistentDataStore;

        HospitalId = hospitalId;
        Hospital = hospitalPersistentDataStore.GetHospitalWithId(HospitalId);

        Info = new ObservableCollection<CenterInfoItemViewModel>();
        Services = new ObservableCollection<BindableGroup<string, CenterServiceItemViewModel>>();

        // If no hospital matches the id, both collections stay empty and ServiceItemsCount stays
        // 0.
        if (Hospital != null)
        {
            foreach (var item in Hospital.Info)
            {
                Info.Add(new CenterInfoItemViewModel(item));
            }

            foreach (var category in Hospital.Services)
            {
                string key = category.Category;
                List<CenterServiceItemViewModel> items = new();

                foreach (var item in category.List)
                {
                    items.Add(new CenterServiceItemViewModel(item));
                    // This counts across all categories, so categories holding 3 and 2 services
                    // give a total of 5.
                    ServiceItemsCount++;
                }

                Services.Add(new BindableGroup<string, CenterServiceItemViewModel>(key, items));
            }
        }
    }
}
