/*
 * Builds the header bar of a BasicPage as one horizontal row, where an expanding spacer pushes the
 * navigation, logout and logo buttons to the right. The navigation and logout buttons take their
 * text, visibility and command from the binding context by property name. When there is no
 * context, or the property is missing, the visibility fallbacks keep both buttons hidden. The
 * burger button toggles the app's master pane, the back button calls the owning page's GoBack, and
 * the logo button asks a MasterDetailApplication for the home page. Back-button visibility
 * combines two flags, recomputed in one setter.
 */
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail
{
    /// <summary>
    /// The bar at the top of a <see cref="BasicPage"/>: burger icon (opens the menu), back button,
    /// title, the page's navigation button, logout button and the logo icon (goes home). The
    /// buttons bind to the page's view model: NavigationButtonText, NavigationButtonIsVisible,
    /// NavigationCommand, LogoutButtonText, LogoutButtonIsVisible and LogoutCommand.
    /// </summary>
    public class NavigationBar : ContentView
    {
        /// <summary>
        /// The change callback copies each new value straight into titleLabel, so the label always
        /// shows the last Title set.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string),
            typeof(NavigationBar), null, propertyChanged: (b, o, n) => ((NavigationBar)b).titleLabel.Text = (string)n);

        private readonly OBLabel titleLabel = new OBLabel { Type = OBLabel.LabelType.Title, VerticalOptions = LayoutOptions.Center };
        private readonly Button burgerButton = new OBTextButton { Text = "\u2261" };
        private readonly Button backButton = new OBTextButton { Text = "<" };
        private bool hideBackButton;
        private bool isRoot;

        internal NavigationBar(BasicPage page)
        {
            var navigationButton = new OBTextButton { ColorStyle = OBTextButton.ColorStyles.Green };
            navigationButton.SetBinding(Button.TextProperty, "NavigationButtonText");
            navigationButton.SetBinding(IsVisibleProperty, new Binding("NavigationButtonIsVisible") { FallbackValue = false });
            navigationButton.SetBinding(Button.CommandProperty, "NavigationCommand");
            var logoutButton = new OBTextButton();
            logoutButton.SetBinding(Button.TextProperty, new Binding("LogoutButtonText") { FallbackValue = "Logout" });
            logoutButton.SetBinding(IsVisibleProperty, new Binding("LogoutButtonIsVisible") { FallbackValue = false });
            logoutButton.SetBinding(Button.CommandProperty, "LogoutCommand");
            var logoButton = new OBImageButton { WidthRequest = 40 };
            logoButton.Clicked += async (s, e) =>
            {
                // The flag is read at click time, so setting it after construction still takes
                // effect; a non-MasterDetailApplication app also makes the click do nothing.
                if (!DeactivateEvvodorIconFunction && Application.Current is MasterDetailApplication app) await app.NavigateToHomePage();
            };
            burgerButton.Clicked += (s, e) =>
            {
                // Flips the flyout open or closed; nothing happens when there is no current
                // application or its main page is no MasterDetailPage.
                if (Application.Current?.MainPage is MasterDetailPage masterDetail) masterDetail.IsPresented = !masterDetail.IsPresented;
            };
            backButton.Clicked += (s, e) => page.GoBack();
            BackgroundColor = OBCorporateStandards.OboWhite;
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { burgerButton, backButton, titleLabel, new ContentView { HorizontalOptions = LayoutOptions.FillAndExpand }, navigationButton, logoutButton, logoButton }
            };
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public bool HideBackButton
        {
            get => hideBackButton;
            set
            {
                hideBackButton = value;
                // Shown only when neither flag hides it: for example, hideBackButton false with
                // isRoot true leaves it hidden.
                backButton.IsVisible = !hideBackButton && !isRoot;
            }
        }

        public bool HideBurgerIcon
        {
            // No field backs this property; the burger button's own visibility is the state.
            get => !burgerButton.IsVisible;
            set => burgerButton.IsVisible = !value;
        }

        /// <summary>
        /// When true, the logo icon does not go to the home page.
        /// </summary>
        public bool DeactivateEvvodorIconFunction { get; set; }

        /// <summary>
        /// A root page has no back button.
        /// </summary>
        internal bool IsRoot
        {
            set
            {
                isRoot = value;
                // Writing the stored value back through the setter recomputes backButton
                // visibility with the new isRoot.
                HideBackButton = hideBackButton;
            }
        }
    }
}
