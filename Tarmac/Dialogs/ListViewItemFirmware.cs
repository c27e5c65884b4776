/*
 * Row model for a firmware list view; the text columns default to empty strings, and Tag holds an
 * optional associated object.
 */
using System;


namespace TalvaTo.Tarmac.Dialogs
{
    public sealed class ListViewItemFirmware
    {
        public string Name { get; set; } = string.Empty;
        public string Beta { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public string Upgrade { get; set; } = string.Empty;
        public object? Tag { get; set; }
    }
}
