/*
 * One custom content item: its name, used for matching, and the location it is downloaded from.
 */
using System;

namespace OpenNWNPatcher.Domain
{
    class CustomContentInfo
    {
        public String Name { get; set; }
        public String DLLocation { get; set; }

        public CustomContentInfo() { }

        public CustomContentInfo(String name, String dlLocation)
        {
            this.Name = name;
            this.DLLocation = dlLocation;
        }
    }
}
