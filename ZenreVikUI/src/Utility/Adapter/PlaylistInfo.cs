using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZennoLix.Localization;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.UI.Utility;

namespace ZenreVik.UI.Utility.Adapter
{
    /// <summary>Which value of an adapter the view changed.</summary>
    public class DataChangedEventArgs : EventArgs
    {
        public struct DataInformation
        {
            public string dataName;
        }

        public DataChangedEventArgs(string dataName)
        {
            Information = new DataInformation { dataName = dataName };
        }

        public DataInformation Information { get; private set; }
    }

    /// <summary>
    /// A playlist as the main page shows it: its name and the players assigned to it. A rename made in
    /// the view is reported through DataChanged ("Name").
    /// </summary>
    public class PlaylistInfo : INotifyPropertyChanged, IDisposable
    {
        string _name;
        List<Device> _devices = new List<Device>();
        Device _selectedDevice;
        bool _showDeviceList;

        public PlaylistInfo(Playlist playlist)
        {
            Playlist = playlist;
            // The name is copied once. Later changes to playlist.Name are not picked up, and the
            // Name setter never writes back to Playlist.
            _name = playlist.Name;
        }

        /// <summary>A playlist not created yet, known by its name only.</summary>
        public PlaylistInfo(string name)
        {
            // Playlist stays null, so GUID reads Guid.Empty and UpdatedTime reads
            // DateTime.MinValue.
            _name = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<DataChangedEventArgs> DataChanged;

        public Playlist Playlist { get; private set; }

        public Guid GUID
        {
            get { return Playlist != null ? Playlist.GUID : Guid.Empty; }
        }

        public DateTime UpdatedTime
        {
            get { return Playlist != null ? Playlist.UpdatedTime : DateTime.MinValue; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // Assigning the current name raises nothing, neither PropertyChanged nor
                // DataChanged.
                if (_name == value)
                    return;

                _name = value;
                _changed("Name");
                // DisplayName is derived from _name, so it must be raised with every Name change.
                _changed("DisplayName");
                // Raised after both PropertyChanged calls, so DataChanged handlers see bindings
                // already updated.
                DataChanged?.Invoke(this, new DataChangedEventArgs("Name"));
            }
        }

        public string DisplayName
        {
            // A null or empty name shows the localized placeholder instead.
            get { return string.IsNullOrEmpty(_name) ? LangManager.GetInstance().Text("Header.EmptyPlaylistName") : _name; }
        }

        /// <summary>The players assigned to the playlist; every change hands the view a new list.</summary>
        public List<Device> Devices
        {
            get { return _devices; }
            set
            {
                // Null is stored as an empty list, so Devices is never null. There is no equality
                // check, so every assignment notifies.
                _devices = value ?? new List<Device>();
                _changed("Devices");
            }
        }

        public Device SelectedDevice
        {
            get { return _selectedDevice; }
            set { _selectedDevice = value; _changed("SelectedDevice"); }
        }

        public bool ShowDeviceList
        {
            get { return _showDeviceList; }
            set { _showDeviceList = value; _changed("ShowDeviceList"); }
        }

        public void AddDevice(Device device)
        {
            // Builds a new list rather than adding in place, so the setter hands bindings a new
            // reference and raises Devices. A duplicate device is not rejected.
            Devices = new List<Device>(_devices) { device };
        }

        public bool RemoveDevice(Guid uuid)
        {
            // No match returns false and raises nothing. On a match, every device with that Uuid
            // is removed.
            if (!_devices.Any(d => d.Uuid == uuid))
                return false;

            Devices = _devices.Where(d => d.Uuid != uuid).ToList();
            return true;
        }

        public void Dispose()
        {
            // Drops all DataChanged subscribers, while PropertyChanged subscribers stay. _devices
            // is replaced without any notification.
            DataChanged = null;
            _devices = new List<Device>();
        }

        void _changed(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
