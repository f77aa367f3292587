using System;

namespace ModelLib.CustomAttributes
{
    // The field metadata of the object models, the same facts the type definitions give a field or type:
    // the editor and the metadata compiler read them; the bank XML is not changed by them.

    /// <summary>Default value of a field, as it is written in the bank XML.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DefaultAttribute : Attribute
    {
        public DefaultAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    /// <summary>Group the field is shown under in the properties editor.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayGroupAttribute : Attribute
    {
        public DisplayGroupAttribute(string group)
        {
            Group = group;
        }

        public string Group { get; private set; }
    }

    /// <summary>Unit of a field (ms, Hz, variable, ...).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class UnitAttribute : Attribute
    {
        public UnitAttribute(string unit)
        {
            Unit = unit;
        }

        public string Unit { get; private set; }
    }

    /// <summary>Smallest allowed value of a field.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MinAttribute : Attribute
    {
        public MinAttribute(double value)
        {
            Value = value;
        }

        public double Value { get; private set; }
    }

    /// <summary>Largest allowed value of a field.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MaxAttribute : Attribute
    {
        public MaxAttribute(double value)
        {
            Value = value;
        }

        public double Value { get; private set; }
    }

    /// <summary>Description of a field or type.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public class DescriptionAttribute : Attribute
    {
        public DescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }

    /// <summary>Name shown for a field or an enum value.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DisplayAttribute : Attribute
    {
        public DisplayAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>The metadata compiler leaves the field out of the built data.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute
    {
    }

    /// <summary>The field can be set to take its parent's value (overrideParent).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AllowOverrideControlAttribute : Attribute
    {
    }

    /// <summary>The field is not shown in the editor.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class HiddenAttribute : Attribute
    {
    }

    /// <summary>The field names a variable the object writes.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OutputVariableAttribute : Attribute
    {
    }

    /// <summary>Largest number of entries of a list field, and the type its count is written as.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MaxSizeAttribute : Attribute
    {
        public MaxSizeAttribute(int size)
        {
            Size = size;
        }

        public MaxSizeAttribute(int size, Type countType)
        {
            Size = size;
            CountType = countType;
        }

        public int Size { get; private set; }

        public Type CountType { get; private set; }
    }

    /// <summary>The list field always holds MaxSize entries.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FixedSizeAttribute : Attribute
    {
    }

    /// <summary>Type a reference field is written as in the built data.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SerializeAsAttribute : Attribute
    {
        public SerializeAsAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; private set; }
    }

    /// <summary>Types of object a reference field may name.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AllowedTypeAttribute : Attribute
    {
        public AllowedTypeAttribute(Type[] types)
        {
            Types = types;
        }

        public Type[] Types { get; private set; }
    }

    /// <summary>Field of the entries a list field is ordered by.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OrderByAttribute : Attribute
    {
        public OrderByAttribute(string field)
        {
            Field = field;
        }

        public string Field { get; private set; }
    }

    /// <summary>Group of object types the type belongs to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class GroupAttribute : Attribute
    {
        public GroupAttribute(string group)
        {
            Group = group;
        }

        public string Group { get; private set; }
    }

    /// <summary>Whether the game's factory code for the type is generated.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FactoryCodeGeneratedAttribute : Attribute
    {
        public FactoryCodeGeneratedAttribute(bool generated)
        {
            Generated = generated;
        }

        public bool Generated { get; private set; }
    }

    /// <summary>Deleting an object this type refers to does not delete the object of this type.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SkipDeleteContainerOnRefDeleteAttribute : Attribute
    {
    }

    /// <summary>The built data of the type is compressed.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CompressedAttribute : Attribute
    {
    }

    /// <summary>The built data of the type gets a further compression pass.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AdditionalCompressionAttribute : Attribute
    {
    }

    /// <summary>The transformer the metadata compiler runs on the type, as "{Type=\"assembly-qualified name\"}".</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TransformerAttribute : Attribute
    {
        public TransformerAttribute(string transformer)
        {
            Transformer = transformer;
        }

        public string Transformer { get; private set; }
    }
}
