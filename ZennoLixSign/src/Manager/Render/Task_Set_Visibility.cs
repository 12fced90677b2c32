/*
 * Task that shows or hides one page element by setting its CSS visibility through JavaScript in
 * the entry's web view. It does nothing when the view has no document.
 */
namespace ZennoLix.Sign.Manager.Render
{
    class Task_Set_Visibility : ProcessingTask
	{
		public enum VisibilityType
		{
			Visible,
			Hidden
		}

		string _id;
		VisibilityType _visibility;

		public Task_Set_Visibility(string id, VisibilityType visibility)
		{
			ID			= id;
			Visibility	= visibility;
		}

		string ID
		{
			get { return _id; }
			set { _id = value; }
		}

		VisibilityType Visibility
		{
			get { return _visibility; }
			set { _visibility = value; }
		}

		internal override void _do_task(ref WebViewInfo info)
		{
			using (dynamic document = (Awesomium.Core.JSObject)info.Webview.ExecuteJavascriptWithResult(@"document"))
			{
				if (null == document)
				{
					return;
				}

				string strVisibility = string.Empty;
				switch (Visibility)
				{
					case VisibilityType.Visible: strVisibility = @"visible";  break;
					case VisibilityType.Hidden:  strVisibility = @"hidden";   break;
				}

				if (false == string.IsNullOrEmpty(strVisibility))
				{
					// For ID logo and Hidden this runs
					// document.getElementById('logo').style.visibility = 'hidden';.
					string strJavascript = @"document.getElementById('" + ID + @"').style.visibility = '" + strVisibility + @"';";
					info.Webview.ExecuteJavascript(strJavascript);
				}
			}
		}
	}
}
