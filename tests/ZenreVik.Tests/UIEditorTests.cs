using System;
using System.Linq;
using Xunit;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZenreVik.UI.Utility.Adapter;

namespace ZenreVik.Tests
{
    /// <summary>
    /// The template editor's zone playlist (OptionPanel_Detail_Playloop, drops on the preview)
    /// below the screen: WrapPlayloop over the open presentation's zone, as Page_TemplateEditor
    /// creates it for the element being edited. (The item wrappers override members of WPF types,
    /// so they do not load under Mono.)
    /// </summary>
    public class UIEditorTests
    {
        [Fact]
        public void ZonePlaylist_AcceptsDroppedMediaFiles_OffersWidgetAndInputForAPlainTemplate()
        {
            using (var d = new ManagersTestDomain())
            {
                d.Run(() =>
                {
                    ManagersTestDomain.StartManagers();
                    var p = ManagersTestDomain.AddTemplatePresentation();
                    var tm = TemplateManager.GetInstance();
                    Assert.True(tm.Open(p, EditInfoManager.GetInstance().CurrentPlaylist.FuncFilter));
                    ManagersTestDomain.WaitUntil(() => tm.IsLoaded);

                    var zone = new WrapPlayloop("media", true);
                    Assert.Empty(zone.Items);
                    Assert.Equal(tm.GetPlayloopSupportFileExtension("media"), zone.SupportFileExtension);
                    // Drag-over test of Explorer files: one supported file is enough, case aside.
                    Assert.True(zone.IsAcceptableFile(new[] { "/in/notes.txt", "/in/Photo.JPG" }));
                    Assert.True(zone.IsAcceptableFile(new[] { "/in/clip.Mp4" }));
                    Assert.False(zone.IsAcceptableFile(new[] { "/in/notes.txt", "/in/noext" }));
                    Assert.False(zone.IsAcceptableFile(new string[0]));
                    Assert.False(zone.IsAcceptableFile(null));

                    // The widget and A/V input buttons follow the zone's types on a plain template.
                    var types = tm.GetSupportedPlayloopItemType("media", p.TemplateSpecialType);
                    Assert.Equal(TemplateSpecialType.None, p.TemplateSpecialType);
                    Assert.Equal(types.Contains(typeof(WidgetPlayitem)), zone.IsSupportWidget);
                    Assert.Equal(types.Contains(typeof(VideoinPlayitem)), zone.IsSupportVideoin);
                    Assert.True(zone.IsSupportWidget);
                    ManagersTestDomain.CloseManagers();
                });
            }
        }
    }
}
