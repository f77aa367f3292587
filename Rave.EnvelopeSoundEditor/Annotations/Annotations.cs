using System;
using System.Diagnostics;

namespace Rave.EnvelopeSoundEditor.Annotations
{
	/// <summary>
	/// Indicates that the marked parameter, field or property is nullable
	/// </summary>
	[AttributeUsage (
		AttributeTargets.Method | 
		AttributeTargets.Property |
		AttributeTargets.Field | 
		AttributeTargets.Event | 
		AttributeTargets.Parameter |
		AttributeTargets.Delegate)]
	[Conditional("JETBRAINS_ANNOTATIONS")]
	public sealed class	CanBeNullAttribute : Attribute
	{ }

	/// <summary>
	/// Indicates that the marked parameter, field or property is not nullable
	/// </summary>
	[AttributeUsage (
		AttributeTargets.Method | 
		AttributeTargets.Property |
		AttributeTargets.Field |
		AttributeTargets.Event | 
		AttributeTargets.Parameter |
		AttributeTargets.Delegate)]
	[Conditional("JETBRAINS_ANNOTATIONS")]
	public sealed class	NotNullAttribute : Attribute
	{ }

	/// <summary>
	/// Indicates that a collection or an enumerable is not null and does not contain null items
	/// </summary>
	[AttributeUsage (
		AttributeTargets.Method | 
		AttributeTargets.Property |
		AttributeTargets.Field |
		AttributeTargets.Parameter |
		AttributeTargets.Delegate)]
	[Conditional("JETBRAINS_ANNOTATIONS")]
	public sealed class	ItemNotNullAttribute : Attribute
	{ }

	/// <summary>
	/// Indicates that a collection can contain null items, but is otherwise not-null
	/// </summary>
	[AttributeUsage (
		AttributeTargets.Method | 
		AttributeTargets.Property |
		AttributeTargets.Field |
		AttributeTargets.Parameter |
		AttributeTargets.Delegate)]
	[Conditional("JETBRAINS_ANNOTATIONS")]
	public sealed class	ItemCanBeNullAttribute : Attribute
	{ }

	/// <summary>
	/// Indicates the marked method builds string by your format pattern and (optional) arguments
	/// </summary>
	[AttributeUsage (
		AttributeTargets.Constructor | 
		AttributeTargets.Method | 
		AttributeTargets.Delegate)]
	[Conditional("JETBRAINS_ANNOTATIONS")]
	public sealed class	StringFormatMethodAttribute : Attribute
	{
		/// <summary>
		/// Like every attribute in this file, this one is Conditional on JETBRAINS_ANNOTATIONS. Its
		/// uses are only compiled into the assembly when that symbol is defined; otherwise they are
		/// dropped, and reflection cannot find them at run time.
		/// </summary>
		public StringFormatMethodAttribute (string formatParameterName)
		{ 
			FormatParameterName = formatParameterName; 
		}

		/// <summary>
		/// Holds the name of the annotated method's parameter that receives the format string.
		/// </summary>
		public string FormatParameterName { 
            get;
            private set;
        }
	}

	/// <summary>
	/// Indicates the parameter value is taken from another parameter value, the method call result 
	/// or another location reachable from the parameter
	/// </summary>
	/// <example>
	/// <code>
	/// void Foo([ValueProvider("bar")] string param);
	/// </code>
	/// </example>
	[AttributeUsage (
		AttributeTargets.Property |
		AttributeTargets.Field | 
		AttributeTargets.Parameter)]
	[Conditional("JETBRAINS_ANNOTATIONS")]
	public sealed class	ValueProviderAttribute : Attribute
	{
		/// <summary>
		/// The name is stored as given; nothing here checks that it refers to an existing member.
		/// </summary>
		public ValueProviderAttribute (string name)
		{ 
			Name = name; 
		}

		/// <summary>
		/// Set only by the constructor, as with every property in this file, so an attribute's
		/// values are fixed once it is built.
		/// </summary>
		public string Name {
            get;
            private set;
        }
	}

