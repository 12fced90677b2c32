/*
 * A settings panel for the current presentation covering logo, ticker, theme colour, background
 * music and LED behaviour. Most bound properties have no backing field and read or write
 * ManagerService state directly, so the UI only updates when a PropertyChanged name is raised.
 * Refresh raises those names through the _init_ helpers and must be called whenever the current
 * presentation or playlist changes. While the control is loaded it also listens to the template
 * manager's playloop events so the background-music count stays current. Validation errors from
 * bindings are forwarded to a ValidationErrorHandler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using ZennoLix.Panda.Controls;
using ZennoLix.Sign;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Utility.DataValidator;
using ZennoLix.Sign.Utility;

namespace ZenreVik.UI.Utility
{
	/// <summary>
	/// PresentationSetting.xaml 的互動邏輯
	/// </summary>
	public partial class PresentationSetting : UserControl, INotifyPropertyChanged
	{
		#region PropertyChange
		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
		#endregion

		#region ValidationErrorHandler
		/// <summary>
		/// Collects the binding validation errors forwarded by Window_ValidationError.
		/// </summary>
		private ValidationErrorHandler _validationErrorHandler = new ValidationErrorHandler();
		#endregion

		#region Constructor & Event Handler
		public PresentationSetting()
		{
			InitializeComponent();
		}

		private void Window_ValidationError(object sender, ValidationErrorEventArgs e)
		{
			_validationErrorHandler.ErrorUpdate(e);
		}
		private void This_Loaded(object sender, RoutedEventArgs e)
		{
			// The event lives on a long-lived manager, so it is removed again in This_Unloaded;
			// otherwise the manager would keep calling into this control after it is gone.
			ManagerService.TemplateManager.PlayloopChangedEvent += TemplateManager_PlayloopChangedEvent;
		}
		private void This_Unloaded(object sender, RoutedEventArgs e)
		{
			ManagerService.TemplateManager.PlayloopChangedEvent -= TemplateManager_PlayloopChangedEvent;
		}
		private void TemplateManager_PlayloopChangedEvent(string strID)
		{
			// Changes to any other playloop are ignored; only the background-music loop affects
			// BGMCount.
			if (strID == ManagerService.TemplateManager.BackgroundMusicID)
				OnPropertyChanged("BGMCount");
		}
		#endregion
		#region Init
		/// <summary>
		/// None of these helpers caches anything, so calling Refresh again is harmless and simply
		/// re-reads the managers.
		/// </summary>
		public void Refresh()
		{
			_init_logo();
			_init_ticker();
			_init_comboTheme();
			_init_bgm();
			_init_led();
		}
		private void _init_logo()
		{
			Presentation curPres = ManagerService.EditInfoManager.CurrentPresentation;
			// The logo panel is collapsed when there is no presentation or it has no logo element.
			pnlLogo.Visibility = (curPres != null && curPres.HasLogoElement()) ? Visibility.Visible : Visibility.Collapsed;

			OnPropertyChanged("IsLogoEnabled");
		}
		private void _init_ticker()
		{
			OnPropertyChanged("ShowTickerOption");	// 若無 Ticker 或是 Ticker 固定位置則隱藏 Ticker 設定
			OnPropertyChanged("IsTickerEnable");
			OnPropertyChanged("TickerLocation"); 
		}
		private void _init_comboTheme()
		{
			// Theme related
			string[] strSupportedTheme;
			string strCurTheme;
			// Both out values may come back null. A null list yields an empty dictionary, which
			// keeps the combo hidden.
			ManagerService.TemplateManager.GetTheme(out strSupportedTheme, out strCurTheme);
			Dictionary<string, System.Drawing.Color> dict4Theme = new Dictionary<string, System.Drawing.Color>();
			if (strSupportedTheme != null)
			{
				System.Drawing.Color color;
				foreach (string strTheme in strSupportedTheme)
				{
					// ToLower makes "Original" and "ORIGINAL" match too; that entry is shown as
					// Transparent rather than parsed.
					if (strTheme.ToLower() == "original")
						dict4Theme[strTheme] = System.Drawing.Color.Transparent;
					else
					{
						try
						{
							// Entries are parsed as HTML colours, for example "#FF0000" gives red.
							// Anything unparsable is kept with Color.Empty instead of being
							// dropped.
							color = System.Drawing.ColorTranslator.FromHtml(strTheme);
							dict4Theme[strTheme] = color;
						}
						catch (Exception ex)
						{
							dict4Theme[strTheme] = System.Drawing.Color.Empty;
						}
					}
				}
			}
			comboTheme.CreateDynamicItems(dict4Theme);
			comboTheme.SelectedItemName = strCurTheme;
			// With one theme or none there is no choice to offer, so the combo is hidden.
			comboTheme.Visibility = (dict4Theme.Count > 1) ? Visibility.Visible : Visibility.Collapsed;
		}
		private void _init_bgm()
		{
			OnPropertyChanged("IsBGMEnabled");
			OnPropertyChanged("BGMCount");
			OnPropertyChanged("bgmTextColor");
		}
		private void _init_led()
		{
			OnPropertyChanged("AllowLEDSetting");	// 16:10 才可設定

			OnPropertyChanged("LEDBlinkEnable");
			OnPropertyChanged("LEDBlinkInterval");

			OnPropertyChanged("LEDEnable");
			OnPropertyChanged("LEDMode");
			OnPropertyChanged("LEDPlaylistMode");
			OnPropertyChanged("LEDPlaylistRandomInterval");
			OnPropertyChanged("LEDPlaylistStaticColor");
			OnPropertyChanged("LEDPlaylistStaticBlinkEnable");
			OnPropertyChanged("LEDPlaylistStaticBlinkInterval");
		}
		#endregion

		#region Property Binding
		private void comboTheme_ColorSelectionChanged(object sender, RoutedEventArgs e)
		{
			string strThemeName = comboTheme.SelectedItemName;
			// An empty selection is ignored, so clearing the combo never sends an empty theme name
			// to the manager.
			if (!string.IsNullOrEmpty(strThemeName))
				ManagerService.TemplateManager.SetTheme(strThemeName);
		}
		#region LED
		public bool AllowLEDSetting
		{
			get
			{
				// Only the two orientations of 1280 by 800 pass; a missing presentation also
				// returns false.
				Presentation p = ManagerService.EditInfoManager.CurrentPresentation;
				if (p != null
					&& ((p.PixelWidth == 1280 && p.PixelHeight == 800) || (p.PixelWidth == 800 && p.PixelHeight == 1280))
					)
					return true;
				
				return false;
			}
		}
		public bool LEDEnable
		{
			get
			{
				// Each getter in this region falls back to a fixed default when no playlist is
				// being edited.
				var p = ManagerService.EditInfoManager.CurrentPlaylist;
				if (p == null)
					return false;
				
				return p.IsLEDEnable;
			}
			set
			{
				var p = ManagerService.EditInfoManager.CurrentPlaylist;
				// Setters write and notify only when a playlist exists and the value actually
				// differs. With no playlist the assignment is silently dropped.
				if (p != null && p.IsLEDEnable != value)
				{
					p.IsLEDEnable = value;
					OnPropertyChanged("LEDEnable");
				}
			}
		}
		public LEDMode LEDMode
		{
			get
			{
				return ManagerService.EditInfoManager.CurrentPlaylist != null ?
						ManagerService.EditInfoManager.CurrentPlaylist.LEDMode : LEDMode.ByPlaylist;
			}
			set
			{
				var p = ManagerService.EditInfoManager.CurrentPlaylist;
				if (p != null && p.LEDMode != value)
				{
					p.LEDMode = value;
					OnPropertyChanged("LEDMode");
				}
			}
		}
		public LEDPlaylistMode LEDPlaylistMode
		{
			get
			{
				return ManagerService.EditInfoManager.CurrentPlaylist != null ?
						ManagerService.EditInfoManager.CurrentPlaylist.LEDPlaylistMode : LEDPlaylistMode.Static;
			}
			set
			{
				var p = ManagerService.EditInfoManager.CurrentPlaylist;
				if (p != null && p.LEDPlaylistMode != value)
				{
					p.LEDPlaylistMode = value;
					OnPropertyChanged("LEDPlaylistMode");
				}
			}
		}
		public double LEDPlaylistRandomInterval
		{
			get
			{
				return ManagerService.EditInfoManager.CurrentPlaylist != null ?
						ManagerService.EditInfoManager.CurrentPlaylist.LEDRandomInterval : 7;
			}
			set
			{
				var p = ManagerService.EditInfoManager.CurrentPlaylist;
				if (p != null && p.LEDRandomInterval != value)
				{
					p.LEDRandomInterval = value;
					OnPropertyChanged("LEDPlaylistRandomInterval");
				}
			}
		}
		public Brush LEDPlaylistStaticColor
		{
			get
			{
				return ManagerService.EditInfoManager.CurrentPlaylist != null ?
						ManagerService.EditInfoManager.CurrentPlaylist.LEDStaticColor : Brushes.Red;
			}
			set
			{
				var p = ManagerService.EditInfoManager.CurrentPlaylist;
				// This compares brush references, so a new brush with the same colour still counts
				// as a change.
				if (p != null && p.LEDStaticColor != value)
				{
					p.LEDStaticColor = value;
					OnPropertyChanged("LEDPlaylistStaticColor");
				}
			}
		}
		public bool LEDPlaylistStaticBlinkEnable
		{
			get
			{
				var p = ManagerService.EditInfoManager.CurrentPlaylist;
				if (p == null)
					return false;
				
				return ManagerService.EditInfoManager.CurrentPlaylist.LEDStaticBlinkEnable;
			}
			set
			{
				var p = ManagerService.EditInfoManager.CurrentPlaylist;
				if (p != null && p.LEDStaticBlinkEnable != value)
				{
					p.LEDStaticBlinkEnable = value;
					OnPropertyChanged("LEDPlaylistStaticBlinkEnable");
				}
			}
		}
		public double LEDPlaylistStaticBlinkInterval
		{
			get
			{
				return ManagerService.EditInfoManager.CurrentPlaylist != null ?
						ManagerService.EditInfoManager.CurrentPlaylist.LEDStaticBlinkInterval : 0.5;
			}
			set
			{
				var p = ManagerService.EditInfoManager.CurrentPlaylist;
				if (p != null && p.LEDStaticBlinkInterval != value)
				{
					p.LEDStaticBlinkInterval = value;
					OnPropertyChanged("LEDPlaylistStaticBlinkInterval");
				}
			}
		}
		/// <summary>
		/// Unlike the playlist-based LED properties, these two write to the template manager
		/// unconditionally and always notify.
		/// </summary>
		public bool LEDBlinkEnable
		{
			get { return ManagerService.TemplateManager.LEDBlinkEnable; }
			set 
			{
				ManagerService.TemplateManager.LEDBlinkEnable = value;
				OnPropertyChanged("LEDBlinkEnable");
			}
		}
		public double LEDBlinkInterval
		{
			get { return ManagerService.TemplateManager.LEDBlinkInterval; }
			set
			{
				ManagerService.TemplateManager.LEDBlinkInterval = value;
				OnPropertyChanged("LEDBlinkInterval");
			}

		}
		#endregion
		public bool IsLogoEnabled
		{
			get { return ManagerService.TemplateManager.IsLogoEnabled; }
			// No notification is raised here; the binding is refreshed through Refresh instead.
			set { ManagerService.TemplateManager.IsLogoEnabled = value; }
		}
		public bool ShowTickerOption
		{
			get
			{
				Presentation curPres = ManagerService.EditInfoManager.CurrentPresentation;
				// All four conditions must hold: a presentation exists, it has a ticker, the
				// ticker zone is floating, and the layout is empty.
				return (curPres != null && ManagerService.TemplateManager.HasTicker 
						&& ManagerService.TemplateManager.IsTickerZoneFloating && curPres.IsEmptyLayout);
			}
		}
		public bool IsTickerEnable
		{
			get { return ManagerService.TemplateManager.IsTickerEnable; }
			set { ManagerService.TemplateManager.IsTickerEnable = value; }
		}
		public string TickerLocation
		{
			get
			{
				// Positions other than Top and Bottom are shown as an empty string.
				switch (ManagerService.TemplateManager.TickerPosition)
				{
					case TemplateManager.TickerPos.Top:
						return ManagerService.LangManager.Text("Header.Ticker.Location.Top");
					case TemplateManager.TickerPos.Bottom:
						return ManagerService.LangManager.Text("Header.Ticker.Location.Bottom");
					default:
						return String.Empty;
				}
			}
			set
			{
				// The value is matched against the localized labels the getter returns. Text
				// matching neither label leaves the position unchanged, but the notification below
				// still makes the binding re-read and show the real position.
				if (value == ManagerService.LangManager.Text("Header.Ticker.Location.Top"))
					ManagerService.TemplateManager.TickerPosition = TemplateManager.TickerPos.Top;
				else if (value == ManagerService.LangManager.Text("Header.Ticker.Location.Bottom"))
					ManagerService.TemplateManager.TickerPosition = TemplateManager.TickerPos.Bottom;

				OnPropertyChanged("TickerLocation");
			}
		}
		public bool IsBGMEnabled
		{
			get { return ManagerService.TemplateManager.IsBGMEnabled; }
			set
			{
				// Turning music on while an element holds a video only shows a warning: nothing is
				// stored and no notification is raised. Turning it off is always applied.
				if (value && ManagerService.TemplateManager.GetElementIDHoldVideo() != string.Empty)
				{
					ZennoLix.Panda.Controls.MessageBox.Show(ManagerService.LangManager.Text("Text.Warning.VideoWithBgm"));
				}
				else
				{
					ManagerService.TemplateManager.IsBGMEnabled = value;
					OnPropertyChanged("IsBGMEnabled");
					// bgmTextColor is derived from IsBGMEnabled, so it must be re-announced with
					// it.
					OnPropertyChanged("bgmTextColor");
				}
			}
		}
		public int BGMCount
		{
			get
			{
				ZennoLix.Sign.Model.Playloops.ReadonlyPlayloop playLoop = ManagerService.TemplateManager.GetPlayloop(ManagerService.TemplateManager.BackgroundMusicID);
				// A missing background-music loop counts as zero tracks.
				if (playLoop == null)
					return 0;
				else
					return playLoop.Items.Count;
			}
		}
		public Brush bgmTextColor
		{
			get { return IsBGMEnabled ? Brushes.Black : Brushes.LightGray; }
		}
		private void btnBgmEdit_Click(object sender, RoutedEventArgs e)
		{
			// The dialog is modal, owned by the main window, and disposed once ShowDialog returns.
			using (BgmSettingDialog dlg = new BgmSettingDialog())
			{
				dlg.Owner = Application.Current.MainWindow;
				dlg.ShowDialog();	
			}
		}
		#endregion        

	}
}
