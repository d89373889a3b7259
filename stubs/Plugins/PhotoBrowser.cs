// Stand-in for the Stormlion.PhotoBrowser package: Show() hands the photos to the phone as a "PHOTOS startIndex: url url ..." line.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIns;

namespace Stormlion.PhotoBrowser
{
    public class Photo
    {
        public string URL { get; set; }
        public string Title { get; set; }
    }

    public class PhotoBrowser
    {
        // The browser on screen, if any; Close() dismisses it.
        private static PhotoBrowser _shown;

        public List<Photo> Photos { get; set; } = new List<Photo>();
        public Action<int> ActionButtonPressed { get; set; }
        public bool EnableGrid { get; set; }
        public int StartIndex { get; set; }

        public void Show()
        {
            var photos = Photos ?? new List<Photo>();
            _shown = this;
            Phone.Say($"PHOTOS {StartIndex}: " + string.Join(" ", photos.Select(p => p.URL)));
        }

        public static void Close() => _shown = null;
    }
}
