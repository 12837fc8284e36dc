/*
 * Declares a logging interface with Write, WriteLine and Clear operations on text.
 */
namespace Core.Log
{
    public interface ILog
    {

        void Write(string text);
        void WriteLine(string text);
        void Clear();
    }
}
