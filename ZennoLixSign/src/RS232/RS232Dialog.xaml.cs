/*
 * Edits the RS-232 protocols kept by the RS232Manager singleton and binds one of them to the
 * dialog's target. The protocol list shows the saved names sorted. Selecting a name copies that
 * protocol into the form fields, and OK copies the fields back, stores the protocol under the
 * entered name and rebinds the target. Disable and Delete unbind instead. Every path that changes
 * bindings ends with a settings save, either directly or through _set_playlist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZennoLix.Sign.Manager;

namespace ZennoLix.Sign.RS232
{
    /// <summary>
    /// Picks, creates or edits an RS-232 protocol (RS232Manager) and binds it to one target (a
    /// playlist or a player). For a playlist, OK also turns RS-232 on in the playlist and names
    /// the protocol there; Disable turns it off and unbinds.
    /// </summary>
    public partial class RS232Dialog : Window
    {
        private readonly RS232Manager _manager = RS232Manager.GetInstance();
        private readonly Guid _bindId;
        private readonly RS232BindType _bindType;

        public RS232Dialog(string protocolName, Guid bindId, RS232BindType bindType, string targetName)
        {
            InitializeComponent();
            _bindId = bindId;
            _bindType = bindType;
            tbTarget.Text = targetName;

            // Each combo gets value/label pairs built from its enum; the selected value is later
            // cast back to that enum in btnOK_Click.
            cbBaudRate.ItemsSource = _items<RS232_BaudRate>();
            cbDataBits.ItemsSource = _items<RS232_DataBits>();
            cbParity.ItemsSource = _items<RS232_Parity>();
            cbStopBits.ItemsSource = _items<RS232_StopBits>();
            cbDataFormat.ItemsSource = _items<RS232_DataFormat>();
            cbEOL.ItemsSource = _items<RS232_EOL>();

            // A null or unknown protocol name opens the dialog with "New" selected.
            _fill_protocols(_manager.CheckProtocolExist(protocolName ?? string.Empty) ? protocolName : "New");
        }

        private static List<KeyValuePair<T, string>> _items<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>().Select(v =>
            {
                // The label is the member's Description attribute when it has one, and otherwise
                // the member name.
                var attr = (DescriptionAttribute)typeof(T).GetField(v.ToString())
                    .GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault();
                return new KeyValuePair<T, string>(v, attr != null ? attr.Description : v.ToString());
            }).ToList();
        }

        private void _fill_protocols(string select)
        {
            cbProtocol.ItemsSource = _manager.SavedProtocolNameSet.OrderBy(n => n).ToList();
            // Setting a name that is not in the list leaves nothing selected, and the selection
            // handler then returns without touching the form.
            cbProtocol.SelectedItem = select;
        }

        private void cbProtocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var name = cbProtocol.SelectedItem as string;
            if (name == null) return;
            RS232Protocol p = _manager.GetProtocol(name);
            bool isNew = _manager.IsNewProtocol(name);
            // A new protocol leaves the name box empty, so the user has to type a name that OK
            // will accept.
            tbName.Text = isNew ? string.Empty : p.DisplayName;
            cbBaudRate.SelectedValue = p.BaudRate;
            cbDataBits.SelectedValue = p.DataBits;
            cbParity.SelectedValue = p.Parity;
            cbStopBits.SelectedValue = p.StopBits;
            cbDataFormat.SelectedValue = p.DataFormat;
            cbEOL.SelectedValue = p.SendEOL;
            tbCommandOn.Text = p.Command_Display_On;
            tbCommandOff.Text = p.Command_Display_Off;
            // The "New" entry cannot be deleted, so the Delete button is disabled for it.
            btnDelete.IsEnabled = !isNew;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string name = tbName.Text.Trim();
            // The check ignores case, so "new" and "NEW" are also rejected; focus returns to the
            // box and the dialog stays open.
            if (string.IsNullOrEmpty(name) || name.Equals("New", StringComparison.InvariantCultureIgnoreCase))
            {
                tbName.Focus();
                return;
            }

            RS232Protocol p = _manager.GetProtocol(cbProtocol.SelectedItem as string);
            p.DisplayName = name;
            // Name is filled only while it is still empty, so later renames change DisplayName
            // alone.
            if (string.IsNullOrEmpty(p.Name)) p.Name = name;
            // Each combo must hold a selection at this point, because SelectedValue is unboxed
            // straight into the enum.
            p.BaudRate = (RS232_BaudRate)cbBaudRate.SelectedValue;
            p.DataBits = (RS232_DataBits)cbDataBits.SelectedValue;
            p.Parity = (RS232_Parity)cbParity.SelectedValue;
            p.StopBits = (RS232_StopBits)cbStopBits.SelectedValue;
            p.DataFormat = (RS232_DataFormat)cbDataFormat.SelectedValue;
            p.SendEOL = (RS232_EOL)cbEOL.SelectedValue;
            p.Command_Display_On = tbCommandOn.Text;
            p.Command_Display_Off = tbCommandOff.Text;

            // Order: unbind this target, store the protocol under the entered name, bind the
            // target to that name, and finally write the playlist and save the settings.
            _manager.UnbindTarget(_bindId);
            _manager.SetProtocol(name, p);
            _manager.BindTarget(name, _bindId, _bindType);
            _set_playlist(true, name);

            DialogResult = true;
        }

        private void btnDisable_Click(object sender, RoutedEventArgs e)
        {
            // Disable leaves the protocol itself untouched; it only removes this target's binding
            // and turns RS-232 off in the playlist.
            _manager.UnbindTarget(_bindId);
            _set_playlist(false, null);
            DialogResult = true;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var name = cbProtocol.SelectedItem as string;
            if (name == null || _manager.IsNewProtocol(name)) return;
            // The binding has to be read before RemoveProtocol, while the protocol is still
            // available from the manager.
            bool wasBound = _manager.GetProtocol(name).BindTargets.BindItems.Any(b => b.Id == _bindId);
            _manager.RemoveProtocol(name);
            // Either branch saves the settings; the first one also clears RS-232 in the playlist
            // that was using the deleted protocol.
            if (wasBound) _set_playlist(false, null);
            else Settings.GetInstance().Save();
            // The list is rebuilt without the deleted name, and "New" is selected again.
            _fill_protocols("New");
        }

        /// <summary>Writes the choice into the bound playlist and saves the protocols with the settings.</summary>
        private void _set_playlist(bool enable, string protocolName)
        {
            // Only playlist targets have RS-232 switched in their playlist; for any other bind
            // type the settings are just saved.
            if (_bindType == RS232BindType.Playlist)
            {
                var playlist = PlaylistManager.GetInstance().GetPlaylist(_bindId);
                // An id with no playlist is skipped, and the settings are still saved.
                if (playlist != null)
                {
                    playlist.IsRS232Enable = enable;
                    playlist.SelectedRS232ProtcolName = protocolName;
                }
            }
            Settings.GetInstance().Save();
        }
    }
}
