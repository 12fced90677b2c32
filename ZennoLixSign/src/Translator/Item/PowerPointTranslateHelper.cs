/*
 * Converts a presentation file into either one image per visible slide or a single video by
 * driving PowerPoint through COM, and reports each output file with its play time in seconds.
 * Translate is the entry point. For images it calls OutputToImage, which has _output_to_image
 * collect slide timings and export slides, then swaps click-advance markers for
 * DefaultSlideDuration and drops hidden slides. For video it calls _output_to_video and reads the
 * clip length back through the shell. Both paths reuse the one PowerPoint instance started by
 * IsPowerpointInstalled and skip exporting when the output folder already holds current files.
 */
using System;
using System.Collections.Generic;
using ZennoLix.Sign.Manager;

using System.Windows;
using System.Runtime.InteropServices;

using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System.Threading;
using System.IO;
using System.Drawing.Imaging;
using System.Collections.ObjectModel;
using PptApp = Microsoft.Office.Interop.PowerPoint.Application;
using Microsoft.WindowsAPICodePack.Shell;

namespace ZennoLix.Sign.Translator.Item
{
    /// <summary>
    /// One output file and the seconds it should play: a slide's own timing or the default for
    /// images, the clip length for video.
    /// </summary>
    public class PPTTranslateOutput
    {
        public Uri FilePath;
        public int duration;
    }

    /// <summary>
    /// Thrown by both export routines when the PowerPoint availability probe has failed.
    /// </summary>
    internal class PowerpointIsNotInstalledException : Exception
    {
        public PowerpointIsNotInstalledException() { }
        public PowerpointIsNotInstalledException(string message) : base(message) { }
    }

    public class PowerPointTranslateHelper
    {
        #region Static methods

        /// <summary>
        /// Height passed to the export routines; the video routine puts it into the file name and
        /// into CreateVideo as the vertical resolution.
        /// </summary>
        static public readonly int DIMENTION_HEIGHT = 1080;
        static public readonly int ADDITINAL_LENGTH = 10;

        /// <summary>
        /// Translate type
        /// </summary>
        public enum TranslateType
        {
            /// <summary>
            /// 將投影片轉成圖片
            /// </summary>
            Images,
            /// <summary>
            /// 將投影片轉成影片
            /// </summary>
            Video,
        }

        #endregion
        #region Static Properties

        /// <summary>
        /// Cached result of the availability probe; null until IsPowerpointInstalled first runs,
        /// and the probe is not repeated after that.
        /// </summary>
        static private bool? c_IsPowerpointInstalled = null;

        /// <summary>
        /// The single PowerPoint application used for every open and export. It is set only by a
        /// successful probe, so IsPowerpointInstalled must be read before it is used, as both
        /// export routines do.
        /// </summary>
        static private PptApp m_PowerpointInstance = null;

        /// <summary>
        /// 檢查電腦是否有安裝PPT
        /// </summary>
        static public bool IsPowerpointInstalled
        {
            get
            {
                // First call only: starts PowerPoint, then adds and closes a blank presentation
                // without a window. Any exception along the way records false and clears the
                // instance.
                if (!c_IsPowerpointInstalled.HasValue)
                {
                    try
                    {
                        Type type = Type.GetTypeFromProgID("Powerpoint.Application");
                        m_PowerpointInstance = new PptApp();
                        Presentation ppt = m_PowerpointInstance.Presentations.Add(MsoTriState.msoFalse);
                        ppt.Close();
                        c_IsPowerpointInstalled = true;
                    }
                    catch
                    {
                        c_IsPowerpointInstalled = false;
                        m_PowerpointInstance = null;
                    }
                }
                return c_IsPowerpointInstalled.Value;
            }
        }

        static public bool IsSupportExtensionPPTX
        {
            get
            {
                if (!IsPowerpointInstalled)
                    return false;
                // Reads the version string of the running instance: 12.0 through 16.0 give true,
                // while 11.0, any other value or a missing install give false.
                switch (m_PowerpointInstance.Version)
                {
                    case "11.0":
                        break;
                    case "12.0":
                    case "13.0":
                    case "14.0":
                    case "15.0":
                    case "16.0":
                        return true;
                    default:
                        break;
                }
                return false;
            }
        }

        /// <summary>
        /// Format of exported slide images, Jpeg unless changed; it also decides the file extension
        /// through OutputExtensionWithoutDot.
        /// </summary>
        static ImageFormat c_OutputImageFormat = ImageFormat.Jpeg;

        /// <summary>
        /// 轉出的投影片圖片格式<br />
        /// 格式支援Png, Bmp, Jpeg<br />
        /// 設定非法值將會擲出ArgumentException
        /// </summary>
        static public ImageFormat OutputImageFormat
        {
            get { return PowerPointTranslateHelper.c_OutputImageFormat; }
            // The setter stores any value; an unsupported format throws ArgumentException only
            // later, when a slide file name or export extension is built.
            set { PowerPointTranslateHelper.c_OutputImageFormat = value; }
        }

