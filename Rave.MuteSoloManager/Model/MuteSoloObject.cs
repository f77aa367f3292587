using System;

namespace Rave.MuteSoloManager.Model
{
	/// <summary>
	/// A sound object muted or soloed in the Mute/Solo Manager.
	/// </summary>
	[Serializable]
	public class MuteSoloObject
	{
		/// <summary>
		/// The name of the object.
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// The type of the object.
		/// </summary>
		public string TypeName { get; set; }

		/// <summary>
		/// Creates a new <see cref="MuteSoloObject"/> instance.
		/// </summary>
		/// <param name="name"><see cref="Name"/></param>
		/// <param name="typeName"><see cref="TypeName"/></param>
		public MuteSoloObject(string name, string typeName)
		{
			Name = name;
			TypeName = typeName;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="MuteSoloObject"/> class.
		/// </summary>
		public MuteSoloObject() { }

		/// <summary>
		/// Gets a hash code of this instance.
		/// </summary>
		/// <returns>Hash code as an integer.</returns>
		public override int GetHashCode()
		{
			// Matches Equals: objects with the same Name and TypeName hash alike, so a hash set
			// keeps one entry per pair. Both must be non-null before the object is hashed, for
			// instance when it is added to a set.
			return Name.GetHashCode() ^ TypeName.GetHashCode();
		}
		/// <summary>
		/// Gets the equality between the current <see cref="MuteSoloObject"/> and another <paramref name="obj"/>.
		/// </summary>
		/// <param name="obj">Other <see cref="MuteSoloObject"/> to evaluate equality against.</param>
		/// <returns>True, if the two instances are equal; false, otherwise.</returns>
		public override bool Equals(object obj)
		{
			if (obj is MuteSoloObject)
			{
				MuteSoloObject thatObj = (MuteSoloObject)obj;
				if (thatObj == null)
				{
					return false;
				}


				// The comparison is ordinal and case-sensitive, so names that differ only in
				// letter case count as different objects.
				return Name == thatObj.Name && TypeName == thatObj.TypeName;
			}
			else
			{
				return false;
			}
		}
	}
}
