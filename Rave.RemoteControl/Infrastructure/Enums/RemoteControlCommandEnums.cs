namespace Rave.RemoteControl.Infrastructure.Enums
{
    /// <summary>
    /// The messages between the editor and the game. Each message is a u32 command, a u32 payload
    /// size and the payload, numbers in the game's byte order; names are nul-terminated ASCII and
    /// objects are named by the hashes of their metadata type and name.
    /// </summary>
    public enum RemoteControlCommandEnums : uint
    {
        /// <summary>Game: the first message of a connection; its byte order is the game's.</summary>
        CONNECT = 1,

        /// <summary>Editor: sound name.</summary>
        PLAYSOUND = 2,

        /// <summary>Editor: no payload.</summary>
        STOPSOUND = 3,

        /// <summary>Editor: type hash, name hash.</summary>
        STARTAUDITION = 4,

        /// <summary>Editor: type hash, name hash.</summary>
        STOPAUDITION = 5,

        /// <summary>Editor: count, then a type hash and a name hash per muted object.</summary>
        MUTELIST = 6,

        /// <summary>Editor: count, then a type hash and a name hash per soloed object.</summary>
        SOLOLIST = 7,

        /// <summary>Both ways: type hash, name hash of the object to show.</summary>
        VIEWOBJECT = 8,

        /// <summary>Editor: the path of the preview bank that was rebuilt.</summary>
        BANKPREVIEWUPDATED = 9,

        /// <summary>Editor: type hash, name hash, then the object compiled in the game's byte order.</summary>
        OBJECTMODIFIED = 10,

        /// <summary>Game: category count, property count, then the property and category name hashes.</summary>
        RAVECATEGORYUPDATEHEADER = 11,

        /// <summary>Game: per category of the last header, a float per property.</summary>
        RAVECATEGORYUPDATE = 12
    }
}
