using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using Core.Log;
using Core.LJElements;

namespace LJWatcher
{
	/// <summary>
	/// Posts to refresh, each with its index in the document, and what every load needs.
	/// </summary>
	class UpdateThreadParams
	{
		public ILog log;
		public CookieCollection Cookies;
		public BackgroundWorker BackWorker;

		readonly List<PostPosition> _posts = new List<PostPosition>();

		public int Count
		{
			get
			{
				return _posts.Count;
			}
		}

		public PostPosition this[int i]
		{
			get
			{
				return _posts[i];
			}
		}

		public void Add(Post post, int index)
		{
			_posts.Add(new PostPosition(post, index));
		}

		public class PostPosition
		{
			public Post post;
			public int index;

			public PostPosition(Post post, int index)
			{
				this.post = post;
				this.index = index;
			}
		}
	}
}
