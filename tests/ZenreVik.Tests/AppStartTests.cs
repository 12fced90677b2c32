using System.Globalization;
using Xunit;
using ZennoLix.Sign.Manager;
using ZenreVik.UI;

namespace ZenreVik.Tests
{
    /// <summary>
    /// Start (App.OnStartup → ManagerService.Configure / StartUp) and the language picked in the menu
    /// (MainWindow.ExcuteCommand(ChangeLang) → LangManager.Culture, Settings.LastUserLanguage), kept for
    /// the next start. Run in ZenreVik.Tests.EntryHost processes (see ManagersTestDomain).
    /// </summary>
    public class AppStartTests
    {
        [Fact]
        public void StartUp_OpensOnTheMainPage_AndTheNextStartSpeaksThePickedLanguage()
        {
            using (var d = new ManagersTestDomain())
            {
                d.Run(AppStartScenarios.FirstStartThenPickChinese);
                d.Run(AppStartScenarios.SecondStartIsChinese);
            }
        }
    }

    public static class AppStartScenarios
    {
        public static void FirstStartThenPickChinese()
        {
            // a saved language without a language file: the start falls back to en-US
            ManagerService.Settings.LastUserLanguage = "fr-FR";
            ManagerService.PlayerManager.Configuration(); // what the internal ManagerService.Configure does
            ManagerService.StartUp();

            Assert.Equal(enumPage.PAGE_MAIN, ManagerService.ViewManager.CurrentPage);
            Assert.Equal("en-US", ManagerService.LangManager.Culture.Name);
            // the feature filters are loaded: a playlist made without a model choice takes every player
            Assert.True(ZennoLix.Sign.Model.PlaylistFuncFilter.NoFuncFilter.IsNoFilter);
            Assert.True(ZennoLix.Sign.Model.PlaylistFuncFilter.NoFuncFilter.Support_4k_Video);
            ManagersTestDomain.WaitUntil(() => ManagerService.TemplateProvider.IsLoaded);

            ManagerService.LangManager.Culture = CultureInfo.GetCultureInfo("zh-TW");
            ManagerService.Settings.LastUserLanguage = ManagerService.LangManager.Culture.Name;

            ManagerService.ShutDown();
        }

        public static void SecondStartIsChinese()
        {
            ManagerService.PlayerManager.Configuration(); // what the internal ManagerService.Configure does
            ManagerService.StartUp();

            Assert.Equal("zh-TW", ManagerService.LangManager.Culture.Name);

            ManagerService.ShutDown();
        }
    }
}
