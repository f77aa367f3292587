/*
 * Edits one numeric field of an XML-backed object with a slider and a numeric box kept in step,
 * plus a units label. The public Setup must be called first: it finds the field's template node
 * and, through its ExposeAs alias, the object's node. The private Setup then sizes both controls
 * from the field's Min/Max, units or type name and loads the start value. Slider moves flow
 * through m_TrackBar_OnValueChanged into the numeric box, and UpDateValue pushes the box's value
 * back to the slider, with bNumericUpDownUpdated suppressing the echo. For 32-bit types the slider
 * spans only about a thousand steps each way, and scalarPos/scalarNeg stretch each step across the
 * full range.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;

namespace Rave.PropertiesEditor.TemplateCustomNodes
{
    public partial class TSliderEditor : UserControl
    {
        /// <summary>
        /// Set by UpDateValue just before it moves the slider, so that the resulting ValueChanged
        /// event does not write back into the numeric box; the handler clears it again.
        /// </summary>
        private bool bNumericUpDownUpdated = false;
        private string m_Alias;
        private ISimpleFieldDefinition m_Field;
        private XmlNode m_FieldNode;
        private XmlNode m_TemplateFieldNode;
        /// <summary>
        /// Display units per slider step for negative and positive positions. Zero means the slider
        /// maps one-to-one; only the 32-bit branches of Setup set them.
        /// </summary>
        private decimal scalarNeg;
        private decimal scalarPos;
        public TSliderEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads m_Field, so the public Setup must have run first.
        /// </summary>
        public string Value
        {
            get
            {
                // These units are shown at a hundredth of the stored integer, so 12.34 is returned
                // as 1234. The long cast truncates toward zero.
                switch (m_Field.Units)
                {
                    case "mB":
                    case "0.01units":
                    case "cents":
                        return ((long)(m_Numeric.Value * 100)).ToString();
                    default:
                        return ((long)m_Numeric.Value).ToString();
                }
            }
        }

        /// <summary>
        /// Must run before Value, UpDateValue or any slider event, since all of them read m_Field.
        /// Only fields whose template node carries an ExposeAs alias get an object node; otherwise
        /// the start value comes from the template node or the field's default.
        /// </summary>
        public void Setup(XmlNode parent, XmlNode templateParent, IFieldDefinition field)
        {
            // The field must implement ISimpleFieldDefinition; otherwise m_Field is null and the
            // private Setup fails at its first member access.
            m_Field = field as ISimpleFieldDefinition;
            m_Alias = String.Empty;
            m_FieldNode = null;
            m_TemplateFieldNode = PropertyEditorUtil.FindXmlNode(field.Name, templateParent);
            if (m_TemplateFieldNode != null && m_TemplateFieldNode.Attributes["ExposeAs"] != null)
            {
                m_Alias = m_TemplateFieldNode.Attributes["ExposeAs"].Value;
            }
            if (m_Alias != String.Empty)
            {
                m_FieldNode = PropertyEditorUtil.FindXmlNode(m_Alias, parent);
            }
            Setup();
            // Hides the label when the units text is empty, so it takes no space.
            lblUnits.Visible = lblUnits.Text != "";

        }
        private void Setup()
        {
            string result;
            string ldisplayunits;
            long temp;

            // An explicit Min/Max range wins; when Min equals Max, the range comes from the units
            // or else from the type name. Each branch converts both ends to display values for the
            // numeric box's limits.
            if (m_Field.Min != m_Field.Max)
            {
                m_TrackBar.Minimum = (int)m_Field.Min;
                m_TrackBar.Maximum = (int)m_Field.Max;
                PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Maximum, m_Field.Units, out result, out ldisplayunits);
                m_Numeric.Maximum = decimal.Parse(result);
                PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Minimum, m_Field.Units, out result, out ldisplayunits);
                m_Numeric.Minimum = decimal.Parse(result);
            }
            else if (m_Field.Units == "ms")
            {
                // Millisecond fields without their own range get the unsigned 16-bit range 0 to
                // 65535.
                this.m_TrackBar.Minimum = 0;
                this.m_TrackBar.Maximum = UInt16.MaxValue;
                PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Maximum, m_Field.Units, out result, out ldisplayunits);
                m_Numeric.Maximum = decimal.Parse(result);
                PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Minimum, m_Field.Units, out result, out ldisplayunits);
                m_Numeric.Minimum = decimal.Parse(result);
            }
			else
			{
			    switch (m_Field.TypeName)
			    {
			        case "s8":
			            m_TrackBar.Minimum = SByte.MinValue;
			            m_TrackBar.Maximum = SByte.MaxValue;
			            PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Maximum, m_Field.Units, out result,
			                                                     out ldisplayunits);
			            m_Numeric.Maximum = decimal.Parse(result);
			            PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Minimum, m_Field.Units, out result,
			                                                     out ldisplayunits);
			            m_Numeric.Minimum = decimal.Parse(result);
			            break;
			        case "u8":
			            m_TrackBar.Minimum = 0;
			            m_TrackBar.Maximum = Byte.MaxValue;
			            PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Maximum, m_Field.Units, out result,
			                                                     out ldisplayunits);
			            m_Numeric.Maximum = decimal.Parse(result);
			            PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Minimum, m_Field.Units, out result,
			                                                     out ldisplayunits);
			            m_Numeric.Minimum = decimal.Parse(result);
			            break;
			        case "s16":
			            m_TrackBar.Minimum = Int16.MinValue;
			            m_TrackBar.Maximum = Int16.MaxValue;
			            PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Maximum, m_Field.Units, out result,
			                                                     out ldisplayunits);
			            m_Numeric.Maximum = decimal.Parse(result);
			            PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Minimum, m_Field.Units, out result,
			                                                     out ldisplayunits);
			            m_Numeric.Minimum = decimal.Parse(result);
			            break;

			        case "u16":
			            m_TrackBar.Minimum = 0;
			            m_TrackBar.Maximum = UInt16.MaxValue;
			            PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Maximum, m_Field.Units, out result,
			                                                     out ldisplayunits);
			            m_Numeric.Maximum = decimal.Parse(result);
			            PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Minimum, m_Field.Units, out result,
			                                                     out ldisplayunits);
			            m_Numeric.Minimum = decimal.Parse(result);
			            break;
                    case "u32":
			            m_TrackBar.Minimum = 0;
			            m_TrackBar.Maximum = 1000;
                        // u32 does not fit the slider's int range, so the slider runs 0 to 1000
                        // and each step stands for 4294967295 / 1000 = 4294967.295 display units.
                        // The numeric box still covers the full u32 range.
                        scalarPos = ((decimal)UInt32.MaxValue) / 1000;
			            PropertyEditorUtil.ConvertToDisplayValue(UInt32.MaxValue, m_Field.Units, out result,
			                                                     out ldisplayunits);
			            m_Numeric.Maximum = decimal.Parse(result);
			            PropertyEditorUtil.ConvertToDisplayValue(UInt32.MinValue, m_Field.Units, out result,
			                                                     out ldisplayunits);
			            m_Numeric.Minimum = decimal.Parse(result);
			            break;
			        case "s32":
			            // The slider runs -1000 to 1000; a step is worth 2147483.648 below zero
			            // and 2147483.647 above, so position -1000 scales back to about
			            // int.MinValue.
			            m_TrackBar.Minimum = -1000;
                        this.scalarNeg = ((decimal)int.MinValue) / -1000;

			            m_TrackBar.Maximum = 1000;
			            this.scalarPos = ((decimal)int.MaxValue) / 1000;
			            PropertyEditorUtil.ConvertToDisplayValue(Int32.MaxValue, m_Field.Units, out result,
			                                                     out ldisplayunits);
			            m_Numeric.Maximum = decimal.Parse(result);
			            PropertyEditorUtil.ConvertToDisplayValue(Int32.MinValue, m_Field.Units, out result,
			                                                     out ldisplayunits);
			            m_Numeric.Minimum = decimal.Parse(result);
			            break;
			            
			        // Any other type name is treated like s32.
			        default:
			            m_TrackBar.Minimum = -1000;
                        this.scalarNeg = ((decimal)int.MinValue) / -1000;

			            m_TrackBar.Maximum = 1000;
                        this.scalarPos = ((decimal)int.MaxValue) / 1000;
			            PropertyEditorUtil.ConvertToDisplayValue(Int32.MaxValue, m_Field.Units, out result,
			                                                     out ldisplayunits);
			            m_Numeric.Maximum = decimal.Parse(result);
			            PropertyEditorUtil.ConvertToDisplayValue(Int32.MinValue, m_Field.Units, out result,
			                                                     out ldisplayunits);
			            m_Numeric.Minimum = decimal.Parse(result);
			            break;
			    }
			}
            // ldisplayunits holds the units from the last conversion above; it is overwritten once
            // the start value is converted.
            lblUnits.Text = ldisplayunits;

            m_TrackBar.TickFrequency = 1;
            // Integer units get whole-number steps. Any other units, including unrecognised ones,
            // show two decimals, and the slider moves 50 or 200 raw steps per key or page.
            switch (m_Field.Units)
            {
                case null:
                case "ms":
                case "degrees":

                    m_Numeric.DecimalPlaces = 0;
                    m_Numeric.Increment = 1;
                    m_TrackBar.TickFrequency = 1;
                    m_TrackBar.SmallChange = 1;
                    m_TrackBar.LargeChange = 5;

                    break;
                default:
                    // Floating Point
                    m_Numeric.DecimalPlaces = 2;
                    m_Numeric.Increment = 0.01M;
                    m_TrackBar.SmallChange = 50;
                    m_TrackBar.LargeChange = 200;

                    break;
            }

            // Start value priority: the object's node, then the template's node, then the field
            // default, then zero. long.Parse throws on any non-integer text.
            if (m_FieldNode != null)
            {
                // use this value if present
                temp = long.Parse(m_FieldNode.InnerText);
            }
            else if (m_TemplateFieldNode != null)
            {
                // use value from the template if available
                temp = long.Parse(m_TemplateFieldNode.InnerText);
            }
            else if (m_Field.DefaultValue != null)
            {
                // use the field's default value if available
                temp = long.Parse(m_Field.DefaultValue);
            }
            else
            // use zero
            {
                temp = 0;
            }

            // The start value is a stored integer and is converted to display form before loading.
            // Assigning a NumericUpDown value outside its Minimum..Maximum throws
            // ArgumentOutOfRangeException.
            PropertyEditorUtil.ConvertToDisplayValue(temp, m_Field.Units, out result, out ldisplayunits);

            m_Numeric.Value = decimal.Parse(result);

            lblUnits.Text = ldisplayunits;

            // Positions the slider to match the box; the ValueChanged this raises is suppressed by
            // the flag.
            UpDateValue();

        }

        /// <summary>
        /// Converts the slider position to a display value, scales it for 32-bit ranges and copies
        /// it into the numeric box, unless UpDateValue caused this move.
        /// </summary>
        protected virtual void m_TrackBar_OnValueChanged(object sender, EventArgs e)
        {
            if (!bNumericUpDownUpdated)
            {
                string result;
                string ldisplayunits;
                PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Value, m_Field.Units, out result, out ldisplayunits);
                decimal value = decimal.Parse(result);
                this.lblUnits.Text = ldisplayunits;
                // Scaling example for s32: a display value of -10 becomes -10 × 2147483.648 =
                // -21474836.48, while +10 becomes 21474836.47.
                if (scalarPos != 0 && value >= 0)
                {
                    value *= scalarPos;
                }
                else if (scalarNeg != 0 && value < 0)
                {
                    value *= scalarNeg;
                }
                if (value != m_Numeric.Value)
                {
                    // Scaling can land outside the box's limits, and NumericUpDown throws on
                    // out-of-range values, so the value is clamped first.
                    if (value < m_Numeric.Minimum) value = m_Numeric.Minimum;
                    if (value > m_Numeric.Maximum) value = m_Numeric.Maximum;
                    this.m_Numeric.Value = value;
                }

                this.lblUnits.Visible = this.lblUnits.Text != "";
            }
            // Cleared on every call, so the suppression covers exactly one event.
            this.bNumericUpDownUpdated = false;
            
        }
        /// <summary>
        /// Inverse of the slider handler: divides the box's display value by the matching scalar,
        /// converts the result to a stored integer and moves the slider to it. Setup calls it once;
        /// it is public so the box's value can be pushed to the slider again later.
        /// </summary>
        public void UpDateValue()
        {
            decimal value = m_Numeric.Value;
            // Zero takes the first branch when scalarPos is set; 0 divided by anything stays 0, so
            // the result is the same either way.
            if (scalarPos != 0 && value >= 0)
            {
                value /= scalarPos;
            }
            else if (scalarNeg != 0 && value <= 0)
            {
                value /= scalarNeg;
            }
            int val = PropertyEditorUtil.ConvertFromDisplayValue(value.ToString(), m_Field.Units);

            // TrackBar raises no ValueChanged when Value is unchanged, so the flag is set only
            // when the slider will really move. Otherwise it would stay set and swallow the next
            // real slider change.
            if (val != this.m_TrackBar.Value)
            {
                this.bNumericUpDownUpdated = true;
                // TrackBar throws ArgumentOutOfRangeException if val lies outside
                // Minimum..Maximum.
                this.m_TrackBar.Value = val;
            }
        }


    }
}
