using System.Collections.Generic;

namespace Wavelib
{
    /// <summary>
    /// A named position (in sample frames), stored as a cue point and its label.
    /// </summary>
    public class bwMarker
    {
        public bwMarker(string name, uint position)
        {
            Name = name;
            Position = position;
        }

        public string Name { get; private set; }

        public uint Position { get; private set; }
    }

    public class bwMarkerList : List<bwMarker>
    {
    }
}