        /// <summary>
        /// Seconds given to slides that advance on click, and the default slide time passed to
        /// CreateVideo. PowerPointTranslator overwrites it with each item's duration before
        /// translating.
        /// </summary>
        private static int m_default_duration = 7;

        // Logical values
        enum SlideDurationType : int
        {
            /// <summary>
            /// -1表示不輸出此頁
            /// </summary>
            Hide = -1,
            /// <summary>
            /// -2表示本頁需要手動換頁
            /// </summary>
            AdvanceOnClick = -2,
        }

        static public int DefaultSlideDuration
        {
            get
            {
                return m_default_duration;
            }
            set
            {
                m_default_duration = value;
            }
        }

        #endregion


        #region OutputOption Private Properties
        /// <summary>
        /// 需啟動輸出功能，請為以下兩個變數指派適當的值
        /// Translate(pptpath, outputpath)
        /// </summary>
        /// <param name="pptPath">欲輸出的投影片路徑</param>
        /// <param name="outputFolder">投影片圖片的輸出路徑</param>
        static public ReadOnlyCollection<PPTTranslateOutput> Translate(string pptpath, string outputfolder, TranslateType ttype)
        {
            // Returns an empty collection when the file is missing, and no export is attempted.
            List<PPTTranslateOutput> result = new List<PPTTranslateOutput>();
            if (File.Exists(pptpath))
                switch (ttype)
                {
                    case TranslateType.Images:
                        // Keyed by PowerPoint's 1-based slide index; after OutputToImage it holds
                        // only visible slides, each mapped to a duration in seconds.
                        Dictionary<int, int> imagePath_duration = new Dictionary<int, int>();
                        PowerPointTranslateHelper.OutputToImage(pptpath, outputfolder, ref imagePath_duration);
                        foreach (var slide in imagePath_duration)
                        {
                            int slideIndex = slide.Key;
                            int duration = slide.Value;
                            PPTTranslateOutput tmp=new PPTTranslateOutput();
                            // Rebuilds each image path with the same naming rule the export used,
                            // so both must stay in step. For example, slide 3 of deck.pptx as Jpeg
                            // becomes deck.pptx.S00003.jpg inside outputfolder.
                            tmp.FilePath = new Uri(Path.Combine(outputfolder, _get_slide_image_filename(pptpath, slideIndex, c_OutputImageFormat)));
                            tmp.duration = duration;
                            result.Add(tmp);
                        }
                        break;
                    case TranslateType.Video:
                        string videopath = _output_to_video(pptpath, outputfolder, PowerPointTranslateHelper.DIMENTION_HEIGHT);
                        // If no video file exists afterwards nothing is added, so the result can
                        // be empty.
                        if (File.Exists(videopath))
                        {
                            PPTTranslateOutput tmp = new PPTTranslateOutput();
                            tmp.FilePath = new Uri(videopath);
                            // The play time is read from the finished file rather than added up
                            // from the slide timings.
                            tmp.duration = _get_video_duration(videopath);
                            result.Add(tmp);
                        }
                        break;
                }
            return result.AsReadOnly();
        }

        /// <summary>
        /// Post-processes the raw timings. With slides timed at 5 seconds, on click and hidden, and
        /// a default of 7, the dictionary goes from {1:5, 2:-2, 3:-1} to {1:5, 2:7}.
        /// </summary>
        static void OutputToImage(string pptPath, string outputFolder, ref Dictionary<int, int> duration_of_slides)
        {
            PowerPointTranslateHelper._output_to_image(pptPath, outputFolder, ref duration_of_slides, PowerPointTranslateHelper.DIMENTION_HEIGHT);


            // The keys are copied first because the loop changes the dictionary, and changing a
            // Dictionary while enumerating it throws.
            List<int> keyList = new List<int>(duration_of_slides.Keys);
            foreach (var key in keyList)
            {
                if (((int)SlideDurationType.AdvanceOnClick) == duration_of_slides[key])
                {
                    duration_of_slides[key] = m_default_duration;
                }
                else if (((int)SlideDurationType.Hide) == duration_of_slides[key])
                {
                    duration_of_slides.Remove(key);
                }
            }
        }

