/*
 * Draws one wide button with configurable text, colours, height and corner radius, plus an
 * optional image at its right end, and turns a tap into OnButtonClicked carrying ButtonValue. Each
 * bindable property's change callback copies the new value into a plain backing field, and
 * RenderButton reads only those fields when it rebuilds the whole tree. The CLR properties write
 * the fields directly, so assigning them in code stores the value without re-rendering. Callers
 * that set them this way, as AppointmentDocumentsComponent does, must call RenderButton
 * afterwards. The constructor sizes the button from the page width and renders once with the
 * defaults.
 */
using System;

namespace NorvaTec.Classes.UI
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadDocumentButtonComponent : ContentView
    {

        /// <summary>
        /// Each property below except ButtonValue and OnButtonClicked re-renders when it changes,
        /// so setting several of them in a row renders once per change.
        /// </summary>
        public static readonly BindableProperty ImageNameProperty =
            BindableProperty.Create("ImageName", typeof(string), typeof(DownloadDocumentButtonComponent),
                propertyChanged: ImageNameChanged);

        /// <summary>
        /// The callback stores the new text as it arrives, so a null from a binding is kept as null
        /// in _buttonText.
        /// </summary>
        public static readonly BindableProperty ButtonTextProperty =
            BindableProperty.Create("ButtonText", typeof(string), typeof(DownloadDocumentButtonComponent),
                propertyChanged: TextValueChanged);

        /// <summary>
        /// Despite its name, ButtonColor is the text colour of the button; the fill comes from
        /// ButtonBackgroundColor.
        /// </summary>
        public static readonly BindableProperty ButtonColorProperty =
            BindableProperty.Create("ButtonColor", typeof(Color), typeof(DownloadDocumentButtonComponent),
                propertyChanged: TextColorChanged);

        public static readonly BindableProperty ButtonBorderColorProperty =
            BindableProperty.Create("ButtonBorderColor", typeof(Color), typeof(DownloadDocumentButtonComponent),
                propertyChanged: ButtonBorderColorChanged);

        public static readonly BindableProperty ButtonFontAttributesProperty =
            BindableProperty.Create("ButtonFontAttributes", typeof(FontAttributes), typeof(DownloadDocumentButtonComponent),
                propertyChanged: ButtonFontAttributesChanged);

        public static readonly BindableProperty ButtonBackgroundColorProperty =
            BindableProperty.Create("ButtonBackgroundColor", typeof(Color), typeof(DownloadDocumentButtonComponent),
                propertyChanged: ButtonBackgroundColorChanged);

        public static readonly BindableProperty ButtonFontSizeProperty =
            BindableProperty.Create("ButtonFontSize", typeof(double), typeof(DownloadDocumentButtonComponent),
                propertyChanged: ButtonFontSizeValueChanged);

        /// <summary>
        /// ButtonWidth is the width of the drawn button, while AreaWidth is the width of the space
        /// it is centred in.
        /// </summary>
        public static readonly BindableProperty ButtonWidthProperty =
            BindableProperty.Create("ButtonWidth", typeof(int), typeof(DownloadDocumentButtonComponent),
                propertyChanged: ButtonWidthValueChanged);

        public static readonly BindableProperty AreaWidthProperty =
            BindableProperty.Create("AreaWidth", typeof(int), typeof(DownloadDocumentButtonComponent),
                propertyChanged: AreaWidthValueChanged);

        /// <summary>
        /// Registered under the name ButtonCornerRadius, which matches the CLR property its
        /// callback writes rather than this field's name.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create("ButtonCornerRadius", typeof(int), typeof(DownloadDocumentButtonComponent),
                propertyChanged: CornerRadiusValueChanged);

        public static readonly BindableProperty ButtonHeightProperty =
            BindableProperty.Create("ButtonHeight", typeof(int), typeof(DownloadDocumentButtonComponent),
                propertyChanged: ButtonHeightValueChanged);

        /// <summary>
        /// Typed as object, so any value is accepted and stored unchanged.
        /// </summary>
        public static readonly BindableProperty ButtonValueProperty =
            BindableProperty.Create("ButtonValue", typeof(object), typeof(DownloadDocumentButtonComponent),
                propertyChanged: ButtonValueChanged);

        public static readonly BindableProperty OnButtonClickedProperty =
            BindableProperty.Create("OnButtonClicked", typeof(EventHandler<MultiLineButtonEventArgs>), typeof(DownloadDocumentButtonComponent),
                propertyChanged: OnButtonClickedValueChanged);

        /// <summary>
        /// Defaults used until a binding or an initializer overrides them: height 55, font size 12,
        /// and the two brand colours.
        /// </summary>
        string _buttonText = "";
        /// <summary>
        /// With the default height, the image column is 55 wide and the image 27 tall, because
        /// ButtonHeight / 2 is integer division.
        /// </summary>
        int _buttonHeight = 55;
        double _buttonFontSize = 12;
        /// <summary>
        /// Both widths are 0 only until the constructor assigns them from the page width.
        /// </summary>
        int _areaWidth;
        int _buttonWidth;
        int _cornerRadius;
        Color _buttonBorderColor = Colors.Transparent;
        /// <summary>
        /// Read and written through ButtonColor and applied as the button's text colour.
        /// </summary>
        Color _textColor = Color.FromArgb("#2c70b3");
        Color _backgroundColor = Color.FromArgb("#eaf5fc");
        /// <summary>
        /// ButtonBorderWidth has no bindable property, so it can only be set in code, and it takes
        /// effect at the next RenderButton.
        /// </summary>
        int _buttonBorderWidth;
        string _imageName = "";
        /// <summary>
        /// Null until something sets it, in which case a click raises the event with a null value.
        /// </summary>
        object _buttonValue;
        /// <summary>
        /// Defaults to FontAttributes.None, the enum's zero value, so the text is not bold until
        /// set.
        /// </summary>
        FontAttributes _fontAttributes;

        /// <summary>
        /// This accessor and those below it touch only their field, so they never read the bindable
        /// value and never render.
        /// </summary>
        public string ImageName
        {
            get { return _imageName; }
            set { _imageName = value; }
        }

        public string ButtonText
        {
            get { return _buttonText; }
            set { _buttonText = value; }
        }

        public Color ButtonColor
        {
            get { return _textColor; }
            set { _textColor = value; }
        }

        public FontAttributes ButtonFontAttributes
        {
            get { return _fontAttributes; }
            set { _fontAttributes = value; }
        }

        public Color ButtonBackgroundColor
        {
            get { return _backgroundColor; }
            set { _backgroundColor = value; }
        }

        public double ButtonFontSize
        {
            get { return _buttonFontSize; }
            set { _buttonFontSize = value; }
        }

        public int ButtonWidth
        {
            get { return _buttonWidth; }
            set { _buttonWidth = value; }
        }

        public int AreaWidth
        {
            get { return _areaWidth; }
            set { _areaWidth = value; }
        }

        public Color ButtonBorderColor
        {
            get { return _buttonBorderColor; }
            set { _buttonBorderColor = value; }
        }

        public int ButtonBorderWidth
        {
            get { return _buttonBorderWidth; }
            set { _buttonBorderWidth = value; }
        }

        public int ButtonHeight
        {
            get { return _buttonHeight; }
            set { _buttonHeight = value; }
        }

        public int ButtonCornerRadius
        {
            get { return _cornerRadius; }
            set { _cornerRadius = value; }
        }

        public object ButtonValue
        {
            get { return _buttonValue; }
            set { _buttonValue = value; }
        }

        private static void ImageNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DownloadDocumentButtonComponent)bindable).ImageName = (string)newValue;
            ((DownloadDocumentButtonComponent)bindable).RenderButton();
        }

        private static void TextValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DownloadDocumentButtonComponent)bindable).ButtonText = (string)newValue;
            ((DownloadDocumentButtonComponent)bindable).RenderButton();
        }

        private static void TextColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DownloadDocumentButtonComponent)bindable).ButtonColor = (Color)newValue;
            ((DownloadDocumentButtonComponent)bindable).RenderButton();
        }

        private static void ButtonBorderColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DownloadDocumentButtonComponent)bindable).ButtonBorderColor = (Color)newValue;
            ((DownloadDocumentButtonComponent)bindable).RenderButton();
        }

        private static void ButtonFontAttributesChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DownloadDocumentButtonComponent)bindable).ButtonFontAttributes = (FontAttributes)newValue;
            ((DownloadDocumentButtonComponent)bindable).RenderButton();
        }

        private static void ButtonBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DownloadDocumentButtonComponent)bindable).ButtonBackgroundColor = (Color)newValue;
            ((DownloadDocumentButtonComponent)bindable).RenderButton();
        }

        private static void ButtonFontSizeValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DownloadDocumentButtonComponent)bindable).ButtonFontSize = (double)newValue;
            ((DownloadDocumentButtonComponent)bindable).RenderButton();
        }

        private static void ButtonWidthValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DownloadDocumentButtonComponent)bindable).ButtonWidth = (int)newValue;
            ((DownloadDocumentButtonComponent)bindable).RenderButton();
        }

        private static void AreaWidthValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DownloadDocumentButtonComponent)bindable).AreaWidth = (int)newValue;
            ((DownloadDocumentButtonComponent)bindable).RenderButton();
        }

        private static void CornerRadiusValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DownloadDocumentButtonComponent)bindable).ButtonCornerRadius = (int)newValue;
            ((DownloadDocumentButtonComponent)bindable).RenderButton();
        }

        private static void ButtonHeightValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DownloadDocumentButtonComponent)bindable).ButtonHeight = (int)newValue;
            ((DownloadDocumentButtonComponent)bindable).RenderButton();
        }

        /// <summary>
        /// Needs no re-render because the value is only read when a click is raised.
        /// </summary>
        private static void ButtonValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DownloadDocumentButtonComponent)bindable).ButtonValue = newValue;
        }

        /// <summary>
        /// The property only takes an EventHandler of MultiLineButtonEventArgs, so the cast holds;
        /// the assignment replaces every handler already attached.
        /// </summary>
        private static void OnButtonClickedValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DownloadDocumentButtonComponent)bindable).OnButtonClicked = (EventHandler<MultiLineButtonEventArgs>)newValue;
        }

        /// <summary>
        /// A field-like event, so this class can assign it outright in OnButtonClickedValueChanged,
        /// while outside code can only add or remove handlers.
        /// </summary>
        public event EventHandler<MultiLineButtonEventArgs> OnButtonClicked;
        /// <summary>
        /// These fields are recreated by every RenderButton, so a reference kept from before a
        /// re-render points at a tree that is no longer shown.
        /// </summary>
        protected Grid ContentGrid;
        protected ContentView ContentContainer;
        protected AbsoluteLayout MainContainer;
        protected Image ButtonImage;

        public DownloadDocumentButtonComponent()
        {
            // Leaves 20 units of margin on each side of the page, so a 400-wide page gives 360.
            // MainPage must exist and have been measured, or this throws or yields a negative
            // width.
            ButtonWidth = AreaWidth = (int)(Application.Current.MainPage.Width - 20 - 20);
            // Renders with the defaults and the computed widths so that Content is set before any
            // property arrives.
            RenderButton();
        }

        /// <summary>
        /// Raises OnButtonClicked only if something has subscribed, and passes ButtonValue as the
        /// event value.
        /// </summary>
        public void OnClicked()
        {

            if (OnButtonClicked != null)
            {

                MultiLineButtonEventArgs myEventArgs = new MultiLineButtonEventArgs();

                // The value is passed on with no conversion; AppointmentDocumentsComponent casts
                // it to string when it relays the click, so it must be a string or null there.
                myEventArgs.value = ButtonValue;

                this.OnButtonClicked(this, myEventArgs);

            }

        }

        /// <summary>
        /// Adapts the Button's Clicked signature to OnClicked, ignoring both the sender and the
        /// args.
        /// </summary>
        private void OnButtonPressed(object sender, EventArgs e)
        {
            OnClicked();
        }

        /// <summary>
        /// Builds the button again from the current property values: a button of ButtonWidth
        /// centred in AreaWidth, with the image, if any, at its right end.
        /// </summary>
        public void RenderButton()
        {
            // Every call creates a new Button; the old one leaves the tree when Content is
            // replaced at the end, together with its Clicked subscription.
            var button = new Button
            {
                Text = ButtonText,
                TextColor = ButtonColor,
                BackgroundColor = ButtonBackgroundColor,
                FontSize = ButtonFontSize,
                FontAttributes = ButtonFontAttributes,
                CornerRadius = ButtonCornerRadius,
                BorderColor = ButtonBorderColor,
                BorderWidth = ButtonBorderWidth,
                HeightRequest = ButtonHeight
            };
            // Only the new button is subscribed, so one tap raises OnClicked once, however many
            // renders came before.
            button.Clicked += OnButtonPressed;

            // InputTransparent lets taps on the image pass through to the button beneath it; a
            // ButtonHeight of 64 gives an image 32 tall.
            ButtonImage = new Image
            {
                Source = ImageName,
                HeightRequest = ButtonHeight / 2,
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            ContentGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            // The star column takes the remaining width, and the second column is ButtonHeight
            // wide, so the image sits centred in a square of that size at the right.
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ButtonHeight) });
            ContentGrid.Add(button, 0, 0);
            // Spanning both columns keeps the button at full width, with the image laid over its
            // right end instead of beside it.
            Grid.SetColumnSpan(button, 2);
            ContentGrid.Add(ButtonImage, 1, 0);

            ContentContainer = new ContentView
            {
                Content = ContentGrid
            };

            // The layout takes the full AreaWidth and ButtonHeight so that the button can be
            // placed at an offset inside it.
            MainContainer = new AbsoluteLayout
            {
                WidthRequest = AreaWidth,
                HeightRequest = ButtonHeight
            };
            // Centres the button horizontally using integer division: an AreaWidth of 360 and a
            // ButtonWidth of 300 give x = 30, equal widths give 0, and a ButtonWidth larger than
            // AreaWidth gives a negative x.
            AbsoluteLayout.SetLayoutBounds(ContentContainer, new Rect((AreaWidth - ButtonWidth) / 2, 0, ButtonWidth, ButtonHeight));
            MainContainer.Children.Add(ContentContainer);

            // Assigning Content swaps the previous tree for the new one in a single step.
            Content = MainContainer;
        }

    }

}
