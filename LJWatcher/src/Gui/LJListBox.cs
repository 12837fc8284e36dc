using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Core;
using Core.LJElements;

namespace LJWatcher.Gui
{
	public class LJListBox : UserControl
	{
		private IContainer components;
		private ListBox postsList;
		private ContextMenuStrip contextMenu;
		private ToolStripMenuItem infoStripMenuItem;
		private ToolStripMenuItem removeStripMenuItem;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem moveUpMenuItem;
		private ToolStripMenuItem moveDownMenuItem;
		private Panel LJListPanel;
		private Label label1;
		private ComboBox postsTypeShow;
		private Label label2;
		private ComboBox keywordsList;

		#region Private Methods and Definitions
		private Color DisabledSelTextColor = Color.Blue;
		private Color DisabledTextColor = Color.Gray;
		private Color EnabledSelTextColor = Color.Blue;
		private Color EnabledTextColor = Color.Black;

		#endregion

		#region Brushes and Such
		private SolidBrush _DisabledSelBrush;
		private SolidBrush _DisabledBrush;
		private SolidBrush _EnabledSelBrush;
		private SolidBrush _EnabledBrush;
		private Pen _linePen = new Pen(Color.Gray);

		#endregion

		#region Rending Fonts
		private Font _normalFont;
		private Font _updatedFont;
		#endregion

