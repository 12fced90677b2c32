/*
 * Converts a legacy playlist model into one SMIL document and writes it out as the export script
 * file. Translate writes the header and the custom elements, looks up an RS232 screen-power
 * command when RS232 is enabled, then builds one time container per ordered time slot. For each
 * slide it either inserts a screen-off command or builds a seq/excl/priorityClass/par block
 * through _create_smil_element_by_slide and fills it through _generate_presentation_smil and
 * _append_presentation_playloop. Those steps add regions to the shared layout, state and prefetch
 * entries to the shared SMIL object, and media files to the TranslateResult held in TransResult.
 * After every slot is done, the content is adjusted, the script file is registered and the SMIL
 * root is serialized to XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Drawing;

using ZennoLix.Utility;
using ZennoLix.Sign.Utility;
using ZennoLix.Weblib;

using ZennoLix.Sign.Synchronizer;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.RS232;


using ZennoLix.Sign.Translator.Smil;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.API;


namespace ZennoLix.Sign.Translator
{
    /// <summary>
    /// 播單轉換類別，適用舊規格的播單
    /// </summary>
    public class PlaylistLegacySDTranslator : PlaylistBaseTranslator
    {
        /// <summary>
        /// All setup is done by the base class; the legacy format adds nothing of its own at
        /// construction.
        /// </summary>
        public PlaylistLegacySDTranslator(Model.Playlist plst, ExportMode exportMode)
            : base(plst, exportMode)
        {

        }

        /// <summary>
        /// 開始轉換作業
        /// </summary>
        public override bool Translate(ref TranslateResult translateResult, string playlistZennolixName = null)
        {
            // Every failure in the body, including exceptions from the helpers, ends with a false
            // return. Script and media entries added to translateResult before the failure stay
            // there.
            try
            {
                // Both values are kept in fields because _append_presentation_playloop needs them:
                // the alias for server web paths and the result for media file registration.
                PlaylistAlias = playlistZennolixName;
                TransResult = translateResult;

                // The root and content folder names are set before any media is registered.
                translateResult.RootDir = PlaylistTranslatorConstant.EXPORT_PLAYLIST_ROOT_DIR_NAME;
                translateResult.ContentDir = PlaylistTranslatorConstant.MEDIA_DIR_NAME;

                ///
                /// <head>
                /// 
                if (!_write_smil_header())
                    return false;

                ///
                /// write custom element(param, meta)
                ///
                _append_gpio_element();
                _append_audience_element();
                _append_lightoff_element();

                ///
                /// write master volume
                /// 
                int soundLevel = Source.Volume;

                // This flag becomes true only after an RS232 screen-off command has been written.
                // It is not reset per time slot, so every later presentation slide in the whole
                // playlist also gets a screen-on command.
                bool needScreenControl = false;
                RS232Protocol protocol = null;
                RS232Command cmd = null;
                // With RS232 enabled, a protocol that is found but has no ScreenPower command
                // makes the whole translation return false.
                if (Source.IsRS232Enable)
                {
                    protocol = RS232Manager.GetInstance().GetProtocol(Source.SelectedRS232ProtcolName);
                    if (protocol != null)
                    {
                        if (!protocol.Commands.TryGetValue(RS232_CommandCategory.ScreenPower, out cmd))
                            return false;
                    }
                }

                /// 先產生所有的time slot的smil時間區塊
                /// 再根據time slot的內容產生所有的
                /// playback element
                foreach (TimeSlotSetting timeslot in _get_order_timeslot())
                {
                    // Each time slot gets its own SMIL time container, and its slide list is
                    // resolved from the slot content.
                    Smil_TimeContainer_Base time_ele = _create_smil_element_by_timeslot(timeslot);
                    List<SlideSetting> list = _get_slidesetting(timeslot.Content);

                    ///
                    /// timeslot 全時段一鍵關屏
                    /// 
                    if (timeslot.Name == TimeSlotSetting.STR_DEFAULT && timeslot.IsDefault && 
                        list.Count == 0)
                    {
                        // A default slot with no slides means the screen stays off all day. RS232
                        // mode sends the protocol's off command. Otherwise an indefinite default
                        // screen-off element is used.
                        if (Source.IsRS232Enable)
                        {
                            time_ele.Add(Smil_API_ScreenPowerControl.CreateRS232ScreenCommand(cmd.ID_Off));
                            needScreenControl = true;
                        }
                        else
                            time_ele.Add(Smil_API_ScreenPowerControl.CreateDefaultScreenOff(Smil_DurationType.Indefinite));

                        // The slot is made to last indefinitely without repeating, and the slide
                        // loop is skipped because there are no slides.
                        time_ele.RepeatCount = Smil_RepeatCountType.None;
                        time_ele.Duration = Smil_DurationType.Indefinite;
                        continue;
                    }

                    Presentation pst;
                    foreach (SlideSetting slide in list)
                    {
                        /// 如果是空白播放項則將關屏指令寫進time_ele
                        /// 
                        DefaultActivitySetting defaultActivity = slide.DefaultActivity;
                        // Slides with no default activity, or whose content is not a Presentation,
                        // add nothing to the slot.
                        if (defaultActivity != null)
                        {
                            if ((pst = defaultActivity.Content as Presentation) != null)
                            {
                                // A screen-off presentation replaces its content with a power-off
                                // command and sets the slot's duration from the slide.
                                if (pst.IsScreenOff)
                                {
                                    if (Source.IsRS232Enable)
                                    {
                                        time_ele.Add(Smil_API_ScreenPowerControl.CreateRS232ScreenCommand(cmd.ID_Off));
                                        needScreenControl = true;
                                    }
                                    else
                                        time_ele.Add(Smil_API_ScreenPowerControl.CreateDefaultScreenOff(Smil_DurationType.Indefinite));

                                    time_ele.RepeatCount = Smil_RepeatCountType.None;

                                    // DUR_NONE means no fixed length, so the slot runs
                                    // indefinitely. Any other value is copied as is.
                                    if (slide.Duration == DefaultActivitySetting.DUR_NONE)
                                        time_ele.Duration = Smil_DurationType.Indefinite;
                                    else
                                        time_ele.Duration = slide.Duration;
                                }
                                else
                                {
                                    ///
                                    /// write Playback Models
                                    ///                                    
                                    Smil_TimeContainer_Base ele_default_root = null;
                                    // For legacy slides both out values point to the same par
                                    // element, which receives the playloops and any screen-on
                                    // command.
                                    Smil_TimeContainer_Base ele_default_content = null;
                                    Smil_TimeContainer_Base media_block =
                                        _create_smil_element_by_slide(slide, out ele_default_root, out ele_default_content);
                                    // The presentation is prepared before generation and passed by
                                    // ref.
                                    _prepare_presentation(ref pst);
                                    int play_time = 0;
                                    // The slide block is attached to the slot only when generation
                                    // succeeds. A presentation with zero width or height is
                                    // therefore left out.
                                    if (_generate_presentation_smil(pst, ele_default_content, soundLevel, out play_time))
                                        time_ele.Add(media_block);

                                    // Once an earlier slide has turned the screen off over RS232,
                                    // a seq holding the on-command is placed in the par next to
                                    // the content. Both start at 0, so the screen is powered on as
                                    // playback begins.
                                    if (needScreenControl && !pst.IsScreenOff)
                                    {
                                        Smil_TimeContainer_Base ele_temp = new Smil_TimeContainer_Seq();
                                        ele_temp.Add(Smil_API_ScreenPowerControl.CreateRS232ScreenCommand(cmd.ID_On));
                                        ele_default_root.Add(ele_temp);
                                    }
                                }
                            }
                        }
                    }
                }

                // Runs once, after every slot and slide has been added, so it sees the complete
                // document.
                _adjust_smil_by_content();

                // The script is written directly under the export path that the base class
                // supplies.
                string writePath = Path.Combine(ExportPath, PlaylistTranslatorConstant.SCRIPT_FILENAME);

                {                    
                    // The script file is registered in the result before the XML is written.
                    translateResult.AddScriptFile(writePath, PlaylistTranslatorConstant.SCRIPT_FILENAME);

                    ZennoLix.Utility.Xml.SerializeToXml(SMIL.Root, writePath);

                    return true;
                }
            }
            catch
            {
                // Any exception, including one from serialization, reports failure without
                // rethrowing.
                return false;
            }
        }

        /// <summary>
        /// 建立新的media smil
        /// </summary>
        /// <param name="slide"></param>
        private Smil_TimeContainer_Base _create_smil_element_by_slide(SlideSetting slide,
            out Smil_TimeContainer_Base ele_default_root, out Smil_TimeContainer_Base ele_default_content)
        {
            ///
            /// make smil time block
            ///
            Smil_TimeContainer_Seq media_block = new Smil_TimeContainer_Seq();
            ///
            /// set slide duration
            /// 
            if (slide.Duration == DefaultActivitySetting.DUR_NONE)
                media_block.Duration = Smil_DurationType.Indefinite;
            else
                media_block.Duration = slide.Duration;

            /// for stop, next
            Smil_TimeContainer_Base stop_next = new Smil_TimeContainer_Excl()
            {
                RepeatCount = Smil_RepeatCountType.Indefinite
            };
            // With begin 0 and indefinite repeat, the excl restarts its single child for as long
            // as the outer seq's duration allows.
            stop_next.Begin.Add(0);
            media_block.Add(stop_next);

            /// for touched
            Smil_TimeContainer_Base priorityClass_default =
            new Smil_TimeContainer_PriorityClass(
                Smil_PriorityHigherType.Stop,
                Smil_PriorityLowerType.Never,
                Smil_PriorityPeerType.Stop);
            // The priority class stops the running peer or lower-priority element when another in
            // its class starts. Lower-priority elements never interrupt it.
            stop_next.Add(priorityClass_default);

            // The par starts at 0 inside the priority class, so content added to it plays at once
            // when the slide begins.
            ele_default_root = new Smil_TimeContainer_Par();
            ele_default_root.Begin.Add(0);
            priorityClass_default.Add(ele_default_root);

            /* playback content */
            ele_default_content = ele_default_root;

            // Callers attach only the returned seq to the time slot. The par is reached through
            // the out parameters.
            return media_block;
        }

        /// <summary>
        /// SMIL產生器,將Model中的Presentation轉換成等效的SMIL語法
        /// </summary>
        /// <param name="presentation">Presentation物件</param>
        private bool _generate_presentation_smil(Presentation presentation, Smil_TimeContainer_Base default_slide_root, int soundLevel, out int play_time)
        {
            // Assigned first so that every return path, including the failure paths, leaves
            // play_time at 0 or at the computed value.
            play_time = 0;

            try
            {
                // Width is the divisor of the region scale factor later on, so zero or negative
                // sizes are rejected before any region is made.
                if (presentation.PixelWidth <= 0 || presentation.PixelHeight <= 0)
                    return false;

                Smil_TimeContainer_Base par_presentation = null;

                // Playloops are appended straight into the slide's par, with no extra container.
                par_presentation = default_slide_root;

                ///
                /// <!-- playback models -->
                /// 

                // 產生正確的播放順序
                int minzindex;
                int maxzindex;
                // Adds the regions, media and loops, and computes the longest playloop time.
                _append_presentation_playloop(out minzindex, out maxzindex, out play_time, ref par_presentation, ref presentation, soundLevel);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void _append_presentation_playloop(out int minzindex, out int maxzindex, out int play_time,
            ref Smil_TimeContainer_Base par_presentation, ref Presentation presentation, int soundLevel)
        {
            // These sentinels stay at MaxValue and MinValue when no region is created.
            minzindex = int.MaxValue;
            maxzindex = int.MinValue;
            play_time = 0;

            ElementBaseInfo eleInfo;

            foreach (string id in presentation.ElementIDs)
            {
                // IDs with no base info are skipped.
                if (!presentation.GetElementBaseInfo(id, out eleInfo))
                    continue;

                Rectangle destRect = eleInfo.Rect;
                // Only two kinds of element are processed: playloops with a non-empty rectangle,
                // and background music while BGM is enabled. All other elements are skipped.
                if (ELEMENT_TYPE.Playloop == eleInfo.ElementType)
                {
                    if (Rectangle.Empty == destRect)
                        continue;
                }
                else
                {
                    if (ELEMENT_TYPE.BackgroundMusic != eleInfo.ElementType || !presentation.IsBGMEnable)
                        continue;
                }

                // The reference id joins the presentation UUID and the element id, for example
                // "U.7", so ids stay distinct across presentations.
                string curSmilRefID = string.Format("{0}.{1}", presentation.UUID, id);

                // Background music gets no layout region and does not take part in the z-index
                // range.
                if (eleInfo.ElementType != ELEMENT_TYPE.BackgroundMusic)
                {
                    // Floating-point scale factor, rounded per coordinate. With a 1920-wide root
                    // layout and a 960-pixel presentation, r is 2 and a 100x50 rect at (10,20)
                    // becomes 200x100 at (20,40). With 1280 and 960, r is 4/3.
                    double r = (double)SMIL.Root.Header.Layout.RootLayout.Width / presentation.PixelWidth;
                    Smil_Region region = new Smil_Region((int)Math.Round(destRect.Width * r), (int)Math.Round(destRect.Height * r),
                        (int)Math.Round(destRect.Left * r), (int)Math.Round(destRect.Top * r))
                    {
                        Id = curSmilRefID,
                        BackgroundColor = System.Drawing.Color.Black,
                        MediaAlign = Smil_MediaAlignType.Center,
                        Fit = Smil_FitType.Meet,

                        ZIndex = eleInfo.ZIndex,
                        SoundLevel = soundLevel,
                    };
                    // Regions go into the single shared layout, so every presentation in the
                    // playlist adds its regions to the same header.
                    SMIL.Root.Header.Layout.Add(region);

                    maxzindex = Math.Max(eleInfo.ZIndex, maxzindex);
                    minzindex = Math.Min(eleInfo.ZIndex, minzindex);
                }

                // Each element's items play in order within one seq that loops indefinitely.
                Smil_TimeContainer_Seq loopSeq = new Smil_TimeContainer_Seq()
                {
                    RepeatCount = Smil_RepeatCountType.Indefinite
                };

                // An element with no playloop adds nothing to the par, but its region has already
                // been added to the layout.
                ReadonlyPlayloop loop = presentation.GetPlayloop(id);
                if (loop != null)
                {
                    int eachPlayloopTime = 0;
                    bool hasPlaylists = false;

                    foreach (Playitem item in loop.Items)
                    {
                        // The item receives the unscaled rectangle, the shared reference id, the
                        // file-naming callback and the loop's item count.
                        PlayitemTranslateResult ptResult = PlayitemTranslatorManager.Translate(
                            item, destRect, curSmilRefID, GetFileWellName, loop.Items.Count, TemplateSpecialType.LegacySD);

                        if (ptResult == null)
                            continue;

                        SAGoogleServiceManager googleManager = SAGoogleServiceManager.GetInstance();

                        foreach (PlayitemTranslateContent media in ptResult.MediaItems)
                        {
                            // Media is added to the loop before the file check, so items without a
                            // source file still take part in playback.
                            loopSeq.Add(media.MediaSmil);

                            if (string.IsNullOrEmpty(media.SourcePath)
                                || string.IsNullOrEmpty(media.TranslateName))
                                continue;

                            // Items with a file take the current usage id as their source. A state
                            // entry then maps MediaID to a web path in SERVER mode, or else to
                            // "<media dir>/<TranslateName>". A prefetch entry caches that same
                            // usage id.
                            media.MediaSmil.Source = SMIL.MediaUsageID;

                            // Registers the source file to be exported under its translated name.
                            TransResult.AddMediaFile(media.SourcePath, media.TranslateName);


                            ///
                            /// media smil state item
                            /// 
                            SMIL.Root.Header.State.Data.Add(
                                SMIL.MediaID,
                                CurrentExportMode == ExportMode.SERVER ?
                                googleManager.GetMediaWebPath(PlaylistAlias, media.TranslateName) :
                                string.Format("{0}/{1}", PlaylistTranslatorConstant.MEDIA_DIR_NAME, media.TranslateName));


                            ///
                            /// media smil prefetch item
                            ///
                            SMIL.Prefetch.Add(
                                new Smil_Prefetch()
                                {
                                    Source = SMIL.MediaUsageID,
                                    Condition = SmilHelper.CreateSmilCacheCondition(
                                                    false, SmilCacheConditionType.All, new string[] { SMIL.MediaUsageID })
                                });

                            // Counts only media that went through file registration, as the last
                            // step for each one.
                            SMIL.MediaCount++;
                        }

                        // Loop time is the sum of the item durations. For example, items of 10 and
                        // 20 give 30.
                        eachPlayloopTime += ptResult.Duration;
                        // Becomes true if any item's result needs a black background.
                        hasPlaylists |= ptResult.NeedBlackBg;
                    }

                    // Only playloops count toward play_time, which keeps the longest loop. Loops
                    // of 30 and 45 give 45. Background music never counts.
                    if (eleInfo.ElementType == ELEMENT_TYPE.Playloop)
                        play_time = Math.Max(play_time, eachPlayloopTime);

                    // The loop seq is added even when every item translated to null, leaving it
                    // empty.
                    par_presentation.Add(loopSeq);
                }
            }
        }
    }
}
