namespace Models
{
	using System.Linq.Expressions;
	using System.Runtime.CompilerServices;
	using System.Xml.Serialization;
	using ModelLib.CustomAttributes;
	using ModelLib.Types;
	using ModelLib;

	/// <summary>
	/// Assigns a sound's submix channel to one of several presets. See the groupBuses.xml file for full details.
	/// 
	/// The game may not have entries for all of the below.  Please refer to the game's local groupBuses.xml for definitive list.
	/// </summary>
	public enum EffectRoutes
	{

        [ModelLib.CustomAttributes.DisplayAttribute("Unspecified")]
        EFFECT_ROUTE_AS_PARENT = 0,
        [ModelLib.CustomAttributes.DisplayAttribute("Music")]
        EFFECT_ROUTE_MUSIC = 1,
        [ModelLib.CustomAttributes.DisplayAttribute("Wind")]
        EFFECT_ROUTE_WIND = 2,
        [ModelLib.CustomAttributes.DisplayAttribute("Front End")]
        EFFECT_ROUTE_FRONT_END = 3,
        [ModelLib.CustomAttributes.DisplayAttribute("Positioned")]
        EFFECT_ROUTE_POSITIONED = 4,
        [ModelLib.CustomAttributes.DisplayAttribute("FullWet_SmallReverb")]
        EFFECT_ROUTE_SML_REVERB_FULL_WET = 5,
        [ModelLib.CustomAttributes.DisplayAttribute("FullWet_MediumReverb")]
        EFFECT_ROUTE_MED_REVERB_FULL_WET = 6,
        [ModelLib.CustomAttributes.DisplayAttribute("FullWet_LargeReverb")]
        EFFECT_ROUTE_LRG_REVERB_FULL_WET = 7,
        [ModelLib.CustomAttributes.DisplayAttribute("Direct-SFX")]
        EFFECT_ROUTE_SFX = 8,
        [ModelLib.CustomAttributes.DisplayAttribute("Direct-Master")]
        EFFECT_ROUTE_MASTER = 9,
        [ModelLib.CustomAttributes.DisplayAttribute("Pad Speaker 1")]
        EFFECT_ROUTE_PADSPEAKER_1 = 10,
        [ModelLib.CustomAttributes.DisplayAttribute("Positioned Music")]
        EFFECT_ROUTE_POSITIONED_MUSIC = 11,
        [ModelLib.CustomAttributes.DisplayAttribute("Ambient Speech")]
        EFFECT_ROUTE_AMBIENT_SPEECH = 12,
        [ModelLib.CustomAttributes.DisplayAttribute("Scripted Speech")]
        EFFECT_ROUTE_SCRIPTED_SPEECH = 13,
        [ModelLib.CustomAttributes.DisplayAttribute("Front End Speech")]
        EFFECT_ROUTE_FRONT_END_SPEECH = 14,
	}
}
