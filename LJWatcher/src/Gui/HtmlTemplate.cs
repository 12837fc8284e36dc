/*
 * Renders a post and its comment tree into one HTML page by filling placeholder tokens in text
 * templates read from one directory. The constructor loads the post, comment and page templates
 * once. MakeHtml re-reads the stylesheet on every call and builds the post block. It then walks
 * the comment tree depth-first, appending one block per comment, and finally substitutes all
 * pieces into the page template. Each comment's nesting depth sets its indent.
 */
using System;
using System.Text;
using System.IO;

namespace LJWatcher.Gui
{
    public class HtmlTemplate
    {
        private const string _postFileName = "post.htm";
        private const string _commentFileName = "comment.htm";
        private const string _styleFileName = "style.css";
        private const string _templateFileName = "template.htm";
        /// <summary>
        /// Template directory with at most one trailing backslash removed; it is substituted for
        /// {dir} in every template.
        /// </summary>
        private string _dir;
        private string _postTemplate;
        private string _commentTemplate;
        private string _commonTemplate;

        public HtmlTemplate(string dir)
        {
            // dir must not be null. Only one trailing backslash is stripped, so " C:\tpl\ "
            // becomes "C:\tpl".
            _dir = dir.Trim();
            if (_dir.EndsWith("\\"))
            {
                _dir = _dir.Substring(0, _dir.Length - 1);
            }
            string postFileName = Path.Combine(_dir, _postFileName);
            string commentFileName = Path.Combine(_dir, _commentFileName);
            string commonFileName = Path.Combine(_dir, _templateFileName);

            // All three templates are read here, so a missing or unreadable file makes
            // construction throw; style.css is not touched until MakeHtml.
            _postTemplate = LoadTemplate(postFileName);
            _commentTemplate = LoadTemplate(commentFileName);
            _commonTemplate = LoadTemplate(commonFileName);
        }

        public string MakeHtml(Core.LJElements.Post post, int height)
        {
            string style = "";
            string styleFileName = Path.Combine(_dir, _styleFileName);
            // The stylesheet is opened with the reader's default encoding, unlike the templates,
            // and is read again on each call.
            using (TextReader reader = new StreamReader(styleFileName))
            {
                style = reader.ReadToEnd();
            }
            string postHTML = MakePostHtml(post);
            string commentsHTML = "";
            // The post's own block comes from MakePostHtml; the walk starts at depth 0 on the
            // post, whose null Parent keeps it from being rendered again, so top-level comments
            // get depth 1.
            MakeAllCommentsHtml(post, ref commentsHTML, 0, post.Url);

            // Each Replace runs over the whole buffer in sequence. Text inserted by an earlier
            // step that contains a later token, such as {dir} inside style.css, is substituted as
            // well.
            StringBuilder builder = new StringBuilder(_commonTemplate);
            builder.Replace("{style}", style);
            builder.Replace("{post}", postHTML);
            builder.Replace("{comments}", commentsHTML);
            builder.Replace("{dir}", _dir);
            builder.Replace("{spaceheight}", height.ToString());
            return builder.ToString();
        }

        /// <summary>
        /// Pre-order traversal: a comment is appended before its replies, so every reply follows
        /// its parent in the output. Any message with a non-null Parent is cast to Comment.
        /// </summary>
        private void MakeAllCommentsHtml(Core.LJElements.MessageBase mess, ref string html, int space, string posturl)
        {
            Core.LJElements.Comment[] comments = mess.Comments;
            if (mess.Parent != null)
            {
                Core.LJElements.Comment comment = (Core.LJElements.Comment)mess;
                html += MakeSingleCommentHtml(comment, space, posturl);
            }
            for (int i = 0; i < comments.Length; i++)
            {
                    // With NewOnlyComments off, every child is visited. With it on, a child and
                    // its whole subtree are skipped unless the child is unread or marked
                    // IsNewCommentsParent.
                    if (
                        !Core.Config.Instance.NewOnlyComments
                        || comments[i].IsNewCommentsParent
                        || !comments[i].IsRead
                    )
                    {
                        MakeAllCommentsHtml(comments[i], ref html, space + 1, posturl);
                    }
            }
        }

