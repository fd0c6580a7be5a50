using System;
using System.Windows;

namespace Linq
{
    static class UI
    {
        /// <summary>
        /// Runs the action on the WPF UI thread: at once when already on it, else through the
        /// dispatcher, waiting until it has run.
        /// </summary>
        public static void InvokeIfRequired(Action action)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }
    }
}
