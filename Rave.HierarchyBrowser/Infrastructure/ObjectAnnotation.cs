/*
 * Holds a name/value pair that is fixed once built, with the value also wrapped in parentheses for
 * display and a flag marking it as a default.
 */
namespace Rave.HierarchyBrowser.Infrastructure.Nodes
{
  public class ObjectAnnotation
  {
    public ObjectAnnotation(string name, string value, bool isDefaultValue = false)
    {
      Name = name;
      Value = value;
      // Computed once here, so a value of 42 gives "(42)", and a null value gives "()".
      FormattedValue = string.Format("({0})", value);
      IsDefaultValue = isDefaultValue;
    }

    public string Name { get; private set; }
    public string Value { get; private set; }
    public string FormattedValue { get; private set; }
    public bool IsDefaultValue { get; private set; }
  }
}