        private string LoadTemplate(string fname)
        {
            string res = "";
            // Templates are decoded as Windows code page 1251, not the default encoding.
            using (TextReader reader = new StreamReader(fname, Encoding.GetEncoding(1251)))
            {
                res = reader.ReadToEnd();
            }
            return res;
        }

        private string MakePostHtml(Core.LJElements.Post post)
        {
            // The img tag is emitted only for a non-empty userpic link; otherwise the token is
            // replaced by an empty string.
            string userpic = 
                (post.Info.UserInformation.UserpicLink.Length != 0) 
                    ? "<img hspace='3' src='" + post.Info.UserInformation.UserpicLink + "'/>" 
                    : "";

            StringBuilder builder = new StringBuilder(_postTemplate);
            builder.Replace("{userpic}", userpic);
            builder.Replace("{subj}",    post.Subj);
            builder.Replace("{profile}", post.Info.UserInformation.ProfileLink);
            builder.Replace("{journal}", post.Info.UserInformation.JournalLink);
            builder.Replace("{username}",post.Info.UserInformation.UserName);
            builder.Replace("{message}", post.MainMessage);
            builder.Replace("{source}",  post.Url);
            builder.Replace("{upics}",   post.Info.UserInformation.UserPicsLink);
            builder.Replace("{calendar}",post.Info.UserInformation.CalendarLink);
            builder.Replace("{friends}", post.Info.UserInformation.FriendsLink);
            builder.Replace("{memories}",post.Info.UserInformation.MemoriesLink);
            builder.Replace("{dir}",     _dir);
            builder.Replace("{commname}",post.Community.UserName);
            builder.Replace("{commlink}",post.Community.JournalLink);
            // The date and counts are formatted with the current culture's ToString.
            builder.Replace("{lastupdate}",post.LastUpdate.ToString());
            builder.Replace("{commentscount}",post.AllCommentsCount.ToString());
            builder.Replace("{newcommentscount}",post.NewCommentsCount.ToString());
            return builder.ToString();
        }

        private string MakeSingleCommentHtml(Core.LJElements.Comment comment, int space, string posturl)
        {
            string userpic =
                (comment.Info.UserInformation.UserpicLink.Length != 0)
                    ? "<img align='left' hspace='3' src='" + comment.Info.UserInformation.UserpicLink + "'/>"
                    : "";
            // Unread always wins: an unread comment gets "newcomment" even if it is also a
            // new-comments parent.
            string commentclass;
            if (comment.IsRead)
            {
                if (comment.IsNewCommentsParent)
                {
                    commentclass = "newcommentparent";
                }
                else
                {
                    commentclass = "comment";
                }
            }
            else
            {
                commentclass = "newcomment";
            }
            StringBuilder builder = new StringBuilder(_commentTemplate);
            builder.Replace("{posturl}", posturl);
            // The indent grows by 25 per level, so a reply at depth 3 gets 75.
            builder.Replace("{space}", (25 * space).ToString());
            builder.Replace("{commentclass}", commentclass);
            builder.Replace("{subj}",    comment.Subj);
            builder.Replace("{profile}", comment.Info.UserInformation.ProfileLink);
            builder.Replace("{journal}", comment.Info.UserInformation.JournalLink);
            builder.Replace("{username}",comment.Info.UserInformation.UserName);
            builder.Replace("{message}", comment.MainMessage);
            builder.Replace("{userpic}", userpic);
            builder.Replace("{upics}",   comment.Info.UserInformation.UserPicsLink);
            builder.Replace("{calendar}",comment.Info.UserInformation.CalendarLink);
            builder.Replace("{friends}", comment.Info.UserInformation.FriendsLink);
            builder.Replace("{memories}",comment.Info.UserInformation.MemoriesLink);
            builder.Replace("{dir}",     _dir);
            builder.Replace("{commentdate}", comment.Info.Date);
            builder.Replace("{link}", comment.Url);
            builder.Replace("{id}", comment.Id.ToString());
            // Top-level comments have the post as Parent, which is not a Comment, so their
            // {parentid} becomes "0".
            Core.LJElements.Comment parentComment = comment.Parent as Core.LJElements.Comment;
            if (parentComment != null)
            {
                builder.Replace("{parentid}", parentComment.Id.ToString());
            }
            else
            {
                builder.Replace("{parentid}", "0");
            }
            return builder.ToString();
        }
    }
}
