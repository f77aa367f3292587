namespace Models
{
	using System;
	using System.ComponentModel;
	using System.Linq.Expressions;
	using System.Runtime.CompilerServices;
	using System.Xml.Serialization;
	using ModelLib.CustomAttributes;
	using ModelLib.Types;
	using ModelLib;

	/// <summary>
	/// Envelope sound that plays one child sound and drives up to six outputs from up to four input
	/// parameters.
	/// </summary>
	[ModelLib.CustomAttributes.GroupAttribute("Core Sound Types")]
	public class GraphicalEnvelopeSound : Sound
	{
		
		#region Fields
		/// <summary>
		/// Data for the sound to play
		/// </summary>
		private ModelLib.ObjectRef _SoundRef;
		
		/// <summary>
		/// Number of times to play the loop child sound for the HOLD phase
		/// </summary>
		private short _HoldLoopCount;
		
		/// <summary>
		/// Variance to apply to the loop count
		/// </summary>
		private ushort _HoldLoopCountVariance;
		
		/// <summary>
		/// If yes the child sound will be stopped once the envelope finishes the release phase
		/// </summary>
		private ModelLib.Types.TriState _ShouldStopChildren;
		
		/// <summary>
		/// If yes the child sound will be stopped when this sound is released, regardless of release phase length.
		/// </summary>
		private ModelLib.Types.TriState _ShouldCascadeRelease;
		#endregion
		
		#region Properties
		/// <summary>
		/// Data for the sound to play
		/// </summary>
		[ModelLib.CustomAttributes.SerializeAsAttribute(typeof(int))]
		[ModelLib.CustomAttributes.AllowedTypeAttribute(new System.Type[] {
				typeof(Sound)})]
		public ModelLib.ObjectRef SoundRef
		{
			 get
			 {
				
					return _SoundRef;
			 }
			 set
			 {
					SetField(ref _SoundRef, value, () => SoundRef);
			 }
		}
		
		/// <summary>
		/// Number of times to play the loop child sound for the HOLD phase
		/// </summary>
		[ModelLib.CustomAttributes.DefaultAttribute("-1")]
		[ModelLib.CustomAttributes.MaxAttribute(512)]
		[ModelLib.CustomAttributes.MinAttribute(-1)]
		public short HoldLoopCount
		{
			 get
			 {
				
					return _HoldLoopCount;
			 }
			 // Allowed range is -1 to 512, so a short holds it; -1 is also the default.
			 set
			 {
					SetField(ref _HoldLoopCount, value, () => HoldLoopCount);
			 }
		}
		
		/// <summary>
		/// Variance to apply to the loop count
		/// </summary>
		[ModelLib.CustomAttributes.DefaultAttribute("0")]
		[ModelLib.CustomAttributes.DescriptionAttribute("Loop count will be set to LoopCount +/- variance")]
		public ushort HoldLoopCountVariance
		{
			 get
			 {
				
					return _HoldLoopCountVariance;
			 }
			 set
			 {
					SetField(ref _HoldLoopCountVariance, value, () => HoldLoopCountVariance);
			 }
		}
		
		/// <summary>
		/// If yes the child sound will be stopped once the envelope finishes the release phase
		/// </summary>
		[ModelLib.CustomAttributes.DefaultAttribute("yes")]
		[ModelLib.CustomAttributes.DescriptionAttribute("If yes the child sound will be stopped once the envelope finishes the release phase" +
			"")]
		public ModelLib.Types.TriState ShouldStopChildren
		{
			 get
			 {
				
					return _ShouldStopChildren;
			 }
			 set
			 {
					SetField(ref _ShouldStopChildren, value, () => ShouldStopChildren);
			 }
		}
		
		/// <summary>
		/// If yes the child sound will be stopped when this sound is released, regardless of release phase length.
		/// </summary>
		[ModelLib.CustomAttributes.DefaultAttribute("no")]
		[ModelLib.CustomAttributes.DescriptionAttribute("If yes the child sound will be stopped when this sound is released, regardless of rel" +
			"ease phase length.")]
		public ModelLib.Types.TriState ShouldCascadeRelease
		{
			 get
			 {
				
					return _ShouldCascadeRelease;
			 }
			 set
			 {
					SetField(ref _ShouldCascadeRelease, value, () => ShouldCascadeRelease);
			 }
		}
		
		/// <summary>
		/// Fixed-size list of exactly four entries whose count is written as a uint. Its backing
		/// field is declared below the constructor and is created non-null.
		/// </summary>
		[System.Xml.Serialization.XmlElement("InputParams")]
		[ModelLib.CustomAttributes.FixedSizeAttribute()]
		[ModelLib.CustomAttributes.MaxSizeAttribute(4, typeof(uint))]
		public ModelLib.ItemsObservableCollection<InputParamsDefinition> InputParams
		{
			 get
			 {
				
					return _InputParams;
			 }
			 set
			 {
					SetField(ref _InputParams, value, () => InputParams);
			 }
		}
		
		/// <summary>
		/// Up to six outputs with the count written as a uint. Unlike InputParams, the list is not
		/// fixed-size.
		/// </summary>
		[System.Xml.Serialization.XmlElement("Outputs")]
		[ModelLib.CustomAttributes.MaxSizeAttribute(6, typeof(uint))]
		public ModelLib.ItemsObservableCollection<OutputsDefinition> Outputs
		{
			 get
			 {
				
					return _Outputs;
			 }
			 set
			 {
					SetField(ref _Outputs, value, () => Outputs);
			 }
		}
		#endregion
		
		#region Constructor
		public GraphicalEnvelopeSound() : 
				base()
		{
		}
		#endregion
		/// <summary>
		/// Max_size=4, interpretation=Fixed
		/// </summary>
		private ModelLib.ItemsObservableCollection<InputParamsDefinition> _InputParams = new ModelLib.ItemsObservableCollection<InputParamsDefinition>();
		/// <summary>
		/// Defines a parameter
		/// </summary>
		public class InputParamsDefinition : ModelLib.ModelBase
		{
			#region Fields
			/// <summary>
			/// Time it takes to get to the ADSR HOLD phase from the start of the ADSR (presumably because it's busy playing up a RAMP up between PEAK and HOLD. Default is 0.
			/// </summary>
			private int _Time;
			
			/// <summary>
			/// Random offset to add to the time parameter specified above.
			/// </summary>
			private uint _TimeVariance;
			
			/// <summary>
			/// Dynamic variable with the current value of the above SoundParameter. The contents of this variable varies based on what is being controlled. In the case of volume, this variable will be in +/- decibels.
			/// </summary>
			private string _Variable;
			#endregion
			
			#region Properties
			/// <summary>
			/// Time it takes to get to the ADSR HOLD phase from the start of the ADSR (presumably because it's busy playing up a RAMP up between PEAK and HOLD. Default is 0.
			/// </summary>
			[ModelLib.CustomAttributes.DefaultAttribute("0")]
			[ModelLib.CustomAttributes.MaxAttribute(65535)]
			[ModelLib.CustomAttributes.MinAttribute(-1)]
			[ModelLib.CustomAttributes.UnitAttribute("ms")]
			public int Time
			{
				 get
				 {
					
						return _Time;
				 }
				 set
				 {
						SetField(ref _Time, value, () => Time);
				 }
			}
			
			/// <summary>
			/// Random offset to add to the time parameter specified above.
			/// </summary>
			[ModelLib.CustomAttributes.DefaultAttribute("0")]
			[ModelLib.CustomAttributes.MaxAttribute(65535)]
			[ModelLib.CustomAttributes.MinAttribute(0)]
			[ModelLib.CustomAttributes.UnitAttribute("ms")]
			public uint TimeVariance
			{
				 get
				 {
					
						return _TimeVariance;
				 }
				 set
				 {
						SetField(ref _TimeVariance, value, () => TimeVariance);
				 }
			}
			
			/// <summary>
			/// Dynamic variable with the current value of the above SoundParameter. The contents of this variable varies based on what is being controlled. In the case of volume, this variable will be in +/- decibels.
			/// </summary>
			[ModelLib.CustomAttributes.UnitAttribute("variable")]
			public string Variable
			{
				 get
				 {
					
						return _Variable;
				 }
				 set
				 {
						SetField(ref _Variable, value, () => Variable);
				 }
			}
			#endregion
		}
		
		/// <summary>
		/// Max_size=6, interpretation=Standard
		/// </summary>
		private ModelLib.ItemsObservableCollection<OutputsDefinition> _Outputs = new ModelLib.ItemsObservableCollection<OutputsDefinition>();
		/// <summary>
		/// Defines an output
		/// </summary>
		public class OutputsDefinition : ModelLib.ModelBase
		{
			#region Constructor
			public OutputsDefinition() : 
					base()
			{
			}
			#endregion
			#region Fields
			/// <summary>
			/// Time taken for input to traverse entire range, in seconds. -1 means no smoothing will be applied
			/// </summary>
			private float _SmoothRate;
			
			/// <summary>
			/// The name of the variable to be controlled.
			/// </summary>
			private string _OutputVariable;
			
			/// <summary>
			/// Value to bind output to.
			/// </summary>
			private EnvelopeSoundMode _Destination;
			
			/// <summary>
			/// Default = 0
			/// </summary>
			private ushort _padding0;
			
			/// <summary>
			/// No initializer here, so OutputRange stays null until it is assigned or deserialized.
			/// </summary>
			private OutputRangeDefinition _OutputRange;
			#endregion
			
			#region Properties
			/// <summary>
			/// Time taken for input to traverse entire range, in seconds. -1 means no smoothing will be applied
			/// </summary>
			[ModelLib.CustomAttributes.DescriptionAttribute("Time taken for input to traverse entire range, in seconds. -1 means no smoothing will be applied")]
			[ModelLib.CustomAttributes.DefaultAttribute("-1")]
			[ModelLib.CustomAttributes.MaxAttribute(120)]
			[ModelLib.CustomAttributes.MinAttribute(-1)]
			[ModelLib.CustomAttributes.UnitAttribute("seconds")]
			public float SmoothRate
			{
				 get
				 {
					
						return _SmoothRate;
				 }
				 set
				 {
						SetField(ref _SmoothRate, value, () => SmoothRate);
				 }
			}
			
			/// <summary>
			/// The name of the variable to be controlled.
			/// </summary>
			[ModelLib.CustomAttributes.OutputVariableAttribute()]
			[ModelLib.CustomAttributes.UnitAttribute("variable")]
			public string OutputVariable
			{
				 get
				 {
					
						return _OutputVariable;
				 }
				 set
				 {
						SetField(ref _OutputVariable, value, () => OutputVariable);
				 }
			}
			
			/// <summary>
			/// Value to bind output to.
			/// </summary>
			[ModelLib.CustomAttributes.DefaultAttribute("kEnvelopeSoundVolume")]
			public EnvelopeSoundMode Destination
			{
				 get
				 {
					
						return _Destination;
				 }
				 set
				 {
						SetField(ref _Destination, value, () => Destination);
				 }
			}
			
			/// <summary>
			/// Default = 0
			/// </summary>
			[ModelLib.CustomAttributes.DefaultAttribute("0")]
			[ModelLib.CustomAttributes.HiddenAttribute()]
			public ushort padding0
			{
				 get
				 {
					
						return _padding0;
				 }
				 set
				 {
						SetField(ref _padding0, value, () => padding0);
				 }
			}
			
			/// <summary>
			/// Min/Max of the output. Only used in some cases.
			/// </summary>
			public OutputRangeDefinition OutputRange
			{
				 get
				 {
					
						return _OutputRange;
				 }
				 set
				 {
						SetField(ref _OutputRange, value, () => OutputRange);
				 }
			}
			#endregion
			/// <summary>
			/// Max_size=4, interpretation=Fixed
			/// </summary>
			private ModelLib.ItemsObservableCollection<PhasesDefinition> _Phases = new ModelLib.ItemsObservableCollection<PhasesDefinition>();
			/// <summary>
			/// Max 4
			/// </summary>
			[System.Xml.Serialization.XmlElement("Phases")]
			[ModelLib.CustomAttributes.FixedSizeAttribute()]
			[ModelLib.CustomAttributes.MaxSizeAttribute(4, typeof(byte))]
			public ModelLib.ItemsObservableCollection<PhasesDefinition> Phases
			{
				 get
				 {
					
						return _Phases;
				 }
				 set
				 {
						SetField(ref _Phases, value, () => Phases);
				 }
			}
			/// <summary>
			/// Range of the output
			/// </summary>
			public class OutputRangeDefinition : ModelLib.ModelBase
			{
				#region Fields
				private float _Min;
				
				private float _Max;
				#endregion
				
				#region Properties
				[ModelLib.CustomAttributes.DefaultAttribute("0.0")]
				public float Min
				{
					 get
					 {
						
							return _Min;
					 }
					 set
					 {
							SetField(ref _Min, value, () => Min);
					 }
				}
				
				[ModelLib.CustomAttributes.DefaultAttribute("1.0")]
				public float Max
				{
					 get
					 {
						
							return _Max;
					 }
					 set
					 {
							SetField(ref _Max, value, () => Max);
					 }
				}
				#endregion
			}
			/// <summary>
			/// Defines a ADSR phase
			/// </summary>
			public class PhasesDefinition : ModelLib.ModelBase
			{
				#region Constructor
				public PhasesDefinition() : 
						base()
				{
				}
				#endregion
				#region Fields
				private float _outputVariance;
				#endregion
				
				#region Properties
				[ModelLib.CustomAttributes.DefaultAttribute("0")]
				[ModelLib.CustomAttributes.MaxAttribute(1)]
				[ModelLib.CustomAttributes.MinAttribute(0)]
				[ModelLib.CustomAttributes.UnitAttribute("ms")]
				public float outputVariance
				{
					 get
					 {
						
							return _outputVariance;
					 }
					 set
					 {
							SetField(ref _outputVariance, value, () => outputVariance);
					 }
				}
				
				/// <summary>
				/// Max 16
				/// </summary>
				[System.Xml.Serialization.XmlElement("TransformPoints")]
				[ModelLib.CustomAttributes.MaxSizeAttribute(16, typeof(uint))]
				public ModelLib.ItemsObservableCollection<TransformPointsDefinition> TransformPoints
				{
					 get
					 {
						
							return _TransformPoints;
					 }
					 set
					 {
							SetField(ref _TransformPoints, value, () => TransformPoints);
					 }
				}
				
				/// <summary>
				/// Max 16
				/// </summary>
				[System.Xml.Serialization.XmlElement("BezierPoints")]
				[ModelLib.CustomAttributes.MaxSizeAttribute(16, typeof(uint))]
				public ModelLib.ItemsObservableCollection<BezierPointsDefinition> BezierPoints
				{
					 get
					 {
						
							return _BezierPoints;
					 }
					 set
					 {
							SetField(ref _BezierPoints, value, () => BezierPoints);
					 }
				}
				#endregion
				/// <summary>
				/// Max_size=16, interpretation=Standard
				/// </summary>
				private ModelLib.ItemsObservableCollection<TransformPointsDefinition> _TransformPoints = new ModelLib.ItemsObservableCollection<TransformPointsDefinition>();
				/// <summary>
				/// Max_size=16, interpretation=Standard
				/// </summary>
				private ModelLib.ItemsObservableCollection<BezierPointsDefinition> _BezierPoints = new ModelLib.ItemsObservableCollection<BezierPointsDefinition>();
				/// <summary>
				/// Defines a point on the output transform
				/// </summary>
				public class TransformPointsDefinition : ModelLib.ModelBase
				{
					#region Fields
					private float _x;
					
					private float _y;
					#endregion
					
					#region Properties
					/// <summary>
					/// Transform points are normalised, with x and y both in 0 to 1.
					/// </summary>
					[ModelLib.CustomAttributes.MaxAttribute(1)]
					[ModelLib.CustomAttributes.MinAttribute(0)]
					public float x
					{
						 get
						 {
							
								return _x;
						 }
						 set
						 {
								SetField(ref _x, value, () => x);
						 }
					}
					
					[ModelLib.CustomAttributes.MaxAttribute(1)]
					[ModelLib.CustomAttributes.MinAttribute(0)]
					public float y
					{
						 get
						 {
							
								return _y;
						 }
						 set
						 {
								SetField(ref _y, value, () => y);
						 }
					}
					#endregion
				}
				/// <summary>
				/// Defines a point on the bezier curve
				/// </summary>
				public class BezierPointsDefinition : ModelLib.ModelBase
				{
					#region Fields
					private float _x;
					
					private float _y;
					#endregion
					
					#region Properties
					/// <summary>
					/// x is normalised to 0 to 1, while y may run from -500 to 500. The Bezier y is
					/// therefore not bounded like the transform y.
					/// </summary>
					[ModelLib.CustomAttributes.MaxAttribute(1)]
					[ModelLib.CustomAttributes.MinAttribute(0)]
					public float x
					{
						 get
						 {
							
								return _x;
						 }
						 set
						 {
								SetField(ref _x, value, () => x);
						 }
					}
					
					[ModelLib.CustomAttributes.MaxAttribute(500)]
					[ModelLib.CustomAttributes.MinAttribute(-500)]
					public float y
					{
						 get
						 {
							
								return _y;
						 }
						 set
						 {
								SetField(ref _y, value, () => y);
						 }
					}
					#endregion
				}
			}
		}
	}
}
