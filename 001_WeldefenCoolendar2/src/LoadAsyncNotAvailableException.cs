/*
 * Exception signalling that asynchronous loading is not available; its private constructor makes
 * callers share the one lazily created instance from Empty, and its message is read from the
 * resource file.
 */
using System;

namespace Weldefen.Coolendar2
{
    public class LoadAsyncNotAvailableException : Exception
    {
        private static LoadAsyncNotAvailableException theEmpty;

        private LoadAsyncNotAvailableException() { }
        
        public static LoadAsyncNotAvailableException Empty
        {
            get
            {
                if (theEmpty == null)
                {
                    theEmpty = new LoadAsyncNotAvailableException();
                }
                
                // Every later call returns this same instance, so each throw overwrites the stack
                // trace of the last.
                return theEmpty;
            }
        }
        
        public override string Message
        {
            get
            {
                return Properties.Resources.S_LoadAsyncNotAvailable;
            }
        }
    }
}
