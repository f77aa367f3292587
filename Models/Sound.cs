	/*
	 * Defines the abstract base for sound objects: a set of playback, filtering, rolloff, routing
	 * and variable-binding settings. Each setting is kept in a private backing field and exposed
	 * through a property. Each setter passes the field by reference, the new value and an
	 * expression naming the property to SetField, which is inherited from ModelBase. The
	 * attributes on each property are metadata only (default text, allowed range, unit, display
	 * group), and nothing in this class reads or enforces them, so an out-of-range value is stored
	 * unchanged here. Paired settings hold a base value plus a variance, and output channel
	 * selection lives in the nested SpeakerMaskDefinition.
	 */
	using System.Xml.Serialization;
	using ModelLib;
	using ModelLib.Types;
	using ModelLib.CustomAttributes;
	
	namespace Models
	{
		/// <summary>
		/// The Transformer attribute holds an assembly-qualified type name as a plain string, so
		/// renaming or moving that type will not be caught at compile time.
		/// </summary>
		[Compressed]
		[AdditionalCompression]
		[Transformer("{Type=\"rage.SoundTransformer.SoundTransformer, SoundTransformer, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null\"}")]
		public abstract class Sound : ModelBase
		{
			/// <summary>
			/// Description is marked Ignore, as are several of the Variables below, yet its setter
			/// still goes through SetField like every other property.
			/// </summary>
			private string _Description;
			[Ignore]
			public string Description
			{
				get { return _Description; }
				set { SetField(ref _Description, value, () => Description); }
			}
	
			/// <summary>
			/// Volume is in millibels, 100 mB to the decibel, so the allowed -10000..10000 spans
			/// -100 dB to +100 dB. A short, which goes up to 32767, holds the whole range.
			/// </summary>
			private short _Volume = 0;
			[Default("0")]
			[Description("Volume at which this sound is played")]
			[Min(-10000)]
			[Max(10000)]
			[Unit("mB")]
			[DisplayGroup("Base Settings")]
			[AllowOverrideControl]
			public short Volume
			{
				get { return _Volume; }
				set { SetField(ref _Volume, value, () => Volume); }
			}
	
			/// <summary>
			/// Per the description, Volume -600 with VolumeVariance 300 plays between -900 and -300
			/// mB. The variance is unsigned, so it widens the spread symmetrically and never shifts
			/// it.
			/// </summary>
			private ushort _VolumeVariance = 0;
			[Description("The sound will be played at Volume +/- VolumeVariance")]
			[Default("0")]
			[Min(0)]
			[Max(10000)]
			[Unit("mB")]
			[DisplayGroup("Base Settings")]
			public ushort VolumeVariance
			{
				get { return _VolumeVariance; }
				set { SetField(ref _VolumeVariance, value, () => VolumeVariance); }
			}
	
			/// <summary>
			/// Pitch is in cents, 1200 to the octave, so the +/-2400 limit is two octaves up or
			/// down.
			/// </summary>
			private short _Pitch = 0;
			[Default("0")]
			[Min(-2400)]
			[Max(2400)]
			[Unit("cents")]
			[DisplayGroup("Base Settings")]
			[AllowOverrideControl]
			public short Pitch
			{
				get { return _Pitch; }
				set { SetField(ref _Pitch, value, () => Pitch); }
			}
	
			private ushort _PitchVariance = 0;
			[Default("0")]
			[Min(0)]
			[Max(2400)]
			[Unit("cents")]
			[DisplayGroup("Base Settings")]
			public ushort PitchVariance
			{
				get { return _PitchVariance; }
				set { SetField(ref _PitchVariance, value, () => PitchVariance); }
			}
	
			/// <summary>
			/// Pan has no initializer, so a new object holds 0 even though the Default attribute
			/// reads -1. That -1 is also the only allowed value below the 0..360 degree range.
			/// </summary>
			private short _Pan;
			[Default("-1")]
			[Min(-1)]
			[Max(360)]
			[Unit("degrees")]
			[DisplayGroup("Base Settings")]
			[AllowOverrideControl]
			public short Pan
			{
				get { return _Pan; }
				set { SetField(ref _Pan, value, () => Pan); }
			}
	
			private ushort _PanVariance = 0;
			[Default("0")]
			[Min(0)]
			[Max(360)]
			[Unit("degrees")]
			[DisplayGroup("Base Settings")]
			public ushort PanVariance
			{
				get { return _PanVariance; }
				set { SetField(ref _PanVariance, value, () => PanVariance); }
			}
	
			/// <summary>
			/// preDelay and its variance use the full ushort range, 0..65535 ms, which is about
			/// 65.5 seconds. Unlike the other variances, they keep the lower-case spelling of their
			/// base name.
			/// </summary>
			private ushort _preDelay = 0;
			[Default("0")]
			[Min(0)]
			[Max(65535)]
			[Unit("ms")]
			[DisplayGroup("Base Settings")]
			[AllowOverrideControl]
			public ushort preDelay
			{
				get { return _preDelay; }
				set { SetField(ref _preDelay, value, () => preDelay); }
			}
	
			private ushort _preDelayVariance = 0;
			[Default("0")]
			[Min(0)]
			[Max(65535)]
			[Unit("ms")]
			[DisplayGroup("Base Settings")]
			public ushort preDelayVariance
			{
				get { return _preDelayVariance; }
				set { SetField(ref _preDelayVariance, value, () => preDelayVariance); }
			}
	
			/// <summary>
			/// StartOffset is a uint because its 300000 ms ceiling (five minutes) exceeds ushort's
			/// 65535. When StartOffsetPercentage is set, its description says the same number is
			/// read as a percentage instead.
			/// </summary>
			private uint _StartOffset = 0;
			[Default("0")]
			[Min(0)]
			[Max(300000)]
			[Unit("ms")]
			[DisplayGroup("Base Settings")]
			[AllowOverrideControl]
			public uint StartOffset
			{
				get { return _StartOffset; }
				set { SetField(ref _StartOffset, value, () => StartOffset); }
			}
	
			private uint _StartOffsetVariance = 0;
			[Default("0")]
			[Min(0)]
			[Max(300000)]
			[Unit("ms")]
			[DisplayGroup("Base Settings")]
			public uint StartOffsetVariance
			{
				get { return _StartOffsetVariance; }
				set { SetField(ref _StartOffsetVariance, value, () => StartOffsetVariance); }
			}
	
			private ushort _AttackTime = 0;
			[Default("0")]
			[Min(0)]
			[Max(65535)]
			[Unit("ms")]
			[DisplayGroup("Base Settings")]
			public ushort AttackTime
			{
				get { return _AttackTime; }
				set { SetField(ref _AttackTime, value, () => AttackTime); }
			}
	
			/// <summary>
			/// HoldTime and ReleaseTime, like Pan, leave their fields at 0 while declaring -1 as
			/// the Default. HoldTime's 32767 ceiling is short.MaxValue, while ReleaseTime stops
			/// lower at 8191.
			/// </summary>
			private short _HoldTime;
			[Default("-1")]
			[Min(-1)]
			[Max(32767)]
			[Unit("ms")]
			[DisplayGroup("Base Settings")]
			public short HoldTime
			{
				get { return _HoldTime; }
				set { SetField(ref _HoldTime, value, () => HoldTime); }
			}
	
			private short _ReleaseTime;
			[Default("-1")]
			[Min(-1)]
			[Max(8191)]
			[Unit("ms")]
			[DisplayGroup("Base Settings")]
			public short ReleaseTime
			{
				get { return _ReleaseTime; }
				set { SetField(ref _ReleaseTime, value, () => ReleaseTime); }
			}
	
			/// <summary>
			/// DopplerFactor is in hundredths, so the default 100 means 1.0 and the ceiling 1000
			/// means 10.0. The field itself starts at 0 until something applies the declared
			/// default.
			/// </summary>
			private ushort _DopplerFactor;
			[Default("100")]
			[Min(0)]
			[Max(1000)]
			[Unit("0.01units")]
			[DisplayGroup("Base Settings")]
			[AllowOverrideControl]
			public ushort DopplerFactor
			{
				get { return _DopplerFactor; }
				set { SetField(ref _DopplerFactor, value, () => DopplerFactor); }
			}
	
			/// <summary>
			/// Category is a plain string tagged with Unit CategoryRef. Nothing here checks that it
			/// names anything, and it is null until assigned.
			/// </summary>
			private string _Category;
			[Unit("CategoryRef")]
			[DisplayGroup("Base Settings")]
			public string Category
			{
				get { return _Category; }
				set { SetField(ref _Category, value, () => Category); }
			}
	
			/// <summary>
			/// LPFCutoff's declared default equals its maximum, 24000 Hz, while its field starts at
			/// 0. HPFCutoff's declared default of 0 is its minimum, so by their declared defaults
			/// the two filters sit at opposite ends of the same range.
			/// </summary>
			private ushort _LPFCutoff;
			[Default("24000")]
			[Min(0)]
			[Max(24000)]
			[Unit("Hz")]
			[DisplayGroup("Base Settings")]
			[AllowOverrideControl]
			public ushort LPFCutoff
			{
				get { return _LPFCutoff; }
				set { SetField(ref _LPFCutoff, value, () => LPFCutoff); }
			}
	
			/// <summary>
			/// The variance limit equals the cutoff limit, so LPFCutoff 20000 with variance 6000
			/// reaches past 24000. Any clamping of the result happens outside this class.
			/// </summary>
			private ushort _LPFCutoffVariance = 0;
			[Default("0")]
			[Min(0)]
			[Max(24000)]
			[Unit("Hz")]
			[DisplayGroup("Base Settings")]
			public ushort LPFCutoffVariance
			{
				get { return _LPFCutoffVariance; }
				set { SetField(ref _LPFCutoffVariance, value, () => LPFCutoffVariance); }
			}
	
			private ushort _HPFCutoff = 0;
			[Default("0")]
			[Min(0)]
			[Max(24000)]
			[Unit("Hz")]
			[DisplayGroup("Base Settings")]
			[AllowOverrideControl]
			public ushort HPFCutoff
			{
				get { return _HPFCutoff; }
				set { SetField(ref _HPFCutoff, value, () => HPFCutoff); }
			}
	
			private ushort _HPFCutoffVariance = 0;
			[Default("0")]
			[Min(0)]
			[Max(24000)]
			[Unit("Hz")]
			[DisplayGroup("Base Settings")]
			public ushort HPFCutoffVariance
			{
				get { return _HPFCutoffVariance; }
				set { SetField(ref _HPFCutoffVariance, value, () => HPFCutoffVariance); }
			}
	
			/// <summary>
			/// The curve is referenced by a string tagged RolloffCurveRef, held as given and null
			/// until assigned.
			/// </summary>
			private string _VolumeCurve;
			[Unit("RolloffCurveRef")]
			[DisplayGroup("Rolloff Curves")]
			[AllowOverrideControl]
			public string VolumeCurve
			{
				get { return _VolumeCurve; }
				set { SetField(ref _VolumeCurve, value, () => VolumeCurve); }
			}
	
			/// <summary>
			/// VolumeCurveScale is in hundredths (default 100 means 1.0). Unlike its neighbours it
			/// has no Min or Max, so any ushort up to 65535 (655.35) is accepted.
			/// </summary>
			private ushort _VolumeCurveScale;
			[Default("100")]
			[Unit("0.01units")]
			[DisplayGroup("Rolloff Curves")]
			[AllowOverrideControl]
			public ushort VolumeCurveScale
			{
				get { return _VolumeCurveScale; }
				set { SetField(ref _VolumeCurveScale, value, () => VolumeCurveScale); }
			}
	
			/// <summary>
			/// As a byte, the plateau extension is limited by its type alone to 0..255 metres.
			/// </summary>
			private byte _VolumeCurvePlateau = 0;
			[Default("0")]
			[Description("Rolloff curve plateau extension in metres")]
			[Unit("m")]
			[DisplayGroup("Rolloff Curves")]
			[AllowOverrideControl]
			public byte VolumeCurvePlateau
			{
				get { return _VolumeCurvePlateau; }
				set { SetField(ref _VolumeCurvePlateau, value, () => VolumeCurvePlateau); }
			}
	
			/// <summary>
			/// EffectRoute and MeteredSubmix have no initializer, so each starts at its enum's zero
			/// value. The Default attribute names the intended member only by its text.
			/// </summary>
			private EffectRoutes _EffectRoute;
			[Default("EFFECT_ROUTE_AS_PARENT")]
			[DisplayGroup("Base Settings")]
			public EffectRoutes EffectRoute
			{
				get { return _EffectRoute; }
				set { SetField(ref _EffectRoute, value, () => EffectRoute); }
			}
	
			private MeteredSubmixes _MeteredSubmix;
			[Default("METERED_SUBMIX_AS_PARENT")]
			[DisplayGroup("Base Settings")]
			public MeteredSubmixes MeteredSubmix
			{
				get { return _MeteredSubmix; }
				set { SetField(ref _MeteredSubmix, value, () => MeteredSubmix); }
			}
	
			/// <summary>
			/// This and the following switches are TriState rather than bool. None has a Default
			/// attribute or initializer, so each starts at TriState's zero value.
			/// </summary>
			private TriState _StartOffsetPercentage;
			[Description("if true start offset should be interpreted as percentage rather than ms")]
			[DisplayGroup("Base Settings")]
			public TriState StartOffsetPercentage
			{
				get { return _StartOffsetPercentage; }
				set { SetField(ref _StartOffsetPercentage, value, () => StartOffsetPercentage); }
			}
	
			private TriState _DistanceAttenuation;
			[Description("If true the sounds volume will attenuate over distance")]
			[DisplayGroup("Base Settings")]
			public TriState DistanceAttenuation
			{
				get { return _DistanceAttenuation; }
				set { SetField(ref _DistanceAttenuation, value, () => DistanceAttenuation); }
			}
	
			private TriState _EnvironmentalEffects;
			[Description("Should environmental effects (reverb, filtering etc) be applied to this sound?")]
			[DisplayGroup("Base Settings")]
			public TriState EnvironmentalEffects
			{
				get { return _EnvironmentalEffects; }
				set { SetField(ref _EnvironmentalEffects, value, () => EnvironmentalEffects); }
			}
	
			private TriState _VirtualiseAsGroup;
			[Description("if true this sound and all its children should be grouped for virtualisation purposes")]
			[DisplayGroup("Base Settings")]
			public TriState VirtualiseAsGroup
			{
				get { return _VirtualiseAsGroup; }
				set { SetField(ref _VirtualiseAsGroup, value, () => VirtualiseAsGroup); }
			}
	
			private TriState _DynamicPrepare;
			[Description("if true this sound will Prepare() dynamically")]
			[DisplayGroup("Base Settings")]
			public TriState DynamicPrepare
			{
				get { return _DynamicPrepare; }
				set { SetField(ref _DynamicPrepare, value, () => DynamicPrepare); }
			}
	
			private TriState _MuteOnUserMusic;
			[Description("If true then this sound will mute when the user is playing their music (Xbox360 only)")]
			[DisplayGroup("Base Settings")]
			public TriState MuteOnUserMusic
			{
				get { return _MuteOnUserMusic; }
				set { SetField(ref _MuteOnUserMusic, value, () => MuteOnUserMusic); }
			}
	
			private TriState _InvertPhase;
			[Description("If true then this sound will play back with a -1 gain")]
			[DisplayGroup("Base Settings")]
			public TriState InvertPhase
			{
				get { return _InvertPhase; }
				set { SetField(ref _InvertPhase, value, () => InvertPhase); }
			}
	
			/// <summary>
			/// Per its description, Mute forces -100 dB, which is -10000 mB, the same as Volume's
			/// declared minimum.
			/// </summary>
			private TriState _Mute;
			[Description("Overrides volume with -100dB when set")]
			[DisplayGroup("Base Settings")]
			public TriState Mute
			{
				get { return _Mute; }
				set { SetField(ref _Mute, value, () => Mute); }
			}
	
			/// <summary>
			/// The Variables group binds settings to variables named by string. VolumeVariable,
			/// PitchVariable, PanVariable, FilterCutoffVariable, HPFCutoffVariable and
			/// VolumeCurveScaleVariable carry Ignore, while PreDelayVariable and
			/// StartOffsetVariable do not.
			/// </summary>
			private string _VolumeVariable;
			[Ignore]
			[Unit("variable")]
			[DisplayGroup("Variables")]
			public string VolumeVariable
			{
				get { return _VolumeVariable; }
				set { SetField(ref _VolumeVariable, value, () => VolumeVariable); }
			}
	
			private string _PitchVariable;
			[Ignore]
			[Unit("variable")]
			[DisplayGroup("Variables")]
			public string PitchVariable
			{
				get { return _PitchVariable; }
				set { SetField(ref _PitchVariable, value, () => PitchVariable); }
			}
	
			private string _PanVariable;
			[Ignore]
			[Unit("variable")]
			[DisplayGroup("Variables")]
			public string PanVariable
			{
				get { return _PanVariable; }
				set { SetField(ref _PanVariable, value, () => PanVariable); }
			}
	
			/// <summary>
			/// Unlike most variables in this group, this one carries no Ignore attribute.
			/// </summary>
			private string _PreDelayVariable;
			[Unit("variable")]
			[DisplayGroup("Variables")]
			public string PreDelayVariable
			{
				get { return _PreDelayVariable; }
				set { SetField(ref _PreDelayVariable, value, () => PreDelayVariable); }
			}
	
			private string _StartOffsetVariable;
			[Unit("variable")]
			[DisplayGroup("Variables")]
			public string StartOffsetVariable
			{
				get { return _StartOffsetVariable; }
				set { SetField(ref _StartOffsetVariable, value, () => StartOffsetVariable); }
			}
	
			private string _FilterCutoffVariable;
			[Ignore]
			[Unit("variable")]
			[DisplayGroup("Variables")]
			public string FilterCutoffVariable
			{
				get { return _FilterCutoffVariable; }
				set { SetField(ref _FilterCutoffVariable, value, () => FilterCutoffVariable); }
			}
	
			private string _HPFCutoffVariable;
			[Ignore]
			[Unit("variable")]
			[DisplayGroup("Variables")]
			public string HPFCutoffVariable
			{
				get { return _HPFCutoffVariable; }
				set { SetField(ref _HPFCutoffVariable, value, () => HPFCutoffVariable); }
			}
	
			private string _VolumeCurveScaleVariable;
			[Ignore]
			[Unit("variable")]
			[DisplayGroup("Variables")]
			public string VolumeCurveScaleVariable
			{
				get { return _VolumeCurveScaleVariable; }
				set { SetField(ref _VolumeCurveScaleVariable, value, () => VolumeCurveScaleVariable); }
			}
	
			/// <summary>
			/// Reverb sends are in hundredths capped at 100, so each runs from 0.0 to 1.0. All
			/// three share the description calling the value a minimum send level.
			/// </summary>
			private ushort _SmallReverbSend = 0;
			[Default("0")]
			[Description("Minimum reverb send level")]
			[Min(0)]
			[Max(100)]
			[Unit("0.01units")]
			[DisplayGroup("Output Routing")]
			public ushort SmallReverbSend
			{
				get { return _SmallReverbSend; }
				set { SetField(ref _SmallReverbSend, value, () => SmallReverbSend); }
			}
	
			private ushort _MediumReverbSend = 0;
			[Default("0")]
			[Description("Minimum reverb send level")]
			[Min(0)]
			[Max(100)]
			[Unit("0.01units")]
			[DisplayGroup("Output Routing")]
			public ushort MediumReverbSend
			{
				get { return _MediumReverbSend; }
				set { SetField(ref _MediumReverbSend, value, () => MediumReverbSend); }
			}
	
			private ushort _LargeReverbSend = 0;
			[Default("0")]
			[Description("Minimum reverb send level")]
			[Min(0)]
			[Max(100)]
			[Unit("0.01units")]
			[DisplayGroup("Output Routing")]
			public ushort LargeReverbSend
			{
				get { return _LargeReverbSend; }
				set { SetField(ref _LargeReverbSend, value, () => LargeReverbSend); }
			}
	
			/// <summary>
			/// Nested so it is named Sound.SpeakerMaskDefinition. It holds eight Bit flags, one per
			/// output channel, each declaring a default of no, and like Sound it routes every
			/// setter through SetField.
			/// </summary>
			public class SpeakerMaskDefinition : ModelBase
			{
				private Bit _FrontLeft;
				[Default("no")]
				[DisplayGroup("Output Routing")]
				public Bit FrontLeft
				{
					get { return _FrontLeft; }
					set { SetField(ref _FrontLeft, value, () => FrontLeft); }
				}
	
				private Bit _FrontRight;
				[Default("no")]
				[DisplayGroup("Output Routing")]
				public Bit FrontRight
				{
					get { return _FrontRight; }
					set { SetField(ref _FrontRight, value, () => FrontRight); }
				}
	
				private Bit _FrontCenter;
				[Default("no")]
				[DisplayGroup("Output Routing")]
				public Bit FrontCenter
				{
					get { return _FrontCenter; }
					set { SetField(ref _FrontCenter, value, () => FrontCenter); }
				}
	
				private Bit _LFE;
				[Default("no")]
				[DisplayGroup("Output Routing")]
				public Bit LFE
				{
					get { return _LFE; }
					set { SetField(ref _LFE, value, () => LFE); }
				}
	
				private Bit _RearLeft;
				[Default("no")]
				[DisplayGroup("Output Routing")]
				public Bit RearLeft
				{
					get { return _RearLeft; }
					set { SetField(ref _RearLeft, value, () => RearLeft); }
				}
	
				private Bit _RearRight;
				[Default("no")]
				[DisplayGroup("Output Routing")]
				public Bit RearRight
				{
					get { return _RearRight; }
					set { SetField(ref _RearRight, value, () => RearRight); }
				}
	
				private Bit _FrontLeftOfCenter;
				[Default("no")]
				[DisplayGroup("Output Routing")]
				public Bit FrontLeftOfCenter
				{
					get { return _FrontLeftOfCenter; }
					set { SetField(ref _FrontLeftOfCenter, value, () => FrontLeftOfCenter); }
				}
	
				private Bit _FrontRightOfCenter;
				[Default("no")]
				[DisplayGroup("Output Routing")]
				public Bit FrontRightOfCenter
				{
					get { return _FrontRightOfCenter; }
					set { SetField(ref _FrontRightOfCenter, value, () => FrontRightOfCenter); }
				}
			}
	
			/// <summary>
			/// The mask field has no initializer, so SpeakerMask is null until a
			/// SpeakerMaskDefinition is assigned, and callers must check before reading its flags.
			/// Because it is a reference, changing a flag inside the mask goes through the mask's
			/// own setter, not this one.
			/// </summary>
			private SpeakerMaskDefinition _SpeakerMask;
			[DisplayGroup("Output Routing")]
			[AllowOverrideControl]
			public SpeakerMaskDefinition SpeakerMask
			{
				get { return _SpeakerMask; }
				set { SetField(ref _SpeakerMask, value, () => SpeakerMask); }
			}
			/// <summary>
			/// Protected because the class is abstract, so only derived sound types construct it.
			/// It sets nothing beyond the field initializers above.
			/// </summary>
			protected Sound() { }
		}
	}
