/*
 * Wraps a SlideSetting for display. The parameterless constructor builds a fresh setting whose
 * content is a Composite holding one DefaultActivitySetting. The other constructor clones a given
 * setting and lists its interactivity decorators sorted by index. The thumbnail comes from the
 * default activity, and Duration reads and writes the setting.
 */
using ZennoLix.Sign.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace ZennoLix.Sign.Manager.Utility
{
    public class SlideInfo
    {
        SlideSetting _setting;
        /// <summary>
        /// Filled only by the cloning constructor, so a slide built with the parameterless
        /// constructor starts with an empty list.
        /// </summary>
        ObservableCollection<InteractivityInfo> _interactivity = new ObservableCollection<InteractivityInfo>();

        public Guid UUID
        {
            get
            {
                return _setting == null ? Guid.Empty : _setting.UUID;
            }
        }

        public Image Thumbnail
        {
            get
            {
                if (_setting != null)
                {
                    // Returns null when there is no setting, no default activity or no image.
                    // Otherwise the activity's image is disposed after cloning and the caller owns
                    // the clone.
                    DefaultActivitySetting defaultActivity = _setting.DefaultActivity;
                    if (defaultActivity != null)
                        using (Image img = _setting.DefaultActivity.Thumbnail)
                            if (img != null)
                                return img.Clone() as Image;
                }

                return null;
            }
        }

        public int Duration
        {
            get
            {
                // Reads as 0 without a setting. The setter has no null check.
                if (_setting == null)
                    return 0;

                return _setting.Duration;
            }
            set
            {
                _setting.Duration = value;
            }
        }

        public ObservableCollection<InteractivityInfo> Interactivity
        {
            get
            {
                return _interactivity;
            }
        }
        
        public SlideInfo()
        {
            _setting = new SlideSetting();
            Composite composite = new Composite();
            composite.Add(new DefaultActivitySetting());
            _setting.Content = composite;
        }

        public SlideInfo(SlideSetting s)
        {
            // Works on the result of s.Clone() rather than on s, and the interactivity wrappers
            // built below refer to decorators in that cloned content.
            _setting = s.Clone() as SlideSetting;

            // GetComponentList looks only at direct children of Content, so interactivity settings
            // nested deeper in the tree are not listed.
            List<Decorator> decs = Component.GetComponentList<Decorator>(_setting.Content);
            List<InteractivityInfo> tempList = new List<InteractivityInfo>();
            foreach (var dec in decs)
            {
                if (dec is InteractivitySetting)
                    tempList.Add(new InteractivityInfo((InteractivitySetting)dec));
            }

            // Sorting by InteractivityIndex turns indices 2, 0, 1 into 0, 1, 2. The LINQ orderby
            // is stable, so equal indices keep their order in the content.
            foreach (var actInfo in (from a in tempList orderby a.InteractivityIndex select a))
            {
                _interactivity.Add(actInfo);
            }
        }
    }
}
