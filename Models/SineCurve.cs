/*
 * Holds the five settings of a sine-shaped curve on top of BaseCurve: start and end phase,
 * frequency, and a vertical scale and offset. Each property stores into its field through the
 * inherited SetField, passing a lambda that names the property. Each property also carries a
 * Display label and its default written as text.
 */
namespace Models
{
	using System.Linq.Expressions;
	using System.Runtime.CompilerServices;
	using System.Xml.Serialization;
	using ModelLib.CustomAttributes;
	using ModelLib.Types;
	using ModelLib;

	public class SineCurve : BaseCurve
	{
		
		#region Fields
		/// <summary>
		/// Default = 0
		/// </summary>
		private float _StartPhase;
		
		/// <summary>
		/// Default = -1
		/// </summary>
		private float _EndPhase;
		
		/// <summary>
		/// Default = -1
		/// </summary>
		private float _Frequency;
		
		/// <summary>
		/// Default = 1
		/// </summary>
		private float _VerticalScaling;
		
		/// <summary>
		/// Default = 0
		/// </summary>
		private float _VerticalOffset;
		#endregion
		
		#region Properties
		/// <summary>
		/// Default = 0
		/// </summary>
		[ModelLib.CustomAttributes.DisplayAttribute("Start Phase")]
		[ModelLib.CustomAttributes.DefaultAttribute("0.0")]
		public float StartPhase
		{
			 get
			 {
				
					return _StartPhase;
			 }
			 set
			 {
					SetField(ref _StartPhase, value, () => StartPhase);
			 }
		}
		
		/// <summary>
		/// Default = -1
		/// </summary>
		[ModelLib.CustomAttributes.DisplayAttribute("End Phase")]
		[ModelLib.CustomAttributes.DefaultAttribute("-1.0")]
		public float EndPhase
		{
			 get
			 {
				
					return _EndPhase;
			 }
			 set
			 {
					SetField(ref _EndPhase, value, () => EndPhase);
			 }
		}
		
		/// <summary>
		/// Default = -1
		/// </summary>
		[ModelLib.CustomAttributes.DisplayAttribute("Frequency")]
		[ModelLib.CustomAttributes.DefaultAttribute("-1.0")]
		public float Frequency
		{
			 get
			 {
				
					return _Frequency;
			 }
			 set
			 {
					SetField(ref _Frequency, value, () => Frequency);
			 }
		}
		
		/// <summary>
		/// Default = 1
		/// </summary>
		[ModelLib.CustomAttributes.DisplayAttribute("Vertical Scaling")]
		[ModelLib.CustomAttributes.DefaultAttribute("1.0")]
		public float VerticalScaling
		{
			 get
			 {
				
					return _VerticalScaling;
			 }
			 set
			 {
					SetField(ref _VerticalScaling, value, () => VerticalScaling);
			 }
		}
		
		/// <summary>
		/// Default = 0
		/// </summary>
		[ModelLib.CustomAttributes.DisplayAttribute("Vertical Offset")]
		[ModelLib.CustomAttributes.DefaultAttribute("0.0")]
		public float VerticalOffset
		{
			 get
			 {
				
					return _VerticalOffset;
			 }
			 set
			 {
					SetField(ref _VerticalOffset, value, () => VerticalOffset);
			 }
		}
		#endregion
		
		#region Constructor
		/// <summary>
		/// The constructor sets no fields, so a new instance holds 0 in every property. This
		/// includes EndPhase, Frequency and VerticalScaling, whose Default attributes give -1, -1
		/// and 1. Those Default values are not applied here.
		/// </summary>
		public SineCurve() : 
				base()
		{
		}
		#endregion
	}
}
