/*
 * Holds a list of named sound references. Each SoundsDefinition entry pairs a Name with a
 * reference that may point only to a Sound, plus a Comments string. The Sounds collection is
 * created by its field initializer. Its getter therefore returns a non-null list until a setter
 * assigns a different value.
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

	[ModelLib.CustomAttributes.FactoryCodeGeneratedAttribute(false)]
	[ModelLib.CustomAttributes.SkipDeleteContainerOnRefDeleteAttribute()]
	public class SoundSet : ModelLib.ModelBase
	{
		#region Properties
		/// <summary>
		/// Allows up to 1000 entries, ordered by each entry's Name. The uint in MaxSize sets the
		/// type used for the entry count.
		/// </summary>
		[ModelLib.CustomAttributes.MaxSizeAttribute(1000, typeof(uint))]
		[ModelLib.CustomAttributes.OrderByAttribute("Name")]
		public ModelLib.ItemsObservableCollection<SoundsDefinition> Sounds
		{
			 get
			 {
				
					return _Sounds;
			 }
			 set
			 {
					SetField(ref _Sounds, value, () => Sounds);
			 }
		}
		
		/// <summary>
		/// Max_size=1000, interpretation=Standard
		/// </summary>
		private ModelLib.ItemsObservableCollection<SoundsDefinition> _Sounds = new ModelLib.ItemsObservableCollection<SoundsDefinition>();
		/// <summary>
		/// Defines a sound and it's associated character name.
		/// </summary>
		public class SoundsDefinition : ModelLib.ModelBase
		{
			#region Fields
			private string _Name;
			
			private ModelLib.ObjectRef _Sound;
			
			private string _Comments;
			#endregion
			#region Properties
			public string Name
			{
				 get
				 {
					
						return _Name;
				 }
				 set
				 {
						SetField(ref _Name, value, () => Name);
				 }
			}
			
			/// <summary>
			/// This reference is written as a uint, where other Sound references in these models
			/// use int. When unset it defaults to NULL_SOUND.
			/// </summary>
			[ModelLib.CustomAttributes.SerializeAsAttribute(typeof(uint))]
			[ModelLib.CustomAttributes.AllowedTypeAttribute(new System.Type[] {
					typeof(Sound)})]
			[ModelLib.CustomAttributes.DefaultAttribute("NULL_SOUND")]
			public ModelLib.ObjectRef Sound
			{
				 get
				 {
					
						return _Sound;
				 }
				 set
				 {
						SetField(ref _Sound, value, () => Sound);
				 }
			}
			
			/// <summary>
			/// Marked Ignore, unlike Name and Sound.
			/// </summary>
			[ModelLib.CustomAttributes.IgnoreAttribute()]
			public string Comments
			{
				 get
				 {
					
						return _Comments;
				 }
				 set
				 {
						SetField(ref _Comments, value, () => Comments);
				 }
			}
			#endregion
		}
		#endregion
		
		#region Constructor
		public SoundSet() : 
				base()
		{
		}
		#endregion
	}
}
