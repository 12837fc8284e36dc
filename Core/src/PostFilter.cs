/*
 * Selects posts from a document by post type and an optional keyword, keeping each post's index in
 * the document.
 */
using System;
using System.Collections.Generic;
using Core.LJElements;

namespace Core
{
    public class SelectedPost
    {
        public Post Post;
        /// <summary>
        /// Index of the post within the document it was selected from.
        /// </summary>
        public int SrcNumber;

        public SelectedPost(Post post,int srcNumber)
        {
            Post=post;
            SrcNumber=srcNumber;
        }
    }

    public static class PostFilter
    {
        public static SelectedPost[] SelectPosts(Document doc,PostType type,string keyword)
        {
            List<SelectedPost> res=new List<SelectedPost>();
            for(int i=0;i<doc.Count;i++)
                if(CheckPostType(doc[i],type))
                    if(keyword.Length==0 || (doc[i].Keywords!=null && doc[i].Keywords.IndexOf(keyword)!=-1))
                        res.Add(new SelectedPost(doc[i],i));
            return res.ToArray();
        }

        private static bool CheckPostType(Post post,PostType type)
        {
            switch(type)
            {
                case PostType.Updated:
                    return !post.Disabled;
                case PostType.Unread:
                    return post.IsNewCommentsParent;
                // Any other type, including unlisted values, accepts every post.
                default:
                    return true;
            }
        }
    }
}