	/// <summary>
	/// Indicates the parameter is an invocation target or a provider of an invocation target
	/// </summary>
	/// <example>
	/// <code>
	/// invoker.Exec ((Action)Foo);
	/// invoker.Exec (new Action (Foo));
	/// void Foo() { ... }
	/// </code>
	/// </example>
	/// <example>
	/// <code>
	/// unitTestCaseBuilder.Purpose ((Expression&lt;Action&gt;)(() => service.Name == "valid"))
	///  .WhenNameIsSetTo (new TextChange (TextChange.Types.Default, "Default"))
	///  .IsEqualsTo ("Default");
	/// unitTestCaseBuilder.Purpose (new Expression (() => service.Name == "valid")) ...
	/// </code>
	/// </example>
	[AttributeUsage (AttributeTargets.Parameter)]
	[Conditional("JETBRAINS_ANNOTATIONS")]
	public sealed class	InvokerParameterNameAttribute : Attribute
	{ }

	/// <summary>
	/// Indicates that method is a container for notification properties,
	/// <code>void SetName {value} { _name = value; OnPropertyChanged (); }</code>
	///
	/// Method should have <see cref="NotifyPropertyChangedInvocatorAttribute"/> attribute 
	/// with corresponding parameter name
	/// </summary>
	[AttributeUsage (AttributeTargets.Method)]
	[Conditional("JETBRAINS_ANNOTATIONS")]
	public sealed class	NotifyPropertyChangedInvocatorAttribute : Attribute
	{
		/// <summary>
		/// The parameterless form leaves ParameterName null.
		/// </summary>
		public NotifyPropertyChangedInvocatorAttribute ()
		{ }

		/// <summary>
		/// Names the parameter of the marked method that carries the property name.
		/// </summary>
		public NotifyPropertyChangedInvocatorAttribute (string parameterName)
		{ 
			ParameterName = parameterName; 
		}

		public string ParameterName {
            get;
            private set;
        }
	}

    /// <summary>
    /// Describes dependency between method input and output
    /// </summary>
    /// <syntax>
    /// <p>Function Definition Table syntax:</p>
    /// <list>
    /// <item>FDT      ::= FDTRow [;FDTRow]*</item>
    /// <item>FDTRow   ::= Input =&gt; Output | Output &lt;= Input</item>
    /// <item>Input    ::= ParameterName: Value [, Input]*</item>
    /// <item>Output   ::= [ParameterName: Value]* {halt|stop|void|nothing|Value}</item>
    /// <item>Value    ::= true | false | null | notnull | canbenull</item>
    /// </list>
    /// If method has single input parameter, it's name could be omitted.<br/> 
    /// Using "halt" (or "void"/"nothing", which is the same) for method output 
    /// means that the methos doesn't return normally (throws or terminates the process).<br/>
    /// Value "canbenull" is only applicable for output parameters.<br/>
    /// You can use multiple [ContractAnnotation] for each FDT row, or use single attribute 
    /// with rows separated by semicolon. There is no notion of order rows, all rows are 
    /// checked for applicability and applied per each program state tracked 
    /// by R# analysis.<br/>
    /// </syntax>
    /// <examples><list>
    /// <item><code>
    /// [ContractAnnotation("=> halt")]
    /// public void TerminationMethod()
    /// </code></item>
    /// <item><code>
    /// [ContractAnnotation("halt &lt;= condition: false")]
    /// public void Assert(bool condition, string text) // regular assertion method
    /// </code></item>
    /// <item><code>
    /// [ContractAnnotation("s:null => true")]
    /// public bool IsNullOrEmpty(string s) // string.IsNullOrEmpty()
    /// </code></item>
    /// <item><code>
    /// // A method that returns null if the parameter is null,
    /// // and not null if the parameter is not null
    /// [ContractAnnotation("null => null; notnull => notnull")]
    /// public object Transform(object data) 
    /// </code></item>
    /// <item><code>
    /// [ContractAnnotation("s:null=>false; =>true,result:notnull; =>false, result:null")]
    /// public bool TryParse(string s, out Person result)
    /// </code></item>
    /// </list></examples>
    [AttributeUsage (AttributeTargets.Method, AllowMultiple = true)]
    [Conditional ("JETBRAINS_ANNOTATIONS")]
    public sealed class ContractAnnotationAttribute : Attribute {
        /// <summary>
        /// A single-argument use leaves ForceFullStates false.
        /// </summary>
        public ContractAnnotationAttribute (string contract)
            : this (contract, false) {
        }

