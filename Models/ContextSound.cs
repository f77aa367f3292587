/*
 * Holds the data for a sound built on Sound that pairs conditions with child sounds: a
 * DefaultSound reference, crossfade settings and up to eight ConditionMapping entries. Each entry
 * links one SoundCondition reference to one Sound reference. Every property stores into its
 * backing field through the inherited SetField, passing a lambda that names the property.
 * Attributes attach defaults, units, allowed reference types and the form each reference is
 * written in.
 */
namespace Models
{
	using System;
	using System.Linq.Expressions;
	using System.Runtime.CompilerServices;
	using System.Xml.Serialization;
	using ModelLib.CustomAttributes;
	using ModelLib.Types;
	using ModelLib;

	[ModelLib.CustomAttributes.GroupAttribute("Logic Sound Types")]
	public class ContextSound : Sound
	{
		
		#region Fields
		private ModelLib.ObjectRef _DefaultSound;
		
		private ModelLib.Types.TriState _DynamicSwitchingEnabled;
		
		/// <summary>
		/// Crossfade length in milliseconds. As a ushort it can only hold 0 to 65535, and its
		/// default is 0.
		/// </summary>
		private ushort _CrossfadeTime;
		
		private CrossfadeType _CrossfadeType;
		#endregion
		
		#region Properties
		[ModelLib.CustomAttributes.SerializeAsAttribute(typeof(int))]
		[ModelLib.CustomAttributes.AllowedTypeAttribute(new System.Type[] {
				typeof(Sound)})]
		public ModelLib.ObjectRef DefaultSound
		{
			 get
			 {
				
					return _DefaultSound;
			 }
			 set
			 {
					SetField(ref _DefaultSound, value, () => DefaultSound);
			 }
		}
		
		[ModelLib.CustomAttributes.DefaultAttribute("no")]
		public ModelLib.Types.TriState DynamicSwitchingEnabled
		{
			 get
			 {
				
					return _DynamicSwitchingEnabled;
			 }
			 set
			 {
					SetField(ref _DynamicSwitchingEnabled, value, () => DynamicSwitchingEnabled);
			 }
		}
		
		[ModelLib.CustomAttributes.DefaultAttribute("0")]
		[ModelLib.CustomAttributes.UnitAttribute("ms")]
		public ushort CrossfadeTime
		{
			 get
			 {
				
					return _CrossfadeTime;
			 }
			 set
			 {
					SetField(ref _CrossfadeTime, value, () => CrossfadeTime);
			 }
		}
		
		[ModelLib.CustomAttributes.DefaultAttribute("CROSSFADE_TYPE_EQUAL_POWER")]
		public CrossfadeType CrossfadeType
		{
			 get
			 {
				
					return _CrossfadeType;
			 }
			 set
			 {
					// The this. prefix makes the lambda name the property rather than the
					// CrossfadeType enum of the same name.
					SetField(ref _CrossfadeType, value, () => this.CrossfadeType);
			 }
		}
		
		/// <summary>
		/// Holds at most 8 mappings. XmlElement on a collection writes each item as its own
		/// ConditionMapping element, with no wrapper element around them.
		/// </summary>
		[System.Xml.Serialization.XmlElement("ConditionMapping")]
		[ModelLib.CustomAttributes.MaxSizeAttribute(8)]
		public ModelLib.ItemsObservableCollection<ConditionMappingDefinition> ConditionMapping
		{
			 get
			 {
				
					return _ConditionMapping;
			 }
			 set
			 {
					SetField(ref _ConditionMapping, value, () => ConditionMapping);
			 }
		}
		#endregion
		
		#region Constructor
		public ContextSound() : 
				base()
		{
		}
		#endregion
		/// <summary>
		/// Data for the sound to play.
		/// </summary>
		private ModelLib.ItemsObservableCollection<ConditionMappingDefinition> _ConditionMapping = new ModelLib.ItemsObservableCollection<ConditionMappingDefinition>();
		/// <summary>
		/// Pairs one condition reference with one sound reference. The condition is written as a
		/// string and the sound as an int, per their SerializeAs attributes.
		/// </summary>
		public class ConditionMappingDefinition : ModelLib.ModelBase
		{
			#region Fields
			private ModelLib.ObjectRef _Condition;
			
			private ModelLib.ObjectRef _Sound;
			#endregion
			
			#region Properties
			[ModelLib.CustomAttributes.SerializeAsAttribute(typeof(string))]
			[ModelLib.CustomAttributes.AllowedTypeAttribute(new System.Type[] {
					typeof(SoundCondition)})]
			public ModelLib.ObjectRef Condition
			{
				 get
				 {
					
						return _Condition;
				 }
				 set
				 {
						SetField(ref _Condition, value, () => Condition);
				 }
			}
			
			[ModelLib.CustomAttributes.SerializeAsAttribute(typeof(int))]
			[ModelLib.CustomAttributes.AllowedTypeAttribute(new System.Type[] {
					typeof(Sound)})]
			public ModelLib.ObjectRef Sound
			{
				 get
				 {
					
						return _Sound;
				 }
				 set
				 {
						// The this. prefix keeps the lambda on the property rather than the Sound
						// type it shares a name with.
						SetField(ref _Sound, value, () => this.Sound);
				 }
			}
			#endregion
		}
	}
}
