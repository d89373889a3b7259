using System;

namespace RenneRio.Models
{
    public class MasterPageItem
    {
        public string Title { get; set; }
        public string? Icon { get; set; }
        public Type TargetType { get; set; }
        public MenuType MenuType { get; set; }
        /// <summary>
        /// Items are shown unless IsVisible is explicitly set to false.
        /// </summary>
        public bool IsVisible { get; set; } = true;
    }
}
