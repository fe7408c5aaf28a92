/*
 * Exception signalling that an asynchronous load was canceled; its private constructor makes
 * callers share the one lazily created instance from Empty, and its message comes from the
 * resource file.
 */
using System;

namespace Weldefen.Coolendar2
{
    public class LoadAsyncCanceledException : Exception
    {
        private static LoadAsyncCanceledException theEmpty;

        private LoadAsyncCanceledException() { }

        public static LoadAsyncCanceledException Empty
        {
            get
            {
                if (theEmpty == null)
                {
                    theEmpty = new LoadAsyncCanceledException();
                }

                return theEmpty;
            }
        }

        public override string Message
        {
            get
            {
                return Properties.Resources.S_LoadAsyncCanceled;
            }
        }
    }
}
