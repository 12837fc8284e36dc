using System;

namespace Core.LJElements
{
    [Serializable]
    public class Comment : MessageBase
    {
        int _id;
        public int Id { get { return _id; } set { _id=value; } }

        int _parentId;
        public int ParentId { get { return _parentId; } set { _parentId=value; } }
    }
}
