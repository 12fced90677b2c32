/*
 * Holds the per-id state used by RenderEngineWrapper: the view, its uri, a reference count, the
 * last access time, element types, the task list and the notify queue. WebViewInfoMomento keeps
 * the fields needed to rebuild an entry after its view is released.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Awesomium.Core;

namespace ZennoLix.Sign.Manager.Render
{
    class WebViewInfo
    {
        Uri                     _uri            = null;
        WebView                 _webview        = null;
        int                     _count          = 0;

        DateTime                _lastAccessTime = DateTime.MinValue;
		public Dictionary<string, string>	DicElementType		= new Dictionary<string, string>();

        public ConcurrentQueue<ProcessingTask>  QueueTask;
        public ThreadSafeLinkedList<ProcessingTask> LinkedListTask;

		NotifyQueue _queueNotify = null;
		public WebViewInfo(ThreadSafeLinkedList<ProcessingTask> linkedListTask, NotifyQueue queueNotify)
		{
			LinkedListTask  = linkedListTask;
			_queueNotify    = queueNotify;
        }
		public void SendMsgNotify(MsgNotify msg)
		{
			if (null != _queueNotify)
			{
				_queueNotify.Push(msg);
			}
		}
		/// <summary>
		/// Setting uri needs Webview to be assigned already, since the value is passed on to its
		/// Source.
		/// </summary>
		public Uri uri
		{
			get { return _uri; }
			set
			{
				// Here we need to set Uri for webview at same time.
				_uri			= value;
				Webview.Source	= value;
			}
		}
        public WebView Webview
        {
            get { return _webview; }
            set { _webview = value; }
        }

        public DateTime LastAccessTime
        {
            get { return _lastAccessTime;  }
            set { _lastAccessTime = value; }
        }

		public Boolean IsLoaded
		{
			get
			{
				if (null == this.uri || null == this.Webview)
				{
					return false;
				}

				// True only when a uri and a view exist, the document is ready and no load is in
				// progress.
				return Webview.IsDocumentReady && false == Webview.IsLoading;
			}
		}

		/// <summary>
		/// Reference count: Init adds one, Uninit subtracts one, and an entry at zero or below may
		/// be removed.
		/// </summary>
		public int Count
		{
			get { return _count; }
			set { _count = value; }
        }
    }

	/// <summary>
	/// Snapshot saved by Task_Save and consumed by Task_Reload, which restores Count, Uri and
	/// DicElementType and rewrites the page from IndexPath.
	/// </summary>
	class WebViewInfoMomento
	{
		public int		 Count;
		public Uri		 Uri;
		public string	 IndexPath;
		public Dictionary<string, string> DicElementType = new Dictionary<string, string>();
    }
}
