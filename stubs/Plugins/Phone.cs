// Stand-in control surface shared by the plug-in stand-ins: the phone state a console host sets and reads.
using System;
using System.IO;
using System.Threading;

namespace StandIns
{
    /// <summary>
    /// The simulated phone. The host program sets these members; the plug-in stand-ins read them
    /// and hand their output lines to <see cref="Print"/>.
    /// </summary>
    public static class Phone
    {
        /// <summary>Every line a plug-in hands to the phone (share, notification, store, photos) goes through this.</summary>
        public static Action<string> Print = Console.WriteLine;

        /// <summary>Whether the phone has a network connection (read by CrossConnectivity).</summary>
        public static bool IsConnected = true;

        /// <summary>Folder that holds settings.json (read by CrossSettings; created on first write).</summary>
        public static string DataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenneRio");

        /// <summary>
        /// Path of the file the camera or gallery returns next; null means the user cancels.
        /// It is consumed (set back to null) when the camera or gallery uses it.
        /// </summary>
        public static string NextPhoto;

        internal static string TakeNextPhoto() => Interlocked.Exchange(ref NextPhoto, null);

        internal static void Say(string line) => Print?.Invoke(line);
    }
}
