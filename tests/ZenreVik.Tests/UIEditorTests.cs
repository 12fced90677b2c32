using System;
using System.Linq;
using Xunit;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model;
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
                    // Basic's "media" zone (data-ia-filter="media"): images, video and widgets.
                    Assert.Equal(new[] { "jpg", "jpeg", "png", "mpg", "mpeg", "avi", "wmv", "divx", "mov", "mp4", "xvid", "wgt" },
                        zone.SupportFileExtension);
                    // Drag-over test of Explorer files: one supported file is enough, case aside.
                    Assert.True(zone.IsAcceptableFile(new[] { "/in/notes.txt", "/in/Photo.JPG" }));
                    Assert.True(zone.IsAcceptableFile(new[] { "/in/clip.Mp4" }));
                    Assert.False(zone.IsAcceptableFile(new[] { "/in/notes.txt", "/in/noext" }));
                    Assert.False(zone.IsAcceptableFile(new string[0]));
                    Assert.False(zone.IsAcceptableFile(null));

                    // The widget and A/V input buttons on a plain template (Basic's info.xml: specialType None)
                    // made for every player (Func_None: AV in).
                    Assert.Equal(TemplateSpecialType.None, p.TemplateSpecialType);
                    Assert.True(zone.IsSupportWidget);
                    Assert.True(zone.IsSupportVideoin);
                    ManagersTestDomain.CloseManagers();
                });
            }
        }
    }
}
