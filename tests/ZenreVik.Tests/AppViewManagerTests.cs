/*
 * Drives the ViewManager singleton (Instatnce) directly. Startup resets it before each test, and
 * the tests check that the page setter and the modal-control setter raise their change events once
 * for each real change. Handlers are removed in finally because the instance outlives the test.
 */
using System;
using Xunit;
using ZenreVik.UI;
using ZenreVik.UI.Utility.ItemEditor;

namespace ZenreVik.Tests
{
    /// <summary>
    /// Go to page (Commands.GoToPage → MainWindow._excute_go_to_page) ends in ViewManager.CurrentPage, whose
    /// CurrentPageChanged swaps the main window's page; an open item editor locks the window.
    /// </summary>
    public class AppViewManagerTests
    {
        /// <summary>
        /// A do-nothing IModalControl: CancelEnble is always true, and the event accessors drop
        /// every handler given to them.
        /// </summary>
        class Editor : IModalControl
        {
            public void Hint() { }
            public void ResetUICapture() { }
            public bool CancelEnble { get { return true; } }
            public event EventHandler CancelEnableChanged { add { } remove { } }
        }

        [Fact]
        public void GoToPage_TellsTheWindowOnce_AndStartupReturnsToTheMainPage()
        {
            var vm = ViewManager.Instatnce;
            vm.Startup();
            int changed = 0;
            EventHandler h = (s, e) => changed++;
            vm.CurrentPageChanged += h;
            try
            {
                vm.CurrentPage = enumPage.PAGE_TEMPLATE_SELECT;
                // Setting the same page again raises no second CurrentPageChanged.
                vm.CurrentPage = enumPage.PAGE_TEMPLATE_SELECT;
                Assert.Equal(1, changed);

                // Startup goes back to PAGE_MAIN, and that counts as a change: the total becomes
                // 2.
                vm.Startup();
                Assert.Equal(enumPage.PAGE_MAIN, vm.CurrentPage);
                Assert.Equal(2, changed);
            }
            finally
            {
                vm.CurrentPageChanged -= h;
            }
        }

        [Fact]
        public void ModalEditor_LocksUntilCleared_AndCloseUnlocks()
        {
            var vm = ViewManager.Instatnce;
            vm.Startup();
            int changed = 0;
            EventHandler h = (s, e) => changed++;
            vm.IsWaitingModalControlChanged += h;
            try
            {
                vm.ModalControl = new Editor();
                // A second, different editor keeps IsWaitingModalControl true, so the event
                // follows the waiting flag and not which control is set.
                vm.ModalControl = new Editor();
                Assert.True(vm.IsWaitingModalControl);
                Assert.Equal(1, changed);

                // Close clears the wait, which raises the event a second time.
                vm.Close();
                Assert.False(vm.IsWaitingModalControl);
                Assert.Equal(2, changed);
            }
            finally
            {
                vm.IsWaitingModalControlChanged -= h;
            }
        }
    }
}
