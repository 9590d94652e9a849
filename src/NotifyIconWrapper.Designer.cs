using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace UdonBoardMaker
{
	public class NotifyIconWrapper : Component
	{

		/// <summary>
		/// 必要なデザイナー変数です。
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.NotifyIcon notifyIcon1;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Open;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Exit;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Update;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Template;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Non;

		/// <summary>
		/// コンストラクター
		/// </summary>
		public NotifyIconWrapper()
		{
			InitializeComponent();
		}

		/// <summary>
		/// コンストラクター
		/// </summary>
		public NotifyIconWrapper(System.ComponentModel.IContainer container)
		{
			container.Add(this);

			InitializeComponent();
		}

		#region イベントハンドラ

		private void toolStripMenuItem_Open_Click(object sender, EventArgs e)
		{
			((App)App.Current).ShowMainWindow();
		}

		private void toolStripMenuItem_Exit_Click(object sender, EventArgs e)
		{
			App.Current.Shutdown();
		}

		private void toolStripMenuItem_Update_Click(object sender, EventArgs e)
		{
			((App)App.Current).UpdateTemplateFiles();
		}

		private void toolStripMenuItem_Template_DropDownOpening(object sender, EventArgs e)
		{
			TemplateFileInfo[] fileInfos = ((App)App.Current).GetTemplateFiles();

			toolStripMenuItem_Template.DropDownItems.Clear();
			if (fileInfos.Length == 0)
			{
				toolStripMenuItem_Template.DropDownItems.Add(toolStripMenuItem_Non);
				return;
			}

			foreach (TemplateFileInfo fileInfo in fileInfos)
			{
				var item = new System.Windows.Forms.ToolStripMenuItem();
				item.Text = fileInfo.FileName;
				item.Tag = fileInfo;
				item.Click += TemplateMenuItem_Click;
				toolStripMenuItem_Template.DropDownItems.Add(item);
			}
		}

		private void TemplateMenuItem_Click(object sender, EventArgs e)
		{
			TemplateFileInfo fileInfo = (TemplateFileInfo)((System.Windows.Forms.ToolStripMenuItem)sender).Tag;
			if (fileInfo == null)
				return;

			TemplateUtil.MakeImageBoardFromClipboard(fileInfo);
		}

		private void notifyIcon1_DoubleClick(object sender, EventArgs e)
		{
			((App)App.Current).ShowMainWindow();
		}
		#endregion


		#region コンポーネント デザイナーで生成されたコード

		/// <summary> 
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region コンポーネント デザイナーで生成されたコード

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotifyIconWrapper));
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItem_Open = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem_Update = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Template = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_Non = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem_Exit = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip1.SuspendLayout();
			// 
			// notifyIcon1
			// 
			this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
			this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
			this.notifyIcon1.Text = "UdonBoardMaker";
			this.notifyIcon1.Visible = true;
			this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Open,
            this.toolStripSeparator1,
            this.toolStripMenuItem_Update,
            this.toolStripMenuItem_Template,
            this.toolStripSeparator2,
            this.toolStripMenuItem_Exit});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(332, 168);
			// 
			// toolStripMenuItem_Open
			// 
			this.toolStripMenuItem_Open.Name = "toolStripMenuItem_Open";
			this.toolStripMenuItem_Open.Size = new System.Drawing.Size(331, 38);
			this.toolStripMenuItem_Open.Text = "設定";
			this.toolStripMenuItem_Open.Click += new System.EventHandler(this.toolStripMenuItem_Open_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(328, 6);
			// 
			// toolStripMenuItem_Update
			// 
			this.toolStripMenuItem_Update.Name = "toolStripMenuItem_Update";
			this.toolStripMenuItem_Update.Size = new System.Drawing.Size(331, 38);
			this.toolStripMenuItem_Update.Text = "テンプレートのリストを更新";
			this.toolStripMenuItem_Update.Click += new System.EventHandler(this.toolStripMenuItem_Update_Click);
			// 
			// toolStripMenuItem_Template
			// 
			this.toolStripMenuItem_Template.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Non});
			this.toolStripMenuItem_Template.Name = "toolStripMenuItem_Template";
			this.toolStripMenuItem_Template.Size = new System.Drawing.Size(331, 38);
			this.toolStripMenuItem_Template.Text = "イメージボードを作成";
			this.toolStripMenuItem_Template.DropDownOpening += new System.EventHandler(this.toolStripMenuItem_Template_DropDownOpening);
			// 
			// toolStripMenuItem_Non
			// 
			this.toolStripMenuItem_Non.Enabled = false;
			this.toolStripMenuItem_Non.Name = "toolStripMenuItem_Non";
			this.toolStripMenuItem_Non.Size = new System.Drawing.Size(467, 44);
			this.toolStripMenuItem_Non.Text = "(テンプレートが登録されていません)";
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(328, 6);
			// 
			// toolStripMenuItem_Exit
			// 
			this.toolStripMenuItem_Exit.Name = "toolStripMenuItem_Exit";
			this.toolStripMenuItem_Exit.Size = new System.Drawing.Size(331, 38);
			this.toolStripMenuItem_Exit.Text = "終了";
			this.toolStripMenuItem_Exit.Click += new System.EventHandler(this.toolStripMenuItem_Exit_Click);
			this.contextMenuStrip1.ResumeLayout(false);
		}

		#endregion

		#endregion
	}
}
