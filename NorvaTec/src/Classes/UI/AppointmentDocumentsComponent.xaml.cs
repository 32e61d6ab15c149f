/*
 * Renders a list of appointment documents as a vertical stack. Entries of type "link" become
 * download buttons, and their clicks are raised again as OnDocumentClicked with a string value.
 * Entries of type "text" become a bold title label over an HTML label, whose content is decoded
 * from Base64. Setting the bindable DocumentsProperty copies the list into Documents and rebuilds
 * the whole stack, and the constructor renders once with the initially empty list. Each render
 * replaces Content with a new StackLayout, so earlier children are dropped rather than updated.
 */
using NorvaTec.Models;
using System.Collections.Generic;

namespace NorvaTec.Classes.UI
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class AppointmentDocumentsComponent : ContentView
    {

        /// <summary>
        /// Recreated on every RenderDocuments call, so a reference kept from an earlier render
        /// points at a layout that is no longer shown.
        /// </summary>
        protected StackLayout MainContainer;

        /// <summary>
        /// Starts as an empty list so that the render in the constructor has something to iterate.
        /// </summary>
        private List<AppointmentAttachedDocument> _documents = new List<AppointmentAttachedDocument>();

        /// <summary>
        /// Plain field-backed property: assigning it directly does not re-render, and only
        /// DocumentsChanged both assigns and renders.
        /// </summary>
        public List<AppointmentAttachedDocument> Documents
        {
            get
            {
                return _documents;
            }
            set
            {
                _documents = value;
            }
        }

        public static readonly BindableProperty DocumentsProperty =
            BindableProperty.Create("Documents", typeof(List<AppointmentAttachedDocument>), typeof(DownloadDocumentButtonComponent),
                propertyChanged: DocumentsChanged);

        /// <summary>
        /// Copies the bound list into the field before rendering, because RenderDocuments reads
        /// Documents rather than the bindable value; a null list renders as an empty one.
        /// </summary>
        private static void DocumentsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((AppointmentDocumentsComponent)bindable).Documents = (List<AppointmentAttachedDocument>)newValue ?? new List<AppointmentAttachedDocument>();
            ((AppointmentDocumentsComponent)bindable).RenderDocuments();
        }

        /// <summary>
        /// Raised only for clicks on "link" download buttons, never for "text" entries.
        /// </summary>
        public event EventHandler<AppointmentDocumentsComponentEventArgs> OnDocumentClicked;

        public AppointmentDocumentsComponent()
        {
            // With the initial empty list this yields an empty StackLayout, so Content is set from
            // the start.
            RenderDocuments();
		}

        private void RenderDocuments()
        {
            MainContainer = new StackLayout
            {
                BackgroundColor = Colors.Transparent,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Padding = 0,
                Spacing = 15
            };


            // Entries whose Type is neither "link" nor "text" add nothing to the stack.
            foreach (var doc in Documents)
            {

                // Ordinal, case-sensitive comparison, so "Link" falls through to the next check.
                if (doc.Type == "link")
                {

                    var downloadButton = new DownloadDocumentButtonComponent()
                    {
                        ButtonBackgroundColor = Color.FromArgb("#eaf5fc"),
                        ButtonFontAttributes = FontAttributes.Bold,
                        ButtonColor = Color.FromArgb("#0071b9"),
                        ButtonCornerRadius = 0,
                        ButtonHeight = 64,
                        ButtonValue = doc.IdDocumentFile,
                        ButtonText = doc.Title,
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Center
                    };

                    // Each button forwards its own event args, so the handler receives the args of
                    // the button that was tapped.
                    downloadButton.OnButtonClicked += (sender, e) =>
                    {
                        OnOpenJustificationDocument(e);
                    };

                    // Called only after the initializer has assigned every button property and the
                    // click handler is attached.
                    downloadButton.RenderButton();

                    MainContainer.Children.Add(downloadButton);

                }
                else if (doc.Type == "text")
                {

                    // For null or empty Content, no decode happens and the raw value goes into the
                    // label.
                    var content = doc.Content;

                    if (!string.IsNullOrEmpty(doc.Content))
                    {

                        // Input that is not valid Base64 throws FormatException and stops the
                        // whole render. For example, "SGk=" gives the bytes 0x48 0x69.
                        byte[] bytes = Convert.FromBase64String(doc.Content);

                        // On .NET, Encoding.Default is UTF-8, so those bytes 0x48 0x69 become
                        // "Hi".
                        content = System.Text.Encoding.Default.GetString(bytes);

                    }

                    var labelTitle = new Label()
                    {
                        BackgroundColor = Colors.Transparent,
                        Text = doc.Title,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.FromArgb("#0071b9"),
                        FontAttributes = FontAttributes.Bold,
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        Margin = new Thickness(20, 0, 20, 0)
                    };

                    // TextType.Html makes the label interpret the decoded text as HTML markup
                    // instead of showing the tags.
                    var labelContent = new Label()
                    {
                        BackgroundColor = Colors.Transparent,
                        Text = content,
                        TextType = TextType.Html,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.FromArgb("#585958"),
                        FontAttributes = FontAttributes.None,
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        Margin = new Thickness(20, 5, 20, 0)
                    };

                    MainContainer.Children.Add(labelTitle);
                    MainContainer.Children.Add(labelContent);

                }

            }

            // Assigning Content swaps out the whole previous view tree in one step.
            this.Content = MainContainer;

        }

        public void OnOpenJustificationDocument(EventArgs e)
        {

            // With no subscribers, a click is silently ignored.
            if (OnDocumentClicked != null)
            {

                AppointmentDocumentsComponentEventArgs myEventArgs = new AppointmentDocumentsComponentEventArgs();

                // Expects e to be MultiLineButtonEventArgs whose value is a string; other runtime
                // types throw InvalidCastException.
                myEventArgs.value = (string)((MultiLineButtonEventArgs)e).value;

                this.OnDocumentClicked(this, myEventArgs);

            }

        }

    }

}
