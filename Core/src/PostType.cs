using System;

namespace Core
{
    /// <summary>
    /// Тип поста, который необходимо востановить
    /// </summary>
    [Serializable]
    public enum PostType
    {
        /// <summary>
        /// Все
        /// </summary>
        All,
        /// <summary>
        /// Обновленные со времени прочтения
        /// </summary>
        Updated,
        /// <summary>
        /// Непрочитанные
        /// </summary>
        Unread
    }
}
