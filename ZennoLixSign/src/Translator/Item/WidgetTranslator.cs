/*
 * Translates a widget play item into a SMIL media reference placed in the given region. It reads
 * the item's file path as a URI and returns null if that local file does not exist. Webpage
 * widgets become an HTML reference whose source is the "url" preference. Every other widget
 * becomes an application/widget reference that carries all of its preferences as parameters, and
 * it is added to the result together with the local file path and its wellname.
 */
using System;
using System.Drawing;
using System.IO;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Translator.Smil;
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using ZennoLix.Utility;

namespace ZennoLix.Sign.Translator.Item
{
	internal class WidgetTranslator : IPlayitemTranslator
	{
		public Type PlayItemType
		{
			get { return typeof(WidgetPlayitem); }
		}

		public PlayitemTranslateResult Translate(Playitem playitem, Rectangle elementPos, string region_playloop_id, GetWellNameCallback wellname, int playloopItemCount, TemplateSpecialType templateSpecialType = TemplateSpecialType.None)
		{
			if (playitem == null)
				return null;

			WidgetPlayitem widget_playitem = playitem as WidgetPlayitem;
			Uri filepath = new Uri(widget_playitem.FilePath);

			if (!File.Exists(filepath.LocalPath))
				return null;

			string wellname_filepath = wellname(filepath.LocalPath);

			Smil_Media_Ref media = new Smil_Media_Ref()
			{
				Region = region_playloop_id,
			};

			// With exactly two items in the playloop, webpage, clock and calendar widgets play
			// indefinitely and get a fresh event ID. Any other count or name keeps the item's own
			// duration.
			if (playloopItemCount == 2)
			{
				if (widget_playitem.Name.Equals("webpage", StringComparison.InvariantCultureIgnoreCase)
					|| widget_playitem.Name.Equals("clock", StringComparison.InvariantCultureIgnoreCase)
					|| widget_playitem.Name.Equals("calendar", StringComparison.InvariantCultureIgnoreCase))
				{
					media.Duration = Smil_DurationType.Indefinite;
					media.ID = SmilEventId.New().ToString();
				}
				else
				{
					media.Duration = widget_playitem.Duration;
				}
			}
			else
			{
				media.Duration = widget_playitem.Duration;
			}

			// The result takes the item's duration even when the media itself is set to play
			// indefinitely.
			PlayitemTranslateResult translateResult = new PlayitemTranslateResult(widget_playitem.Duration, false);

			if (widget_playitem.Name.Equals("webpage", StringComparison.InvariantCultureIgnoreCase))
			{
				// If no preference is named "url" (compared case-insensitively), the source stays
				// empty; when several match, only the first is used.
				string url = string.Empty;
				foreach (var pref in widget_playitem.PreferencesValue)
				{
					if (pref.Name.Equals("url", StringComparison.OrdinalIgnoreCase))
					{
						url = pref.Value;
						break;
					}
				}

				media.MediaType = "text/html";
				media.Source = url;
				translateResult.AddMediaItem(media);
			}
			else
			{
				media.SystemComponent = "http://www.w3.org/1999/xhtml";
				media.MediaType = "application/widget";

				foreach (var pref in widget_playitem.PreferencesValue)
				{
					media.Add(new Smil_Parameter(pref.Name, pref.Value));
				}

				// Unlike the webpage branch, this call also passes the local file and its wellname
				// along with the media.
				translateResult.AddMediaItem(filepath.LocalPath, wellname_filepath, media);
			}

			return translateResult;
		}
	}
}
