/*
 * Names the parameter an envelope output can be bound to: volume, pitch, pan, low- or high-pass
 * cutoff, or a variable. Members take the implicit values 0 to 5 in declared order.
 * GraphicalEnvelopeSound outputs default to volume.
 */
namespace Models
{
	using System.Linq.Expressions;
	using System.Runtime.CompilerServices;
	using System.Xml.Serialization;
	using ModelLib.CustomAttributes;
	using ModelLib.Types;
	using ModelLib;

	public enum EnvelopeSoundMode
	{
		[ModelLib.CustomAttributes.DisplayAttribute("Volume")]
		kEnvelopeSoundVolume,
		[ModelLib.CustomAttributes.DisplayAttribute("Pitch")]
		kEnvelopeSoundPitch,
		[ModelLib.CustomAttributes.DisplayAttribute("Pan")]
		kEnvelopeSoundPan,
		[ModelLib.CustomAttributes.DisplayAttribute("LPF Cutoff")]
		kEnvelopeSoundLPF,
		[ModelLib.CustomAttributes.DisplayAttribute("HPF Cutoff")]
		kEnvelopeSoundHPF,
		[ModelLib.CustomAttributes.DisplayAttribute("Variable")]
		kEnvelopeSoundVariable,
	}
}
