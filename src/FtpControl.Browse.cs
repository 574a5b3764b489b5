using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.IO;

namespace ZenteRex{
    public partial class FtpControl : UserControl{

        public bool FakeNode(TreeNode pTreeNodeToFake)
        {
            // Adds a placeholder child so the expand sign appears before the contents are known.
            bool bRet = false;
            if (pTreeNodeToFake != null && !pTreeNodeToFake.IsExpanded && pTreeNodeToFake.Nodes.Count == 0)
            {
                TreeNode newNode = new TreeNode("fake");
                newNode.Tag = "fake";
                pTreeNodeToFake.Nodes.Add(newNode);
                bRet = true;
            }

            return bRet;
        }

        public void AddDriveNode(TreeView tv, string name, string AccessLevel)
        {
	        TreeNode tn = new TreeNode(name);
            tn.Tag = AccessLevel;

            if (tv.ImageList != null && tv.ImageList.Images.Count > 0)
            {
                tn.ImageIndex = 0;
                tn.SelectedImageIndex = 0;
            }

            FakeNode(tn);

	        tv.Nodes.Add(tn);
        }

        public void AddDirFileNode(TreeView tv, TreeNode tn, string name, bool isDir)
        {
            TreeNode newTn = new TreeNode(name);

	 
	        if (isDir)
	        {
                if (tv.ImageList != null && tv.ImageList.Images.Count > 1)
                {
                    newTn.ImageIndex = 1;
                    newTn.SelectedImageIndex = 1;
                }

                FakeNode(newTn);
		        tn.Nodes.Add(newTn);
	        }
	        else
	        {
                if (tv.ImageList != null && tv.ImageList.Images.Count > 2)
                {
                    newTn.ImageIndex = 2;
                    newTn.SelectedImageIndex = 2;
                }

                tn.Nodes.Add(newTn);
 	        }
        }

        private void BuildSubList(System.Windows.Forms.TreeViewCancelEventArgs e)
        {
            // only handle Expand events, and only to build the subfolder tree list
            //
            if (e.Action == TreeViewAction.Expand)
            {
                try
                {
                    // The node's path as CreateFullPath joins it, for roots such as "C:\" and "/".
                    DirectoryInfo di = new DirectoryInfo(CreateFullPath(e.Node));

                    if (null != di)
                    {
                        //add directories
                        foreach (System.IO.FileSystemInfo fsi in di.GetFileSystemInfos())
                        {
		                    Type t = fsi.GetType();
		                    if (t == typeof(System.IO.DirectoryInfo))
		                    {
			                    DirectoryInfo d = (DirectoryInfo)fsi;
			                    AddDirFileNode(this.treeViewLocal, e.Node, d.Name, true);
		                    }
                        }
                    }
                }
                catch
                {
                    // An unreadable folder does not expand and keeps a placeholder so it can be
                    // tried again.
                    e.Cancel = true;
                    FakeNode(e.Node);
                }
            }
        }

	    private void BuildDriveList()
	    {
		    int i;

            #region local
            string[] dirs = new string[1];
		    try
		    {
                dirs = Directory.GetLogicalDrives(); 
		    }
		    catch
		    {
			    // The message becomes a tree node and shows the failure.
			    dirs.SetValue("Exception building drive list !", 0);
		    }

            for (i = 0; i < dirs.Length; i++)
            {
                AddDriveNode (this.treeViewLocal, dirs[i], "");
            }
            #endregion
        }


        private void treeViewLocal_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // get selected pathname and copy it into the path string
            this.localPath.DriveDir = CreateFullPath(e.Node);
            if (!localPath.DriveDir.EndsWith("\\") && !localPath.DriveDir.EndsWith("/"))
            {
                // The trailing backslash lets file names be appended directly.
                localPath.DriveDir = localPath.DriveDir + "\\"; // must end with a "\\", unless a file is given (layout already determined here)
            }
            this.localPath.FName = "";  // wipe out, since this notification comes from the directory pane
            this.label_local.Text = localPath.DriveDir;

            this.local_refresh();
        }

