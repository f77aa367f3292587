namespace Models
{
	using System.Linq.Expressions;
	using System.Runtime.CompilerServices;
	using System.Xml.Serialization;
	using ModelLib.CustomAttributes;
	using ModelLib.Types;
	using ModelLib;

	/// <summary>
	/// The members take implicit values 0 to 5 in declared order, so inserting or reordering
	/// members changes the number of each one.
	/// </summary>
	public enum ConditionTypes
	{
		[ModelLib.CustomAttributes.DisplayAttribute("Less Than")]
		IF_CONDITION_LESS_THAN,
		
		[ModelLib.CustomAttributes.DisplayAttribute("Less Than or Equal To")]
		IF_CONDITION_LESS_THAN_OR_EQUAL_TO,
		
		[ModelLib.CustomAttributes.DisplayAttribute("Greater Than")]
		IF_CONDITION_GREATER_THAN,
		
		[ModelLib.CustomAttributes.DisplayAttribute("Greater Than or Equal To")]
		IF_CONDITION_GREATER_THAN_OR_EQUAL_TO,
		
		[ModelLib.CustomAttributes.DisplayAttribute("Equal To")]
		IF_CONDITION_EQUAL_TO,
		
		[ModelLib.CustomAttributes.DisplayAttribute("Not Equal To")]
		IF_CONDITION_NOT_EQUAL_TO,
	}
	
	/// <summary>
	/// Compares the variable named by LeftVariable against the RHS using ConditionType. Equal To is
	/// the default.
	/// </summary>
	[ModelLib.CustomAttributes.FactoryCodeGeneratedAttribute(false)]
	[ModelLib.CustomAttributes.GroupAttribute("Logic Sound Types")]
	public class SoundCondition : ModelLib.ModelBase
	{
		
		#region Fields
		/// <summary>
		/// Name of the variable to be read and compared.
		/// </summary>
		private string _LeftVariable;
		
		/// <summary>
		/// The operator for the conditional - Data values are specific to game.
		/// </summary>
		private ConditionTypes _ConditionType;
		
		private RHSDefinition _RHS;
		#endregion
		
		#region Properties
		/// <summary>
		/// Name of the variable to be read and compared.
		/// </summary>
		[ModelLib.CustomAttributes.UnitAttribute("variable")]
		public string LeftVariable
		{
			 get
			 {
				
					return _LeftVariable;
			 }
			 set
			 {
					SetField(ref _LeftVariable, value, () => LeftVariable);
			 }
		}
		
		/// <summary>
		/// The operator for the conditional - Data values are specific to game.
		/// </summary>
		[ModelLib.CustomAttributes.DefaultAttribute("IF_CONDITION_EQUAL_TO")]
		public ConditionTypes ConditionType
		{
			 get
			 {
				
					return _ConditionType;
			 }
			 set
			 {
					SetField(ref _ConditionType, value, () => ConditionType);
			 }
		}
		
		/// <summary>
		/// RHS has no initializer, so it stays null until it is assigned or deserialized. It holds
		/// both a constant and a variable name for the right-hand side.
		/// </summary>
		public RHSDefinition RHS
		{
			 get
			 {
				
					return _RHS;
			 }
			 set
			 {
					SetField(ref _RHS, value, () => RHS);
			 }
		}
		#endregion
		
		#region Constructor
		public SoundCondition() : 
				base()
		{
		}
		#endregion
		public class RHSDefinition : ModelLib.ModelBase
		{
			#region Fields
			/// <summary>
			/// Constant value to compare against.
			/// </summary>
			private float _RightValue;
			
			/// <summary>
			/// Variable to compare against.
			/// </summary>
			private string _RightVariable;
			#endregion
			
			#region Properties
			/// <summary>
			/// Constant value to compare against.
			/// </summary>
			[ModelLib.CustomAttributes.DefaultAttribute("1")]
			public float RightValue
			{
				 get
				 {
					
						return _RightValue;
				 }
				 set
				 {
						SetField(ref _RightValue, value, () => RightValue);
				 }
			}
			
			/// <summary>
			/// Variable to compare against.
			/// </summary>
			[ModelLib.CustomAttributes.UnitAttribute("variable")]
			public string RightVariable
			{
				 get
				 {
					
						return _RightVariable;
				 }
				 set
				 {
						SetField(ref _RightVariable, value, () => RightVariable);
				 }
			}
			#endregion
		}
	}
}
