/*
 * An immutable name and value pair, fixed in the constructor, with a flag showing whether the
 * value is a default one.
 */
namespace Rave.Core.Objects {
	public class ObjectAnnotation {
		public ObjectAnnotation(string name, string value, bool isDefaultValue = false) {
			Name = name;
			Value = value;
			IsDefaultValue = isDefaultValue;
		}

		public string Name { get; private set; }
		public string Value { get; private set; }
		public bool IsDefaultValue { get; private set; }
	}
}