        private void treeViewLocal_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
	        if (e.Node.Nodes.Count > 0 && e.Node.Nodes[0].Tag != null && e.Node.Nodes[0].Tag.ToString() == "fake")
	        {
	            // Local folders are read only when expanded, replacing the placeholder.
	            e.Node.Nodes.Clear();
		        this.BuildSubList(e);
	        }
        }



        private string CreateFullPath(TreeNode tn)
        {
	        string s = tn.Text;
	        while (tn.Parent != null)
	        {
		        tn = tn.Parent;
		        // Drive roots already end with a separator ("C:\", "/"), so none is added twice.
		        if (tn.Text.EndsWith("\\") || tn.Text.EndsWith("/"))
		        {
			        s = tn.Text + s;
		        }
		        else
		        {
			        s = tn.Text + "\\" + s;
		        }
	        }
	        return s;
        }

 

        private void treeView_AfterCollapse(object sender, TreeViewEventArgs e)
        {
	        // Contents are thrown away so that they are read again on the next expand.
	        e.Node.Nodes.Clear();
	        // create dummy node for shrunk folder
	        //
	        TreeNode tn = new TreeNode("fake");
            tn.Tag = "fake";
	        e.Node.Nodes.Add(tn);
        }

        private void listView_local_Click(object sender, EventArgs e)
        {
            // mark and switch
            if (this.listView_local.SelectedItems.Count == 0)
            {
                return;
            }

            System.Windows.Forms.ListViewItem item = this.listView_local.SelectedItems[0];
            this.localPath.FName = item.Text;
            this.label_local.Text = CreateFullName(localPath);
        }

        private string CreateFullName(PathControl p)
        {
	        if (p.DriveDir.EndsWith("\\") || p.DriveDir.EndsWith("/"))
	        {
		        return p.DriveDir + p.FName;
	        }

            return p.DriveDir + "\\" + p.FName;
        }
   
        private void treeViewRemote_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
	        if (e.Node.Nodes.Count > 0 && e.Node.Nodes[0].Tag != null && e.Node.Nodes[0].Tag.ToString() == "fake")
	        {
	            // Remote subfolders are not listed; expanding only clears the placeholder.
	            e.Node.Nodes.Clear();
	        }

        }

        private void treeViewRemote_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {

	        // The folder cannot change while a request is running.
	        if (StateMachine != 0)
	        {
		        e.Cancel = true;
		        return;
	        }

            // update current path for the remote file browser
            this.remotePath.DriveDir = CreateFullPath(e.Node);
            this.remotePath.FName = "";  // wipe out, since this notification is one directory...
            this.label_remote.Text = remotePath.DriveDir;

            // added access level only available in streaming .xml requests
            this.LabelRemoteAccess.Text = "Access:" + e.Node.Tag.ToString();


            this.StateMachine = 2;  // start reading the new remote folder
        }

        private void treeViewRemote_Click(object sender, EventArgs e)
        {
	        // on click: display pane content of selected pane

	        // get position on screen clicked which folder

            System.Drawing.Point cl =treeViewRemote.PointToClient(System.Windows.Forms.Control.MousePosition);
            TreeNode NodeAtCursor = treeViewRemote.GetNodeAt(cl);
            

            if (NodeAtCursor == null)
            {
                return;
            }

            // Only a click on the node that is already selected reloads it; other nodes go through
            // BeforeSelect.
            if (NodeAtCursor != treeViewRemote.SelectedNode)
            {
                return;
            }

            if (StateMachine != 0)
                return;

            // update current path for the remote file browser

            this.remotePath.DriveDir = CreateFullPath(NodeAtCursor);
            this.remotePath.FName = "";  // wipe out, since this notification is one directory...
            this.label_remote.Text = remotePath.DriveDir;

            // added access level only available in streaming .xml requests
            this.LabelRemoteAccess.Text = "Access:" + NodeAtCursor.Tag.ToString();

            StateMachine = 2;  // start reading the new remote folder

            return;
        }

        private void listView_remote_Click(object sender, EventArgs e)
        {
            if (this.listView_remote.SelectedItems.Count == 0)
            {
                return;
            }

            System.Windows.Forms.ListViewItem item = this.listView_remote.SelectedItems[0];
            this.remotePath.FName = item.Text;
            this.label_remote.Text = CreateFullName(remotePath);
            // The Tag holds the access value from the directory record, empty without capability
            // bit 0.
            this.LabelRemoteAccess.Text = "Access:" + item.Tag.ToString();
        }

    }
}
