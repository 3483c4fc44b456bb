/*
 * Holds one release's product name, version number and release date, as deserialized from version
 * JSON.
 */
using System;

namespace Selbetra.Webterminal.Updateservice.Manager.BO
{
    public class Versioninfo
    {
        public string Product { get; set; }
        public Version Version { get; set; }
        public DateTime Releasedate { get; set; }
    }
}
