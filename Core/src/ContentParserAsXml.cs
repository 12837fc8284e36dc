/*
 * Turns the HTML of one journal page into a Post. The constructor stores the text, URL, log and
 * cookies, then Parse rewrites the text into well-formed XML through PrepareContent and loads it.
 * It then reads the author block, subject, body and tags from fixed positions in the tree.
 * GetComments rebuilds the comment tree from the comment tables in page order, using indent width
 * to find each comment's parent. Collapsed comments and a following comment page are fetched
 * through PostLoader with the same log and cookies and merged in. Any unexpected page shape ends
 * in FormatException.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using Core.LJElements;
using Core.Log;

namespace Core
{
	public class ContentParserAsXml
	{
		string _content;
		ILog _log;

		CookieCollection _cookies;

		public Post ParsedPost { get { return _message; } }
		Post _message = new Post();

		/// <summary>
		/// Shared by all instances and never reset, so every deleted-comment placeholder gets a
		/// distinct negative Id (-1, -2, -3 and so on) across all pages parsed in the process.
		/// </summary>
		static int _deletedCommentId = -1;

		/// <summary>
		/// Parsing runs inside the constructor, so a page that cannot be read throws here. The url
		/// is stored before Parse because the error path in Parse logs it.
		/// </summary>
		public ContentParserAsXml(string content, string url, ILog log, CookieCollection cookies)
		{
			_content = content;
			_log = log;
			_cookies = cookies;

			_message.Url = url;
			Parse();
		}

		void Parse()
		{
			XmlDocument xmlDoc = new XmlDocument();
			// The raw text must be rewritten before loading because XmlDocument rejects unclosed
			// HTML tags and script blocks.
			PrepareContent();
			try
			{
				xmlDoc.LoadXml(_content);
			}
			catch (XmlException e)
			{
				// The URL and the full rewritten content are logged, then the error is rethrown as
				// FormatException, so callers see one exception type for every malformed page.
				_log.WriteLine(e.Message);
				_log.WriteLine(_message.Url);
				_log.WriteLine("\r\n\r\n" + _content);
				throw new FormatException(e.Message, e);
			}
			XmlElement rootElement = xmlDoc.DocumentElement;
			// The first table under the root holds the author and, for a community post, the
			// community; GetInfo fills Info and Community from it.
			XmlNodeList tables = rootElement.GetElementsByTagName("table");
			if (tables.Count == 0)
				throw new FormatException();
			XmlElement infoTableRoot = tables[0] as XmlElement;
			if (infoTableRoot == null)
				throw new FormatException();
			GetInfo(infoTableRoot);
			// Only the first div directly under the wrapping content root is taken as the post
			// body. Its InnerXml is kept whole as the message, and the subject and tags are read
			// from inside it.
			XmlNodeList divs = rootElement.SelectNodes("div[1]");
			if(divs.Count == 0)
				throw new FormatException();
			XmlElement divMessage = divs[0] as XmlElement;
			if (divMessage == null)
				throw new FormatException();
			_message.Subj = GetSubj(divMessage);
			string message = divMessage.InnerXml;
			_message.MainMessage = message;
			_message.Tags = GetTags(divMessage);
			// These are the anchors in the comment-page navigation tables, used below to find a
			// link to a further comment page.
			XmlNodeList allAs = rootElement.SelectNodes("div[@id='Comments']/blockquote/table/tr/td/a");

			XmlNode nodeComm = rootElement.SelectSingleNode("div[@id='Comments']/form[@id='multiform']");

			// A page without the multiform form is treated as having no comments.
			if(nodeComm != null)
			{
				XmlElement divComm = nodeComm as XmlElement;
				GetComments(divComm, _message);
				if(allAs.Count > 1)
				{
					// Index Count / 2 - 1 picks the last link of the first half of the list; with
					// 4 links that is index 1. A next page is loaded only when that link's text is
					// >>.
					XmlElement a = allAs[allAs.Count / 2 - 1] as XmlElement;
					if(a != null)
					{
						string atext = a.InnerText;
						if(atext == ">>")
						{
							string hrefstr = a.GetAttribute("href");
							string url;
							// An empty community name means a personal journal. The relative href
							// gets a fixed host prefix when it contains the author's name between
							// slashes. Otherwise it is appended, without its leading slash, to the
							// author's journal link.
							if (_message.Community.UserName.Length == 0)
							{
								if (hrefstr.IndexOf("/" + _message.Info.UserInformation.UserName + "/") != -1)
									url = "http://users.livejournal.com" + hrefstr;
								else
									url = _message.Info.UserInformation.JournalLink + hrefstr.Substring(1);
							}
							else
								url = "http://community.livejournal.com" + hrefstr;
							// The comments read from the next page are appended in order after
							// those already taken from this page.
							PostLoader loader = new PostLoader(url, _log, _cookies);
							Post post = loader.LoadedPost;
							for (int i = 0; i < post.Comments.Length; i++)
							{
								_message.AddComment(post.Comments[i]);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks comment tables in document order and keeps parent as the node most recently added,
		/// so each entry attaches to the nearest earlier node one level above it. The climb loops
		/// follow Parent until that node's Level equals level - 1 or is 0. For example, after
		/// comments at levels 1, 2 and 3, a level-2 table climbs from the level-3 node to the
		/// level-1 node and attaches there.
		/// </summary>
		void GetComments(XmlElement divComm, MessageBase message)
		{
			XmlNodeList tableComments = divComm.SelectNodes("table");
			MessageBase parent = message;
			for(int nTableIndex = 0; nTableIndex < tableComments.Count;  nTableIndex++)
			{
				XmlElement table = tableComments[nTableIndex] as XmlElement;
				string tableidStr = table.GetAttribute("id");
				// A table without an id is a collapsed or deleted comment. Only its indent image
				// and, if present, a link to that comment's own page are available.
				if(tableidStr.Length == 0)
				{
					XmlNode imgNode = table.SelectSingleNode("tr/td/img");
					if (imgNode == null)
						throw new FormatException();
					XmlElement imgElement = imgNode as XmlElement;
					if (imgElement == null)
						throw new FormatException();
					int imgWidth = int.Parse(imgElement.GetAttribute("width"));
					// The indent is 25 pixels per level: width 0 gives level 1, and width 50 gives
					// 50 / 25 + 1 = 3.
					int level = imgWidth / 25 + 1;
					while (level != parent.Level + 1 && parent.Level > 0)
						parent = parent.Parent;
					// If the climb stopped at a node exactly one level up, the entry goes under
					// it. Otherwise only the no-link case below adds anything.
					if(level == parent.Level + 1)
					{
						XmlNode aNode = table.SelectSingleNode("tr/td/a");
						if (aNode == null)
						{
							// No link means the comment was deleted. A placeholder keeps the
							// thread shape and becomes parent, so replies under it nest correctly.
							Comment comment = new Comment();
							comment.Subj = "Deleted";
							comment.Level = parent.Level + 1;
							parent.AddComment(comment);
							comment.Id = _deletedCommentId--;
							parent = comment;
						}
						else
						{
							XmlElement aElement = aNode as XmlElement;
							if (aElement == null)
								throw new FormatException();
							string commentUrl = aElement.GetAttribute("href");
							// The collapsed comment is loaded from its own page, and everything
							// that page yields is attached under the current parent. Parent does
							// not advance, so following siblings still attach at this level.
							PostLoader loader = new PostLoader(commentUrl, _log, _cookies);
							Comment[] comments = loader.LoadedPost.Comments;
							for(int i = 0; i < comments.Length; i++)
							{
								parent.AddComment(comments[i]);
							}
						}
					}
					else
					{
						XmlNode aNode = table.SelectSingleNode("tr/td/a");
						if (aNode == null)
						{
							while (level != parent.Level + 1 && parent.Level > 0)
								parent = parent.Parent;
							// The placeholder's Level comes from where the climb stopped
							// (parent.Level + 1), not from the level read from the indent.
							Comment comment = new Comment();
							comment.Subj = "Deleted";
							comment.Level = parent.Level + 1;
							parent.AddComment(comment);
							comment.Id = _deletedCommentId--;
							parent = comment;
						}
					}
				}
				else
				{
					// Full comments carry their own level. The same climb places them, and each
					// becomes parent for the deeper entries that follow.
					Comment comment = GetFullComment(table);
					int level = comment.Level;
					while (level != parent.Level + 1 && parent.Level > 0)
						parent = parent.Parent;
					parent.AddComment(comment);
					parent = comment;
				}
			}
		}

		/// <summary>
		/// The table id is ljcmt followed by the numeric id, and that id also names the header cell
		/// cmtbar&lt;id&gt;, where the subject and userpic are found. The author, body, date and
		/// link come from fixed paths in the table. Optional parts default to empty strings, while
		/// a missing indent image throws.
		/// </summary>
		Comment GetFullComment(XmlElement table)
		{
			int id = GetId(table);
			// An exact src match works because PrepareContent rewrites the alternate host of this
			// image to this one.
			XmlNode dotgifNode = table.SelectSingleNode("tr/td/img[@src='http://stat.livejournal.com/img/dot.gif']");
			if (dotgifNode == null)
				throw new FormatException();
			XmlElement dotgifElement = dotgifNode as XmlElement;
			if (dotgifElement == null)
				throw new FormatException();
			int imgWidth = int.Parse(dotgifElement.GetAttribute("width"));
			int level = imgWidth / 25 + 1;

			string subj = "";
			string barIdStr = "cmtbar" + id.ToString();
			string subjxpath = new StringBuilder().AppendFormat("tr/td[@id='{0}']/font/b", barIdStr).ToString();
			XmlNode subjNode = table.SelectSingleNode(subjxpath);
			if (subjNode != null)
			{
				XmlElement subjElement = subjNode as XmlElement;
				if (subjElement != null)
					subj = subjElement.InnerText;
			}

			string iconxpath = new StringBuilder().AppendFormat("tr/td[@id='{0}']/img", barIdStr).ToString();
			XmlNode iconNode = table.SelectSingleNode(iconxpath);
			if (iconNode != null)
			{
				XmlElement iconElement = iconNode as XmlElement;
				if (iconElement != null)
					iconElement.GetAttribute("src");
			}

			string usernamexpath = "tr/td/span[@class='ljuser']/a/b";
			string username = "";
			XmlNode usernameNode = table.SelectSingleNode(usernamexpath);
			if (usernameNode != null)
				username = usernameNode.InnerText;

			// The body is the cell of the second row. InnerXml keeps its markup.
			string messageXPathQuery = "tr[2]/td";
			XmlNode messageNode = table.SelectSingleNode(messageXPathQuery);
			string message = messageNode.InnerXml; //'InnerText' returns without <lj-embed></lj-embed> tags
			string userpicUrl = "";
			// Within the header cell, the userpic is the left-aligned img.
			string userpicTransformXpath = new StringBuilder().AppendFormat("tr/td[@id='{0}']/img[@align='left']", barIdStr).ToString();
			XmlNode userpicNode = table.SelectSingleNode(userpicTransformXpath);
			if (userpicNode != null)
			{
				XmlElement userpicElement = userpicNode as XmlElement;
				userpicUrl = userpicElement.GetAttribute("src");
			}
			string date = GetCommentDate(table);
			string commentUrl = GetCommentLink(table);
			Comment comment = new Comment();
			comment.Level = level;
			comment.Id = id;
			comment.Info.UserInformation.UserName = username;
			comment.Info.UserInformation.UserpicLink = userpicUrl;
			comment.Subj = subj;
			comment.MainMessage = message;
			comment.Info.Date = date;
			comment.Info.Link = commentUrl;

			string log = new StringBuilder().AppendFormat("\r\nId: {0}\r\nUsername: {1}\r\nUserpic: {2}\r\nLevel: {3}\r\nSubj: {4}\r\nMessage: {5}\r\n", 
				comment.Id, comment.Info.UserInformation.UserName, 
				comment.Info.UserInformation.UserpicLink, comment.Level, 
				comment.Subj, comment.MainMessage).ToString();

			return comment;
		}

		static int GetId(XmlElement table)
		{
			string tableidStr = table.GetAttribute("id");
			// An id attribute such as ljcmt123 becomes 123. int.Parse throws if anything but
			// digits remains.
			int id = int.Parse(tableidStr.Replace("ljcmt", ""));
			return id;
		}

		/// <summary>
		/// Tags are the texts of every anchor in the body div's tables. With none, the list is
		/// empty, never null.
		/// </summary>
		List<string> GetTags(XmlElement div)
		{
			XmlNodeList tagNodeList = div.SelectNodes("table/tr/td/a");
			List<string> tags = new List<string>();
			if (tagNodeList.Count != 0)
			{
				for (int i = 0; i < tagNodeList.Count; i++)
				{
					XmlElement tag = tagNodeList[i] as XmlElement;
					if(tag != null)
						tags.Add(tag.InnerText);
				}
			}
			return tags;
		}

		string GetSubj(XmlElement div)
		{
			// The subject is the first b inside i inside a size +1 font directly under the body
			// div.
			XmlNodeList allb = div.SelectNodes("font[@size=\"+1\"]/i/b");
			if (allb.Count == 0)	//if comment does not have subject
				return "";
			XmlElement b = allb[0] as XmlElement;
			if (b == null)
				throw new FormatException();
			string subj = b.InnerText;
			return subj;
		}

		/// <summary>
		/// Cuts every onclick='return… attribute, from its start through the first single quote at
		/// least 10 characters on, which is past the opening quote at offset 8. Each search resumes
		/// at the cut point.
		/// </summary>
		void Removeonclick()
		{
			int oncl = 0;
			while ((oncl = _content.IndexOf("onclick='return", oncl)) != -1)
			{
				int end = _content.IndexOf('\'', oncl + 10);

				string first = _content.Substring(0, oncl);
				string second = _content.Substring(end + 1);
				_content = first + second;
			}
		}

		void PrepareContent()
		{
			// The page is wrapped in one content root so that several top-level HTML elements form
			// a single XML document. The DOCTYPE names a DTD file in a dtd folder next to the
			// executable.
			string dtdpath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), @"dtd\xhtml1-transitional-small.dtd");
			_content = new StringBuilder().AppendFormat("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"file://{0}\"><content>{1}</content>", dtdpath, _content).ToString();

			Removeonclick();

			// Doubled closing anchors are collapsed because the extra one has no start tag and
			// would fail the load.
			_content = _content.Replace("</a></a>", "</a>");

			_content = HtmlToXhml.CorrectHtml(_content);
			// Each listed tag has its closing tags deleted and its opening tags made self-closing.
			// For p this leaves an empty <p/> before each paragraph's text.
			HtmlToXml("img");
			HtmlToXml("br");
			HtmlToXml("hr");
			HtmlToXml("input");
			HtmlToXml("p");
			RemoveScript();

			_content = _content.Replace("<div class='clear'></div>\n      \n      </div>", "");
			_content = _content.Replace("http://stat.livejournal.sup.com/img/dot.gif", "http://stat.livejournal.com/img/dot.gif");

			// Only the first iframe is removed, and only if it opens before the first closing tag.
			// The 9 is the length of </iframe>.
			int iframepos = _content.IndexOf("<iframe src=");
			int iframeendpos = _content.IndexOf("</iframe>");
			if(iframepos != -1 && iframeendpos != -1 && iframepos < iframeendpos)
			{
				string iframe = _content.Substring(iframepos, iframeendpos - iframepos + 9);
				string first = _content.Substring(0, iframepos);
				string second = _content.Substring(iframeendpos + 9);
				_content = first + second;
			}

		}

		/// <summary>
		/// Removes script blocks one per call, recursing until none remain. Each pass cuts from
		/// &lt;script through the following &lt;/script&gt;, and an opening tag without a closing
		/// one throws.
		/// </summary>
		void RemoveScript()
		{
			int scriptPos = _content.IndexOf("<script");
			if (scriptPos == -1)
				return;

			int scriptEndPos = _content.IndexOf("</script>", scriptPos);
			if (scriptEndPos == -1)
				throw new FormatException();

			string first = _content.Substring(0, scriptPos);
			string second = _content.Substring(scriptEndPos + 9);
			_content = first + second;
			RemoveScript();
		}

		/// <summary>
		/// Deletes all closing tags of the name, then inserts / before the next &gt; of each
		/// opening tag that is followed by whitespace or &gt;. So &lt;br&gt; becomes &lt;br/&gt;,
		/// &lt;img src=x/&gt; is left unchanged, and a longer name such as &lt;pre&gt; does not
		/// match p.
		/// </summary>
		void HtmlToXml(string tag)
		{
			_content = _content.Replace("</" + tag + ">", "");
			int picPos = 0;
			while ((picPos = _content.IndexOf("<" + tag, picPos)) != -1)
			{
				if (char.IsWhiteSpace(_content, picPos + tag.Length + 1) || _content[picPos + tag.Length + 1] == '>')
				{
					picPos = _content.IndexOf(">", picPos + 1);
					if (picPos == -1)
						throw new FormatException();
					string first = _content.Substring(0, picPos);
					string second = _content.Substring(picPos);
					if (_content[picPos - 1] != @"/"[0])
						_content = first + @"/" + second;
				}
				else
					picPos++;
			}
		}

		/// <summary>
		/// The first ljuser span is the author, and a second one marks a community post and
		/// supplies its name. With no span at all it throws.
		/// </summary>
		void GetInfo(XmlElement infoTable)
		{
			UserInfo info = new UserInfo();
			info.UserpicLink = GetUserPic(infoTable);
			XmlNodeList nameList = infoTable.SelectNodes("tr/td/span[@class=\"ljuser\"]");
			if (nameList.Count < 1)
				throw new FormatException();
			XmlElement nameSpan = nameList[0] as XmlElement;
			if (nameSpan == null)
				throw new FormatException();
			info.UserName = GetUserName(nameSpan);
			if (nameList.Count > 1) //if community
			{
				UserInfo communityInfo = new UserInfo();
				XmlElement commSpan = nameList[1] as XmlElement;
				communityInfo.UserName = GetCommName(commSpan);
				_message.Community = communityInfo;
			}
			_message.Info.UserInformation = info;
		}

		string GetUserName(XmlElement span)
		{
			XmlNodeList refList = span.SelectNodes("a/attribute::href");
			if (refList.Count < 2)
				throw new FormatException();
			XmlAttribute refAtribute = refList[1] as XmlAttribute;
			string acstart = @"http://";
			string acend = @".livejournal.com";
			string userName = GetStringBetween(refAtribute.Value, acstart, acend);
			if (userName == "users")
			{
				userName = GetStringBetween(refAtribute.Value, @"http://users.livejournal.com/", @"/");
			}
			return userName;
		}

		string GetCommName(XmlElement span)
		{
			XmlNodeList refList = span.SelectNodes("a/attribute::href");
			if (refList.Count < 2)
				throw new FormatException();
			XmlAttribute refAtribute = refList[1] as XmlAttribute;
			string acstart = @"http://community.livejournal.com/";
			string acend = @"/";
			string userName = GetStringBetween(refAtribute.Value, acstart, acend);
			return userName;
		}

		static string GetStringBetween(string journallink, string leftstring, string rightstring)
		{
			int acLeft = journallink.IndexOf(leftstring);
			if (acLeft == -1)
				throw new FormatException();

			int acRight = journallink.IndexOf(rightstring, acLeft + leftstring.Length);
			if (acRight == -1)
				throw new FormatException();

			string userName = journallink.Substring(acLeft + leftstring.Length, acRight - (acLeft + leftstring.Length));

			return userName;
		}

		string GetCommentDate(XmlElement infoTable)
		{
			// The date is the text of the first size -1 font in the table, or empty when there is
			// none.
			XmlNodeList dateList = infoTable.SelectNodes("tr/td/font[@size=\"-1\"]");
			if (dateList.Count == 0)
				return "";
			XmlElement dateFont = dateList[0] as XmlElement;
			if (dateFont == null)
				throw new FormatException();
			return dateFont.InnerText;
		}

		string GetCommentLink(XmlElement infoTable)
		{
			XmlNodeList allLinks = infoTable.SelectNodes("tr/td/font[@size=\"-1\"]/a");
			if (allLinks.Count == 0)
				return "";
			XmlElement linkEl = allLinks[0] as XmlElement;
			if (linkEl == null)
				throw new FormatException();
			XmlAttributeCollection attrs = linkEl.Attributes;
			XmlAttribute hrefAttr = (XmlAttribute)attrs.GetNamedItem("href");
			string href = hrefAttr.Value;
			// Removes format=light from the href and leaves the characters around it unchanged.
			href = href.Replace("format=light", "");
			return href;
		}

		string GetUserPic(XmlElement infoTable)
		{
			// The first img in the info table is the author's userpic, and a table without one
			// gives an empty string.
			XmlNodeList allImg = infoTable.SelectNodes("tr/td/img");
			if (allImg.Count == 0)
				return "";
			XmlElement infoImg = allImg[0] as XmlElement;
			if (infoImg == null)
				throw new FormatException();
			XmlAttributeCollection attrs = infoImg.Attributes;
			XmlAttribute srcAttr = (XmlAttribute)attrs.GetNamedItem("src");
			return srcAttr.Value;
		}
	}
}
