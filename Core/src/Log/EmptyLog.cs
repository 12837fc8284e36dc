/*
 * Implements ILog with methods that do nothing, so callers can pass it when log output should be
 * discarded.
 */
namespace Core.Log
{
    public class EmptyLog : ILog
    {

        #region ILog Members

        public void Write(string text)
        {
            
        }

        public void WriteLine(string text)
        {
            
        }

        public void Clear()
        {
            
        }

        #endregion
    }
}
