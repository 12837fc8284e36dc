using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Core.LJElements
{
    /// <summary>
    /// Список наблюдаемых постов и выбранный пост
    /// </summary>
    [Serializable]
    public class Document
    {
        List<Post> _posts=new List<Post>();
        // -1 - ничего не выбрано
        int _selectedIndex=-1;

        [field: NonSerialized]
        public event EventHandler PostListChange;
        [field: NonSerialized]
        public event EventHandler SelectionChange;

        public int Count { get { return _posts.Count; } }

        public Post this[int index] { get { return _posts[index]; } }

        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                if(_selectedIndex==value)
                    return;
                _selectedIndex=value;
                if(SelectionChange!=null)
                    SelectionChange(this,EventArgs.Empty);
            }
        }

        public void GeneratePostListChangeEvent()
        {
            if(PostListChange!=null)
                PostListChange(this,EventArgs.Empty);
        }

        public void AddPost(Post post)
        {
            post.LastUpdate=DateTime.Now;
            _posts.Add(post);
            GeneratePostListChangeEvent();
        }

        public void RemovePost(int index)
        {
            _posts.RemoveAt(index);
            if(_selectedIndex>index)
                _selectedIndex--;
            else if(_selectedIndex==index)
                SelectedIndex=-1;
            GeneratePostListChangeEvent();
        }

        public void MovePostUp(int index)
        {
            if(index>0 && index<_posts.Count)
                SwapPosts(index-1,index);
        }

        public void MovePostDown(int index)
        {
            if(index>=0 && index<_posts.Count-1)
                SwapPosts(index,index+1);
        }

        // Выбор идет вслед за перемещенным постом
        void SwapPosts(int first,int second)
        {
            Post post=_posts[first];
            _posts[first]=_posts[second];
            _posts[second]=post;
            if(_selectedIndex==first)
                _selectedIndex=second;
            else if(_selectedIndex==second)
                _selectedIndex=first;
            GeneratePostListChangeEvent();
        }

        /// <summary>
        /// Заменяет пост только что загруженным: прочитанными остаются комментарии, прочитанные
        /// в старом посте, заголовок, ключевые слова и флаг обновления сохраняются
        /// </summary>
        public void UpdatePost(int index,Post loaded)
        {
            Post stored=_posts[index];
            List<int> readIds=new List<int>();
            foreach(Comment comment in stored.GetAllComments())
                if(comment.IsRead)
                    readIds.Add(comment.Id);
            foreach(Comment comment in loaded.GetAllComments())
                comment.IsRead=readIds.Contains(comment.Id);
            loaded.Subj=stored.Subj;
            loaded.Keywords=stored.Keywords;
            loaded.Disabled=stored.Disabled;
            loaded.LastUpdate=DateTime.Now;
            _posts[index]=loaded;
            GeneratePostListChangeEvent();
        }

        public void MarkRead(int index)
        {
            foreach(Comment comment in _posts[index].GetAllComments())
                comment.IsRead=true;
            GeneratePostListChangeEvent();
        }

        public void Save(string fileName)
        {
            using(Stream stream=File.Create(fileName))
                new BinaryFormatter().Serialize(stream,this);
        }

        // Пустой документ, если файла еще нет
        public static Document Load(string fileName)
        {
            if(!File.Exists(fileName))
                return new Document();
            using(Stream stream=File.OpenRead(fileName))
                return (Document)new BinaryFormatter().Deserialize(stream);
        }
    }
}
