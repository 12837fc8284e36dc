/*
 * Extracts comment data from page HTML with regular expressions that the constructor builds once
 * and every call reuses. GetCommentsFromPage splits the page into one chunk per comment.
 * ParseComment then runs each field expression against its chunk and builds a Comment with user,
 * userpic, parent, message, date and a thread link. GetCommentsPositions works separately over the
 * whole page and returns each comment id with its nesting depth. Missing fields fall back to empty
 * strings or zero, but an empty numeric capture makes int.Parse throw FormatException.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Core.LJElements;

namespace Core
{
    class CommentsParser
    {
        /// <summary>
        /// Captures the nesting level from the b-tree-twig-N class and the comment id from the
        /// data-tid="tN" attribute that follows it; only GetCommentsPositions uses it.
        /// </summary>
        Regex _comment_info_regexp;
        /// <summary>
        /// Captures a comment id and its body. The lazy body stops at the first closing run of
        /// three divs with exactly this spacing, so markup that spaces these tags differently
        /// yields no comments.
        /// </summary>
        Regex _comment_regexp;
        Regex _comment_user_regexp;
        Regex _comment_userpic_regexp;
        Regex _comment_parent_regexp;
        Regex _comment_message_regexp;
        Regex _comment_date_regexp;

        public CommentsParser()
	    {
            string _comment_info_template = @"<div class=""b-tree-twig b-tree-twig-(?<indent>\d*)"".*?data-tid=""t(?<id>\d*)"">";
            _comment_info_regexp = new Regex(_comment_info_template, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);

            string _comment_template = @"data-tid=""t(?<id>\d*?)"">(?<comment>.*?)\s*?</div> </div>  </div>";
            _comment_regexp = new Regex(_comment_template, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);


            string _comment_user_template = @"<div class=""b-leaf.*?data-displayname=""(?<user>[\w\n-_]*?)""";
            _comment_user_regexp = new Regex(_comment_user_template, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);

            string _comment_userpic_template = @"<span class=""b-leaf-userpic-inner"">\s*<img src=""(?<userpic>http://.*?)""";
            _comment_userpic_regexp = new Regex(_comment_userpic_template, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);

            string _comment_parent_template = @"<li class=""b-leaf-actions-item b-leaf-actions-permalink"">.*?thread=(?<parent>\d*).*?</a>\s*</li>";
            _comment_parent_regexp = new Regex(_comment_parent_template, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);


            // The lazy capture stops at the first </div> followed by the b-leaf-footer div and
            // excludes surrounding whitespace; inner HTML is kept as is.
            string _comment_message_template = @"<div class=""b-leaf-article"">\s*(?<message>.*?)\s*</div>\s*<div class=""b-leaf-footer"">";
            _comment_message_regexp = new Regex(_comment_message_template, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);

            string _comment_date_template = @"<span class=""b-leaf-createdtime"">(?<date>.*?)</span>";
            _comment_date_regexp = new Regex(_comment_date_template, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);
	    }


        public List<Comment> GetCommentsFromPage(string url, string flathtml)
        {
            List<Comment> _comments = new List<Comment>();

            MatchCollection mcc = _comment_regexp.Matches(flathtml);
            foreach (Match m in mcc)
            {
                // The id comes from the outer match, and each field helper searches only the chunk
                // between data-tid and the closing divs.
                Comment comment = ParseComment(m.Groups["comment"].Value, int.Parse(m.Groups["id"].Value), url);
                _comments.Add(comment);
            }
            return _comments;
        }

        /// <summary>
        /// Возвращает список объектов CommentPosition, полученный из коментариев на странице
        /// </summary>
        /// <param name="html_page">HTML-код страницы</param>
        /// <returns>Список CommentPosition</returns>
        public List<CommentPosition> GetCommentsPositions(string html_page)
        {
            MatchCollection mcc = _comment_info_regexp.Matches(html_page);
            List<CommentPosition> positions_array = new List<CommentPosition>();
            CommentPosition position;

           
            foreach (Match m in mcc)
            {
                // The indent is shifted to start at zero: class b-tree-twig-1 gives depth 0, and
                // b-tree-twig-3 gives depth 2.
                position = new CommentPosition(int.Parse(m.Groups["id"].Value), int.Parse(m.Groups["indent"].Value) - 1);
                positions_array.Add(position);
            }

            return positions_array;
        }
        /// <summary>
        /// comment.Info is assigned into rather than created here, so a new Comment must already
        /// hold an Info object.
        /// </summary>
        Comment ParseComment(string html, int id, string posturl)
        {
            string userName = GetUserName(html);
            string userpic = GetUserpic(html);
            int parentId = GetParentId(html);
            string mainMessage = GetMessage(html);
            string date = GetDate(html);
            // Both placeholders take the id, so posturl "P" and id 42 give "P?thread=42#t42".
            string url = string.Format("{0}?thread={1}#t{1}", posturl, id);
            Comment comment = new Comment() { Id = id, ParentId = parentId, MainMessage = mainMessage, Url = url };
            comment.Info.Date = date;
            UserInfo userInformation = new UserInfo() { UserName = userName, UserpicLink = userpic };
            comment.Info.UserInformation = userInformation;
            return comment;
        }

        /// <summary>
        /// Returns the raw, unparsed text of the first b-leaf-createdtime span, or an empty string
        /// when there is no such span.
        /// </summary>
        private string GetDate(string html)
        {
            string date = "";
            MatchCollection mcc = _comment_date_regexp.Matches(html);
            if (mcc.Count != 0)
            {
                date = mcc[0].Groups["date"].Value;
            }
            return date;
        }

        private string GetMessage(string html)
        {
            string mainMessage = "";
            MatchCollection mcc = _comment_message_regexp.Matches(html);
            if (mcc.Count != 0)
            {
                mainMessage = mcc[0].Groups["message"].Value;
            }
            return mainMessage;
        }

        /// <summary>
        /// Reads the thread number from the first permalink action item. It returns 0 when there is
        /// no such item and throws FormatException when thread= is followed by no digits.
        /// </summary>
        private int GetParentId(string html)
        {
            MatchCollection mcc = _comment_parent_regexp.Matches(html);
            int parentId = 0;
            if (mcc.Count != 0)
            {
                parentId = int.Parse(mcc[0].Groups["parent"].Value);
            }
            return parentId;
        }

        private string GetUserpic(string html)
        {
            MatchCollection mcc = _comment_userpic_regexp.Matches(html);
            string userpic = "";
            if (mcc.Count != 0)
            {
                userpic = mcc[0].Groups["userpic"].Value;
            }
            return userpic;
        }

        private string GetUserName(string html)
        {
            MatchCollection mcc = _comment_user_regexp.Matches(html);
            string userName = "";
            if (mcc.Count != 0)
            {
                userName = mcc[0].Groups["user"].Value;
            }
            return userName;
        }
    }
}
