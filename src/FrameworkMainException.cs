/*
 * Carries a FrameworkMainExceptionType as the base's integer code; the second constructor reuses
 * the inner exception's message and passes it on as the cause.
 */
using System;
using PC.Framework.Core;

namespace PC.Server.Main;

class FrameworkMainException : ExceptionBase
{
    public FrameworkMainException(FrameworkMainExceptionType exceptionType, string message) : base(
        (int)exceptionType, message)
    {
    }

    public FrameworkMainException(FrameworkMainExceptionType exceptionType, Exception exception) : base(
        (int)exceptionType, exception.Message, exception)
    {
    }
}
