/*
 * Shows a post's link, subject, author, community, last update time, keywords and refresh flag in
 * a fixed-size dialog. The constructor copies the post's values into the controls and then calls
 * FillKeywords with the document. ok_Click writes the edited values back to the same post object
 * and then notifies the document.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Core.LJElements;

namespace LJWatcher.Gui
{
    /// <summary>
    /// Edits the given post in place, and only when Ok is pressed. Cancel closes without writing
    /// anything back.
    /// </summary>
    public class PostInfoDialog : Form
    {
        System.ComponentModel.IContainer components;
        TextBox subj;
        Label label2;
        TextBox author;
        Label label3;
        TextBox link;
        Label label4;
        TextBox community;
        CheckBox updateThis;
        Button cancel;
        Button ok;
        Label label5;
        TextBox lastUpdate;
        Label label1;
        Label label6;
        KeywordsEditor keywordsEditor;

        readonly Post _post;
        readonly Document _doc;

    	public PostInfoDialog(Document doc, Post post)
        {
        	// This must run first, because it creates the controls that the lines below fill.
        	InitializeComponent();
            _post = post;
            _doc = doc;
            link.Text = _post.Url;
            subj.Text = _post.Subj;
            author.Text = _post.Info.UserInformation.UserName;
            community.Text = _post.Community.UserName;
        	lastUpdate.Text = _post.LastUpdate.ToString();
            keywordsEditor.Keywords = _post.Keywords;

			// The checkbox is the inverse of Disabled: checked means the post keeps being
			// refreshed.
			updateThis.Checked = !_post.Disabled;
            keywordsEditor.FillKeywords(doc);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Enter and Escape act as Ok and Cancel, because AcceptButton and CancelButton are set at
        /// the end.
        /// </summary>
        void InitializeComponent()
        {
            subj = new TextBox();
            label2 = new Label();
            author = new TextBox();
            label3 = new Label();
            link = new TextBox();
            label4 = new Label();
            community = new TextBox();
            updateThis = new CheckBox();
            cancel = new Button();
            ok = new Button();
            label5 = new Label();
            lastUpdate = new TextBox();
            label1 = new Label();
            label6 = new Label();
            keywordsEditor = new KeywordsEditor();
            SuspendLayout();
            // 
            // subj
            // 
            subj.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            subj.Location = new System.Drawing.Point(211, 38);
            subj.Name = "subj";
            subj.Size = new System.Drawing.Size(270, 20);
            subj.TabIndex = 2;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(12, 67);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(37, 13);
            label2.TabIndex = 0;
            label2.Text = "Автор";
            // 
            // author
            // 
            author.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            author.Location = new System.Drawing.Point(211, 64);
            author.Name = "author";
            author.ReadOnly = true;
            author.Size = new System.Drawing.Size(270, 20);
            author.TabIndex = 3;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(12, 15);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(46, 13);
            label3.TabIndex = 0;
            label3.Text = "Ссылка";
            // 
            // link
            // 
            link.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            link.Location = new System.Drawing.Point(211, 12);
            link.Name = "link";
            link.ReadOnly = true;
            link.Size = new System.Drawing.Size(270, 20);
            link.TabIndex = 1;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(12, 93);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(70, 13);
            label4.TabIndex = 0;
            label4.Text = "Сообщество";
            // 
            // community
            // 
            community.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            community.Location = new System.Drawing.Point(211, 90);
            community.Name = "community";
            community.ReadOnly = true;
            community.Size = new System.Drawing.Size(270, 20);
            community.TabIndex = 4;
            // 
            // updateThis
            // 
            updateThis.AutoSize = true;
            updateThis.Location = new System.Drawing.Point(15, 181);
            updateThis.Name = "updateThis";
            updateThis.Size = new System.Drawing.Size(124, 17);
            updateThis.TabIndex = 7;
            updateThis.Text = "Обновляемый пост";
            updateThis.UseVisualStyleBackColor = true;
            // 
            // cancel
            // 
            cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new System.Drawing.Point(406, 214);
            cancel.Name = "cancel";
            cancel.Size = new System.Drawing.Size(75, 23);
            cancel.TabIndex = 9;
            cancel.Text = "Отмена";
            cancel.UseVisualStyleBackColor = true;
            // 
            // ok
            // 
            ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            ok.Location = new System.Drawing.Point(325, 214);
            ok.Name = "ok";
            ok.Size = new System.Drawing.Size(75, 23);
            ok.TabIndex = 8;
            ok.Text = "Ok";
            ok.UseVisualStyleBackColor = true;
            ok.Click += ok_Click;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(12, 119);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(158, 13);
            label5.TabIndex = 0;
            label5.Text = "Дата последнего обновления";
            // 
            // lastUpdate
            // 
            lastUpdate.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lastUpdate.Location = new System.Drawing.Point(211, 116);
            lastUpdate.Name = "lastUpdate";
            lastUpdate.ReadOnly = true;
            lastUpdate.Size = new System.Drawing.Size(270, 20);
            lastUpdate.TabIndex = 5;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(12, 41);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(61, 13);
            label1.TabIndex = 9;
            label1.Text = "Заголовок";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(12, 150);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(175, 13);
            label6.TabIndex = 10;
            label6.Text = "Ключевые слова (через запятую)";
            // 
            // keywordsEditor
            // 
            keywordsEditor.Keywords = new List<string>();
            keywordsEditor.Location = new System.Drawing.Point(211, 147);
            keywordsEditor.Name = "keywordsEditor";
            keywordsEditor.Size = new System.Drawing.Size(270, 20);
            keywordsEditor.TabIndex = 6;
            // 
            // PostInfoDialog
            // 
            AcceptButton = ok;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancel;
            ClientSize = new System.Drawing.Size(493, 249);
            Controls.Add(keywordsEditor);
            Controls.Add(label6);
            Controls.Add(label1);
            Controls.Add(ok);
            Controls.Add(cancel);
            Controls.Add(updateThis);
            Controls.Add(link);
            Controls.Add(label3);
            Controls.Add(lastUpdate);
            Controls.Add(label5);
            Controls.Add(community);
            Controls.Add(label4);
            Controls.Add(author);
            Controls.Add(label2);
            Controls.Add(subj);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Name = "PostInfoDialog";
            ShowInTaskbar = false;
            Text = "Свойства записи";
            ResumeLayout(false);
            PerformLayout();
        }

        void ok_Click(object sender, EventArgs e)
        {
            // Ok has no DialogResult of its own, so it is set here before Close to make ShowDialog
            // return OK.
            DialogResult = DialogResult.OK;
            // Only these three values are written back, since the link, author, community and last
            // update boxes are read-only.
            _post.Disabled = !updateThis.Checked;
            _post.Subj = subj.Text;
            _post.Keywords = keywordsEditor.Keywords;
            // Raised only after every field is written, so listeners see the finished edit.
            _doc.GeneratePostListChangeEvent();
            Close();
        }
    }
}
