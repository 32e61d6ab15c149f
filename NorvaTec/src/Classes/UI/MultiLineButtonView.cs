/*
 * Wraps one inner Button and copies each bindable property on to it through its propertyChanged
 * callback, so a value set or bound on the view reaches the button. BackgroundColor has no
 * callback here and is passed on in OnPropertyChanged instead. A callback runs only when a value
 * changes, so a property left at its default is never copied and the button keeps its own setting.
 */
using System.Windows.Input;

namespace NorvaTec.Classes.UI
{
    /// <summary>
    /// A button with its image above a text that wraps over several lines; a tap runs Command with
    /// CommandParameter.
    /// </summary>
    public class MultiLineButtonView : ContentView
    {
        /// <summary>
        /// Word wrap lets a long text run over several lines, and the layout puts the image above
        /// the text with 5 units between them.
        /// </summary>
        readonly Button button = new Button
        {
            LineBreakMode = LineBreakMode.WordWrap,
            ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, 5)
        };

        /// <summary>
        /// Each callback casts bindable back to this view and writes newValue into the inner
        /// button.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MultiLineButtonView), propertyChanged: (bindable, oldValue, newValue) => ((MultiLineButtonView)bindable).button.Text = (string)newValue);
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(MultiLineButtonView), propertyChanged: (bindable, oldValue, newValue) => ((MultiLineButtonView)bindable).button.ImageSource = (ImageSource)newValue);
        /// <summary>
        /// The default is 0, so setting 0 does not fire the callback and the button keeps its own
        /// corner radius.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(MultiLineButtonView), propertyChanged: (bindable, oldValue, newValue) => ((MultiLineButtonView)bindable).button.CornerRadius = (int)newValue);
        /// <summary>
        /// With no default given, the default is 0.0, so the button keeps its own font size until a
        /// different value is set.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(MultiLineButtonView), propertyChanged: (bindable, oldValue, newValue) => ((MultiLineButtonView)bindable).button.FontSize = (double)newValue);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(MultiLineButtonView), propertyChanged: (bindable, oldValue, newValue) => ((MultiLineButtonView)bindable).button.FontAttributes = (FontAttributes)newValue);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(MultiLineButtonView), propertyChanged: (bindable, oldValue, newValue) => ((MultiLineButtonView)bindable).button.TextColor = (Color)newValue);
        /// <summary>
        /// The button runs Command with CommandParameter when tapped; the two are passed on
        /// separately and may arrive in either order.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MultiLineButtonView), propertyChanged: (bindable, oldValue, newValue) => ((MultiLineButtonView)bindable).button.Command = (ICommand)newValue);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MultiLineButtonView), propertyChanged: (bindable, oldValue, newValue) => ((MultiLineButtonView)bindable).button.CommandParameter = newValue);

        /// <summary>
        /// The getters read the view's own stored values, not the button's.
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public int CornerRadius
        {
            get => (int)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public FontAttributes FontAttributes
        {
            get => (FontAttributes)GetValue(FontAttributesProperty);
            set => SetValue(FontAttributesProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public MultiLineButtonView()
        {
            // The button already exists from its field initializer, so it can be shown here.
            Content = button;
        }

        /// <summary>
        /// BackgroundColor is inherited and has no callback of its own, so it is caught here by
        /// property name.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // The colour goes to the button, whose corners are rounded.
            if (propertyName == BackgroundColorProperty.PropertyName)
            {
                button.BackgroundColor = BackgroundColor;
            }
        }
    }
}
