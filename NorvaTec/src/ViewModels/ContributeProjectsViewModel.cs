/*
 * Loads the stored projects once at construction and wraps each one, in the order the store
 * returns them, in a ProjectItemViewModel inside an observable collection for binding.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using NorvaTec.Models;
using NorvaTec.Services;


namespace NorvaTec.ViewModels
{
    public class ContributeProjectsViewModel : BaseViewModel
    {
        readonly ProjectPersistentDataStore projectPersistentDataStore;

        public ObservableCollection<ProjectItemViewModel> Projects { get; set; }

        public ContributeProjectsViewModel(ProjectPersistentDataStore _projectPersistentDataStore)
        {
            projectPersistentDataStore = _projectPersistentDataStore;

            // Read only here, so later changes in the store do not appear until a new view model
            // is built.
            List<Project> projects = projectPersistentDataStore.GetProjects();

            Projects = new ObservableCollection<ProjectItemViewModel>();

            foreach (Project p in projects)
            {
                Projects.Add(new ProjectItemViewModel(p));
            }
        }
    }
}
