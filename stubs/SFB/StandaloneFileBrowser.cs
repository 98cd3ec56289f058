// Stand-in for SFB.StandaloneFileBrowser (UnityStandaloneFileBrowser native dialogs, a device): each dialog answers
// with the next pick the host or a test queued; an empty queue answers as a cancelled dialog.
using System.Collections.Generic;

namespace SFB
{
    public struct ExtensionFilter
    {
        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
        }
    }

    public class StandaloneFileBrowser
    {
        private static readonly Queue<string[]> Picks = new Queue<string[]>();

        // Host side: the paths the user picks in the next dialog (none = cancel).
        public static void QueuePick(params string[] paths)
        {
            lock (Picks)
            {
                Picks.Enqueue(paths ?? new string[0]);
            }
        }

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            return NextPick(multiselect);
        }

        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            return NextPick(multiselect);
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            var pick = NextPick(false);
            return pick.Length > 0 ? pick[0] : string.Empty;
        }

        private static string[] NextPick(bool multiselect)
        {
            string[] pick;
            lock (Picks)
            {
                pick = Picks.Count > 0 ? Picks.Dequeue() : new string[0];
            }
            if (!multiselect && pick.Length > 1)
            {
                pick = new[] { pick[0] };
            }
            return pick;
        }
    }
}
