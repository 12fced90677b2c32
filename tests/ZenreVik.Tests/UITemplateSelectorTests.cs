using System;
using System.Drawing;
using System.Linq;
using Xunit;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZenreVik.UI.Utility.Adapter;

namespace ZenreVik.Tests
{
    /// <summary>
    /// The template selector page below the screen: Page_TemplateSelectorViewModel keeps a
    /// TemplateFilterCondition set from the playlist's layout and the page's switches, and lists
    /// TemplateProvider's templates that IsFilterOut lets through. (The view model wraps each in a
    /// TemplateInfo, whose IDynamicImage.CreateImage returns a WPF BitmapSource, so neither loads
    /// under Mono and the display order, TemplateInfo.CompareTo, is not run here.)
    /// </summary>
    public class UITemplateSelectorTests
    {
        [Fact]
        public void Filter_OverProvidedTemplates_FollowsLayoutOrientationAndDesign()
        {
            using (var d = new ManagersTestDomain())
            {
                d.Run(() =>
                {
                    TemplateProvider.GetInstance().Startup();
                    ManagersTestDomain.WaitUntil(() => TemplateProvider.GetInstance().IsLoaded);
                    var basic = TemplateProvider.GetInstance().Templates.Single();   // 1920x1080, Education
                    var c = new TemplateFilterCondition();
                    int changes = 0;
                    c.FilterConditionChanged += (s, e) => changes++;

                    c.ResetCondition();
                    Assert.False(c.IsFilterOut(basic));
                    Assert.True(c.IsFilterOut(null));

                    // A Full HD landscape playlist keeps it (init_filter_condition with a thumbnail).
                    c.SetAcceptLayout(new Size(1920, 1080), TemplateSpecialType.None, false, false);
                    Assert.True(c.IsFullHD && c.IsLandscape && c.SpecificResolution);
                    Assert.False(c.IsFilterOut(basic));
                    Assert.True(changes > 0);

                    // A portrait playlist of the same size, or an HD one, does not.
                    c.ResetCondition();
                    c.SetAcceptLayout(new Size(1080, 1920), TemplateSpecialType.None, false, false);
                    Assert.True(c.IsPortrait);
                    Assert.True(c.IsFilterOut(basic));
                    c.ResetCondition();
                    c.SetAcceptLayout(new Size(1280, 800));
                    Assert.True(c.IsFilterOut(basic));

                    // Design types: Education keeps the template, Retail alone drops it.
                    c.ResetCondition();
                    c.IsRetail = true;
                    Assert.True(c.IsFilterOut(basic));
                    c.IsEducation = true;
                    Assert.False(c.IsFilterOut(basic));

                    // Zone counts pick empty layouts: alone they drop a designed template, beside
                    // its design type they keep it.
                    c.ResetCondition();
                    c.IsZoneCount2 = true;
                    Assert.True(c.IsFilterOut(basic));
                    c.IsEducation = true;
                    Assert.False(c.IsFilterOut(basic));

                    // The resolution buttons shown are those of the templates there are.
                    var fresh = new TemplateFilterCondition();
                    Assert.False(fresh.SetResolutionOptionVisibility(basic));
                    Assert.True(fresh.ShowOptionFullHD);
                    Assert.False(fresh.ShowOptionHD);
                });
            }
        }
    }
}
