/*
 * Checks that PlaylistBaseTranslator.Translate in USB mode turns a playlist model into a single
 * index.smil script, by loading that script with LINQ to XML and asserting on its elements and
 * attributes. Each test builds a playlist from presentations made by ModelTestEnv and calls the
 * shared Translate helper. When a test needs an RS232 protocol, it registers one in the
 * RS232Manager singleton only for the translation and removes it in a finally block. The three
 * cases cover a weekly playlist with every item kind, a specific-day slot that runs past midnight
 * beside an empty default slot, and a legacy SD template.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.RS232;
using ZennoLix.Sign.Synchronizer;
using ZennoLix.Sign.Translator;

namespace ZenreVik.Tests
{
    public class ModelTranslateTests
    {
        /// <summary>
        /// The W3C XML namespace, so XmlNs + "id" reads the xml:id attributes that the SMIL uses to
        /// name regions and triggers.
        /// </summary>
        private static readonly XNamespace XmlNs = "http://www.w3.org/XML/1998/namespace";

        /// <summary>
        /// Nests the model as playlist, then one weekly time slot, then one slide, then two
        /// activities: a default activity showing main for 60 seconds and a GPIO-button
        /// interactivity showing onButton. The legacy SD test relies on that 60, and the playlist
        /// Volume of 80 comes out as the region's soundLevel "80%".
        /// </summary>
        private static Playlist MakePlaylist(string dir, Presentation main, Presentation onButton)
        {
            var pl = new Playlist(Guid.NewGuid(), "Shop", dir, PlaylistFuncFilter.NoFuncFilter) { Volume = 80 };
            // Monday and Friday from 9:00 to 18:00; the first test expects one weekly wallclock
            // per selected day, tagged +w1 and +w5.
            var slot = new TimeSlotSetting(Guid.NewGuid())
            {
                Name = "Weekdays",
                Mode = TimeSlotMode.Weekly,
                DayOfWeek = new[] { DayOfWeek.Monday, DayOfWeek.Friday }.ToList(),
                ActTimes = new struActTimes(false, new TimeSpan(9, 0, 0), new TimeSpan(18, 0, 0))
            };
            var acts = new Composite();
            acts.Add(new DefaultActivitySetting(Guid.NewGuid()) { Duration = 60, Content = main });
            // Input index 1 becomes the gpio0 trigger with begin accesskey(1), Once becomes
            // repeatCount 1, and the 0.5 blink interval becomes a 0.5s light inside a 1s cycle.
            acts.Add(new InteractivitySetting(Guid.NewGuid())
            {
                Mode = InteractivityMode.GPIO_BUTTON,
                InteractivityIndex = 1,
                Behavior = PlaybackBehavior.Once,
                ButtonEffect = ButtonEffect.Blink,
                ButtonEffectBlinkInterval = 0.5,
                Content = onButton
            });
            var slides = new Composite();
            slides.Add(new SlideSetting(Guid.NewGuid()) { Content = acts });
            slot.Content = slides;
            pl.AddTimeSlot(slot);
            return pl;
        }

        /// <summary>
        /// Asserts that translation succeeds and yields exactly one script file, named index.smil,
        /// then loads that file from its SourceFile path. Through result, callers can also check
        /// ContentFiles; result must already be an instance because Translate takes it by ref.
        /// </summary>
        private static XDocument Translate(Playlist pl, out TranslateResult result)
        {
            result = new TranslateResult();
            Assert.True(PlaylistBaseTranslator.Translate(pl, ExportMode.USB, ref result));
            var script = Assert.Single(result.ScriptFiles);
            Assert.Equal("index.smil", script.TransedValue);
            return XDocument.Load(script.SourceFile);
        }

        [Fact]
        public void Translate_WritesIndexSmilWithRegionsMediaTriggersAndRs232()
        {
            // The double space and the line break in the ticker text are checked later, where the
            // lines parameter must read "Line one Line two ".
            var files = new ModelTestEnv.MediaFiles("Line one  \nLine two");

            // The zone sits at left 10 and is 160 wide, which the region must repeat. The ticker
            // background ARGB(255, 0, 0, 128) must come out as color #000080.
            var main = ModelTestEnv.MakePresentation("zone1", new Rectangle(10, 20, 160, 90),
                new ImagePlayitem() { FilePath = new Uri(files.Image).AbsoluteUri, Duration = 7, FillOption = FillOption.Strech, TransitionType = TransitionType.FadeIn },
                new VideoPlayitem() { FilePath = new Uri(files.Video).AbsoluteUri, FillOption = FillOption.Fit },
                new AudioPlayitem() { FilePath = files.Audio },
                new TickerPlayitem() { FilePath = files.Text, Duration = 20, Effect = SignTextEffect.Crawl, Direction = ScrollDirection.Left, FontSize = TextFontSize.Large, Background = Color.FromArgb(255, 0, 0, 128), WritingDirection = TextWritingDirection.RightToLeft },
                new WidgetPlayitem() { FilePath = files.Widget, Duration = 15 });
            var onButton = ModelTestEnv.MakePresentation("zone1", new Rectangle(0, 0, 320, 180),
                new TickerPlayitem() { FilePath = files.Text, Duration = 10, Direction = ScrollDirection.Up });

            // Six hex characters from a new GUID keep this protocol's name apart from any other
            // entry in the shared manager.
            string protocolName = "Display-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // With CR as the end-of-line, "OFF" is expected as its ASCII bytes followed by 0x0D,
            // which is "4F 46 46 0D".
            var protocol = new RS232Protocol() { DisplayName = protocolName, Name = protocolName, Command_Display_On = "ON", Command_Display_Off = "OFF", SendEOL = RS232_EOL.CR };
            RS232Manager.GetInstance().SetProtocol(protocolName, protocol);

            var pl = MakePlaylist(ModelTestEnv.NewDir("pl"), main, onButton);
            pl.IsRS232Enable = true;
            pl.SelectedRS232ProtcolName = protocolName;

            TranslateResult result;
            XDocument smil;
            // The finally removes the protocol even when an assertion inside Translate fails.
            try { smil = Translate(pl, out result); }
            finally { RS232Manager.GetInstance().RemoveProtocol(protocolName); }
            // A flat list of every element, so the queries below do not depend on how deeply the
            // translator nests them.
            var all = smil.Descendants().ToList();

            // head: root layout from the template size, one region per zone, scaled and with the playlist volume
            var root = smil.Descendants("root-layout").Single();
            Assert.Equal("320", (string)root.Attribute("width"));
            Assert.Equal("180", (string)root.Attribute("height"));
            var region = smil.Descendants("region").First(r => ((string)r.Attribute(XmlNs + "id")) == main.UUID + ".zone1");
            Assert.Equal("160", (string)region.Attribute("width"));
            Assert.Equal("10", (string)region.Attribute("left"));
            Assert.Equal("80%", (string)region.Attribute("soundLevel"));
            Assert.Equal(5, smil.Descendants("transition").Count());
            Assert.Equal("refresh", (string)smil.Descendants("meta").First().Attribute("http-equiv"));

            // each item kind in the zone's seq
            string zone = main.UUID + ".zone1";
            // The zone holds a second img, the black box under the video, so the transIn filter is
            // what singles out the image item.
            var image = all.Single(e => e.Name == "img" && (string)e.Attribute("region") == zone && (string)e.Attribute("transIn") != null);
            Assert.Equal("7s", (string)image.Attribute("dur"));
            Assert.Equal("fadein_transition", (string)image.Attribute("transIn"));
            Assert.Equal("fill", (string)image.Attribute("fit"));
            var vid = all.Single(e => e.Name == "video" && (string)e.Attribute("region") == zone);
            // The video sets no Duration and is expected to play for its own length ("media").
            // FillOption.Strech maps to fit "fill" and Fit maps to "meet".
            Assert.Equal("media", (string)vid.Attribute("dur"));
            Assert.Equal("meet", (string)vid.Attribute("fit"));
            Assert.StartsWith("{__url", (string)vid.Attribute("src"));
            Assert.Single(all, e => e.Name == "audio" && (string)e.Attribute("region") == zone);
            var refs = all.Where(e => e.Name == "ref" && (string)e.Attribute("region") == zone).ToList();
            // The ticker and the widget are both ref elements in the zone. The ticker is picked by
            // its lines parameter and the widget by its zone parameter "UTC".
            var ticker = refs.Single(r => r.Elements("param").Any(p => (string)p.Attribute("name") == "lines"));
            Assert.Equal("20s", (string)ticker.Attribute("dur"));
            Assert.Equal("application/widget", (string)ticker.Attribute("type"));
            // Single makes this throw when the parameter is missing or repeated, unlike Param2,
            // which returns null and is therefore used inside predicates.
            string Param(XElement e, string n) => (string)e.Elements("param").Single(p => (string)p.Attribute("name") == n).Attribute("value");
            Assert.Equal("Line one Line two ", Param(ticker, "lines"));
            Assert.Equal("scrollleft", Param(ticker, "direction"));
            Assert.Equal("0.75", Param(ticker, "fontSize"));
            Assert.Equal("#000080", Param(ticker, "color"));
            Assert.Equal("rtl", Param(ticker, "WritingDirection"));
            var widget = refs.Single(r => Param2(r, "zone") == "UTC");
            Assert.Equal("15s", (string)widget.Attribute("dur"));
            // the black box under the video zone
            Assert.Contains(all, e => e.Name == "img" && (string)e.Attribute("region") == zone && ((string)e.Attribute("src")).StartsWith("media/"));

            // the button's ticker scrolls up and plays once when GPIO input 1 ends its pulse
            var up = all.Where(e => e.Name == "ref").Single(r => Param2(r, "direction") == "up");
            // Ancestors yields the nearest par first, so this finds the button's par, which begins
            // when gpio0 ends. Because gpio0 lasts 0.01s from accesskey(1), the button content
            // starts 0.01s after input 1 fires.
            var buttonPar = up.Ancestors("par").First(p => (string)p.Attribute("begin") == "gpio0.end");
            Assert.Equal("whenNotActive", (string)buttonPar.Attribute("restart"));
            Assert.Equal("1", (string)buttonPar.Element("seq").Attribute("repeatCount"));
            // button 1's light blinks while the slide's default content plays: on 0.5 s of every 1 s
            var light = all.First(e => e.Name == "ref" && Param2(e, "button") == "1" && Param2(e, "on") == "true");
            Assert.Equal("0.5s", (string)light.Attribute("dur"));
            Assert.Equal("1s", (string)light.Parent.Attribute("dur"));
            Assert.Equal("indefinite", (string)light.Parent.Parent.Attribute("repeatCount"));
            var gpio = all.Single(e => (string)e.Attribute(XmlNs + "id") == "gpio0");
            Assert.Equal("accesskey(1)", (string)gpio.Attribute("begin"));
            Assert.Equal("0.01s", (string)gpio.Attribute("dur"));

            // weekly slot: Monday and Friday at 9:00 and 18:00
            var day = all.Single(e => ((string)e.Attribute("begin") ?? "").Contains("wallclock"));
            Assert.Equal("wallclock(R/2007-01-01T09:00:00+w1/P1W);wallclock(R/2007-01-01T09:00:00+w5/P1W)", (string)day.Attribute("begin"));
            Assert.Equal("wallclock(R/2007-01-01T18:00:00+w1/P1W);wallclock(R/2007-01-01T18:00:00+w5/P1W)", (string)day.Attribute("end"));

            // RS232 metadata with the protocol's display commands in hex, CR appended
            var rs = smil.Descendants("x-rs232").Single();
            Assert.Equal("1", (string)rs.Element("repeatCount"));
            var off = rs.Elements("control").Single(c => ((string)c.Attribute("id")).EndsWith("Off"));
            Assert.Equal("4F 46 46 0D", (string)off.Element("command"));

            // media list and state data agree
            var dataNames = smil.Descendants("data").Single().Elements().Select(e => e.Value).ToList();
            // Every data entry must equal "media/" plus the TransedValue of one content file, and
            // the video and widget sources must both appear among the content files.
            Assert.All(dataNames, d => Assert.Contains(result.ContentFiles, f => "media/" + f.TransedValue == d));
            Assert.Contains(result.ContentFiles, f => f.SourceFile == files.Video);
            Assert.Contains(result.ContentFiles, f => f.SourceFile == files.Widget);
            Assert.Equal("6d33fe72-05fa-11dd-b015-000000010004",
                (string)smil.Descendants("meta").Single(m => (string)m.Attribute("name") == "adapi:renderer").Attribute("content"));
        }

        /// <summary>
        /// The specific-day slot runs from 22:00 to 2:00, so each night's end lands on the next
        /// calendar day. For two dates this gives two begin and two end wallclocks, each end four
        /// hours after its begin. The default slot has an empty Composite.
        /// </summary>
        [Fact]
        public void Translate_SpecificDaysPastMidnightComeFirstAndEmptyDefaultSlotTurnsScreenOff()
        {
            var ppt = ModelTestEnv.MakePresentation("zone1", new Rectangle(0, 0, 320, 180));
            var pl = new Playlist(Guid.NewGuid(), "Nights", ModelTestEnv.NewDir("pl"), PlaylistFuncFilter.NoFuncFilter);
            pl.AddTimeSlot(new TimeSlotSetting(Guid.NewGuid()) { IsDefault = true, Name = TimeSlotSetting.STR_DEFAULT, Content = new Composite() });
            var acts = new Composite();
            acts.Add(new DefaultActivitySetting(Guid.NewGuid()) { Content = ppt });
            var slides = new Composite();
            slides.Add(new SlideSetting(Guid.NewGuid()) { Content = acts });
            pl.AddTimeSlot(new TimeSlotSetting(Guid.NewGuid())
            {
                Name = "Event",
                Mode = TimeSlotMode.SpecificDay,
                ActDates = new struActDates(new DateTime(2026, 3, 1), new DateTime(2026, 3, 2)),
                ActTimes = new struActTimes(false, new TimeSpan(22, 0, 0), new TimeSpan(2, 0, 0)),
                Content = slides
            });
            string protocolName = "Night-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // A Binary protocol with only the Display Off command set, written with dashes and
            // followed by LF, is expected as the bytes "01 02 FF 0A".
            RS232Manager.GetInstance().SetProtocol(protocolName, new RS232Protocol() { DisplayName = protocolName, Name = protocolName, Command_Display_Off = "01-02-FF", DataFormat = RS232_DataFormat.Binary, SendEOL = RS232_EOL.LF });
            pl.IsRS232Enable = true;
            pl.SelectedRS232ProtcolName = protocolName;

            TranslateResult result;
            XDocument smil;
            try { smil = Translate(pl, out result); }
            finally { RS232Manager.GetInstance().RemoveProtocol(protocolName); }

            // each night ends on the next calendar day
            var day = smil.Descendants("seq").Single(e => ((string)e.Attribute("begin") ?? "").Contains("wallclock(2026"));
            Assert.Equal("wallclock(2026-03-01T22:00:00);wallclock(2026-03-02T22:00:00)", (string)day.Attribute("begin"));
            Assert.Equal("wallclock(2026-03-02T02:00:00);wallclock(2026-03-03T02:00:00)", (string)day.Attribute("end"));

            // slot order in the excl: the specific-day slot first, the default slot last
            var slots = smil.Descendants("excl").First().Elements("priorityClass").Where(p => (string)p.Attribute("lower") == "never").ToList();
            Assert.Equal(2, slots.Count);
            Assert.NotEmpty(slots[0].Descendants("img"));
            var off = slots[1].Descendants("ref").Single();
            Assert.Equal("adapi:rs232", (string)off.Attribute("src"));
            Assert.Equal("ScreenPower.Off", (string)off.Element("param").Attribute("value"));
            Assert.Equal("indefinite", (string)off.Parent.Attribute("dur"));
            // hex typed with dashes is sent as the bytes themselves
            Assert.Equal("01 02 FF 0A", (string)smil.Descendants("control").Single().Element("command"));
        }

        /// <summary>
        /// Uses the same two-activity playlist as the first test. With the LegacySD template the
        /// expected SMIL has no fullScreenBottom region and no gpio0-triggered par, even though the
        /// playlist defines a button.
        /// </summary>
        [Fact]
        public void Translate_LegacySdPlaylist_UsesTheLegacyLayoutWithoutBackgroundOrTriggers()
        {
            string img = Path.Combine(ModelTestEnv.NewDir("media"), "photo.jpg");
            ModelTestEnv.SaveImage(img, 32, 32);
            var main = ModelTestEnv.MakePresentation("zone1", new Rectangle(0, 0, 320, 180),
                new ImagePlayitem() { FilePath = new Uri(img).AbsoluteUri, Duration = 5 });
            var onButton = ModelTestEnv.MakePresentation("zone1", new Rectangle(0, 0, 320, 180));
            var pl = MakePlaylist(ModelTestEnv.NewDir("pl"), main, onButton);
            pl.TemplateSpecialType = TemplateSpecialType.LegacySD;

            TranslateResult result;
            var smil = Translate(pl, out result);
            Assert.DoesNotContain(smil.Descendants("region"), r => ((string)r.Attribute(XmlNs + "id") ?? "").EndsWith("fullScreenBottom"));
            Assert.DoesNotContain(smil.Descendants("par"), p => (string)p.Attribute("begin") == "gpio0.end");
            var image = smil.Descendants("img").Single();
            Assert.Equal("5s", (string)image.Attribute("dur"));
            // Ancestors runs from the nearest seq outward, so Last returns the outermost seq that
            // has a dur. Its 60s is the default activity's Duration, while the image itself keeps
            // its own 5s.
            Assert.Equal("60s", (string)image.Ancestors("seq").Last(s => s.Attribute("dur") != null).Attribute("dur"));
        }

        /// <summary>
        /// Returns the value of the first parameter named n, or null when there is none, so that
        /// predicates over mixed ref elements do not throw.
        /// </summary>
        private static string Param2(XElement e, string n)
        {
            var p = e.Elements("param").FirstOrDefault(x => (string)x.Attribute("name") == n);
            return p == null ? null : (string)p.Attribute("value");
        }
    }
}
