/*
 * Turns a Model.Playlist into a SMIL document held in a SmilInformation, and serves as the shared
 * base for concrete playlist translators. The static Translate picks a subclass by the playlist's
 * template type and runs its Translate. It then calls DeInitialize whether that translation
 * succeeded or threw. The protected helpers build the header, the root layout and the transitions,
 * the wallclock-driven time-slot containers, and full-screen image regions that register media
 * files in the TranslateResult and media paths in header state data. Others add the GPIO,
 * audience, LED and light-off elements. They all share _smil, the TranslateResult set through
 * TransResult, the source playlist, the export mode and the GPIO collections, so
 * _write_smil_header must run before any helper that reads the root layout size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZennoLix.Sign.Translator.Smil;
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Utility;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using ZennoLix.Sign.Manager;
using ZennoLix.Weblib;
using System.Windows.Media;
using ZennoLix.Sign.Translator.Smil.API;
using ZennoLix.Utility;
using System.Text.RegularExpressions;
using ZennoLix.Sign.Model.Playloops;
using System.Drawing;
using ZennoLix.Sign.RS232;
using ZennoLix.Sign.Synchronizer;
using ExportMode = ZennoLix.Sign.Synchronizer.ExportMode;

namespace ZennoLix.Sign.Translator
{
    public abstract class PlaylistBaseTranslator
    {
        /// <summary>
        /// One SMIL sequence per GPIO id, built in the constructor. Each begins on that GPIO's
        /// access keys and lasts 0.01 seconds, and is used as an event source and as a definition
        /// entry.
        /// </summary>
        protected Dictionary<string, Smil_TimeContainer_Base> _dicGPIOElement = new Dictionary<string, Smil_TimeContainer_Base>();
        /// <summary>
        /// GPIO ids looked up in _dicGPIOElement by _append_gpio_element and
        /// _append_lightoff_element. Ids with no matching key are skipped.
        /// </summary>
        protected List<string> _activeGPIO = new List<string>();

        private Smil.SmilInformation _smil;
        private TranslateResult _translateResult;
        private string _playlistZennolixName;
        private Model.Playlist _playlist;
        private ExportMode _exportMode;

        /// <summary>
        /// Per-subclass translation. The static overload invokes it inside a try block, so an
        /// exception surfaces to callers as a false result.
        /// </summary>
        public abstract bool Translate(ref TranslateResult translateResult, string playlistZennolixName = null);

        protected ExportMode CurrentExportMode { get { return _exportMode; } }

        protected string PlaylistAlias { get { return _playlistZennolixName; } set { _playlistZennolixName = value; } }
        protected TranslateResult TransResult { get { return _translateResult; } set { _translateResult = value; } }
        protected Smil.SmilInformation SMIL { get { return _smil; } }
        protected Model.Playlist Source { get { return _playlist; } }

        /// <summary>
        /// Returns false at once for a null playlist. A LegacySD template gets
        /// PlaylistLegacySDTranslator and any other gets PlaylistTranslator. Exceptions from the
        /// translation are swallowed and reported as false. DeInitialize runs in both cases, so the
        /// translator instance is not reusable afterwards.
        /// </summary>
        public static bool Translate(Model.Playlist plst, ExportMode exportMode, ref TranslateResult translateResult, string playlistZennolixName = null)
        {
            if (plst == null)
                return false;

            PlaylistBaseTranslator translator = null;

            if (plst.TemplateSpecialType == TemplateSpecialType.LegacySD)
            {
                translator = new PlaylistLegacySDTranslator(plst, exportMode);
            }
            else
            {
                translator = new PlaylistTranslator(plst, exportMode);
            }

            bool bRet = false;

            try
            {
                bRet = translator.Translate(ref translateResult, playlistZennolixName);
            }
            catch (System.Exception)
            {
                bRet = false;
            }

            translator.DeInitialize();

            return bRet;
        }

        /// <summary>
        /// Builds a fresh SmilInformation for this translation and one GPIO trigger sequence per
        /// entry of s_dicGPIOtoAccessKey. An entry with two access keys yields a sequence with two
        /// begin conditions, so either key starts it.
        /// </summary>
        public PlaylistBaseTranslator(Model.Playlist plst, ExportMode exportMode)
        {
            _playlist = plst;
            _exportMode = exportMode;
            _smil = new Smil.SmilInformation();

            _dicGPIOElement.Clear();
            _activeGPIO.Clear();

            foreach (KeyValuePair<string, List<string>> pair in PlaylistTranslatorConstant.s_dicGPIOtoAccessKey)
            {
                var ele = new Smil_TimeContainer_Seq()
                {
                    Id = pair.Key,
                    Duration = 0.01
                };

                foreach (var key in pair.Value)
                {
                    ele.Begin.Add(new Smil_TimingItem_AccessKey(key));
                }

                _dicGPIOElement[pair.Key] = ele;
            }
        }

        /// <summary>
        /// Drops the playlist reference and the GPIO elements. After this, Source is null, so
        /// ExportPath and the playlist-reading helpers would fail; call it only once translation is
        /// finished.
        /// </summary>
        public void DeInitialize()
        {
            _playlist = null;
            _dicGPIOElement.Clear();
        }

        #region Export

        /// <summary>
        /// Each read builds a new path under the temp directory, the playlist GUID and a timestamp
        /// to the second. It deletes any existing directory there and then creates it, so two reads
        /// within the same second return the same, emptied directory. Read it once and keep the
        /// value.
        /// </summary>
        protected string ExportPath
        {
            get
            {

                string strExportDir = Path.Combine(Settings.GetInstance().TmpPath, PlaylistTranslatorConstant.EXPORT_ROOT_DIR_NAME, _playlist.GUID.ToString(), DateTime.Now.ToString("yyyyMMddHHmmss"), PlaylistTranslatorConstant.EXPORT_PLAYLIST_ROOT_DIR_NAME);
                DirectoryInfo di = new DirectoryInfo(strExportDir);
                if (di.Exists)
                    DirectoryIO.Delete(di.FullName);
                Directory.CreateDirectory(di.FullName);

                return strExportDir;
            }
        }

        /// <summary>
        /// Needs TransResult to be set first, since it reads the content files already gathered
        /// there.
        /// </summary>
        protected void _adjust_smil_by_content()
        {
            bool bWidget = false;
            // Stops at the first file whose extension is a supported widget extension. Files with
            // no extension are skipped.
            foreach (var mediaFile in _translateResult.ContentFiles)
            {
                string mediafileExtension = Path.GetExtension(mediaFile.TransedValue).ToLower();
                if (string.IsNullOrEmpty(mediafileExtension))
                {
                    continue;
                }

                // Path.GetExtension returns the extension with its dot, for example ".html". The
                // dot is stripped so the comparison is against "html".
                if (mediafileExtension.StartsWith("."))
                    mediafileExtension = mediafileExtension.Substring(1);

                if (WidgetPlayitem.SupportFileExtension.Contains(mediafileExtension))
                {
                    bWidget = true;
                    break;
                }
            }

            // Only one meta is added: the widget meta if any content file is a widget, otherwise
            // the default meta.
            _smil.Root.Header.Add(
                bWidget
                ? Smil_Meta.CreateWidgetMeta()
                : Smil_Meta.CreateDefaultMeta()
                );


            // A priority class whose higher-priority peers stop it. Its only child starts at time
            // 0 and runs for its media duration.
            Smil_TimeContainer_Base smil_excl = new Smil_TimeContainer_PriorityClass()
            {
                Higher = Smil_PriorityHigherType.Stop
            };

            _smil.ExclRoot.Add(smil_excl);

            {
                Smil_TimeContainer_Base active_child = new Smil_TimeContainer_Seq()
                {
                    Duration = Smil_DurationType.Media
                };

                active_child.Begin.Add(0);

                smil_excl.Add(active_child);
            }
        }

        /// <summary>
        /// Only unloaded presentations go through the parser. The presentation is passed by ref so
        /// the parser can update or replace the caller's object.
        /// </summary>
        protected void _prepare_presentation(ref Model.Presentation presentation)
        {
            if (presentation.IsLoaded == false)
            {
                using (PresentationParser parser = new PresentationParser())
                {
                    parser.PreparePresentation(ref presentation);
                }

            }
        }

        /// <summary>
        /// Returns null when the light-control API yields no element for idx. Otherwise the light
        /// is on for the media duration within each repeated cycle. Example: blinkInterval 0.5
        /// gives 0.5 seconds on in a 1.0 second cycle. alwaysOn gives a 1 second element in a 1
        /// second cycle, so the light stays on continuously.
        /// </summary>
        protected Smil_TimeContainer_Base _light_blink_seq(int idx, bool alwaysOn, double blinkInterval)
        {
            Smil_Media_Base ele_media = Smil_API_LightControl.CreateTouchButtonControlByButton(idx, true);
            if (ele_media == null)
            {
                return null;
            }
            if (alwaysOn)
            {
                ele_media.Duration = 1;
            }
            else
            {
                ele_media.Duration = blinkInterval;
            }

            Smil_TimeContainer_Base seq = new Smil_TimeContainer_Seq();
            if (alwaysOn)
            {
                seq.Duration = 1;
            }
            else
            {
                seq.Duration = 2 * blinkInterval;
            }
            seq.Add(ele_media);

            // The outer sequence repeats the one-cycle sequence indefinitely. This keeps the cycle
            // duration separate from the repetition.
            Smil_TimeContainer_Base seqWrapper = new Smil_TimeContainer_Seq()
            {
                RepeatCount = Smil_RepeatCountType.Indefinite
            };

            seqWrapper.Add(seq);

            return seqWrapper;
        }

        /// <summary>
        /// Reads the root layout size, so _write_smil_header must have set RootLayout first. The
        /// region is transparent and is added to the layout before being returned for the caller to
        /// place audio in.
        /// </summary>
        protected Smil_Region _append_presentation_background_music_region()
        {
            Smil_Region bgMusic_smil_region = new Smil_Region(
                    1
                    , 1
                    , _smil.Root.Header.Layout.RootLayout.Width - 1
                    , _smil.Root.Header.Layout.RootLayout.Height - 1
                    )
            {
                BackgroundColor = System.Drawing.Color.Transparent
            };

            _smil.Root.Header.Layout.Add(bgMusic_smil_region);
            return bgMusic_smil_region;
        }

        /// <summary>
        /// The out region is always created, but when the presentation has no static content image
        /// it is neither added to the layout nor used, and the method returns false. ZIndex 2
        /// places it above the background region, which uses ZIndex 0.
        /// </summary>
        protected bool _append_presentation_fullscreen_static_content(ref Smil_TimeContainer_Base par_presentation, ref Model.Presentation presentation, out Smil_Region smil_region_fullscreen_static_content)
        {
            smil_region_fullscreen_static_content = new Smil_Region(
                    _smil.Root.Header.Layout.RootLayout.Width
                    , _smil.Root.Header.Layout.RootLayout.Height
                    , 0
                    , 0
                )
            {
                Id = string.Format("{0}.fullScreenTop", presentation.UUID),
                BackgroundColor = System.Drawing.Color.Transparent,
                MediaAlign = Smil_MediaAlignType.Center,
                Fit = Smil_FitType.Fill,
                ZIndex = 2                
            };

            if (null == presentation.ImgStaticContentPath)
                return false;

            _smil.Root.Header.Layout.Add(smil_region_fullscreen_static_content);

            string strImage = presentation.ImgStaticContentPath.LocalPath;

            var seqForImage = new Smil_TimeContainer_Seq()
            {
                RepeatCount = Smil_RepeatCountType.Indefinite
            };

            // The indefinitely repeating image sequence is attached to the presentation's par
            // container, so it runs in parallel with the rest of that presentation.
            par_presentation.Add(seqForImage);

            // The image is first converted through the resource pool into a full-screen widget
            // file. That file is registered as media under a well name, while the "image"
            // parameter below passes the original image's file name.
            Uri uriImg = ResourcePool.GetInstance().GetFullScreenWidget(new Uri(strImage));
            string strImgWellName = GetFileWellName(uriImg.LocalPath);
            _translateResult.AddMediaFile(uriImg.LocalPath, strImgWellName);


            var img_ele = new Smil_Media_Ref()
            {
                Region = smil_region_fullscreen_static_content.Id,
                SystemComponent = "http://www.w3.org/1999/xhtml",
                MediaType = "application/widget",
                Source = _smil.MediaUsageID,
                Duration = Smil_DurationType.Media
            };
            img_ele.Add(new Smil_Parameter("image", Path.GetFileName(strImage)));

            seqForImage.Add(img_ele);

            SAWebServiceManager weblibMgr = SAGoogleServiceManager.GetInstance();
            // Maps this media id to where the player fetches the file: a web path for SERVER
            // export, otherwise a path relative to the media directory, such as MEDIA_DIR_NAME
            // followed by a slash and the well name.
            _smil.Root.Header.State.Data.Add(_smil.MediaID,
                _exportMode == Synchronizer.ExportMode.SERVER
                ? weblibMgr.GetMediaWebPath(_playlistZennolixName, strImgWellName)
                : string.Format("{0}/{1}", PlaylistTranslatorConstant.MEDIA_DIR_NAME, strImgWellName));

            // Prefetch and the reference element both use MediaUsageID, so the cached file is the
            // one the element plays.
            _smil.Prefetch.Add(new Smil_Prefetch()
            {
                Source = _smil.MediaUsageID,
                Condition = SmilHelper.CreateSmilCacheCondition(false, SmilCacheConditionType.All, _smil.MediaUsageID)
            });

            // Counts the media entry just registered. It comes after the last read of MediaID and
            // MediaUsageID for this file, so keep it at the end.
            _smil.MediaCount += 1;

            return true;
        }

        /// <summary>
        /// Same pattern as the static content helper but with ZIndex 0, so this image sits beneath
        /// other regions. It returns false and skips the layout when there is no background image.
        /// </summary>
        protected bool _append_presentation_fullscreen_background(ref Smil_TimeContainer_Base ele_content_root, ref Model.Presentation presentation, out Smil_Region smil_region_fullscreen_background)
        {
            smil_region_fullscreen_background = new Smil_Region(
                    _smil.Root.Header.Layout.RootLayout.Width
                    , _smil.Root.Header.Layout.RootLayout.Height
                    , 0
                    , 0
                  )
            {
                Id = string.Format("{0}.fullScreenBottom", presentation.UUID),
                BackgroundColor = System.Drawing.Color.Transparent,
                MediaAlign = Smil_MediaAlignType.Center,
                Fit = Smil_FitType.Fill,
                ZIndex = 0
            };

            if (null == presentation.ImgBackgroundPath)
                return false;

            _smil.Root.Header.Layout.Add(smil_region_fullscreen_background);

            string strImage = presentation.ImgBackgroundPath.LocalPath;

            // The well name is derived from the presentation UUID rather than GetFileWellName. For
            // example, a .jpg background becomes the UUID followed by ".bg.jpg", one fixed name
            // per presentation.
            string strImgWellName = string.Format("{0}.bg{1}", presentation.UUID, Path.GetExtension(strImage));
            _translateResult.AddMediaFile(strImage, strImgWellName);

            Smil_TimeContainer_Base ele_bg = new Smil_TimeContainer_Seq()
            {
                RepeatCount = Smil_RepeatCountType.Indefinite
            };

            var img_ele = new Smil_Media_Image()
            {
                Region = smil_region_fullscreen_background.Id,
                Source = _smil.MediaUsageID,
                Duration = Smil_DurationType.Media
            };
            ele_bg.Add(img_ele);

            // Unlike the static content, the background sequence goes into the content root
            // container passed by the caller.
            ele_content_root.Add(ele_bg);

            SAWebServiceManager weblibMgr = SAGoogleServiceManager.GetInstance();
            _smil.Root.Header.State.Data.Add(_smil.MediaID,
                _exportMode == Synchronizer.ExportMode.SERVER
                ? weblibMgr.GetMediaWebPath(_playlistZennolixName, strImgWellName)
                : string.Format("{0}/{1}", PlaylistTranslatorConstant.MEDIA_DIR_NAME, strImgWellName));

            _smil.Prefetch.Add(new Smil_Prefetch()
            {
                Source = _smil.MediaUsageID,
                Condition = SmilHelper.CreateSmilCacheCondition(false, SmilCacheConditionType.All, _smil.MediaUsageID)
            });

            _smil.MediaCount += 1;

            return true;
        }

        #endregion

        #region Translate

        /// <summary>
        /// Gives each source path a stable, filesystem-friendly name cached in Recent, where an
        /// empty result means no name is stored yet. A new name keeps only letters, digits, dots
        /// and underscores of the base name, then adds a dot, the first 8 characters of a new GUID
        /// and the original extension. Example: "My Ad (1).mp4" becomes "MyAd1.", eight GUID
        /// characters, then ".mp4". Later calls for the same path return the cached name.
        /// </summary>
        public string GetFileWellName(string path)
        {
            string well_name = Recent.GetInstance().GetWellName(path);
            if (well_name.Equals(string.Empty))
            {
                well_name = System.Text.RegularExpressions.Regex.Replace(Path.GetFileNameWithoutExtension(path), "[^0-9a-zA-Z._]", "")
                            + "." + Guid.NewGuid().ToString().Substring(0, 8)
                            + Path.GetExtension(path);

                Recent.GetInstance().AddWellName(path, well_name);

                // Re-reads the cache after adding, so the name returned is whatever Recent stored
                // for the path.
                well_name = Recent.GetInstance().GetWellName(path);
            }
            return well_name;
        }

        /// <summary>
        /// Indefinite duration keeps the screen off until an enclosing container ends or stops it.
        /// </summary>
        protected Smil_Media_Base _screen_off()
        {
            var screenOff = Smil_API_ScreenPowerControl.CreateDefaultScreenOff();
            screenOff.Duration = Smil_DurationType.Indefinite;

            return screenOff;
        }

        protected List<TimeSlotSetting> _get_timeslotsetting()
        {
            return Component.GetComponentList<TimeSlotSetting>(_playlist.Content);
        }

        protected List<SlideSetting> _get_slidesetting(Component content)
        {
            return Component.GetComponentList<SlideSetting>(content);
        }

        protected List<Decorator> _get_activity(Component content)
        {
            return Component.GetComponentList<Decorator>(content);
        }

        /// <summary>
        /// Walks time slots, then slides, then decorators, and keeps the largest presentation
        /// resolution. A candidate replaces the current maximum only when both width and height are
        /// strictly larger. Example: after 1920x1080, a later 1080x1920 is not taken. The result is
        /// empty when no presentation has a resolution.
        /// </summary>
        protected System.Drawing.Size _get_root_layout_size()
        {
            Size maxLayoutSize = new Size();

            foreach (var SchedulePair in _get_timeslotsetting())
            {
                foreach (var SlidePair in _get_slidesetting(SchedulePair.Content))
                {
                    foreach (var ActivityPair in _get_activity(SlidePair.Content))
                    {
                        Presentation presentation = ActivityPair.Content as Presentation;
                        if (presentation != null)
                        {
                            if (!presentation.Resolution.IsEmpty)
                            {
                                if (presentation.PixelWidth > maxLayoutSize.Width 
                                    && presentation.PixelHeight > maxLayoutSize.Height)
                                {
                                    maxLayoutSize = presentation.Resolution;
                                }
                            }
                        }
                    }
                }
            }

            return maxLayoutSize;
        }
        
        /// <summary>
        /// Builds the exclusive container for one time slot and returns its indefinitely repeating
        /// inner sequence for the caller to fill with content. The par container starts when the
        /// wallclock trigger's short child ends and stops when the day container ends. Because of
        /// WhenNotActive, the repeated trigger events during an active slot do not restart it.
        /// </summary>
        protected Smil_TimeContainer_Base _create_smil_element_by_timeslot(TimeSlotSetting timeslot)
        {
            var ele_excl = new Smil_TimeContainer_PriorityClass(
                Smil_PriorityHigherType.Stop, Smil_PriorityLowerType.Never, Smil_PriorityPeerType.Stop);
            _smil.ExclRoot.Add(ele_excl);

            var ele_timeslot = new Smil_TimeContainer_Par()
            {
                Restart = Smil_RestartType.WhenNotActive
            };
            ele_excl.Add(ele_timeslot);

            Smil_TimeContainer_Base ele_schedule = new Smil_TimeContainer_Seq()
            {
                RepeatCount = Smil_RepeatCountType.Indefinite
            };
            ele_timeslot.Add(ele_schedule);

            string trigger_begin_event_id;
            string trigger_end_event_id;
            
            // The wallclock structure goes into ParRoot, separate from the exclusive tree, and
            // only reports its ids back through the out parameters.
            var parTimeslot = _create_seq_wallclock(timeslot, out trigger_begin_event_id, out trigger_end_event_id);
            _smil.ParRoot.Add(parTimeslot);
            ele_timeslot.Begin.Add(new Smil_TimingItem_Event(trigger_begin_event_id, Smil_TimingItem_Event.Smil_TimingItem_EventType.End));
            ele_timeslot.End.Add(new Smil_TimingItem_Event(trigger_end_event_id, Smil_TimingItem_Event.Smil_TimingItem_EventType.End));

            return ele_schedule;
        }

        /// <summary>
        /// Builds a sequence whose begin and end lists carry one wallclock entry per scheduled day.
        /// Its child fires an end event every 0.1 seconds while it is active. event_end_id names
        /// the day sequence and event_start_id names that child. When begin is later than end, as
        /// in 22:00 to 06:00, each end entry moves to the following day.
        /// </summary>
        protected Smil_TimeContainer_Base _create_seq_wallclock(TimeSlotSetting timeslot, out string event_start_id, out string event_end_id)
        {
            TimeSpan timespanBegin = timeslot.ActTimes.BeginTime;
            TimeSpan timespanEnd = timeslot.ActTimes.EndTime;

            // AllTimes covers the whole day from 00:00:00 to 23:59:59. An end of a day or more,
            // such as 24:00, is clamped to 23:59:59 so the hour fields below stay in range.
            if (timeslot.ActTimes.AllTimes == true)
            {
                timespanBegin = new TimeSpan(0, 0, 0);
                timespanEnd = new TimeSpan(23, 59, 59);
            }
            else if (timespanEnd.Days >= 1)
            {
                timespanEnd = new TimeSpan(23, 59, 59);
            }

            bool isYDay = timespanBegin > timespanEnd;

            event_end_id = ZennoLix.Utility.SmilEventId.New().ToString();

            var ele_day = new Smil_TimeContainer_Seq()
            {
                Id = event_end_id
            };

            switch (timeslot.Mode)
            {
                case TimeSlotMode.Weekly:
                    {
                        foreach (System.DayOfWeek Day in timeslot.DayOfWeek)
                        {
                            //週一 = 1 ... 週日=0
                            //SMIL小時單位 = [1-7], 1=MON, 7=SUN
                            int _hour = (int)Day;
                            ele_day.Begin.Add(new Smil_TimingItem_Wallclock(0,
                                new DateTime(2007, 1, 1, timespanBegin.Hours, timespanBegin.Minutes, timespanBegin.Seconds, DateTimeKind.Local),
                                (short)(_hour == 0 ? 7 : _hour), 0, 0, 1, 0, 0, 0, 0));
                            if (isYDay == true)
                                _hour += 1;
                            ele_day.End.Add(new Smil_TimingItem_Wallclock(0,
                                new DateTime(2007, 1, 1, timespanEnd.Hours, timespanEnd.Minutes, timespanEnd.Seconds, DateTimeKind.Local),
                                (short)(_hour == 0 ? 7 : _hour), 0, 0, 1, 0, 0, 0, 0));
                        }
                        break;
                    }
                case TimeSlotMode.Monthly:
                    {
                        foreach (int Day in timeslot.DayOfMonth)
                        {
                            int _day = Day;
                            ele_day.Begin.Add(new Smil_TimingItem_Wallclock(0,
                                new DateTime(2007, 1, _day, timespanBegin.Hours, timespanBegin.Minutes, timespanBegin.Seconds, DateTimeKind.Local),
                                0, 0, 1, 0, 0, 0, 0, 0));

                            // Traced for overnight slots. Day 29 adds ends on 30 and 31 in the
                            // loop, then wraps to day 1 for the final end. Day 28 adds 29, 30, 31
                            // and then 1. Day 31 skips the loop and wraps straight to 1. Day 15
                            // only gets an end on 16.
                            if (isYDay == true)
                            {
                                if(_day >= 28 && _day < 31)
                                {
                                    //Added more end timing for february
                                    //用 do while 無條件 +1格
                                    do
                                    {
                                        ele_day.End.Add(new Smil_TimingItem_Wallclock(0,
                                            new DateTime(2007, 1, ++_day, timespanEnd.Hours, timespanEnd.Minutes, timespanEnd.Seconds, DateTimeKind.Local),
                                            0, 0, 1, 0, 0, 0, 0, 0));
                                    }while(_day < 31);
                                }

                                _day += 1;
                                _day = (_day >= 32) ? 1 : _day;
                            }
                            ele_day.End.Add(new Smil_TimingItem_Wallclock(0,
                                new DateTime(2007, 1, _day, timespanEnd.Hours, timespanEnd.Minutes, timespanEnd.Seconds, DateTimeKind.Local),
                                0, 0, 1, 0, 0, 0, 0, 0));
                        }
                        break;
                    }
                case TimeSlotMode.SpecificDay:
                    {
                        DateTime beginDate = timeslot.ActDates.BeginDate;
                        DateTime endDate = timeslot.ActDates.EndDate;

                        // Inclusive walk from BeginDate to EndDate. For days D and D+1 with an
                        // overnight slot, begins fall on D and D+1 and ends on D+1 and D+2. An end
                        // date before the begin date adds no entries.
                        for (int day = 0; beginDate.AddDays(day) <= endDate; day++)
                        {
                            ele_day.Begin.Add(new Smil_TimingItem_Wallclock(0,
                                new DateTime(beginDate.AddDays(day).Year,
                                    beginDate.AddDays(day).Month,
                                    beginDate.AddDays(day).Day,
                                    timespanBegin.Hours,
                                    timespanBegin.Minutes,
                                    timespanBegin.Seconds,
                                    DateTimeKind.Local),
                                0, 0, 0, 0, 0, 0, 0, 0));
                            int tmpDay = day;
                            if (isYDay == true)
                            {
                                tmpDay = tmpDay + 1;
                            }
                            ele_day.End.Add(new Smil_TimingItem_Wallclock(0,
                                new DateTime(beginDate.AddDays(tmpDay).Year,
                                    beginDate.AddDays(tmpDay).Month,
                                    beginDate.AddDays(tmpDay).Day,
                                    timespanEnd.Hours,
                                    timespanEnd.Minutes,
                                    timespanEnd.Seconds,
                                    DateTimeKind.Local),
                                0, 0, 0, 0, 0, 0, 0, 0));
                        }
                        break;
                    }
            }

            // The indefinitely repeating timer inside the day container keeps re-running the 0.1
            // second child, whose end is the start event used by _create_smil_element_by_timeslot.
            var ele_timer = new Smil_TimeContainer_Seq()
            {
                RepeatCount = Smil_RepeatCountType.Indefinite
            };

            event_start_id = ZennoLix.Utility.SmilEventId.New().ToString();
            var ele_active = new Smil_TimeContainer_Seq()
            {
                Id = event_start_id,
                Duration = 0.1
            };
            ele_active.Begin.Add(0);
            ele_timer.Add(ele_active);
            ele_day.Add(ele_timer);

            return ele_day;
        }

        /// <summary>
        /// Returns false without touching the header when no presentation has a resolution.
        /// Otherwise it adds the refresh meta, sets the root layout from the largest presentation,
        /// and adds five one-second transitions with a black color. The region helpers depend on
        /// the root layout set here.
        /// </summary>
        protected bool _write_smil_header()
        {
            System.Drawing.Size rootSize = _get_root_layout_size();

            if (rootSize.IsEmpty)
            {
                return false;
            }

            _smil.Root.Header.Add(Smil_Meta.CreateRefreshMeta(PlaylistTranslatorConstant.TIME_REFRESH_SEC));

            _smil.Root.Header.Layout.RootLayout = new Smil_RootLayout("display:0", rootSize.Width, rootSize.Height);

            _smil.Root.Header.Add(Smil_Transition.CreateFadeCrossTransition(1, System.Drawing.Color.Black));
            _smil.Root.Header.Add(Smil_Transition.CreateBarwipeLRTransition(1, System.Drawing.Color.Black));
            _smil.Root.Header.Add(Smil_Transition.CreateBarwipeRLTransition(1, System.Drawing.Color.Black));
            _smil.Root.Header.Add(Smil_Transition.CreateBarwipeTBTransition(1, System.Drawing.Color.Black));
            _smil.Root.Header.Add(Smil_Transition.CreateBarwipeBTTransition(1, System.Drawing.Color.Black));

            RS232Manager mgr = RS232Manager.GetInstance();
            if (_playlist.IsRS232Enable)
            {                
                // The selected protocol's baud rate becomes the default, while each control
                // carries the protocol's own data format, end-of-line, repeat count and interval.
                RS232Protocol protocol = mgr.GetProtocol(_playlist.SelectedRS232ProtcolName);
                _smil.Root.Header.Metadata = new Smil_Metadata();
                _smil.Root.Header.Metadata.X_RS232 = new Smil_RS232()
                {
                    DefaultBaudrate = protocol.BaudRate,
                    DefaultRepeatCout = RS232Protocol.DEFAULT_REPEAT_COUNT,
                    DefaultRepeatInterval = RS232Protocol.DEFAULT_REPEAT_INTERVAL
                };

                // Each command contributes up to three controls, one for each non-empty on, off or
                // value string, keyed by the matching command id.
                foreach (RS232Command command in protocol.Commands.Values)
                {
                    if (!string.IsNullOrEmpty(command.Cmd_On))
                        _smil.Root.Header.Metadata.X_RS232.Add(new Smil_RS232_Control(command.ID_On, command.Cmd_On,
                            protocol.DataFormat, protocol.SendEOL,
                            protocol.RepeatCount, protocol.RepeatInterval));
                    if (!string.IsNullOrEmpty(command.Cmd_Off))
                        _smil.Root.Header.Metadata.X_RS232.Add(new Smil_RS232_Control(command.ID_Off, command.Cmd_Off,
                            protocol.DataFormat, protocol.SendEOL,
                            protocol.RepeatCount, protocol.RepeatInterval));
                    if (!string.IsNullOrEmpty(command.Cmd_Value))
                        _smil.Root.Header.Metadata.X_RS232.Add(new Smil_RS232_Control(command.ID_Value, command.Cmd_Value,
                            protocol.DataFormat, protocol.SendEOL,
                            protocol.RepeatCount, protocol.RepeatInterval));
                }
            }

            return true;
        }

        /// <summary>
        /// Groups time slots by kind and reverses the concatenation. The result runs from
        /// specific-day slots through monthly, weekly, the default screen-off slot and finally the
        /// default slot, each group also in reverse of its original order.
        /// </summary>
        protected List<TimeSlotSetting> _get_order_timeslot()
        {
            var timeSlotsDefault = new List<TimeSlotSetting>();
            var timeSlotsDefault_ScreenOff = new List<TimeSlotSetting>();
            var timeSlotsWeekly = new List<TimeSlotSetting>();
            var timeSlotsMonthly = new List<TimeSlotSetting>();
            var timeSlotsSpecificDay = new List<TimeSlotSetting>();

            foreach (var timeslot in _get_timeslotsetting())
            {
                if (timeslot.IsDefault == true &&
                    timeslot.Name == TimeSlotSetting.STR_DEFAULT)
                {
                    timeSlotsDefault.Add(timeslot);
                }
                else if (timeslot.IsDefault == true &&
                    timeslot.Name == TimeSlotSetting.STR_DEFAULT_SCREENOFF)
                {
                    timeSlotsDefault_ScreenOff.Add(timeslot);
                }
                else
                {
                    // A default slot whose name matches neither default name lands here. Because
                    // of the IsDefault check it never counts as weekly, but it can still be
                    // grouped as monthly or specific-day. A slot matching none of the modes is
                    // dropped.
                    if (timeslot.IsDefault == false && timeslot.Mode == TimeSlotMode.Weekly)
                    {
                        timeSlotsWeekly.Add(timeslot);
                    }
                    else if (timeslot.Mode == TimeSlotMode.Monthly)
                    {
                        timeSlotsMonthly.Add(timeslot);
                    }
                    else if (timeslot.Mode == TimeSlotMode.SpecificDay)
                    {
                        timeSlotsSpecificDay.Add(timeslot);
                    }
                }
            }
            var lstTimeSlots = new List<TimeSlotSetting>();
            lstTimeSlots.AddRange(timeSlotsDefault);
            lstTimeSlots.AddRange(timeSlotsDefault_ScreenOff);
            lstTimeSlots.AddRange(timeSlotsWeekly);
            lstTimeSlots.AddRange(timeSlotsMonthly);
            lstTimeSlots.AddRange(timeSlotsSpecificDay);
            lstTimeSlots.Reverse();
            return lstTimeSlots;
        }

        /// <summary>
        /// Each active GPIO with an element adds a begin condition, so the light-off trigger starts
        /// whenever any of those GPIO sequences begins. The all-buttons-off command is added when
        /// the active list is non-empty, even if none of its ids matched.
        /// </summary>
        protected void _append_lightoff_element()
        {
            foreach (string gpio in _activeGPIO)
            {
                if (_dicGPIOElement.ContainsKey(gpio))
                {
                    _smil.Trigger_LightOff.Begin.Add(
                        new Smil_TimingItem_Event(
                            _dicGPIOElement[gpio], Smil_TimingItem_Event.Smil_TimingItem_EventType.Begin));
                }
            }

            if (_activeGPIO.Count > 0)
            {
                _smil.Trigger_LightOff.Add(Smil_API_LightControl.CreateAllTouchButtonOff());
            }
        }

        /// <summary>
        /// The audience trigger is a 0.01 second sequence started by the audience access key. It is
        /// wrapped in a priority class whose higher peers stop it, followed by the default priority
        /// class in the same definition.
        /// </summary>
        protected void _append_audience_element()
        {
            var ele_gpio = new Smil_TimeContainer_Seq()
            {
                Id = PlaylistTranslatorConstant.ID_AUDIENCE,
                Duration = 0.01
            };
            ele_gpio.Begin.Add(
                new Smil_TimingItem_AccessKey(PlaylistTranslatorConstant.s_dicAudiencetoAccessKey[PlaylistTranslatorConstant.ID_AUDIENCE])
                );

            var par_gpio = new Smil_TimeContainer_PriorityClass(Smil_PriorityHigherType.Stop, Smil_PriorityLowerType.Never);
            par_gpio.Add(ele_gpio);

            _smil.Definition_Audience.Add(par_gpio);
            _smil.Definition_Audience.Add(Smil_TimeContainer_PriorityClass.CreateDefaultPriorityInExclElement());
        }

        /// <summary>
        /// With LED disabled, a single light-bar-off command starting at time 0 is added when any
        /// presentation is 1280x800 or 800x1280. With LED enabled in ByPlaylist mode, the static
        /// mode adds a blink or steady light bar, and the container begins at 0 with media duration
        /// even in other playlist modes. Enabled with any other LED mode adds nothing.
        /// </summary>
        protected void _append_led_playlist()
        {
            if (_playlist.IsLEDEnable == false)
            {
                foreach (Model.Presentation pre in _playlist.GetAllPresentation())
                {
                    if (
                        (pre.PixelWidth == 1280 && pre.PixelHeight == 800)
                        || (pre.PixelWidth == 800 && pre.PixelHeight == 1280))
                    {

                        _smil.LED_Playlist.Add(Smil_API_LightControl.CreateOffLightbar());
                        _smil.LED_Playlist.Begin.Add(0);
                        break;
                    }        
                }
            }
            else if(_playlist.IsLEDEnable == true && _playlist.LEDMode == LEDMode.ByPlaylist)
            {
                if (_playlist.LEDPlaylistMode == LEDPlaylistMode.Static)
                {
                    if (_playlist.LEDStaticBlinkEnable == true)
                    {
                        _smil.LED_Playlist.Add(Smil_API_LightControl.CreateBlinkLightbar(_playlist.LEDStaticColorText, _playlist.LEDStaticBlinkInterval));
                    }
                    else
                    {
                        _smil.LED_Playlist.Add(Smil_API_LightControl.CreateStaticLightbar(_playlist.LEDStaticColorText, true));
                    }

                }

                _smil.LED_Playlist.Duration = Smil_DurationType.Media;
                _smil.LED_Playlist.Begin.Add(0);
            }
        }

        /// <summary>
        /// Only GPIO sequences listed in _activeGPIO and present in the dictionary are copied into
        /// the GPIO definitions, in the list's order.
        /// </summary>
        protected void _append_gpio_element()
        {
            foreach (string gpio in _activeGPIO)
            {
                if (_dicGPIOElement.ContainsKey(gpio))
                {
                    _smil.Definition_GPIO.Add(_dicGPIOElement[gpio]);
                }
            }
        }

        #endregion
    }
}
