/*
 * Drives the Windows Forms side through real forms: MainForm loading and saving posts.dat beside
 * the test binaries, HtmlTemplate rendering a post from the template folder there, and
 * PostInfoDialog writing edits back to a Document. Controls are found by name and worked by
 * setting values or clicking, as a user would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Core;
using Core.LJElements;
using LJWatcher.Gui;
using Xunit;

namespace LJWatcher.Tests
{
    public class GuiTests
    {
        static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches nested controls too; a name with no match makes the [0] index throw and
            // fails the test.
            return (T)parent.Controls.Find(name, true)[0];
        }

        [Fact]
        public void MainFormShowsTheSavedPostsAndMarksTheShownPostRead()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "posts.dat");
            Document doc = new Document();
            doc.AddPost(DocumentTests.NewPost("a", DocumentTests.NewComment(1, false)));
            doc.AddPost(DocumentTests.NewPost("b", DocumentTests.NewComment(2, false, DocumentTests.NewComment(3, false))));
            // MainForm is expected to read posts.dat when built and write it again when closed, so
            // the file is written first and loaded back afterwards.
            doc.Save(file);
            try
            {
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    ListBox list = Find<ListBox>(form, "listBox");
                    Assert.Equal(2, list.Items.Count);
                    list.SelectedIndex = 1;
                    // Lets the selection change be handled before closing; selecting post 1 should
                    // mark its two new comments read and save index 1, while post 0 keeps its one
                    // new comment.
                    Application.DoEvents();
                    form.Close();
                }
                Document saved = Document.Load(file);
                Assert.Equal(1, saved.SelectedIndex);
                Assert.Equal(0, saved[1].NewCommentsCount);
                Assert.Equal(1, saved[0].NewCommentsCount);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TemplateMarksNewCommentsAndTheirParents()
        {
            Post post = DocumentTests.NewPost("Заголовок",
                DocumentTests.NewComment(1, true, DocumentTests.NewComment(2, false)),
                DocumentTests.NewComment(3, true));
            post.Info.UserInformation.UserName = "testuser";
            HtmlTemplate template = new HtmlTemplate(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "template"));

            string html = template.MakeHtml(post, 300);
            Assert.Contains("Заголовок", html);
            Assert.Contains("http://testuser.livejournal.com/profile", html);
            Assert.Contains("новых: 1", html);
            Assert.Contains("class=\"newcommentparent\" id=\"t1\"", html);
            // Comment 1 is read but has new reply 2, so it gets the parent class; the reply one
            // level down is expected with a 50px indent, and read comment 3 with the plain class.
            Assert.Contains("class=\"newcomment\" id=\"t2\" style=\"margin-left: 50px\"", html);
            Assert.Contains("class=\"comment\" id=\"t3\"", html);
            Assert.DoesNotContain("{", html.Substring(html.IndexOf("</style>")));

            // NewOnlyComments is a shared setting, so finally puts it back; with it on, read
            // comment 3 with nothing new under it is left out.
            Config.Instance.NewOnlyComments = true;
            try
            {
                html = template.MakeHtml(post, 300);
            }
            finally
            {
                Config.Instance.NewOnlyComments = false;
            }
            Assert.Contains("id=\"t2\"", html);
            Assert.DoesNotContain("id=\"t3\"", html);
        }

        [Fact]
        public void PostInfoDialogWritesBackOnlyOnOk()
        {
            Document doc = new Document();
            Post post = DocumentTests.NewPost("старый");
            post.Keywords = new List<string> { "x" };
            doc.AddPost(post);
            int changes = 0;
            doc.PostListChange += (s, e) => changes++;

            using (PostInfoDialog dialog = new PostInfoDialog(doc, post))
            {
                dialog.Show();
                Find<TextBox>(dialog, "subj").Text = "не сохранится";
                // Cancel must leave the post untouched and fire no PostListChange.
                Find<Button>(dialog, "cancel").PerformClick();
            }
            Assert.Equal("старый", post.Subj);
            Assert.Equal(0, changes);

            using (PostInfoDialog dialog = new PostInfoDialog(doc, post))
            {
                dialog.Show();
                Find<TextBox>(dialog, "subj").Text = "новый";
                Find<KeywordsEditor>(dialog, "keywordsEditor").Keywords = new List<string> { "x", "Y " };
                Find<CheckBox>(dialog, "updateThis").Checked = false;
                // On OK the subject is written, "Y " is trimmed and lowercased, unchecking
                // updateThis sets Disabled, and the document reports exactly one change.
                Find<Button>(dialog, "ok").PerformClick();
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
            Assert.Equal("новый", post.Subj);
            Assert.Equal(new List<string> { "x", "y" }, post.Keywords);
            Assert.True(post.Disabled);
            Assert.Equal(1, changes);
        }
    }
}
