/*
 * One release package: product id, Version, release notes, download link, created and changed
 * times, size, and a pre-release flag.
 */
using System;

namespace VALRITO.Libraries.Models.Generic.ReleaseNotes
{
    public class Package
    {
        public int ProductId { get; set; }
        public Version Version { get; set; }
        public string ReleaseNotes { get; set; }
        public string DownloadLink { get; set; }
        public DateTime Created { get; set; }
        public DateTime Changed { get; set; }
        public int Size { get; set; }
        public bool IsPreRelease { get; set; }
    }
}
