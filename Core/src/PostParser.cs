/*
 * Turns the HTML of a single post page into a Post, using one regular expression per field; the
 * constructor builds them all once. ParsePost calls each field helper, takes its first match and
 * copies the results into the post and its author info. The author name and the body are required,
 * and each throws FormatException when absent. The title, community and userpic fall back to empty
 * strings.
 */
using System;
using System.Text.RegularExpressions;
using Core.LJElements;

namespace Core
{
    class PostParser
    {
        Regex _post_community_regexp;
        Regex _post_username_regexp;
        Regex _post_title_regexp;
        Regex _post_message_regexp;
        Regex _post_userpic_regexp;

        public PostParser()
        {
            string _post_username_template = @"<td class=""b-singlepost-author-userinfo"">.*?lj:user='(?<user>[\w\n-_]*?)'";
            _post_username_regexp = new Regex(_post_username_template, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);

            // Matches only when a community.gif image appears between the author block and the
            // date span; the first bold text after that image becomes the community name.
            string _post_community_template = @"<td class=""b-singlepost-author-userinfo"">.*?<img src='http://l-stat\.livejournal\.com/img/community\.gif.*?<b>(?<community>.*?)</b>.*?<span class=""b-singlepost-author-date"">";
            _post_community_regexp = new Regex(_post_community_template, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);

            // The prefix before the colon is dropped, so "<title>name: Hello</title>" yields
            // "Hello". The greedy capture runs to the last </title> on the page.
            string _post_title_template = @"<title>[\w\n_-]*:\s*(?<title>.*)</title>";
            _post_title_regexp = new Regex(_post_title_template, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);

            // The greedy capture runs to the last </div> that is followed by the clear-both br, so
            // nested divs inside the body are kept whole.
            string _post_message_template = @"<div class=""b-singlepost-body"">\s*(?<message>.*)</div>\s*<br style='clear: both' />";
            _post_message_regexp = new Regex(_post_message_template, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);

            string _post_userpic_template = @"<td class=""b-singlepost-author-userpic"">\s*<img src='(?<userpic>http://.*?)'";
            _post_userpic_regexp = new Regex(_post_userpic_template, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);
        }


        public Post ParsePost(string url, string html)
        {
            // GetUserName runs first, so a page without the author block throws before any other
            // field is read.
            string userName = GetUserName(html);
            string title = GetTitle(html);
            string community = GetCommunity(html);
            string message = GetMessage(html);
            string userpic = GetUserpic(html);

            UserInfo userInfo = new UserInfo() { UserName = userName, UserpicLink = userpic };
            // Info = { ... } and Community = { ... } are nested initializers that set properties
            // on objects the Post already holds. The Post must therefore create Info and Community
            // itself, or this line throws NullReferenceException.
            Post post = new Post() { Subj = title, Url = url, MainMessage = message, Info = { UserInformation = userInfo }, Community = { UserName = community } };

            return post;
        }

        private string GetUserpic(string html)
        {
            MatchCollection mcc = _post_userpic_regexp.Matches(html);
            string userpic = "";
            if (mcc.Count != 0)
            {
                userpic = mcc[0].Groups["userpic"].Value;
            }
            return userpic;
        }

        private string GetMessage(string html)
        {
            MatchCollection mcc = _post_message_regexp.Matches(html);
            String message = "";
            if (mcc.Count == 0)
            {
                // A page with no body match is rejected here instead of yielding an empty message,
                // and the exception passes straight out of ParsePost.
                throw new FormatException();
            }
            else
            {
                message = mcc[0].Groups["message"].Value;
            }
            return message;
        }

        private string GetTitle(string html)
        {
            MatchCollection mcc = _post_title_regexp.Matches(html);
            String title = "";
            if (mcc.Count != 0)
            {
                title = mcc[0].Groups["title"].Value;
            }
            return title;
        }

        private string GetUserName(string html)
        {
            MatchCollection mcc = _post_username_regexp.Matches(html);
            if (mcc.Count == 0)
            {
                throw new FormatException();
            }
            string userName = mcc[0].Groups["user"].Value;
            return userName;
        }

        private string GetCommunity(string html)
        {
            string community="";
            MatchCollection mcc = _post_community_regexp.Matches(html);
            if (mcc.Count != 0)
            {
                community = mcc[0].Groups["community"].Value;
            }
            return community;
        }
    }
}
