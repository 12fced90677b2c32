/*
 * Translates a playlist model into a SMIL document. Translate writes the header and appends the
 * audience and LED sections, then walks the ordered timeslots. For each slide it turns the default
 * presentation into a looping default branch, and each interactivity into a priority-class branch
 * triggered by audience or GPIO events. _create_smil_element_by_slide builds the slide's priority
 * containers and hands them back through out parameters, which Translate and
 * _create_smil_element_by_interactivity then fill. _generate_presentation_smil and
 * _append_presentation_playloop lay out regions and register each media file with the shared
 * TransResult, SMIL state data and prefetch lists, before the root is serialized to the export
 * directory.
 */
namespace ZennoLix.Sign.Translator
{
    using System;
    using System.Linq;
    using ZennoLix.Sign.Model.Playloops;
    using System.Drawing;
    using ZennoLix.Sign.Model;
    using ZennoLix.Sign.Translator.Smil.Attribute;
    using ZennoLix.Sign.Translator.Smil;
    using ZennoLix.Sign.Synchronizer;
    using ExportMode = ZennoLix.Sign.Synchronizer.ExportMode;
    using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
    using ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement;
    using ZennoLix.Sign.Translator.Smil.Element;
    using ZennoLix.Sign.Translator.Smil.API;
    using ZennoLix.Weblib;
    using ZennoLix.Sign.RS232;
    using System.Windows.Media;
    using ZennoLix.Sign.Manager;
    using System.IO;
    using ZennoLix.Utility;

    /// <summary>
    /// 翻譯 ZennoLix playlist
    /// </summary>
    public class PlaylistTranslator : PlaylistBaseTranslator
    {
        public PlaylistTranslator(ZennoLix.Sign.Model.Playlist plst, ExportMode exportMode)
            : base(plst, exportMode)
        {

        }

