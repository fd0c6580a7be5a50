using System;
using System.Collections.ObjectModel;

namespace hc_UdpTool
{
    /// <summary>
    /// The log the main window lists. The views call it from the UI thread.
    /// </summary>
    static class Log
    {
        public static ObservableCollection<string> Lines { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Appends the text behind the time it was added.
        /// </summary>
        public static void Add(string text)
        {
            Lines.Add(DateTime.Now.ToString("HH:mm:ss.fff") + "  " + text);
        }

        /// <summary>
        /// Clears the log, then adds the text.
        /// </summary>
        public static void AddCl(string text)
        {
            Lines.Clear();
            Add(text);
        }
    }
}
