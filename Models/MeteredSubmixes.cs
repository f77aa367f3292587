/*
 * Lists the metered submix options, with a Display attribute on each member giving its readable
 * label.
 */
using ModelLib.CustomAttributes;

namespace Models {
    public enum MeteredSubmixes {
        /// <summary>
        /// As the first member with no explicit value, this is 0, so it is the default for any
        /// unset field of this enum type.
        /// </summary>
        [Display("Unspecified")] METERED_SUBMIX_AS_PARENT,
        [Display("Scripted Speech")] METERED_SUBMIX_SCRIPTED_SPEECH,
        [Display("Player Vehicle")] METERED_SUBMIX_PLAYER_VEHICLE,
        [Display("Radio Front End")] METERED_SUBMIX_FOCUS_ENTITY,
        [Display("Vehicle OneOff")] METERED_SUBMIX_VEHICLE_ONEOFF,
        [Display("Player Weapons")] METERED_SUBMIX_PLAYER_WEAPONS,
        [Display("Explosions")] METERED_SUBMIX_EXPLOSIONS,
        [Display("Impacts")] METERED_SUBMIX_IMPACTS,
        [Display("Player Horse")] METERED_SUBMIX_PLAYER_HORSE,
        [Display("Death Collision")] METERED_SUBMIX_DEATH_COLLISION
    }
}
