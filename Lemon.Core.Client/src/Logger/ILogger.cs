/*
 * Declares debug, info and warning messages, and errors logged from an exception with or without a
 * message.
 */
using System;

namespace Lemon.Core.Client.Logger
{
    public interface ILogger
    {
        void Debug(string message);

        void Info(string message);

        void Warnning(string message);

        void Error(Exception exception);

        void Error(string message, Exception exception);
    }
}
