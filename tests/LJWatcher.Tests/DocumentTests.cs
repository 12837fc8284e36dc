/*
 * Unit tests for Document, PostFilter and KeywordsManager, built on small in-memory post and
 * comment trees made by NewComment and NewPost. They cover filtering by kind and keyword, the
 * events and selection when moving and removing posts, carrying read marks over by comment id on
 * update, and a save and load round trip through a temporary file. The assembly attribute runs all
 * tests one at a time, because GuiTests and LoaderTests change the shared Config.Instance and
 * GuiTests writes posts.dat beside the binaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Core;
using Core.LJElements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LJWatcher.Tests
{
    public class DocumentTests
    {
        internal static Comment NewComment(int id, bool read, params Comment[] replies)
        {
            Comment comment = new Comment { Id = id, IsRead = read, MainMessage = "комментарий " + id };
            foreach (Comment reply in replies)
                comment.AddComment(reply);
            return comment;
        }

        internal static Post NewPost(string subj, params Comment[] comments)
        {
            Post post = new Post { Subj = subj, Url = "http://testuser.livejournal.com/" + subj + ".html" };
            foreach (Comment comment in comments)
                post.AddComment(comment);
            return post;
        }

        /// <summary>
        /// SrcNumber is expected to be the post's index in the document, so these arrays read as
        /// document positions.
        /// </summary>
        static int[] Sources(SelectedPost[] posts)
        {
            return Array.ConvertAll(posts, p => p.SrcNumber);
        }

        [Fact]
        public void FilterSelectsByKindAndKeyword()
        {
            Document doc = new Document();
            Post disabled = NewPost("a", NewComment(1, false));
            disabled.Disabled = true;
            disabled.Keywords = KeywordsManager.FromString(" Work , news");
            Post read = NewPost("b", NewComment(2, true));
            read.Keywords = KeywordsManager.FromString("news");
            doc.AddPost(disabled);
            doc.AddPost(read);
            // Post 0 is disabled but has an unread comment, post 1 is fully read, and post 2 is
            // read at the top with unread reply 4.
            doc.AddPost(NewPost("c", NewComment(3, true, NewComment(4, false))));

            Assert.Equal(new[] { 0, 1, 2 }, Sources(PostFilter.SelectPosts(doc, PostType.All, "")));
            // Updated leaves out the disabled post 0 whatever its read state, while Unread keeps
            // any post with an unread comment at any depth, disabled or not.
            Assert.Equal(new[] { 1, 2 }, Sources(PostFilter.SelectPosts(doc, PostType.Updated, "")));
            Assert.Equal(new[] { 0, 2 }, Sources(PostFilter.SelectPosts(doc, PostType.Unread, "")));
            Assert.Equal(new[] { 0, 1 }, Sources(PostFilter.SelectPosts(doc, PostType.All, "news")));
            Assert.Equal(new[] { 1 }, Sources(PostFilter.SelectPosts(doc, PostType.Updated, "news")));
            // Keywords are trimmed and lowercased: " Work , news" is stored as work, news in its
            // own order, while GetAllKeywords gives the distinct set sorted.
            Assert.Equal(new List<string> { "news", "work" }, KeywordsManager.GetAllKeywords(doc));
            Assert.Equal("work, news", KeywordsManager.ToString(disabled.Keywords));
        }

        [Fact]
        public void MoveAndRemoveKeepTheSelectionOnItsPost()
        {
            Document doc = new Document();
            Post a = NewPost("a"), b = NewPost("b"), c = NewPost("c");
            doc.AddPost(a);
            doc.AddPost(b);
            doc.AddPost(c);
            int listChanges = 0, selectionChanges = 0;
            doc.PostListChange += (s, e) => listChanges++;
            doc.SelectionChange += (s, e) => selectionChanges++;

            // A move with -1, up from the first index or down from the last changes nothing and
            // fires no PostListChange.
            doc.MovePostUp(-1);
            doc.MovePostDown(-1);
            doc.SelectedIndex = 0;
            doc.MovePostUp(0);
            doc.MovePostDown(2);
            Assert.Equal(0, listChanges);
            Assert.Same(a, doc[0]);

            doc.MovePostDown(0);
            Assert.Equal(new[] { b, a, c }, new[] { doc[0], doc[1], doc[2] });
            Assert.Equal(1, doc.SelectedIndex);
            // From b, a, c with a selected at 1, moving c up from 2 swaps it with a, so the
            // selection follows a to 2.
            doc.MovePostUp(2);
            Assert.Equal(new[] { b, c, a }, new[] { doc[0], doc[1], doc[2] });
            Assert.Equal(2, doc.SelectedIndex);
            doc.SelectedIndex = 2;
            // Only one SelectionChange is expected so far, though the selection has moved twice
            // and was set again to the same index.
            Assert.Equal(1, selectionChanges);

            // Removing b above the selection shifts a to 1 and keeps it selected; removing the
            // selected a clears the selection to -1 and is the second SelectionChange, and the
            // four list changes are two moves and two removals.
            doc.RemovePost(0);
            Assert.Same(a, doc[doc.SelectedIndex]);
            doc.RemovePost(1);
            Assert.Equal(-1, doc.SelectedIndex);
            Assert.Equal(2, selectionChanges);
            Assert.Equal(4, listChanges);
            Assert.Same(c, doc[0]);
        }

        [Fact]
        public void UpdateKeepsReadMarksByIdAndTheUsersFields()
        {
            Document doc = new Document();
            Post stored = NewPost("мой", NewComment(1, true, NewComment(2, true)), NewComment(3, false));
            stored.Keywords = new List<string> { "x" };
            stored.Disabled = true;
            doc.AddPost(stored);
            bool changed = false;
            doc.PostListChange += (s, e) => changed = true;

            Comment reply = NewComment(4, false);
            Comment second = NewComment(2, false, reply);
            Comment first = NewComment(1, false, second);
            Post loaded = NewPost("с сайта", first, NewComment(3, false), NewComment(5, false));
            // Stored marks are 1 and 2 read, 3 unread; the loaded tree is 1 > 2 > 4, then 3 and 5,
            // all unread.
            doc.UpdatePost(0, loaded);

            Assert.True(changed);
            // The loaded object replaces the stored one but takes back its Subj, Keywords and
            // Disabled, and LastUpdate becomes the current time.
            Assert.Same(loaded, doc[0]);
            Assert.Equal("мой", loaded.Subj);
            Assert.Equal(new List<string> { "x" }, loaded.Keywords);
            Assert.True(loaded.Disabled);
            Assert.True((DateTime.Now - loaded.LastUpdate).TotalMinutes < 1);
            // Ids 1 and 2 regain their read marks, so 4, 3 and 5 are new; 1 and 2 are flagged as
            // parents of a new comment, and first counts only reply 4 below it.
            Assert.True(first.IsRead && second.IsRead);
            Assert.False(reply.IsRead);
            Assert.Same(second, reply.Parent);
            Assert.True(first.IsNewCommentsParent && second.IsNewCommentsParent);
            Assert.False(reply.IsNewCommentsParent);
            Assert.Equal(5, loaded.AllCommentsCount);
            Assert.Equal(3, loaded.NewCommentsCount);
            Assert.Equal(1, first.NewCommentsCount);

            doc.MarkRead(0);
            Assert.Equal(0, loaded.NewCommentsCount);
            Assert.False(loaded.IsNewCommentsParent);
        }

        [Fact]
        public void SaveAndLoadKeepTheTreeAndReadMarks()
        {
            string file = Path.GetTempFileName();
            try
            {
                Document doc = new Document();
                doc.PostListChange += (s, e) => { };
                Post post = NewPost("a", NewComment(1, true, NewComment(2, false)));
                post.Keywords = new List<string> { "x" };
                doc.AddPost(post);
                doc.SelectedIndex = 0;
                doc.Save(file);

                Document loaded = Document.Load(file);
                Assert.Equal(1, loaded.Count);
                Assert.Equal(0, loaded.SelectedIndex);
                Comment first = loaded[0].Comments[0];
                Comment second = first.Comments[0];
                Assert.True(first.IsRead);
                Assert.False(second.IsRead);
                Assert.Same(first, second.Parent);
                Assert.Same(loaded[0], first.Parent);
                Assert.Equal(new List<string> { "x" }, loaded[0].Keywords);
            }
            finally
            {
                File.Delete(file);
            }
            // Loading a file that no longer exists is expected not to throw and to give no
            // selection.
            Assert.Equal(-1, Document.Load(file).SelectedIndex);
        }
    }
}
