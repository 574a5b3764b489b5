/*
 * Handles the generic command dialog, the Insert and Delete keys and Enter in the file-mask boxes,
 * and removing an entry from the host list.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace ZenteRex{
	public partial class FtpControl : UserControl{

        private void Button_RemoteCommand_Click(object sender, EventArgs e)
        {
	        // Only starts when the protocol is idle, so an open request is never overwritten.
	        if (StateMachine != 0) // disabled, if busy
		        return;

	        CmdWin.ShowDialog();
	        if (CmdWin.DialogResult != DialogResult.OK)
	        {
		        return;
	        }

	        // The key is the dialog's list index; the value is parsed as decimal or as hex ("1Fh",
	        // "0x1F", "16#1F"), and text that cannot be parsed gives 0. The next tick sends it in
	        // state 12.
	        CommandKey = (uint)CmdWin.comboBoxCommands.SelectedIndex;
            CommandValue = (uint)AldarioHexOrIntStringToInt(CmdWin.textBox1.Text);
	        StateMachine = 12;

        }

        private void listView_remote_KeyUp(object sender, KeyEventArgs e)
        {
            // While the remote group is disabled (no connection, or a transfer running), the keys
            // do nothing.
            if (!this.groupBox_remote.Enabled)
                return;

	        switch (e.KeyCode) {
		        case Keys.Insert:
			        this.button_remote_rename_Click(sender, e);
			        break;
		        case Keys.Delete:
			        this.button_remote_delete_Click(sender, e);
			        break;
	        }
        }

        private void listView_remote_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // Keeps the selected remote file and its access label up to date when the selection
            // moves by keyboard.
            this.listView_remote_Click(sender, e);
        }
        private void textBoxRemoteMask_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Enter)
            {
                e.Handled = true;
                this.button_remote_refresh_Click(sender, e);
            }
        }

        private void textBoxLocalMask_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Enter)
            {
                e.Handled = true;
                this.button_local_refresh_Click(sender, e);
            }
        }

        private void buttonRemoveHost_Click(object sender, EventArgs e)
        {
	        // Removes the entry only when the box text matches an item exactly.
	        int i = combobox_connection.Items.IndexOf(combobox_connection.Text);
	        if (i >= 0)
	        {
		        combobox_connection.Items.RemoveAt(i);
	        }
        }
    }
}
