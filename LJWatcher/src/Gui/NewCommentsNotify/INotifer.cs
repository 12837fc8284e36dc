/*
 * Defines a single-method contract for handing posts to a notifier.
 */
using Core.LJElements;

namespace LJWatcher.Gui.NewCommentsNotify
{
    public interface INotifer
    {
        /// <summary>
        /// Takes one post per call and returns nothing.
        /// </summary>
        void AddPost(Post newPost);
    }
}