        /// <summary>
        /// The contract follows the row syntax described above, for example "null =&gt; null;
        /// notnull =&gt; notnull".
        /// </summary>
        public ContractAnnotationAttribute (string contract, bool forceFullStates) {
            Contract = contract;
            ForceFullStates = forceFullStates;
        }

        /// <summary>
        /// Since AllowMultiple is set, several contracts can sit on one method, and each instance
        /// can hold one or more semicolon-separated rows.
        /// </summary>
        public string Contract {
            get;
            private set;
        }

        public bool ForceFullStates {
            get;
            private set;
        }
    }

	/// <summary>
	/// Indicates that marked element should be localized or not
	/// </summary>
	/// <example>
	/// <code>
	/// [LocalizationRequiredAttribute(true)]
	/// class Foo {
	///   string str = "my string"; // Warning: Localizable string
	/// }
	/// </code>
	/// </example>
	[AttributeUsage (AttributeTargets.All)]
	[Conditional ("JETBRAINS_ANNOTATIONS")]
	public sealed class LocalizationRequiredAttribute : Attribute
	{
		/// <summary>
		/// A plain use of this attribute means localization is required.
		/// </summary>
		public LocalizationRequiredAttribute ()
			: this (true)
		{ }
		
		public LocalizationRequiredAttribute (bool required)
		{ 
			Required = required; 
		}

		public bool Required {
            get;
            private set;
        }
	}

	/// <summary>
	/// Indicates that the marked type cannot be used in equality operation
	/// </summary>
	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
	[Conditional ("JETBRAINS_ANNOTATIONS")]
	public sealed class	CannotApplyEqualityOperatorAttribute : Attribute
	{ }

	/// <summary>
	/// Indicates that the marked parameter is an invocation area
	/// </summary>
	[AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
	[Conditional ("JETBRAINS_ANNOTATIONS")]
	public sealed class BaseTypeRequiredAttribute : Attribute
	{
		/// <summary>
		/// Since AllowMultiple is set, one class can carry several of these, each with its own
		/// type.
		/// </summary>
		public BaseTypeRequiredAttribute (Type baseType)
		{
			BaseType = baseType;
		}

		public System.Type BaseType {
            get;
            private set;
        }
	}

	/// <summary>
	/// Indicates that the marked symbol is used implicitly
	/// </summary>
	/// <example>
	/// <code>
	/// [UsedImplicitly] int _usedImplicitly;
	/// [MeansImplicitUse] public class ApplicationOnlyDependency {}
	/// </code>
	/// </example>
	[AttributeUsage (AttributeTargets.All)]
	[Conditional("JETBRAINS_ANNOTATIONS")]
	public sealed class	UsedImplicitlyAttribute : Attribute
	{
		/// <summary>
		/// A plain [UsedImplicitly] sets both flag sets to Default.
		/// </summary>
		public UsedImplicitlyAttribute ()
			: this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default)
		{ }

		public UsedImplicitlyAttribute (ImplicitUseKindFlags useKindFlags)
			: this(useKindFlags, ImplicitUseTargetFlags.Default)
		{ }

		public UsedImplicitlyAttribute (ImplicitUseTargetFlags targetFlags)
			: this(ImplicitUseKindFlags.Default, targetFlags)
		{ }

		/// <summary>
		/// Every shorter constructor ends up here, passing Default for any flags it does not
		/// receive.
		/// </summary>
		public UsedImplicitlyAttribute (ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
		{ 
			UseKindFlags = useKindFlags; 
			TargetFlags = targetFlags; 
		}

		public ImplicitUseKindFlags UseKindFlags {
            get;
            private set;
        }

		public ImplicitUseTargetFlags TargetFlags {
            get;
            private set;
        }
	}
}
