/*
 * Exercises the master-detail application shell and its dialog service under Xamarin.Forms. Start
 * builds the shell: it registers two pages under keys A and B, opens A at startup and hands the
 * shared OBNavigationService to the app. The tests then check the current detail page through the
 * Detail property. Dialog tests open a dialog without awaiting it, find its view in the detail
 * page's element tree with FormsFixture.Tree, click it or raise its result, and then await the
 * Task the service returned. The Forms collection attribute keeps these tests from running in
 * parallel with others in that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.StandardControls;
using MELTAZA.LANLEBEX.StandardControls.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail;
using MELTAZA.LANLEBEX.StandardControls.Services;
using Xamarin.Forms;
using Xunit;

namespace Tests.StandardControls
{
    [Collection("Forms")]
    public class MasterDetailTests
    {
        /// <summary>
        /// Two empty page types, so navigation can be checked by page type alone.
        /// </summary>
        public class PageA : BasicPage { }

        public class PageB : BasicPage { }

        /// <summary>
        /// Custom dialog built from one string argument; the test raises its result by hand through
        /// OnDialogResultAvailable.
        /// </summary>
        public class AskDialog : ContentView, IOBDialog
        {
            public AskDialog(string question) { Question = question; }

            public string Question { get; }

            public event DialogResultEventHandler DialogResultAvailable;

            public void OnDialogResultAvailable(DialogResult result) => DialogResultAvailable?.Invoke(result);
        }

        private readonly MasterDetailApplication app = new MasterDetailApplication();
        /// <summary>
        /// SingleInstanceNavigation is on for every test, so navigating to a key already on the
        /// stack does not push a second page of that key.
        /// </summary>
        private readonly OBNavigationService navigation = new OBNavigationService(new Dictionary<string, Type>
        {
            { "A", typeof(PageA) },
            { "B", typeof(PageB) }
        }) { SingleInstanceNavigation = true };

        /// <summary>
        /// The casts rely on Start having run, so that MainPage is a MasterDetailPage whose Detail
        /// is a NavigationPage.
        /// </summary>
        private NavigationPage Detail => (NavigationPage)((MasterDetailPage)app.MainPage).Detail;

        private async Task Start()
        {
            var setup = new MasterDetailNavigation { HideMenuAfterItemSelection = true, StartupPageKey = "A" };
            var section = new NavigationSection("Pages");
            section.AddPage("A", "Page A");
            section.AddPage("B", "Page B");
            setup.NavigationSections.Add(section);
            await app.InitializeMasterDetailNavigation(setup, navigation);
        }

        /// <summary>
        /// Last takes the final match in the order FormsFixture.Tree yields; it throws when nothing
        /// of type T is found.
        /// </summary>
        private T Find<T>() where T : Element => FormsFixture.Tree(Detail.CurrentPage).OfType<T>().Last();

        [Fact]
        public async Task NavigatesByKeyAndBack()
        {
            await Start();
            Assert.IsType<PageA>(Detail.CurrentPage);

            // Navigates through the app and goes back through the service, so both must act on the
            // same stack and CurrentPageKey.
            await app.NavigateTo("B");
            Assert.IsType<PageB>(Detail.CurrentPage);
            Assert.Equal("B", navigation.CurrentPageKey);

            await navigation.GoBack();
            Assert.IsType<PageA>(Detail.CurrentPage);
            Assert.Equal("A", navigation.CurrentPageKey);
        }

        [Fact]
        public async Task SingleInstanceNavigationKeepsOnePageOfAKey()
        {
            await Start();
            await navigation.NavigateTo("B");
            await navigation.NavigateTo("A");

            // Starting at [A], pushing B gives [A, B], and navigating to A again gives [B, A]: the
            // existing PageA moves to the top instead of being added a second time.
            Assert.Equal(new[] { typeof(PageB), typeof(PageA) }, Detail.Navigation.NavigationStack.Select(p => p.GetType()));
        }

        [Fact]
        public async Task DisabledMenuLineDoesNotNavigate()
        {
            await Start();
            var line = app.SelectionLines.Single(l => l.PageKey == "B");

            // While the line is disabled, the click must leave PageA showing; once it is enabled
            // again, the 50 ms delay lets the navigation started by the click finish before the
            // check.
            app.MasterPageSelectionLineEnable("B", false);
            line.SendClicked();
            Assert.IsType<PageA>(Detail.CurrentPage);

            app.MasterPageSelectionLineEnable("B", true);
            line.SendClicked();
            await Task.Delay(50);
            Assert.IsType<PageB>(Detail.CurrentPage);
        }

        [Fact]
        public async Task CustomDialogCompletesWithItsAnswer()
        {
            await Start();
            var dialogs = new OBDialogService();
            dialogs.RegisterDialog("ask", typeof(AskDialog));

            // Not awaited here, so the dialog can be found and answered while its task is still
            // pending.
            var answer = dialogs.ShowCustomDialog("ask", "sure?");
            var dialog = Find<AskDialog>();
            Assert.Equal("sure?", dialog.Question);
            dialog.OnDialogResultAvailable(DialogResult.Positive);

            // The dialog raised Positive but the task is compared with Yes, so the two names must
            // share one value.
            Assert.Equal(DialogResult.Yes, await answer);
            Assert.Empty(FormsFixture.Tree(Detail.CurrentPage).OfType<AskDialog>());

            var closed = dialogs.ShowCustomDialog("ask", "again?");
            // CloseDialog ends the pending dialog with Aborted and removes its view.
            dialogs.CloseDialog();
            Assert.Equal(DialogResult.Aborted, await closed);
            Assert.Empty(FormsFixture.Tree(Detail.CurrentPage).OfType<AskDialog>());
        }

        private class Listener : IPageLifeCycleListener
        {
            /// <summary>
            /// Records calls as letters, so "AD" means appearing came before disappearing.
            /// </summary>
            public string Calls = "";

            public void OnAppearing() => Calls += "A";

            public void OnDisappearing() => Calls += "D";
        }

        [Fact]
        public void PageTellsItsViewModelOfAppearingAndDisappearing()
        {
            var listener = new Listener();
            // The listener is set as the BindingContext of MainContentView, which is where the
            // page has to find it.
            var page = new PageA { MainContentView = new ContentView { BindingContext = listener } };

            ((IPageController)page).SendAppearing();
            ((IPageController)page).SendDisappearing();

            Assert.Equal("AD", listener.Calls);
        }

        /// <summary>
        /// Each row gives a button index (0 ok, 1 cancel) and four DialogResult names the answer
        /// must equal, so all names in a row must share one value.
        /// </summary>
        [Theory]
        [InlineData(0, DialogResult.Yes, DialogResult.Positive, DialogResult.Ok, DialogResult.OK)]
        [InlineData(1, DialogResult.Cancel, DialogResult.Canceled, DialogResult.Negative, DialogResult.Negative)]
        public async Task DialogAnswerIsReadUnderEachName(int button, DialogResult a, DialogResult b, DialogResult c, DialogResult d)
        {
            await Start();
            var answer = new OBDialogService().ShowDialog("Title", "Text", null, "ok", "cancel");
            // Picks the button by its text; Single fails if there is none or more than one.
            FormsFixture.Tree(Detail.CurrentPage).OfType<Button>().Where(x => x.Text == (button == 0 ? "ok" : "cancel")).Single().SendClicked();

            var result = await answer;
            Assert.True(result == a && result == b && result == c && result == d);
        }

        [Fact]
        public async Task SelectionDialogGivesTheChosenItem()
        {
            await Start();
            var items = new[] { new KeyValuePair<string, int>("one", 1), new KeyValuePair<string, int>("two", 2) };

            // Starts with items[0] preselected, changes the list selection to items[1] and presses
            // the last OBButton found, so the result must carry the changed selection.
            var answer = new OBDialogService().ShowSelectionDialog(items, "Pick", "ok", "cancel", items[0], "Key");
            Find<ListView>().SelectedItem = items[1];
            Find<OBButton>().SendClicked();

            var result = await answer;
            Assert.Equal(SelectionResultType.OK, result.SelectionResultType);
            Assert.Equal(items[1], result.SelectedItem);
        }
    }
}
