/*
 * Lets the user turn individual plugin parts on or off in a checkbox tree and shows the selected
 * plugin's details beside it. On load, the saved enabled flags are copied into a local dictionary.
 * The tree is then built with one root per plugin and group nodes for main controls, workers and
 * syncers, and the checkboxes are set from that copy. Check events keep parents and children
 * consistent and write each leaf's state back to the copy. OK stores the copy in settings and has
 * the owner reload plugins, while Cancel only closes, so the saved settings stay as they were.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using S9PalCommon;

namespace S9Pal
{
	// HACK: From http://www.dreamincode.net/forums/index.php?showtopic=107329
	class DoubleClicklessTreeView : TreeView
	{
		protected override void WndProc(ref Message m)
		{
			// Message 0x203 is answered with a zero result and never reaches the base handler;
			// every other message is processed normally.
			if (m.Msg == 0x203)
			{
				m.Result = IntPtr.Zero;
			}
			else
			{
				base.WndProc(ref m);
			}
		}
	}

	public class PluginsForm : Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private DoubleClicklessTreeView pluginTreeView;
		private System.Windows.Forms.Label pluginInfoLabel;

		/// <summary>
		/// Working copy of the enabled flags, keyed by the component type's full name held in each
		/// leaf node's Tag; it reaches settings only on OK.
		/// </summary>
		Dictionary<String, bool> localPluginComponentEnabled;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.pluginInfoLabel = new System.Windows.Forms.Label();
			this.pluginTreeView = new DoubleClicklessTreeView();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(399, 328);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(308, 328);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// pluginInfoLabel
			// 
			this.pluginInfoLabel.Location = new System.Drawing.Point(291, 18);
			this.pluginInfoLabel.MaximumSize = new System.Drawing.Size(200, 0);
			this.pluginInfoLabel.Name = "pluginInfoLabel";
			this.pluginInfoLabel.Size = new System.Drawing.Size(200, 290);
			this.pluginInfoLabel.TabIndex = 4;
			// 
			// pluginTreeView
			// 
			this.pluginTreeView.CheckBoxes = true;
			this.pluginTreeView.Location = new System.Drawing.Point(12, 12);
			this.pluginTreeView.Name = "pluginTreeView";
			this.pluginTreeView.Size = new System.Drawing.Size(277, 339);
			this.pluginTreeView.TabIndex = 1;
			this.pluginTreeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.pluginTreeView_AfterCheck);
			this.pluginTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.pluginTreeView_AfterSelect);
			// 
			// PluginsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(492, 360);
			this.Controls.Add(this.pluginInfoLabel);
			this.Controls.Add(this.pluginTreeView);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "PluginsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Plugins";
			this.Load += new System.EventHandler(this.PluginsForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Recursively copies this node's checked state to every descendant; each assignment raises
		/// AfterCheck with a non-user action, so it does not cascade downward again from there.
		/// </summary>
		void CheckSubNodes(TreeNode node)
		{
			for (int i = 0; i < node.Nodes.Count; i++)
			{
				node.Nodes[i].Checked = node.Checked;
				CheckSubNodes(node.Nodes[i]);
			}
		}

		void UpdateTreeViewCheckBoxes(TreeNodeCollection topNodes)
		{
			foreach (TreeNode node in topNodes)
			{
				// Only leaf nodes carry a string Tag; plugin roots hold the IPlugin and group
				// nodes have no Tag, so both are skipped. Every string tag must already be a key
				// in the dictionary, because the indexer is used for the lookup.
				if (node.Tag != null && node.Tag is IPlugin == false)
				{
					node.Checked = localPluginComponentEnabled[node.Tag as string];
				}
				UpdateTreeViewCheckBoxes(node.Nodes);
			}
		}

		public PluginsForm()
		{
			InitializeComponent();
		}

		private void PluginsForm_Load(object sender, EventArgs e)
		{
			// A copy, so edits made in the form leave settings alone until OK.
			localPluginComponentEnabled = new Dictionary<string, bool>(Global.Settings.PluginComponentEnabled);

			pluginTreeView.BeginUpdate();

			int pluginCount = 0;
			foreach (AvailablePlugin plugin in Global.Plugins.AvailablePlugins)
			{
				TreeNode pluginNode = new TreeNode(plugin.Instance.Name);
				pluginNode.Tag = plugin.Instance;
				pluginTreeView.Nodes.Add(pluginNode);
				TreeNode mainControlsNode = null;
				if (plugin.Instance.MainControls.Count > 0)
				{
					// pluginCount equals the index of the root just added, because exactly one
					// root is added for every plugin.
					mainControlsNode = pluginTreeView.Nodes[pluginCount].Nodes.Add("Main Controls");
				}

				// Create nodes for each main control
				foreach (IMainControl mainControl in plugin.Instance.MainControls)
				{
					TreeNode mainControlNode = new TreeNode(mainControl.DisplayTitle);
					mainControlNode.Tag = mainControl.GetType().ToString();
					mainControlsNode.Nodes.Add(mainControlNode);
				}

				TreeNode workersNode = null;
				if (plugin.Instance.Workers.Count > 0)
				{
					workersNode = pluginTreeView.Nodes[pluginCount].Nodes.Add("Workers");
				}

				// Create nodes for each worker
				foreach (Worker worker in plugin.Instance.Workers)
				{
					TreeNode workerNode = new TreeNode(worker.Name);
					workerNode.Tag = worker.GetType().ToString();
					workersNode.Nodes.Add(workerNode);
				}

				TreeNode syncersNode = null;
				if (plugin.Instance.Syncers.Count > 0)
				{
					syncersNode = pluginTreeView.Nodes[pluginCount].Nodes.Add("Syncers");
				}

				// Create nodes for each syncer
				foreach (Syncer syncer in plugin.Instance.Syncers)
				{
					TreeNode syncerNode = new TreeNode(syncer.Name);
					syncerNode.Tag = syncer.GetType().ToString();
					syncersNode.Nodes.Add(syncerNode);
				}

				pluginCount++;
			}

			pluginTreeView.EndUpdate();

			// Runs after all nodes exist; setting each leaf raises AfterCheck, which also checks
			// the parent groups and roots upward.
			UpdateTreeViewCheckBoxes(pluginTreeView.Nodes);
		}

		private void pluginTreeView_AfterCheck(object sender, TreeViewEventArgs e)
		{
			// Only a user click or key pushes the new state down; checks set in code, from here or
			// from children, only propagate upward.
			if (e.Action == TreeViewAction.ByMouse || e.Action == TreeViewAction.ByKeyboard)
				CheckSubNodes(e.Node);
			if (e.Node.Parent != null)
			{
				if (e.Node.Checked)
				{
					e.Node.Parent.Checked = true;
				}
				else
				{
					// Clears the parent only when the loop reaches the last sibling without
					// finding a checked one; the parent's own AfterCheck then repeats this one
					// level higher.
					for (int i = 0; i < e.Node.Parent.Nodes.Count; i++)
					{
						if (e.Node.Parent.Nodes[i].Checked)
							break;
						if (i == e.Node.Parent.Nodes.Count - 1)
						{
							e.Node.Parent.Checked = false;
						}
					}
				}
			}
			// Add new checkboxes to dictionary
			if (e.Node.Tag != null && e.Node.Tag is IPlugin == false)
			{
				localPluginComponentEnabled[e.Node.Tag as String] = e.Node.Checked;
			}
		}

		private void pluginTreeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Walks up to the root, whose Tag is the plugin, so selecting any node shows its
			// plugin's details.
			TreeNode rootNode = e.Node;
			while (rootNode.Parent != null)
			{
				rootNode = rootNode.Parent;
			}

			IPlugin plugin = rootNode.Tag as IPlugin;

			pluginInfoLabel.Text = plugin.Name + "\n" + plugin.Version + "\n\n" + plugin.Description + "\n\nWritten by " + plugin.Author + ".";
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// Replaces the stored dictionary with this copy; the owner, which must be a MainForm,
			// then purges and reloads plugins to apply it.
			Global.Settings.PluginComponentEnabled = localPluginComponentEnabled;
			(Owner as MainForm).PurgePlugins();
			(Owner as MainForm).LoadPlugins();
			Close();
		}
	}
}