        /// <summary>
        /// 主程式進入點：
        /// 負責準備smil翻譯器，翻譯每個timeslot轉換成smil，
        /// 最後整合到smil root中，output至匯出目錄。
        /// </summary>
        /// <param name="translateResult">翻譯結果</param>
        /// <param name="playlistZennolixName">playlist的iadea名稱</param>
        /// <returns>成功回傳true，失敗回傳false</returns>
        public override bool Translate(ref TranslateResult translateResult, string playlistZennolixName = null)
        {
            // Any exception thrown during translation, including a missing black-box image from
            // the playloop step, becomes a false result, so the script file is not written when an
            // earlier step throws.
            try
            {
                // These assignments come first because the playloop step registers media files
                // with TransResult and, in server export mode, builds web paths from
                // PlaylistAlias.
                PlaylistAlias = playlistZennolixName;
                TransResult = translateResult;
                // Directory names are recorded on the result before any content or script file is
                // added to it.
                translateResult.RootDir = PlaylistTranslatorConstant.EXPORT_PLAYLIST_ROOT_DIR_NAME;
                translateResult.ContentDir = PlaylistTranslatorConstant.MEDIA_DIR_NAME;



                //Write header.
                if (!_write_smil_header())
                {
                    // A failed header write stops the translation before anything else is appended
                    // to the SMIL root.
                    return false;
                }

                // These run once per playlist, before the timeslot loop; the content adjustment,
                // GPIO and light-off steps run only after every timeslot has been translated.
                _append_audience_element();
                _append_led_playlist();

                //-------------------------------
                // 逐一讀取playlist中的timeslot，依content轉換為smil格式
                //  1. default content
                //  2. gpio content
                //  3. audience content

                int soundLevelby100 = Source.Volume;

                // Once any timeslot issues an RS232 screen-off command this flag stays true, so
                // every presentation translated later in the loop, in any timeslot, gets a
                // screen-on command added beside its default content.
                bool screenPowerOff = false;
                RS232Protocol p = null;
                RS232Command cmd = null;
                if (Source.IsRS232Enable)
                {
                    // The protocol is looked up by its selected name; if it is found but has no
                    // ScreenPower command, the whole translation fails, because the screen-off and
                    // screen-on steps below read cmd.ID_Off and cmd.ID_On.
                    p = RS232Manager.GetInstance().GetProtocol(Source.SelectedRS232ProtcolName);
                    if (p != null && !p.Commands.TryGetValue(RS232_CommandCategory.ScreenPower, out cmd)) return false;
                }

                // These receive the per-slide containers built by _create_smil_element_by_slide
                // and are overwritten for every slide that carries a non-screen-off presentation.
                Smil_TimeContainer_Base ele_default_root, ele_default_content,
                    ele_priority_gpi, ele_priority_gpi_interruptable , ele_priority_audience;


                int play_time;

                // Timeslots are visited in the order returned by _get_order_timeslot, and each
                // gets its own element, ele_ts, that slide content is added to.
                foreach (var timeslot in _get_order_timeslot())
                {

                    
                    #region 轉換timeslot成smil

                    var ele_ts = _create_smil_element_by_timeslot(timeslot);

                    var slides = _get_slidesetting(timeslot.Content);

                    // A timeslot with no slide settings produces output only when it is the
                    // default slot with the default name; it then holds only a screen-off command,
                    // otherwise it is skipped.
                    if (0 == slides.Count)
                    {
                        //----------------
                        //default timeslot要做screen off
                        if (timeslot.IsDefault && timeslot.Name == TimeSlotSetting.STR_DEFAULT)
                        {
                            if (Source.IsRS232Enable)
                            {
                                ele_ts.Add(Smil_API_ScreenPowerControl.CreateRS232ScreenCommand(cmd.ID_Off));
                                screenPowerOff = true;
                            }
                            else
                            {
                                ele_ts.Add(Smil_API_ScreenPowerControl.CreateDefaultScreenOff());
                            }

                            // No repeat with an indefinite duration means the screen-off command
                            // is issued once and the slot stays active with no set end.
                            ele_ts.RepeatCount = Smil_RepeatCountType.None;
                            ele_ts.Duration = Smil_DurationType.Indefinite;
                        }
                        else
	                    {
                            // Empty non-default slots get no screen control and no content.
                            continue;
	                    }
                        //-----------------
                    }
                    else
                    {

                        //-----------------
                        // 依content制作smil

                        //------------------
                        // 此播放類型由預設iadea squeue以及中斷iadea interrupt兩塊所組成
                        foreach (var ss in slides)
                        {
                            // 不允許自訂輪播，也不允許enable task開關

                            var act = ss.DefaultActivity;
                            // Slides without a default activity, or whose activity content is not
                            // a Presentation, add nothing to the timeslot.
                            if (null == act) continue;
                            var pst = act.Content as Presentation;
                            if (null != pst)
                            {
                                // A screen-off presentation replaces all content for this slide:
                                // only the power command is added, its interactivities are not
                                // translated, and the timeslot takes the slide's duration.
                                if (pst.IsScreenOff) //turn off sceen
                                {
                                    if (Source.IsRS232Enable)
                                    {
                                        ele_ts.Add(Smil_API_ScreenPowerControl.CreateRS232ScreenCommand(cmd.ID_Off));
                                        screenPowerOff = true;
                                    }
                                    else
                                    {
                                        ele_ts.Add(Smil_API_ScreenPowerControl.CreateDefaultScreenOff());

                                    }

                                    ele_ts.RepeatCount = Smil_RepeatCountType.None;
                                    // DUR_NONE marks a slide with no set length, so the timeslot
                                    // becomes indefinite instead of taking that value.
                                    if (ss.Duration == DefaultActivitySetting.DUR_NONE)
                                    {
                                        ele_ts.Duration = Smil_DurationType.Indefinite;
                                    }
                                    else
                                    {
                                        ele_ts.Duration = ss.Duration;
                                    }
                                }
                                else
                                {
                                    Smil_TimeContainer_Base ele_presentation = null;
                                    // The slide's containers are built first so that default
                                    // content and interactivity branches can be added into them
                                    // through the out parameters.
                                    ele_presentation = _create_smil_element_by_slide(ss,
                                        out ele_default_root, out ele_default_content,
                                       out ele_priority_audience, out ele_priority_gpi_interruptable, out ele_priority_gpi);


                                    // The presentation is passed by ref, so after preparation pst
                                    // may refer to a different object than before.
                                    _prepare_presentation(ref pst);

                                    play_time = 0;
                                    // The slide container joins the timeslot only when the default
                                    // presentation translates successfully; its interactivity
                                    // branches are still built into that container afterwards.
                                    if (_generate_presentation_smil(pst, ele_default_content, soundLevelby100, out play_time))
                                    {
                                        ele_ts.Add(ele_presentation);
                                    }

                                    // 如果做了screen off, presentation中有相關command需要開screen。
                                    if (screenPowerOff && !pst.IsScreenOff)
                                    {
                                        // The screen-on seq runs in parallel with the default
                                        // content inside ele_default_root, which begins at 0, so
                                        // the command is sent when this presentation starts.
                                        var ele_seq = new Smil_TimeContainer_Seq();
                                        ele_seq.Add(Smil_API_ScreenPowerControl.CreateRS232ScreenCommand(cmd.ID_On)); //screen on
                                        ele_default_root.Add(ele_seq);
                                    }


                                    //------------------
                                    // 此播放類型provide互動功能
                                    var listActs = this._get_activity(ss.Content);
                                    // hasAudience is true when any activity of the slide is an
                                    // audience interactivity; it decides whether GPIO button
                                    // lights are also put into the default branch.
                                    bool hasAudience = false;

                                    foreach (var activity in listActs)
                                    {
                                        var interactivity = activity as InteractivitySetting;
                                        if (null != interactivity)
                                        {
                                            if (interactivity.Mode == InteractivityMode.AUDIENCE)
                                            {
                                                hasAudience = true;
                                                break;
                                            }
                                        }
                                    }

                                    // One par is shared by every interactivity of this slide:
                                    // audience interactivities all use it as their container, and
                                    // GPIO button lights are added to it as well.
                                    Smil_TimeContainer_Base ele_priority_element = new Smil_TimeContainer_Par();

                                    foreach (var item in listActs)
                                    {

                                        var interactivity = item as InteractivitySetting;
                                        if (null != interactivity)
                                        {
                                            // pst is reused here for the interactivity's own
                                            // presentation; the slide's default presentation has
                                            // already been translated.
                                            pst = interactivity.Content as Presentation;
                                            if (null != pst)
                                            {
                                                Smil_TimeContainer_Base ele_act_content;
                                                // The returned element is null for modes other than
                                                // audience and GPIO button, and such interactivities
                                                // are skipped.
                                                var element = _create_smil_element_by_interactivity(out ele_act_content,
                                                    ref ele_priority_element, ref ele_default_root, ref ele_priority_audience,
                                                    ref ele_priority_gpi_interruptable, ref ele_priority_gpi, interactivity, hasAudience);

                                                if (null != element)
                                                {

                                                    
                                                    _prepare_presentation(ref pst);

                                                    play_time = 0;
                                                    // The content seq takes the measured play time, the
                                                    // longest playloop total; with a repeat count of 1
                                                    // for Once behaviour, the interaction ends after one
                                                    // pass through that time.
                                                    if (_generate_presentation_smil(pst, ele_act_content, soundLevelby100, out play_time))
                                                    {
                                                        element.Add(ele_act_content);
                                                        ele_act_content.Duration = play_time;
                                                    }

                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }

                    }

                    #endregion
                }



                // _activeGPIO, filled while GPIO interactivities were translated, is complete by
                // the time these post-steps run.
                _adjust_smil_by_content();
                _append_gpio_element();
            
                _append_lightoff_element();

                //-------------------------------
                // xml寫出檔案
                string sp = Path.Combine(ExportPath, PlaylistTranslatorConstant.SCRIPT_FILENAME);
                // The script file is registered with the result under its fixed name before the
                // XML is written to that path.
                translateResult.AddScriptFile(sp, PlaylistTranslatorConstant.SCRIPT_FILENAME);

                Xml.SerializeToXml(SMIL.Root, sp);

                return true;
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; callers only see false.
                return false;
            }
        }

        /// <summary>
        /// Wires one interactivity into the slide's priority containers and returns the container
        /// it plays in, or null for unsupported modes. Audience mode reuses the shared trigger par,
        /// begins it at the end of the ID_AUDIENCE event and puts it in the audience class. GPIO
        /// button mode creates a new par that begins at the end of the element registered for the
        /// button's key and puts it in an interruptable or non-interruptable GPIO class. In both
        /// cases a new content seq is returned through element_act_content, and the container ends
        /// when that seq ends.
        /// </summary>
        private Smil_TimeContainer_Base _create_smil_element_by_interactivity(out Smil_TimeContainer_Base element_act_content,
            ref Smil_TimeContainer_Base element_audience_trigger, //1. poll button on
            ref Smil_TimeContainer_Base element_default_root,
            ref Smil_TimeContainer_Base element_audience,
            ref Smil_TimeContainer_Base element_gpi_interruptable,
            ref Smil_TimeContainer_Base element_gpi, //1. find the playing timeslot 2. stop playing
            InteractivitySetting act, bool hasAudience)
        {
            Smil_TimeContainer_Base element = null;
            switch (act.Mode)
            {
                case InteractivityMode.AUDIENCE:
                    element = element_audience_trigger;

                    // Each audience interactivity adds another begin event to the same shared par.
                    element.Begin.Add(new Smil_TimingItem_Event(PlaylistTranslatorConstant.ID_AUDIENCE, Smil_TimingItem_Event.Smil_TimingItem_EventType.End));

                    element_audience.Add(element);


                    break;
                case InteractivityMode.GPIO_BUTTON:
                    //有interruptable開頭的表示可以中斷。
                    //沒有interruptable開頭的元件則表示不可中斷。

                    element = new Smil_TimeContainer_Par();
                    Smil_TimingItem_Event gpi_event_id = null;
                    // InteractivityIndex is one-based while the GPIO keys are zero-based: index 1
                    // gives GPIO_ID_HEAD followed by 0.
                    var gpio_id_key = PlaylistTranslatorConstant.GPIO_ID_HEAD + (act.InteractivityIndex - 1).ToString();
                    // If no element is registered for that key, the par gets no begin event but is
                    // still placed in a GPIO class; the key is recorded in _activeGPIO only when
                    // found, and never twice.
                    if (_dicGPIOElement.ContainsKey(gpio_id_key))
                    {
                        gpi_event_id = new Smil_TimingItem_Event(_dicGPIOElement[gpio_id_key]
                            , Smil_TimingItem_Event.Smil_TimingItem_EventType.End);
                        if (!_activeGPIO.Contains(gpio_id_key))
                        {
                            _activeGPIO.Add(gpio_id_key);
                        }
                    }

                    if (null != gpi_event_id)
                    {
                        element.Begin.Add(gpi_event_id);
                    }


                    // Interruptable buttons go into the class whose peers stop each other; the
                    // other class has peers Never, so another button in that class cannot begin
                    // while one is playing.
                    if (act.Interruptable)
                    {
                        element_gpi_interruptable.Add(element);

                    }
                    else
                    {
                        element_gpi.Add(element);

                    }
                  

                    // Any effect other than AlwaysOff builds a light sequence for the button;
                    // AlwaysOn is passed as true, otherwise the blink interval applies.
                    if (act.ButtonEffect != ButtonEffect.AlwaysOff)
                    {
                        //blink light 
                        var ele = this._light_blink_seq(act.InteractivityIndex,
                            act.ButtonEffect == ButtonEffect.AlwaysOn,
                            act.ButtonEffectBlinkInterval);

                        if (null != ele)
                        {
                            // The light goes into the default branch only when the slide has no
                            // audience interactivity, but it always goes into the shared trigger
                            // par.
                            if (!hasAudience) //default
                            {
                                element_default_root.Add(ele);

                            }

                            element_audience_trigger.Add(ele);
  

                        }

                    }


                    break;
                default:
                    break;
            }

            

             // A fresh id is given so that the end event below can reference this seq.
             element_act_content = new Smil_TimeContainer_Seq()
             {
                 Id = SmilEventId.New().ToString()
             };



             // Once plays the content a single time; any other behaviour repeats indefinitely, so
             // repetition alone never reaches the end event.
             if (act.Behavior == PlaybackBehavior.Once)
             {
                 element_act_content.RepeatCount = 1;
             }
             else
             {
                 element_act_content.RepeatCount = Smil_RepeatCountType.Indefinite;
             }


             // element_act_content is set before this return so the out parameter is always
             // assigned, even for unsupported modes.
             if (null == element)
             {
                 return null;
             }

             // The interaction ends when its content seq ends. With Once that is after one
             // pass.
             element.End.Add(new Smil_TimingItem_Event(element_act_content, Smil_TimingItem_Event.Smil_TimingItem_EventType.End));

             // WhenNotActive lets the same trigger start the interaction again after it has ended,
             // but not while it is still playing.
             element.Restart = Smil_RestartType.WhenNotActive;

             return element;
        }

        /// <summary>
        /// Builds one slide's container: a seq whose duration is the slide's, or indefinite for
        /// DUR_NONE, holding an excl that begins at 0 and repeats indefinitely. The excl gets four
        /// priority classes in descending priority: non-interruptable GPIO, interruptable GPIO,
        /// audience and default. The default class holds a par beginning at 0 that contains an
        /// indefinitely repeating seq for default content. Every class except the default one is
        /// returned to the caller for filling.
        /// </summary>
        private Smil_TimeContainer_Base _create_smil_element_by_slide(SlideSetting slide,
            out Smil_TimeContainer_Base ele_default_root, out Smil_TimeContainer_Base ele_default_content,
            out Smil_TimeContainer_Base ele_priority_audience, out Smil_TimeContainer_Base ele_priority_gpi_interruptable, out Smil_TimeContainer_Base ele_priority_gpi)
        {

            var ele_slide = new Smil_TimeContainer_Seq();

            if (slide.Duration == DefaultActivitySetting.DUR_NONE)
            {
                ele_slide.Duration = Smil_DurationType.Indefinite;
            }
            else
            {
                ele_slide.Duration = slide.Duration;
            }



            Smil_TimeContainer_Base ele_priority_class = new Smil_TimeContainer_Excl()
            {
                RepeatCount = Smil_RepeatCountType.Indefinite
            };

            ele_priority_class.Begin.Add(0);
            ele_slide.Add(ele_priority_class);

            // Higher Stop and Lower Never: a trigger from a higher class stops a child playing
            // here, and a lower class cannot begin while one here is playing.
            ele_priority_gpi = new Smil_TimeContainer_PriorityClass(Smil_PriorityHigherType.Stop,
                Smil_PriorityLowerType.Never, Smil_PriorityPeerType.Never);

            ele_priority_gpi_interruptable = new Smil_TimeContainer_PriorityClass(Smil_PriorityHigherType.Stop,
                Smil_PriorityLowerType.Never, Smil_PriorityPeerType.Stop);

            ele_priority_audience = new Smil_TimeContainer_PriorityClass(Smil_PriorityHigherType.Stop,
                Smil_PriorityLowerType.Never, Smil_PriorityPeerType.Stop);





            // The default class uses the same rules as the audience class, so any GPIO or audience
            // trigger stops the default content.
            Smil_TimeContainer_Base ele_priority_default = new Smil_TimeContainer_PriorityClass(Smil_PriorityHigherType.Stop,
                Smil_PriorityLowerType.Never, Smil_PriorityPeerType.Stop);


            // Insertion order sets priority in an excl: the first class added is the highest.
            ele_priority_class.Add(ele_priority_gpi);
            ele_priority_class.Add(ele_priority_gpi_interruptable);
            ele_priority_class.Add(ele_priority_audience);
            ele_priority_class.Add(ele_priority_default);




            ele_default_root = new Smil_TimeContainer_Par();
            ele_default_root.Begin.Add(0);//when to play default slide, 0 sec to play default slide
            ele_priority_default.Add(ele_default_root);

            // Translate adds the presentation's content into this seq, and adds any screen-on seq
            // to ele_default_root beside it.
            ele_default_content = new Smil_TimeContainer_Seq()
            {
                RepeatCount = Smil_RepeatCountType.Indefinite
            };
            ele_default_root.Add(ele_default_content);

            return ele_slide;
        }

        /// <summary>
        /// 依所給的presentation翻譯smil
        /// 將結果加至default_slide_root的末端
        /// </summary>
        /// <param name="presentation">目標presentation</param>
        /// <param name="default_slide_root">時間容器，剛被翻譯的smil會被加至該容器末端</param>
        /// <param name="soundLevel">音量</param>
        /// <param name="play_time">播放時間</param>
        /// <returns>翻譯成功回傳true，失敗則為false</returns>
        private bool _generate_presentation_smil(Presentation presentation, Smil_TimeContainer_Base default_slide_root, int soundLevel, out int play_time)
        {


            // play_time is zeroed first so it has a value on every early return.
            play_time = 0;
            try
            {
                
                // A presentation without a positive pixel size is rejected before anything is
                // added, because the playloop step divides the root layout width by PixelWidth.
                if (presentation.PixelWidth <= 0 || presentation.PixelHeight <= 0)
                {
                    return false;
                }

                // All layers of the presentation play in parallel inside this par, which is
                // attached to the container before the layers are filled.
                Smil_TimeContainer_Base default_slide_par = new Smil_TimeContainer_Par()
                {
                    RepeatCount = Smil_RepeatCountType.Indefinite
                };
                default_slide_root.Add(default_slide_par);

                Smil_Region fullscreenBg = null;


                // 背景 
                if (!this._append_presentation_fullscreen_background(ref default_slide_par, ref presentation, out fullscreenBg))
                {
                    return false;
                }

                // static content
                Smil_Region fullscreenStaticContent = null;

                // Static content is added only without touch support; with touch,
                // fullscreenStaticContent stays null and the z-index step below leaves the
                // background's z-index as it is.
                if (!presentation.SupportTouch)
                {

                    if (!this._append_presentation_fullscreen_static_content(ref default_slide_par, ref presentation, out fullscreenStaticContent))
                    {
                        return false;
                    }
                }


                // This region is handed to the playloop step, which gives it an id and the sound
                // level when an enabled background music element is found.
                Smil_Region bgm_region = _append_presentation_background_music_region();



                int minzindex, maxzindex;
                this._append_presentation_playloop(out minzindex, out maxzindex,
                    out play_time, ref default_slide_par, ref bgm_region, ref presentation, soundLevel);




                // Z-indexes are placed around the playloop regions: with playloop z-indexes 3 to
                // 7, music gets 1, the background 2 and static content 8. When no playloop region
                // was laid out, min stays int.MaxValue and the fixed values 0, 0 and 2 are used.
                bgm_region.ZIndex = minzindex == int.MaxValue ? 0 : minzindex - 2;

                if (null != fullscreenBg && null != fullscreenStaticContent)
                {
                    fullscreenBg.ZIndex = minzindex == int.MaxValue ? 0 : minzindex - 1; //0
                    if (!presentation.SupportTouch)
                    {
                        fullscreenStaticContent.ZIndex = maxzindex == int.MinValue ? 2 : maxzindex + 1; //2
                    }

                }

                

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        ///<summary>依簡報中的playloop逐一翻譯，並依播放順序附加至smil 輪播區<para>注意輪播元件的播放順序及簡報中的播放順序是相反的</para></summary>
        private void _append_presentation_playloop(out int minzindex, out int maxzindex, out int play_time,
            ref Smil_TimeContainer_Base par_presentation, ref Smil_Region smil_region_background_music, ref Presentation presentation, int soundLevel)
        {
            // Starting at int.MaxValue and int.MinValue lets the caller detect that no playloop
            // region was laid out.
            minzindex = int.MaxValue;
            maxzindex = int.MinValue;
            play_time = 0;

            ElementBaseInfo base_info;
            //generate playloop elements

            System.Drawing.Rectangle rect;
            string smil_region_Id;
            Smil_Region smil_region;
            double factor;
            Smil_TimeContainer_Base seq;
            ReadonlyPlayloop playloops;
            // Only visible playloops with a non-empty rectangle and, when enabled, the background
            // music element are translated; every other element type is skipped.
            foreach (var key in presentation.ElementIDs)
            {
                if (presentation.GetElementBaseInfo(key, out base_info))
                {
                    rect = base_info.Rect;

                    if (ELEMENT_TYPE.Playloop == base_info.ElementType)
                    {
                        if (Rectangle.Empty == rect)
                        {
                            continue;
                        }

                        if (ElementBaseInfo.Visibility.Hide == base_info.Display)
                        {
                            continue;
                        }
                    }
                    else if (ELEMENT_TYPE.BackgroundMusic == base_info.ElementType)
                    {
                        if (!presentation.IsBGMEnable)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }

                    //-----------------
                    // layout smil region

                    smil_region_Id = string.Format("{0}.{1}", presentation.UUID, key);
                    // The music element reuses the region passed in instead of creating one, and
                    // it does not widen the z-index range.
                    if (base_info.ElementType == ELEMENT_TYPE.BackgroundMusic)
                    {
                        smil_region = smil_region_background_music;
                        smil_region.Id = smil_region_Id;
                    }
                    else
                    {
                        // Floating-point scale factor, rounded per coordinate. With a
                        // root layout width of 1920 and a PixelWidth of 960 the factor is 2, and a
                        // 100x50 rect at (10,20) becomes a 200x100 region at (20,40). Fractional
                        // ratios are kept.
                        factor = (double)SMIL.Root.Header.Layout.RootLayout.Width / presentation.PixelWidth;
                        // Each playloop region gets a black background, centred media and meet
                        // fit, keeps the element's own z-index, and is added to the layout.
                        smil_region = new Smil_Region((int)Math.Round(rect.Width * factor), (int)Math.Round(rect.Height * factor),
                            (int)Math.Round(rect.Left * factor), (int)Math.Round(rect.Top * factor))
                        {
                            Id = smil_region_Id,
                            BackgroundColor = System.Drawing.Color.Black,
                            MediaAlign = Smil_MediaAlignType.Center,
                            Fit = Smil_FitType.Meet,
                            ZIndex = base_info.ZIndex
                        };
                        SMIL.Root.Header.Layout.Add(smil_region);
                        maxzindex = Math.Max(base_info.ZIndex, maxzindex);
                        minzindex = Math.Min(base_info.ZIndex, minzindex);
                    }

                    
                    // Every translated element's region, the music region included, gets the
                    // playlist volume.
                    smil_region.SoundLevel = soundLevel;

                    // 索引表示layer，較大的在後，較小的會被block。

                    seq = new Smil_TimeContainer_Seq()
                    {
                        RepeatCount = Smil_RepeatCountType.Indefinite
                    };

                    // A missing playloop leaves this seq unattached, so the element adds no
                    // content.
                    playloops = presentation.GetPlayloop(key);

                    if (null != playloops)
                    {
                        var playitem_play_time = 0;

                        var needBlackBg = false;

                        foreach (var playitem in playloops.Items)
                        {

                            // Each play item is translated against the element's unscaled
                            // rectangle with the loop's item count; a null result adds nothing and
                            // no duration.
                            var result = PlayitemTranslatorManager.Translate(playitem, rect, smil_region_Id, this.GetFileWellName,
                                playloops.Items.Count, TemplateSpecialType.None);
                            if (null != result)
                            {
                                
                                SAGoogleServiceManager googleService = SAGoogleServiceManager.GetInstance();
          
  
                                foreach (var content in result.MediaItems)
                                {

                                    // In LED by-content mode, each media item, except those of the
                                    // element keyed ticker in any case, is wrapped in a par with a
                                    // lightbar command in the play item's LED colour, blinking
                                    // when the presentation enables it.
                                    if (Source.IsLEDEnable && Source.LEDMode == LEDMode.ByContent && !key.Equals("ticker", StringComparison.OrdinalIgnoreCase) )
                                    {

                                        var par = new Smil_TimeContainer_Par() { Duration = content.MediaSmil.Duration };

                                        // An indefinite media duration would give the par no end,
                                        // so the par is ended by the media's own end event
                                        // instead.
                                        if (content.MediaSmil.Duration == Smil_DurationType.Indefinite)
                                        {
                                            par.End.Add(new Smil_TimingItem_Event(content.MediaSmil.ID, Smil_TimingItem_Event.Smil_TimingItem_EventType.End));
                                        }

                                        par.Add(content.MediaSmil);

                                        if (presentation.LEDBlinkEnable)
                                        {
                                            par.Add(Smil_API_LightControl.CreateBlinkLightbar(playitem.LEDColorText, presentation.LEDBlinkInterval));
                                        }
                                        else
                                        {
                                            par.Add(Smil_API_LightControl.CreateStaticLightbar(playitem.LEDColorText));
                                        }

                                        seq.Add(par);

                                    }
                                    else
                                    {
                                        seq.Add(content.MediaSmil);
                                    }

                                    // Items with both a source path and a translated name are
                                    // file-backed: the media source becomes the usage id, the file
                                    // is added to the result, the path is stored in the state data
                                    // and a prefetch is queued; MediaCount is incremented last,
                                    // after MediaUsageID and MediaID are read for this item.
                                    if (!string.IsNullOrEmpty(content.SourcePath) && !string.IsNullOrEmpty(content.TranslateName))
                                    {
                                        //-----------------
                                        // 輪播內單一媒體檔

                                        content.MediaSmil.Source = SMIL.MediaUsageID;


                                        TransResult.AddMediaFile(content.SourcePath, content.TranslateName);

                                        // In server export mode the stored path is a web path
                                        // built from PlaylistAlias and the file name; otherwise it
                                        // is a relative path under the media directory.
                                        SMIL.Root.Header.State.Data.Add(
                                            SMIL.MediaID,
                                            base.CurrentExportMode == ExportMode.SERVER ? googleService.GetMediaWebPath(PlaylistAlias, content.TranslateName) :
                                            string.Format("{0}/{1}", PlaylistTranslatorConstant.MEDIA_DIR_NAME, content.TranslateName));
                                        //data:{media_xxx1value=resources/xxx1.jpg}
 
                                        // Add new prefetch
                                        SMIL.Prefetch.Add(new Smil_Prefetch()
                                        {
                                            Source = SMIL.MediaUsageID, 
                                            Condition = SmilHelper.CreateSmilCacheCondition(false,
                                                SmilCacheConditionType.All, new string[] { SMIL.MediaUsageID })
                                        });


                                        SMIL.MediaCount++;
                                    }
                                }

                                // Item durations add up, so playitem_play_time is the length of
                                // one pass through the whole loop.
                                playitem_play_time += result.Duration;

                                needBlackBg = needBlackBg || result.NeedBlackBg;
                            }

                        }

                        
                
                        if (base_info.ElementType == ELEMENT_TYPE.Playloop)
                        {
          
                            // Only playloop elements count toward play_time, which keeps the
                            // longest loop and ignores music; loops of 30 and 45 give 45.
                            play_time = Math.Max(play_time, playitem_play_time);
                        }



                        // 直接使用image smil當黑底即可，這樣不用轉上百張black box黑底，因為只有影片才需要。
                        if (needBlackBg)
                        {
                            //備註:雖然要輪播帶alpha的視訊不需要黑底，但為了有些平台有支援，所以即使該元件只有優播視訊還是會
                            //     附加黑底。
                            var blackbg = new Uri(Path.Combine(Settings.GetInstance().SignLibDataDir, "images", "blackbox.jpg"));
                            // A missing image file throws, and the catch in
                            // _generate_presentation_smil turns that into a false result for the
                            // whole presentation.
                            var blackbg_info = new FileInfo(blackbg.LocalPath);

                            if (!blackbg_info.Exists) { throw new Exception("blackbox.jpg is not exist"); }
                            // The file is registered under its well name, and the image source
                            // below uses the media/ prefix with that same name.
                            var bgFileWellName = GetFileWellName(blackbg.LocalPath);


                            TransResult.AddMediaFile(blackbg.LocalPath, bgFileWellName);

                            //用par將seq包起來。
                            var par = new Smil_TimeContainer_Par();
                            var blackboxSmil = new Smil_Media_Image()
                            {
                                Region = smil_region_Id,
                                Source = "media/" + bgFileWellName,
                                Fit = Smil_FitType.Fill
                            };
                            // The image is added before the seq in one par, so the black image
                            // stays in the same region for as long as the media loops.
                            par.Add(blackboxSmil);
                            par.Add(seq);
                            par_presentation.Add(par);


                        }
                        else
                        {
                            // When no item asked for a black background, the seq is added to the
                            // presentation par directly.
                            par_presentation.Add(seq);
                        }
                        
                    }
                }
            }


        }


         



    }
}