		#region Constructor and Destructor
		public LJListBox()
		{
			InitializeComponent();

			//setup the brushes
			_DisabledSelBrush = new SolidBrush(DisabledSelTextColor);
			_DisabledBrush = new SolidBrush(DisabledTextColor);
			_EnabledSelBrush = new SolidBrush(EnabledSelTextColor);
			_EnabledBrush = new SolidBrush(EnabledTextColor);

			//setup the fonts
			_normalFont = new Font(postsList.Font, FontStyle.Regular);
			_updatedFont = new Font(postsList.Font, FontStyle.Bold);

			//setup the post type to show
			postsTypeShow.Items.Clear();
			postsTypeShow.Items.Add("Все");
			postsTypeShow.Items.Add("Обновляемые");
			postsTypeShow.Items.Add("Непрочитанные");
			switch (Config.Instance.ShowPostType)
			{
				case PostType.All:
					postsTypeShow.SelectedIndex = 0;
					break;
				case PostType.Updated:
					postsTypeShow.SelectedIndex = 1;
					break;
				case PostType.Unread:
					postsTypeShow.SelectedIndex = 2;
					break;
				default:
					break;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			if (disposing)
			{
				_DisabledSelBrush.Dispose();
				_DisabledBrush.Dispose();
				_EnabledSelBrush.Dispose();
				_EnabledBrush.Dispose();
				_linePen.Dispose();
				_normalFont.Dispose();
				_updatedFont.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Component Designer generated code
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		///
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.postsList = new System.Windows.Forms.ListBox();
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.moveUpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.moveDownMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.removeStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.infoStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.LJListPanel = new System.Windows.Forms.Panel();
			this.postsTypeShow = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.keywordsList = new System.Windows.Forms.ComboBox();
			this.contextMenu.SuspendLayout();
			this.LJListPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// postsList
			// 
			this.postsList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.postsList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.postsList.FormattingEnabled = true;
			this.postsList.HorizontalScrollbar = true;
			this.postsList.ItemHeight = 35;
			this.postsList.Location = new System.Drawing.Point(3, 141);
			this.postsList.Name = "listBox";
			this.postsList.ScrollAlwaysVisible = true;
			this.postsList.Size = new System.Drawing.Size(238, 249);
			this.postsList.TabIndex = 0;
			this.postsList.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listBox_DrawItem);
            this.postsList.Resize += new System.EventHandler(this.listBox_Resize);
			this.postsList.SelectedIndexChanged += new System.EventHandler(this.listBox_SelectedIndexChanged);
            this.postsList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listBox_MouseDown);
            this.postsList.Click += new System.EventHandler(this.listBox_Click);
			// 
			// contextMenu
			// 
			this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.moveUpMenuItem,
            this.moveDownMenuItem,
            this.removeStripMenuItem,
            this.toolStripSeparator1,
            this.infoStripMenuItem});
			this.contextMenu.Name = "contextMenu";
			this.contextMenu.Size = new System.Drawing.Size(132, 98);
			// 
			// moveUpMenuItem
			// 
			this.moveUpMenuItem.Name = "moveUpMenuItem";
			this.moveUpMenuItem.Size = new System.Drawing.Size(131, 22);
			this.moveUpMenuItem.Text = "Вверх";
			this.moveUpMenuItem.Click += new System.EventHandler(this.moveUpMenuItem_Click);
			// 
			// moveDownMenuItem
			// 
			this.moveDownMenuItem.Name = "moveDownMenuItem";
			this.moveDownMenuItem.Size = new System.Drawing.Size(131, 22);
			this.moveDownMenuItem.Text = "Вниз";
			this.moveDownMenuItem.Click += new System.EventHandler(this.moveDownMenuItem_Click);
			// 
			// removeStripMenuItem
			// 
			this.removeStripMenuItem.Name = "removeStripMenuItem";
			this.removeStripMenuItem.Size = new System.Drawing.Size(131, 22);
			this.removeStripMenuItem.Text = "Удалить…";
			this.removeStripMenuItem.Click += new System.EventHandler(this.removeStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(128, 6);
			// 
			// infoStripMenuItem
			// 
			this.infoStripMenuItem.Name = "infoStripMenuItem";
			this.infoStripMenuItem.Size = new System.Drawing.Size(131, 22);
			this.infoStripMenuItem.Text = "Свойства…";
			this.infoStripMenuItem.Click += new System.EventHandler(this.infoStripMenuItem_Click);
			// 
			// LJListPanel
			// 
			this.LJListPanel.Controls.Add(this.keywordsList);
			this.LJListPanel.Controls.Add(this.label2);
			this.LJListPanel.Controls.Add(this.postsTypeShow);
			this.LJListPanel.Controls.Add(this.label1);
			this.LJListPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.LJListPanel.Location = new System.Drawing.Point(0, 0);
			this.LJListPanel.Name = "LJListPanel";
			this.LJListPanel.Size = new System.Drawing.Size(244, 135);
			this.LJListPanel.TabIndex = 1;
			// 
			// postsTypeShow
			// 
			this.postsTypeShow.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.postsTypeShow.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.postsTypeShow.FormattingEnabled = true;
			this.postsTypeShow.Location = new System.Drawing.Point(29, 31);
			this.postsTypeShow.Name = "postsTypeShow";
			this.postsTypeShow.Size = new System.Drawing.Size(212, 21);
			this.postsTypeShow.TabIndex = 1;
			this.postsTypeShow.SelectedIndexChanged += new System.EventHandler(this.postsTypeShow_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(3, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(109, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Показывать записи";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(3, 65);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(123, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "С ключевыми словами";
			// 
			// keywordsList
			// 
			this.keywordsList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.keywordsList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.keywordsList.FormattingEnabled = true;
			this.keywordsList.Location = new System.Drawing.Point(29, 81);
			this.keywordsList.Name = "keywordsList";
			this.keywordsList.Size = new System.Drawing.Size(212, 21);
			this.keywordsList.TabIndex = 3;
			this.keywordsList.SelectedIndexChanged += new System.EventHandler(this.keywordsList_SelectedIndexChanged);
			// 
			// LJListBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.LJListPanel);
			this.Controls.Add(this.postsList);
			this.Name = "LJListBox";
			this.Size = new System.Drawing.Size(244, 403);
			this.contextMenu.ResumeLayout(false);
			this.LJListPanel.ResumeLayout(false);
			this.LJListPanel.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#region Document
		private Document _doc;
		public Document Doc
		{
			get {
				return _doc;
			}

			set
			{
				if (_doc != null)
				{
					_doc.PostListChange -= _doc_PostListChange;
					_doc.SelectionChange -= _doc_SelectionChange;
				}
				_doc = value;
				if (_doc != null)
				{
					_doc.PostListChange += _doc_PostListChange;
					_doc.SelectionChange += _doc_SelectionChange;
				}

				UpdateKeywords();
				UpdateList();
			}
		}
		private SelectedPost[] _posts;
		private PostType GetPostType()
		{
			switch (postsTypeShow.SelectedIndex)
			{
				case 0:
					return PostType.All;
				case 1:
					return PostType.Updated;
				case 2:
					return PostType.Unread;
				default:
					return PostType.All;
			}
		}

		private void UpdateKeywords()
		{
			List<string> keywords = KeywordsManager.GetAllKeywords(_doc);
			string selKeyword = "";
			if (keywordsList.SelectedIndex >= 1)
			{
				selKeyword = (string)keywordsList.Items[keywordsList.SelectedIndex];
			}
			keywordsList.Items.Clear();
			keywordsList.Items.Add("Все");

			int selectedIndex = 0;
			for (int i = 0; i < keywords.Count; i++)
			{
				if (keywords[i].Length > 0)
				{
					keywordsList.Items.Add(keywords[i]);
					if (selKeyword == keywords[i])
					{
						selectedIndex = keywordsList.Items.Count - 1;
					}
				}
			}
			keywordsList.SelectedIndex = selectedIndex;
		}

		private void UpdateList()
		{
			if (_doc != null)
			{
				string selKeyword = "";
				if (keywordsList.SelectedIndex >= 1)
				{
					selKeyword = (string)keywordsList.Items[keywordsList.SelectedIndex];
				}

				_posts = PostFilter.SelectPosts(_doc, GetPostType(), selKeyword);
				postsList.Items.Clear();
				for (int i = 0; i < _posts.Length; i++)
				{
					postsList.Items.Add("");
					if (_doc.SelectedIndex == _posts[i].SrcNumber)
					{
						postsList.SelectedIndex = i;
					}
				}
				Invalidate();
			}
		}
		#endregion

		#region Document Functions
		void _doc_SelectionChange(object sender, EventArgs args)
		{
			UpdateList();
		}

		void _doc_PostListChange(object sender, EventArgs args)
		{
			UpdateList();
			UpdateKeywords();
		}
		#endregion

		#region List Functions
		private void listBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if ((_doc != null) && (postsList.SelectedIndex != -1))
				_doc.SelectedIndex = _posts[postsList.SelectedIndex].SrcNumber;
		}

		private void listBox_DrawItem(object sender, DrawItemEventArgs e)
		{
			e.DrawBackground();
			if (_doc != null)
			{
				int selectedIndex = _doc.SelectedIndex;
				int itemIndex = e.Index;

				if (itemIndex != -1)
				{
					Brush br;
					if (!_posts[itemIndex].Post.Disabled)
					{
						br = (selectedIndex == _posts[itemIndex].SrcNumber) ? _EnabledSelBrush : _EnabledBrush;
					}
					else
					{
						br = (selectedIndex == _posts[itemIndex].SrcNumber) ? _DisabledSelBrush : _DisabledBrush;
					}
					string subj = (
						(
							_posts[itemIndex].Post.Subj == null 
						)
						|| (
							_posts[itemIndex].Post.Subj.Length == 0
						)
					) ? "---" : _posts[itemIndex].Post.Subj;
					string text = new StringBuilder().AppendFormat(
						"{0} \n({1}) - {2}/{3}", 
                        subj, 
						_posts[itemIndex].Post.Info.UserInformation.UserName,
						_posts[itemIndex].Post.AllCommentsCount,
						_posts[itemIndex].Post.NewCommentsCount
					).ToString();

                    Font fnt = _posts[itemIndex].Post.IsNewCommentsParent ? _updatedFont : _normalFont;
					StringFormat sf = new StringFormat();
					sf.LineAlignment = StringAlignment.Center;
					sf.Alignment = StringAlignment.Center;
					e.Graphics.DrawString(text, fnt, br, e.Bounds, sf);
					sf.Dispose();
					e.Graphics.DrawLine(_linePen, 
						0, e.Bounds.Bottom - 1, e.Bounds.Width, e.Bounds.Bottom - 1);
				}
			}
		}

		private void infoStripMenuItem_Click(object sender, EventArgs e)
		{
			if ((_doc != null) && (_doc.SelectedIndex != -1))
			{
				PostInfoDialog info = new PostInfoDialog(_doc, _doc[_doc.SelectedIndex]);
				info.ShowDialog();
			}
		}
        #endregion

        private void listBox_Click(object sender, EventArgs e)
        {
        }

        private void listBox_MouseDown(object sender, MouseEventArgs e)
        {
            if ((e.Button == MouseButtons.Right) &&
                (postsList.SelectedIndex != -1))
            {
                int ix = postsList.IndexFromPoint(e.Location);
                if (ix != -1)
                {
                    if (ix != postsList.SelectedIndex)
                    {
                        postsList.SelectedIndex = ix;
                    }
                    contextMenu.Show(postsList, e.Location);
                }
            }
        }

        private void removeStripMenuItem_Click(object sender, EventArgs e)
        {
            MainFunctions.RemoveSelectedPost(_doc);
        }

        private void listBox_Resize(object sender, EventArgs e)
        {
            postsList.Invalidate();
        }

        private void moveUpMenuItem_Click(object sender, EventArgs e)
        {
            if ((_doc != null) && (_doc.SelectedIndex != -1))
            {
                _doc.MovePostUp(_doc.SelectedIndex);
            }
        }

        private void moveDownMenuItem_Click(object sender, EventArgs e)
        {
            if ((_doc != null) && (_doc.SelectedIndex != (_doc.Count - 1)))
            {
                _doc.MovePostDown(_doc.SelectedIndex);
            }
        }

        public void EnabledCriticActions(bool enabled)
        {
            moveUpMenuItem.Enabled = enabled;
            moveDownMenuItem.Enabled = enabled;
            infoStripMenuItem.Enabled = enabled;
            removeStripMenuItem.Enabled = enabled;
        }

        private void postsTypeShow_SelectedIndexChanged(object sender, EventArgs e)
        {
            Config.Instance.ShowPostType = GetPostType();
            UpdateList();
        }

        private void keywordsList_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateList();
        }
	}
}
