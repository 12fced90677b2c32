// Stand-in for Microsoft.Office.Interop.PowerPoint, the automation interface of PowerPoint.
// PowerPoint is a host program that is not installed here: creating the Application fails the way
// COM activation fails without it, so callers take their "not installed" path. The other members
// exist for the calls made on a running PowerPoint and are never reached.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// Each property and method here gives a fixed value, does nothing or throws COMException,
    /// whereas the interop classes pass every call to a running PowerPoint: Slides enumerates no
    /// slides, sizes, indexes and times read zero, Version reads null and CreateVideoStatus always
    /// reads failed.
    /// </summary>
    public class Application
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        public Application()
        {
            throw new COMException("PowerPoint is not installed (class not registered).", REGDB_E_CLASSNOTREG);
        }

        public string Version { get { return null; } }
        public Presentations Presentations { get { return null; } }
    }

    public class Presentations
    {
        public Presentation Add(MsoTriState withWindow) { throw NotRunning(); }
        public Presentation Open(string fileName, MsoTriState readOnly, MsoTriState untitled, MsoTriState withWindow) { throw NotRunning(); }

        internal static Exception NotRunning()
        {
            return new COMException("PowerPoint is not running.");
        }
    }

    public class Presentation
    {
        public Slides Slides { get { return new Slides(); } }
        public PageSetup PageSetup { get { return new PageSetup(); } }
        public PpMediaTaskStatus CreateVideoStatus { get { return PpMediaTaskStatus.ppMediaTaskStatusFailed; } }
        public void CreateVideo(string fileName, bool useTimingsAndNarrations, int defaultSlideDuration, int vertResolution, int framesPerSecond, int quality) { throw Presentations.NotRunning(); }
        public void Close() { }
    }

    public class Slides : IEnumerable
    {
        public IEnumerator GetEnumerator() { return new List<Slide>().GetEnumerator(); }
    }

    public class Slide
    {
        public int SlideIndex { get { return 0; } }
        public SlideShowTransition SlideShowTransition { get { return new SlideShowTransition(); } }
        public void Export(string fileName, string filterName, int scaleWidth, int scaleHeight) { throw Presentations.NotRunning(); }
    }

    public class SlideShowTransition
    {
        public MsoTriState Hidden { get { return MsoTriState.msoFalse; } }
        public MsoTriState AdvanceOnTime { get { return MsoTriState.msoFalse; } }
        public float AdvanceTime { get { return 0; } }
    }

    public class PageSetup
    {
        public float SlideWidth { get { return 0; } }
        public float SlideHeight { get { return 0; } }
    }

    public enum PpMediaTaskStatus
    {
        ppMediaTaskStatusNone = 0,
        ppMediaTaskStatusInProgress = 1,
        ppMediaTaskStatusQueued = 2,
        ppMediaTaskStatusDone = 3,
        ppMediaTaskStatusFailed = 4
    }
}
