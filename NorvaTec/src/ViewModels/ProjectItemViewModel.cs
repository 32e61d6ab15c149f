/*
 * Exposes a project's name and link, plus a command that opens the link in the system browser. An
 * alert is shown when the Uri can't be built or the browser call throws.
 */
using System;
using System.Windows.Input;

using NorvaTec.Models;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

using Acr.UserDialogs;


namespace NorvaTec.ViewModels
{
    public class ProjectItemViewModel : BaseViewModel
    {
        Project Item;

        public string Name
        {
            get { return Item.Name; }
        }

        public string Link
        {
            get { return Item.Link; }
        }

        public ICommand OpenLink { get; }

        public ProjectItemViewModel(Project project)
        {
            Item = project;

            OpenLink = new Command(async () =>
            {
                try
                {
                    await Browser.Default.OpenAsync(new System.Uri(Link));
                }
                catch (Exception)
                {
                    // This changes the default OK text for every later Acr.UserDialogs alert. The
                    // alert is not awaited, so the command completes immediately.
                    AlertConfig.DefaultOkText = "Continuar";
                    UserDialogs.Instance.AlertAsync("No s'ha pogut obrir l'enllaç. Disculpeu les molèsties.");
                }
            });
        }
    }
}
