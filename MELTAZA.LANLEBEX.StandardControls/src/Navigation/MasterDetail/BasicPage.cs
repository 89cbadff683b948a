using System.Linq;
using MELTAZA.LANLEBEX.Core.Services;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail
{
    /// <summary>
    /// A page of a master-detail app: the <see cref="NavigationBar"/> on top, the
    /// <see cref="MainContentView"/>, the <see cref="StatusBarContentView"/> below, a busy
    /// indicator bound to IsBusy, and the open dialogs over it all. The bar and the indicator
    /// bind to the main content's binding context (the page's view model), which hears of the
    /// page appearing and disappearing if it is an <see cref="IPageLifeCycleListener"/>.
    /// </summary>
    public class BasicPage : ContentPage
    {
        private readonly Grid grid = new Grid { RowSpacing = 0 };
        private readonly ContentView mainContainer = new ContentView();
        private readonly ContentView statusBarContainer = new ContentView();
        private readonly ContentView sideBarContainer = new ContentView();
        private readonly ActivityIndicator busyIndicator = new ActivityIndicator { Color = OBCorporateStandards.OboGreen };
        private bool isRoot;

        public BasicPage()
        {
            NavigationBar = new NavigationBar(this);
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy") { FallbackValue = false });
            busyIndicator.SetBinding(IsVisibleProperty, new Binding("IsBusy") { FallbackValue = false });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.Children.Add(NavigationBar, 0, 0);
            mainContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            grid.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0, Children = { sideBarContainer, mainContainer } }, 0, 1);
            grid.Children.Add(statusBarContainer, 0, 2);
            grid.Children.Add(busyIndicator, 0, 1);
            mainContainer.BindingContextChanged += (s, e) => BindBar();
            Content = grid;
        }

        public NavigationBar NavigationBar { get; }

        public View MainContentView
        {
            get => mainContainer.Content;
            set
            {
                if (mainContainer.Content != null) mainContainer.Content.BindingContextChanged -= OnMainContentBindingContextChanged;
                mainContainer.Content = value;
                if (value != null) value.BindingContextChanged += OnMainContentBindingContextChanged;
                NavigationBar.SetBinding(NavigationBar.TitleProperty, new Binding("PageTitle") { FallbackValue = Title, TargetNullValue = Title });
                BindBar();
            }
        }

        public View StatusBarContentView
        {
            get => statusBarContainer.Content;
            set => statusBarContainer.Content = value;
        }

        /// <summary>
        /// The bar left of the main content (e.g. a wizard's steps); it binds to the page's view model.
        /// </summary>
        public View SideBarContentView
        {
            get => sideBarContainer.Content;
            set => sideBarContainer.Content = value;
        }

        /// <summary>
        /// A root page starts a new navigation stack and has no back button.
        /// </summary>
        public bool IsRoot
        {
            get => isRoot;
            set
            {
                isRoot = value;
                NavigationBar.IsRoot = value;
            }
        }

        private object ViewModel => MainContentView?.BindingContext ?? BindingContext;

        internal void ShowDialog(View dialog)
        {
            grid.Children.Add(dialog, 0, 0);
            Grid.SetRowSpan(dialog, 3);
        }

        internal bool CloseDialog(View dialog) => grid.Children.Remove(dialog);

        /// <summary>
        /// The dialog shown last on this page; null if none is open.
        /// </summary>
        internal View TopDialog => grid.Children.Skip(4).LastOrDefault();

        /// <summary>
        /// Goes back through the app's navigation service.
        /// </summary>
        internal async void GoBack()
        {
            if (Application.Current is MasterDetailApplication app && app.NavigationService != null) await app.NavigationService.GoBack();
            else await Navigation.PopAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (ViewModel as IPageLifeCycleListener)?.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (ViewModel as IPageLifeCycleListener)?.OnDisappearing();
        }

        /// <summary>
        /// The back key goes back like the back button, except on a root page or the first page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (IsRoot || Navigation.NavigationStack.Count < 2) return base.OnBackButtonPressed();
            GoBack();
            return true;
        }

        private void OnMainContentBindingContextChanged(object sender, System.EventArgs e) => BindBar();

        private void BindBar()
        {
            NavigationBar.BindingContext = ViewModel;
            busyIndicator.BindingContext = ViewModel;
            sideBarContainer.BindingContext = ViewModel;
        }
    }
}