        /// <summary>
        /// Adds one entry per slide to duration_of_slides: its timing in seconds, -2 for click
        /// advance, -1 for hidden. It exports visible slides as images when the cache in
        /// outputFolder is missing, incomplete or older than the presentation. The dictionary must
        /// not already hold slide indices, since Add throws on duplicates.
        /// </summary>
        static void _output_to_image(string pptPath, string outputFolder, ref Dictionary<int, int> duration_of_slides, int height)
        {


            // Becomes true whenever the cached images cannot be reused; a folder created here
            // starts with it true.
            bool outputAllSlides = false;

            if (!IsPowerpointInstalled)
            {
                throw new PowerpointIsNotInstalledException();
            }
            if (!File.Exists(pptPath))
            {
                throw new FileNotFoundException();
            }
            if (!Directory.Exists(outputFolder))
            {
                try
                {
                    Directory.CreateDirectory(outputFolder);
                }
                catch
                {
                    throw;
                }
                outputAllSlides = true;
            }
        
            //get output slide list and visible slide list
            List<int> outputList = new List<int>();
            Presentation ppt = null;
            try
            {
                // Opened read-only and without a window; a COM failure surfaces as a
                // FileLoadException carrying the COM message.
                ppt = m_PowerpointInstance.Presentations.Open(pptPath, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
            }
            catch (COMException ex)
            {
                throw new FileLoadException(ex.Message);
            }

            foreach (Slide slide in ppt.Slides)
            {
                int durationTime = -1;
                // Timing is recorded for every slide before any export decision, so durations are
                // returned even when the images come from the cache.
                if (slide.SlideShowTransition.Hidden == MsoTriState.msoFalse)
                {
                    outputList.Add(slide.SlideIndex);
                    if (slide.SlideShowTransition.AdvanceOnTime == MsoTriState.msoTrue)
                    {
                        // AdvanceTime is a float number of seconds and the cast truncates it, so
                        // 2.9 becomes 2.
                        durationTime = (int)slide.SlideShowTransition.AdvanceTime;
                    }
                    else
                    {
                        //AdvanceOnClick
                        durationTime = (int)SlideDurationType.AdvanceOnClick;
                    }
                }
                else
                {
                    durationTime = (int)SlideDurationType.Hide;// -1
                }
                duration_of_slides.Add(slide.SlideIndex, durationTime);
            }

            //check images cache
            if (!outputAllSlides)
            {
                // A single missing image for any visible slide forces a full re-export.
                foreach (int i in outputList)
                {
                    string slideImageName = _get_slide_image_filename(pptPath, i, c_OutputImageFormat);
                    string slideImagePath = Path.Combine(outputFolder, slideImageName);
                    if (!File.Exists(slideImagePath))
                    {
                        outputAllSlides = true;
                        break;
                    }
                }
            }

            //check time stamp of ppt file
            if (!outputAllSlides && File.GetLastWriteTimeUtc(pptPath) > Directory.GetLastWriteTimeUtc(outputFolder))
            {//是否要修改 Content 日期代表資料夾有修改過
                outputAllSlides = true;
            }

            //output images
            List<int> missingSlide = new List<int>();
            if (outputAllSlides)
            {
                try
                {
                    // Old images are cleared by deleting and recreating the whole folder, so
                    // anything else stored in it is lost too; an empty folder is left as is.
                    if (Directory.GetFiles(outputFolder).Length > 0)
                    {
                        Directory.Delete(outputFolder, true);
                        Directory.CreateDirectory(outputFolder);
                    }
                    foreach (Slide slide in ppt.Slides)
                    {
                        if (slide.SlideShowTransition.Hidden != MsoTriState.msoFalse)//slide is hidden
                        {
                            missingSlide.Add(slide.SlideIndex);
                            continue;
                        }
                        try
                        {
                            string outputSlidePath = Path.Combine(outputFolder, _get_slide_image_filename(pptPath, slide.SlideIndex, c_OutputImageFormat));

                            //resize output height & width.
                            int pictureHeight = 2160;
                            // Scales each slide to a fixed height of 2160 pixels and keeps the
                            // aspect ratio. A 960 by 540 point slide gives a multiplier of 4 and a
                            // 3840 by 2160 image.
                            double multipleParameter = (double)pictureHeight / (double)ppt.PageSetup.SlideHeight;
                            //create image on your own directory
                            slide.Export(outputSlidePath, OutputExtensionWithoutDot, (int)(ppt.PageSetup.SlideWidth * multipleParameter), (int)(ppt.PageSetup.SlideHeight * multipleParameter));

                        }
                        catch
                        {
                            // A slide that fails to export is skipped and the loop goes on; its
                            // image stays missing, so the next run re-exports every slide.
                            missingSlide.Add(slide.SlideIndex);
                        }
                    }
                }
                catch
                {
                    // Closes the presentation before rethrowing, so a failure while clearing the
                    // folder or exporting does not leave it open in the shared instance.
                    ppt.Close();
                    throw;
                }
            }
            
            ppt.Close();
        }

        /// <summary>
        /// 需啟動輸出功能，請為以下兩個變數指派適當的值
        /// Translate(pptpath, outputpath)
        /// </summary>
        /// <param name="pptPath">欲輸出的投影片路徑</param>
        /// <param name="outputFolder">投影片圖片的輸出路徑</param>
        static string _output_to_video(string pptPath, string outputFolder, int height)
        {
            // Renders the whole presentation into one .wmv file and returns its full path. An
            // existing file is reused unless the folder was just created or is older than the
            // presentation.
            bool outputVideo = false;

            if (!IsPowerpointInstalled)
            {
                throw new PowerpointIsNotInstalledException();
            }
            if (!File.Exists(pptPath))
            {
                throw new FileNotFoundException();
            }
            if (!Directory.Exists(outputFolder))
            {
                try
                {
                    Directory.CreateDirectory(outputFolder);
                }
                catch
                {
                    throw;
                }
                outputVideo = true;
            }
            else if (File.GetLastWriteTimeUtc(pptPath) > Directory.GetLastWriteTimeUtc(outputFolder))
            {
                outputVideo = true;
            }

            string videoName = PowerPointTranslateHelper._get_video_filename(pptPath, height);
            string outputVideoPath = Path.Combine(outputFolder, videoName);
            if (outputVideo || !File.Exists(outputVideoPath))
            {
                Presentation ppt = null;
                try
                {
                    ppt = m_PowerpointInstance.Presentations.Open(pptPath, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
                    // In interop parameter order: use the presentation's timings and narrations,
                    // give untimed slides DefaultSlideDuration seconds, and render at the given
                    // height with 30 frames per second and quality 85.
                    ppt.CreateVideo(outputVideoPath, true, PowerPointTranslateHelper.DefaultSlideDuration, height, 30, 85);
                    // CreateVideo returns before rendering finishes, so the status is polled every
                    // millisecond while it is queued or in progress. Any final status other than
                    // done becomes a COMException and then a FileLoadException.
                    while (PpMediaTaskStatus.ppMediaTaskStatusInProgress == ppt.CreateVideoStatus || PpMediaTaskStatus.ppMediaTaskStatusQueued == ppt.CreateVideoStatus)
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                    if (PpMediaTaskStatus.ppMediaTaskStatusDone != ppt.CreateVideoStatus)
                    {
                        throw new COMException();
                    }
                }
                catch (COMException ex)
                {
                    outputVideoPath = string.Empty;
                    throw new FileLoadException(ex.Message);
                }
                finally
                {
                    // Runs on both success and failure, so the presentation is closed in either
                    // case.
                    if (ppt != null)
                        ppt.Close();
                }

            }
            return outputVideoPath;
        }

        #endregion
        #region Filename function

        /// <summary>
        /// Maps OutputImageFormat to the extension used in slide file names and also passed as the
        /// filter name to Slide.Export.
        /// </summary>
        static string OutputExtensionWithoutDot
        {
            get
            {
                string format = string.Empty;
                if (OutputImageFormat == ImageFormat.Jpeg)
                {
                    format = "jpg";
                }
                else if (OutputImageFormat == ImageFormat.Bmp)
                {
                    format = "bmp";
                }
                else if (OutputImageFormat == ImageFormat.Png)
                {
                    format = "png";
                }
                else
                {
                    throw new ArgumentException("PowerPoint transcoder: Invalid output format \"" + OutputImageFormat.ToString() + "\"");
                }
                return format;
            }
        }

        static string _get_slide_image_filename(string ppt_path, int slide_index, ImageFormat format)
        {
            string pptname = Path.GetFileName(ppt_path);
            // Pads the index to five digits, so slide 12 of deck.pptx as Png becomes
            // deck.pptx.S00012.png. The full file name with its extension is kept, so
            // presentations that differ only in extension get different image names.
            return pptname + ".S" + string.Format("{0:00000}", slide_index) + "." + OutputExtensionWithoutDot;
        }

        static string _get_video_filename(string ppt_path, int height)
        {
            // For example, deck.pptx at height 1080 gives deck.pptx.video1080.wmv.
            return string.Format("{0}.video{1}.wmv", Path.GetFileName(ppt_path), height);
        }
        #endregion

        #region Function for output Video
        /// <summary>
        /// Reads the shell's media duration property as display text, parses it with
        /// Convert.ToDateTime and keeps only hours, minutes and seconds; a display of 00:02:05
        /// gives 125.
        /// </summary>
        static int _get_video_duration(string filePath)
        {

            string duration_str;
            using (ShellObject shell = ShellObject.FromParsingName(filePath))
            {
                var vidLengthProp = shell.Properties.System.Media.Duration;
                duration_str = vidLengthProp.FormatForDisplay(Microsoft.WindowsAPICodePack.Shell.PropertySystem.PropertyDescriptionFormatOptions.None);
            }
            DateTime duration = Convert.ToDateTime(duration_str);
            int seconds = (duration.Hour * 3600) + (duration.Minute * 60) + (duration.Second);
            return seconds;
        }
        #endregion
    }
}
