/*
 * Holds an immutable pair of comment id and nesting level, both fixed at construction.
 */
namespace Core.LJElements
{
    class CommentPosition
    {
        int _id;
        int _level;

        public int Id
        {
            get
            {
                return _id;
            }
        }

        public int Level
        {
            get
            {
                return _level;
            }
        }

        /// <summary>
        /// Neither value is range-checked.
        /// </summary>
        public CommentPosition(int id,int level)
        {
            _id=id;
            _level=level;
        }
    }
}
