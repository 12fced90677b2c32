/*
 * Describes what a playlist may use: Layout holds a width and height limit serialized as W and H,
 * and PlaylistFuncFilter copies a FuncFilterEntity's feature flags, layout and supported models
 * into one object. The entity is either passed in directly or looked up by its FuncType in
 * FunFilterManager.FuncFilters.
 */
using ZennoLix.Sign.Model.FunctionFilter;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Model
{
    /// <summary>
    /// 布局尺寸
    /// </summary>
    public class Layout
    {
        [XmlElement("W")]
        public int Width { get; set; }

        [XmlElement("H")]
        public int Height { get; set; }

        /// <summary>
        /// Both sides must be nonzero: 1920x1080 is limited, while 1920x0 or the 0x0 left by Reset
        /// is not.
        /// </summary>
        [XmlIgnore]
        public bool IsLimited { get { return (Width != 0 && Height != 0); } }

        public void Reset()
        {
            Width = 0;
            Height = 0;
        }

        public Layout(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; this one starts unlimited.
        /// </summary>
        public Layout()
        {
            Reset();
        }
    }

    /// <summary>
    /// 支持功能过滤
    /// </summary>
    public class PlaylistFuncFilter
    {
        private string _filterType = string.Empty;
        private bool _bNoFilter = false;

        //从外部传入
        public List<FuncFilterModelEntity> SupportModelNames { get; internal set; }

        public bool Support_AVIn { get; internal set; }
        public bool Support_RS232 { get; internal set; }
        public bool Support_Lightbar { get; internal set; }
        public bool Support_4k_Video { get; internal set; }

        public Layout Support_Layout { get; internal set; }

        public bool IsNoFilter { get { return _filterType == "Func_None"; } }

        public string FuncFilterType
        {
            get { return this._filterType; }
            private set { _filterType = value; }
        }

        public string FuncFilterTitle { get; private set; }

        public PlaylistFuncFilter(FuncFilterEntity funcFilter)
            : this()
        {
            this.init(funcFilter);
        }

        public PlaylistFuncFilter(string funcType)
            : this()
        {
            // When no entity matches, init is skipped and the defaults stay: empty type and title,
            // no features, an unlimited layout and no models.
            FuncFilterEntity funcFilter = FunFilterManager.FuncFilters.FirstOrDefault(x => x.FuncType == funcType);
            if (funcFilter != null)
            {
                this.init(funcFilter);
            }

        }

        private PlaylistFuncFilter()
        {
            FuncFilterTitle = string.Empty;

            Support_AVIn = false;
            Support_RS232 = false;
            Support_Lightbar = false;
            Support_4k_Video = false;

            Support_Layout = new Layout();

            SupportModelNames = new List<FuncFilterModelEntity>();
        }

        /// <summary>
        /// Runs once, right after the private constructor's defaults; the layout is shared by
        /// reference with the entity, and the models are appended to the fresh list.
        /// </summary>
        private void init(FuncFilterEntity funcFilter)
        {
            FuncFilterTitle = funcFilter.Title;
            FuncFilterType = funcFilter.FuncType;
            Support_AVIn = funcFilter.Support_AVIn;
            Support_RS232 = funcFilter.Support_RS232;
            Support_Lightbar = funcFilter.Support_Lightbar;
            Support_4k_Video = funcFilter.Support_4kVideo;
            Support_Layout = funcFilter.Support_Layout;

            foreach (FuncFilterModelEntity model in funcFilter.Support_Models)
            {
                SupportModelNames.Add(model);
            }
        }

        public static PlaylistFuncFilter NoFuncFilter
        {
            // Builds a new instance on each read via the Func_None lookup; IsNoFilter is true only
            // if FuncFilters holds that entry, since a failed lookup leaves the type empty.
            get { return new PlaylistFuncFilter("Func_None"); }
        }
    }
}
