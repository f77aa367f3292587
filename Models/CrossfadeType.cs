/*
 * Lists the crossfade curves a ContextSound can use. Members take the implicit values 0, 1 and 2
 * in declared order, and EqualPower is ContextSound's default.
 */
namespace Models
{
	using System.Linq.Expressions;
	using System.Runtime.CompilerServices;
	using System.Xml.Serialization;
	using ModelLib.CustomAttributes;
	using ModelLib.Types;
	using ModelLib;

	public enum CrossfadeType
	{
		[ModelLib.CustomAttributes.DisplayAttribute("None")]
		CROSSFADE_TYPE_NONE,
		[ModelLib.CustomAttributes.DisplayAttribute("Linear")]
		CROSSFADE_TYPE_LINEAR,
		[ModelLib.CustomAttributes.DisplayAttribute("EqualPower")]
		CROSSFADE_TYPE_EQUAL_POWER,
	}
}
