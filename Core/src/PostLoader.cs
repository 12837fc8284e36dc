/*
 * Downloads a journal post and its comments over HTTP and assembles them into a Post, all during
 * construction. The light-format page is parsed into the post. The paginated thread view yields
 * each comment's id and nesting level, and the flat view yields the comment bodies. The two lists
 * are joined by id into a tree that is attached to the post. Every request goes through
 * SendRequest, which applies the configured proxy and the shared cookies and follows 302 redirects
 * by hand.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Core.LJElements;
using Core.Log;
using System.Collections.Generic;
using System.IO;

namespace Core
{
  public class PostLoader
  {
    #region fields

    private Post _post;
    private ILog _log;
    /// <summary>
    /// Shared by every request, and SendRequest adds cookies from 302 responses to it, so the
    /// caller's collection is changed in place.
    /// </summary>
    private CookieCollection _cookies;

    #endregion
    private string _source = "";
    private string _content = "";
    #region constructors

    /// <summary>
    /// All network work runs here, so construction blocks until every page is fetched, and any
    /// exception from GetResponse reaches the caller.
    /// </summary>
    public PostLoader(string url, ILog log, CookieCollection cookies)
    {
      // Cookies must be stored before MakePostLoader runs, because every SendRequest reads them.
      _cookies = cookies;
      MakePostLoader(url, log);
    }

    #endregion

    #region Properties

    

    public string Source
    {
      get
      {
        return _source;
      }
    }

    public string Content
    {
      get
      {
        return _content;
      }
    }
    #endregion

    public Post LoadedPost
    {
      get
      {
        return _post;
      }
    }

    private void MakePostLoader(string url, ILog log)
    {
      _log = log;
      string lightUrl = GetLightUrl(url);
      string html = SendRequest(lightUrl);

      PostParser parser = new PostParser();

      // The post is parsed from the light page but is given the original url.
      _post = parser.ParsePost(url, html);

      List<CommentPosition> commentsinfo = GetCommentPositions(lightUrl);
      List<Comment> flat_comments = GetFlatComments(url);
      // Positions come from the threaded light pages and bodies from the flat pages; they are
      // joined by comment id.
      List<Comment> comments = Flat2TreeComments(flat_comments, commentsinfo, url);

      foreach (Comment comment in comments)
      {
        _post.AddComment(comment);
      }
    }

    /// <summary>
    /// Returns light mode url
    /// </summary>
    /// <param name="url">Original url</param>
    /// <returns></returns>
    private static string GetLightUrl(string url)
    {
      string lightUrl = url;
      // Example: ".../123.html" becomes ".../123.html?format=light", and any other url gets
      // "&format=light" on the assumption that it already has a query string.
      if (lightUrl.EndsWith(".html"))
        lightUrl += "?format=light";
      else
        lightUrl += "&format=light";
      return lightUrl;
    }

    /// <summary>
    /// Loads all comments tree
    /// </summary>
    /// <param name="lightUrl"></param>
    /// <returns></returns>
    private List<CommentPosition> GetCommentPositions(string lightUrl)
    {
      CommentsParser parser = new CommentsParser();

      // Positions are appended in page order, and Flat2TreeComments relies on that order to
      // rebuild nesting.
      List<string> pages = LoadAllPages(lightUrl);

      List<CommentPosition> commentsinfo = new List<CommentPosition>();

      foreach (string page in pages)
      {
        commentsinfo.AddRange(parser.GetCommentsPositions(page));
      }
      return commentsinfo;
    }

    /// <summary>
    /// Transforms comments from flat list to tree
    /// </summary>
    /// <param name="flat_comments"></param>
    /// <param name="commentsinfo"></param>
    /// <returns></returns>
    private List<Comment> Flat2TreeComments(List<Comment> flat_comments, List<CommentPosition> commentsinfo, string posturl)
    {
      List<Comment> comments = new List<Comment>();

      // Dictionary.Add throws ArgumentException if two flat comments share an Id.
      Dictionary<int, Comment> flat_comments_dic = new Dictionary<int, Comment>();
      foreach (Comment flat_comment in flat_comments)
      {
        flat_comments_dic.Add(flat_comment.Id, flat_comment);
      }

      // cur_parent is the last placed comment, or null at the root, and curlevel is its depth plus
      // one, which is the level its children would have.
      int curlevel = 0;
      MessageBase cur_parent = null;

      foreach (CommentPosition commentInfo in commentsinfo)
      {

        Comment comment;
        // Ids seen in the thread view but absent from the flat view get a placeholder comment, so
        // the tree shape is kept.
        if (flat_comments_dic.ContainsKey(commentInfo.Id))
        {
          comment = flat_comments_dic[commentInfo.Id];
        }
        else
        {
          // комментарий не найден (удален ли? тем не менее)
          // создаем пустой комментарий
          comment = new Comment();
          comment.Id = commentInfo.Id;
          comment.Subj = "Удаленный комментарий";
          // Example: posturl ".../1.html" and id 5 give ".../1.html?thread=5#t5".
          string url = string.Format("{0}?thread={1}#t{2}", posturl, comment.Id, comment.Id);
          comment.Url = url;
        }
        
        // Climbs to the ancestor whose children sit at this level. Trace with levels 0,1,1,0: A
        // goes to the root, B goes under A, and C first climbs from B to A and goes under A. The
        // last entry climbs from C to A and then to null, so it goes to the root. A level deeper
        // than curlevel never matches, so that comment also ends up at the root.
        while (cur_parent != null && curlevel != commentInfo.Level)
        {
          cur_parent = cur_parent.Parent;
          curlevel -= 1;
        }

        if (cur_parent == null)
        {
          comments.Add(comment);
        }
        else
        {
          cur_parent.AddComment(comment);
        }
        // The new comment becomes the candidate parent for the next entry, one level deeper.
        cur_parent = comment;
        curlevel += 1;
      }
      return comments;
    }

    /// <summary>
    /// Retrieve Flat comments (no child-parent)
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    private List<Comment> GetFlatComments(string url)
    {
      // This is the flat view of the same post in light format, where comments come back without
      // threading.
      string flatUrl = url + "?format=light&view=flat";
      List<Comment> flatPosts = new List<Comment>();

      List<string> pages = LoadAllPages(flatUrl);

      for (int i = 0; i < pages.Count; i++)
      {
        string html = pages[i];
        CommentsParser parser = new CommentsParser();
        // Each comment is parsed against the original post url.
        List<Comment> fComments = parser.GetCommentsFromPage(url,html);
        flatPosts.AddRange(fComments);
      }

      return flatPosts;
    }

    /// <summary>
    /// Loads html paged to collection
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    private List<string> LoadAllPages(string url)
    {
      List<string> pages = new List<string>();
      string html = SendRequest(url);

      pages.Add(html);

      // The page count is read from the first page's pager markup.
      int count = GetPageCount(html);

      // Page 1 is the url itself, and pages 2 to count add "&page=N", so the url must already
      // carry a query string.
      for (int i = 2; i <= count; i++)
      {
        string newurl = string.Format("{0}&page={1}", url, i);
        string newhtml = SendRequest(newurl);
        pages.Add(newhtml);
      }
      return pages;
    }

    /// <summary>
    /// Returns html page count
    /// </summary>
    /// <param name="html"></param>
    /// <returns></returns>
    private int GetPageCount(string html)
    {
      int result = 1;

      string spattern = @"<li class=""b-pager-page";
      Regex pattern = new Regex(spattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);
      MatchCollection mCollection = pattern.Matches(html);
      if (mCollection.Count != 0)
      {
        // The match count is halved: for example, 10 matches give 5 pages, while a single match
        // gives 0 and only the first page is kept.
        result = mCollection.Count / 2;
      }

      return result;
    }

    /// <summary>
    /// Sends request and returns the response html
    /// </summary>
    /// <returns></returns>
    private string SendRequest(string url)
    {
      var req = (HttpWebRequest)WebRequest.Create(url);
      req.Proxy = MainFunctions.GetProxy();
      req.Method = "GET";
      req.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:7.0) Gecko/20100101 Firefox/7.0";
      req.Accept = @"text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
      req.Headers.Add("Accept-Language", "ru,en-us;q=0.7,en;q=0.3");
      req.KeepAlive = true;
      req.Headers.Add("Pragma", "no-cache");
      req.Headers.Add("Cache-Control", "no-cache");
      req.Headers.Add("If-None-Match", "GgZz\"e8af617541536888fb48329e873068f0\"");
      // Redirects are handled below so that cookies set by the 302 response can be kept.
      req.AllowAutoRedirect = false;
      // A fresh container is filled from the shared collection on each request, so cookies
      // gathered from earlier redirects are sent too.
      req.CookieContainer = new CookieContainer();
      req.CookieContainer.Add(_cookies);
      var html = "";

      using (HttpWebResponse response = (HttpWebResponse) req.GetResponse())
      {
        // The body is read even for a 302 and is then replaced by the redirect target's html.
        using (var sr = new StreamReader(response.GetResponseStream()))
        {
          html = sr.ReadToEnd();
        }
        //302 redirect . Change the URL for the new one
        if (response.StatusCode == HttpStatusCode.Found)
        {
          _cookies.Add(response.Cookies);
          // The Location target is fetched recursively with the updated cookies.
          html = SendRequest(response.Headers["Location"]);
        }
      }
      return html;
    }

    
  }
}
