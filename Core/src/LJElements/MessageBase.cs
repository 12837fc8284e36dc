using System;
using System.Collections.Generic;

namespace Core.LJElements
{
    /// <summary>
    /// Общее для поста и комментария: текст, автор и дерево ответов
    /// </summary>
    [Serializable]
    public class MessageBase
    {
        string _subj="";
        public string Subj { get { return _subj; } set { _subj=value; } }

        string _mainMessage="";
        public string MainMessage { get { return _mainMessage; } set { _mainMessage=value; } }

        string _url="";
        public string Url { get { return _url; } set { _url=value; } }

        CommentInfo _info=new CommentInfo();
        public CommentInfo Info { get { return _info; } set { _info=value; } }

        // Null у поста и у комментария, который еще никуда не добавлен
        MessageBase _parent;
        public MessageBase Parent { get { return _parent; } }

        bool _isRead;
        public bool IsRead { get { return _isRead; } set { _isRead=value; } }

        List<Comment> _comments=new List<Comment>();
        public Comment[] Comments { get { return _comments.ToArray(); } }

        public void AddComment(Comment comment)
        {
            comment._parent=this;
            _comments.Add(comment);
        }

        /// <summary>
        /// Все комментарии поддерева, в порядке обхода
        /// </summary>
        public List<Comment> GetAllComments()
        {
            List<Comment> res=new List<Comment>();
            foreach(Comment comment in _comments)
            {
                res.Add(comment);
                res.AddRange(comment.GetAllComments());
            }
            return res;
        }

        public int AllCommentsCount { get { return GetAllComments().Count; } }

        public int NewCommentsCount
        {
            get
            {
                int count=0;
                foreach(Comment comment in GetAllComments())
                    if(!comment.IsRead)
                        count++;
                return count;
            }
        }

        // Где-то ниже есть непрочитанный комментарий
        public bool IsNewCommentsParent { get { return NewCommentsCount!=0; } }
    }
}
