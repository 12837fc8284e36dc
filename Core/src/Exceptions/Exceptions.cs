/*
 * Declares two empty exception types that carry nothing beyond the Exception base.
 */
using System;

namespace Core.Exceptions
{
  internal class RootParentException : Exception
  {
    
  }

  internal class EditPostLevelException : Exception
  {
    
  }
}
