/*
 * Event arguments that carry one readable and writable PlaylistInfo value.
 */
namespace ZenreVik.UI.Page
{
	using ZenreVik.UI.Utility.Adapter;
	using System;

    internal class DropDeviceToPlaylistEventArgs : EventArgs
	{
		/// <summary>
		/// Stays null until a sender sets Playlist.
		/// </summary>
		private PlaylistInfo _playlist;
		public PlaylistInfo Playlist
		{
			get
			{
				return this._playlist;
			}
			set
			{
				this._playlist = value;
			}
		}
	}
}
