/*
 * Edits one numeric field of an XML-backed property as a slider paired with a numeric box and a
 * units label. Setup reads the field definition and the stored XML node, picks slider and box
 * ranges from the field's Min/Max, its units or its type name, loads the current value, and then
 * calls UpDateValue to place the slider. After that the two controls mirror each other: moving the
 * slider writes the box through m_TrackBar_OnValueChanged, and validating the box moves the slider
 * through UpDateValue, with m_bNumericUpDownUpdated stopping the echo. For 32-bit types the slider
 * spans only 0..1000 or -1000..1000, and the scalar fields stretch that to the full range. Value
 * hands the box contents back as whole stored units.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;

using Rave.PropertiesEditor;

namespace Rave.PropertiesEditor.CustomNodes
{
    public class SliderEditor : UserControl
    {
        /// <summary>
        /// Set by UpDateValue just before it moves the slider, so the slider's change handler does
        /// not write the value back into the box; the handler clears it again.
        /// </summary>
        private bool m_bNumericUpDownUpdated;
        private string m_alias;
        /// <summary>
        /// Definition of the edited field, giving Min, Max, Units, TypeName and DefaultValue; it is
        /// set in Setup and read by every other method, so Setup must run first.
        /// </summary>
        private ISimpleFieldDefinitionInstance m_simpleFieldInstance;
        /// <summary>
        /// Stored node for the field under the parent, or null when there is none, in which case
        /// the declared default is loaded instead.
        /// </summary>
        private XmlNode m_fieldNode;
        /// <summary>
        /// Factors between slider position and box value for the 32-bit types; zero means no
        /// scaling, so one slider step equals one display unit.
        /// </summary>
        private decimal m_scalarNeg;
        private decimal m_scalarPos;
        /// <summary>
        /// Declared default, put back into the box by UpDateValue when its text is emptied.
        /// </summary>
        private decimal m_defaultValue;
        private CustomSlider m_TrackBar;
        protected NumericUpDown m_Numeric;
        private Label lblUnits;
        private IContainer components = null;

        /// <summary>
        /// Turns the box contents into the text to store, dropping any fraction by truncating
        /// toward zero.
        /// </summary>
        public string Value
        {
            get
            {
                switch (m_simpleFieldInstance.Units)
                {
                    // These units are kept as hundredths: a box value of 1.25 gives "125", and
                    // 1.259 also gives "125".
                    case "mB":
                    case "0.01units":
                    case "cents":
                    {
                        return ((int) (m_Numeric.Value*100)).ToString();
                    }
                }
                // Any other unit keeps only the integer part, so 12.7 gives "12".
                return ((long)m_Numeric.Value).ToString();
            }
        }

        public SliderEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called once before the control is used; it wires the field definition and the
        /// stored value into both controls.
        /// </summary>
        public void Setup(XmlNode parent, IFieldDefinitionInstance fieldInstance, string fieldAlias, bool draw)
        {
            this.m_TrackBar.Setup(draw);
            // Keeps the slider out of the tab order, so tabbing lands on the numeric box.
            this.m_TrackBar.TabStop = false;
            m_simpleFieldInstance = fieldInstance.AsSimpleField();
            // With no alias the field's own name is used to find its XML node.
            m_alias = String.IsNullOrEmpty(fieldAlias) ? fieldInstance.Name : fieldAlias;
            m_fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, parent);
            m_defaultValue = Convert.ToDecimal(fieldInstance.DefaultValue);
            Setup();
            
            // The units label only shows when the units conversion produced some text.
            lblUnits.Visible = (lblUnits.Text != "");
           
            // Selecting the whole text lets typing replace the shown value at once.
            m_Numeric.Select(0, m_Numeric.Text.Length);
        }

        /// <summary>
        /// Sets the ranges, the stepping and the starting value, and ends by placing the slider
        /// from the box.
        /// </summary>
        private void Setup()
        {
            string displayValue;
            string units;

            //Set track bar ranges and numaric up-down Min/Max.
            if (m_simpleFieldInstance.Min != m_simpleFieldInstance.Max)
            {
                // In this branch the field's own Min/Max bound the slider directly, with no
                // scalar, and the box bounds are the same limits in display form.
                m_TrackBar.Minimum = (int)m_simpleFieldInstance.Min;
                m_TrackBar.Maximum = (int)m_simpleFieldInstance.Max;

                PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Maximum, m_simpleFieldInstance.Units, out displayValue, out units);
                m_Numeric.Maximum = Decimal.Parse(displayValue);
                

                PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Minimum, m_simpleFieldInstance.Units, out displayValue,  out units);
                m_Numeric.Minimum = Decimal.Parse(displayValue);
                
            }
            else
            {
                // Min equal to Max gives no usable range, so the range comes from the units or,
                // failing that, the type name.
                if (m_simpleFieldInstance.Units == "ms")
                {
                    m_TrackBar.Minimum = 0;
                    m_TrackBar.Maximum = UInt16.MaxValue;

                    PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Maximum, m_simpleFieldInstance.Units, out displayValue, out units);
                    m_Numeric.Maximum = Decimal.Parse(displayValue);

                    
                    PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Minimum, m_simpleFieldInstance.Units, out displayValue, out units);
                    m_Numeric.Minimum = Decimal.Parse(displayValue);
                }
                else
                {
                    switch (m_simpleFieldInstance.TypeName)
                    {
                        // The 8- and 16-bit types fit a slider directly, so each takes its type's
                        // full range with no scalar.
                        case "s8":
                        {
                            m_TrackBar.Minimum = SByte.MinValue;
                            m_TrackBar.Maximum = SByte.MaxValue;

                            PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Maximum, m_simpleFieldInstance.Units,
                                out displayValue, out units);
                            m_Numeric.Maximum = Decimal.Parse(displayValue);

                            PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Minimum, m_simpleFieldInstance.Units,
                                out displayValue, out units);
                            m_Numeric.Minimum = Decimal.Parse(displayValue);

                            break;
                        }
                        case "u8":
                        {
                            m_TrackBar.Minimum = Byte.MinValue;
                            m_TrackBar.Maximum = Byte.MaxValue;

                            PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Maximum, m_simpleFieldInstance.Units,
                                out displayValue, out units);
                            m_Numeric.Maximum = Decimal.Parse(displayValue);

                            PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Minimum, m_simpleFieldInstance.Units,
                                out displayValue, out units);
                            m_Numeric.Minimum = Decimal.Parse(displayValue);

                            break;
                        }
                        case "s16":
                        {
                            m_TrackBar.Minimum = Int16.MinValue;
                            m_TrackBar.Maximum = Int16.MaxValue;

                            PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Maximum, m_simpleFieldInstance.Units,
                                out displayValue, out units);
                            m_Numeric.Maximum = Decimal.Parse(displayValue);

                            PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Minimum, m_simpleFieldInstance.Units,
                                out displayValue, out units);
                            m_Numeric.Minimum = Decimal.Parse(displayValue);

                            break;
                        }
                        case "u16":
                        {
                            m_TrackBar.Minimum = UInt16.MinValue;
                            m_TrackBar.Maximum = UInt16.MaxValue;

                            PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Maximum, m_simpleFieldInstance.Units,
                                out displayValue, out units);
                            m_Numeric.Maximum = Decimal.Parse(displayValue);

                            PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Minimum, m_simpleFieldInstance.Units,
                                out displayValue, out units);
                            m_Numeric.Minimum = Decimal.Parse(displayValue);

                            break;
                        }
                        case "u32":
                        {
                            // A slider of four billion steps would be unusable, so it spans
                            // 0..1000 and scalarPos stretches it: 1000 × 4294967.295 = 4294967295,
                            // the UInt32 maximum.
                            m_TrackBar.Minimum = 0;
                            m_TrackBar.Maximum = 1000;
                            m_scalarPos = 4294967.295m;

                            // The box bounds come from the full UInt32 range, not from the slider.
                            PropertyEditorUtil.ConvertToDisplayValue(UInt32.MaxValue, m_simpleFieldInstance.Units,
                                out displayValue, out units);
                            m_Numeric.Maximum = Decimal.Parse(displayValue);

                            PropertyEditorUtil.ConvertToDisplayValue(UInt32.MinValue, m_simpleFieldInstance.Units,
                                out displayValue, out units);
                            m_Numeric.Minimum = Decimal.Parse(displayValue);

                            break;
                        }
                        default:
                        {
                            // Signed 32-bit and other types get -1000..1000, with separate scalars
                            // so both ends reach the Int32 limits: 1000 × 2147483.647 =
                            // Int32.MaxValue and -1000 × 2147483.648 = Int32.MinValue.
                            m_TrackBar.Minimum = -1000;
                            m_scalarNeg = 2147483.648m;
                            m_TrackBar.Maximum = 1000;
                            m_scalarPos = 2147483.647m;

                            PropertyEditorUtil.ConvertToDisplayValue(Int32.MaxValue, m_simpleFieldInstance.Units,
                                out displayValue, out units);
                            m_Numeric.Maximum = Decimal.Parse(displayValue);

                            PropertyEditorUtil.ConvertToDisplayValue(Int32.MinValue, m_simpleFieldInstance.Units,
                                out displayValue, out units);
                            m_Numeric.Minimum = Decimal.Parse(displayValue);
                            break;
                        }
                    }
                }
            }
            // Units from whichever branch ran; the value load below sets the label again.
            lblUnits.Text = units;
            
            m_TrackBar.TickFrequency = 1;

            //Set numaric/trackbar Steppings.
            switch (m_simpleFieldInstance.Units)
            {
                case "ms":
                case "degrees":
                    // Milliseconds and degrees step in whole units; every other unit shows two
                    // decimals and steps by 0.01, with larger slider jumps of 50 and 200.
                    m_Numeric.DecimalPlaces = 0;
                    m_Numeric.Increment = 1;
                    m_TrackBar.TickFrequency = 1;
                    m_TrackBar.SmallChange = 1;
                    m_TrackBar.LargeChange = 5;
                    break;
                default:
                    m_Numeric.DecimalPlaces = 2;
                    m_Numeric.Increment = new decimal(0.01);
                    m_TrackBar.SmallChange = 50;
                    m_TrackBar.LargeChange = 200;
                    break;
            }
            

            long value;
            // The value comes from the stored XML text, then the declared default, then zero.
            // Int64.Parse throws on text that is not a whole number.
            if (m_fieldNode != null)
            {
                value = Int64.Parse(m_fieldNode.InnerText);
            }
            else if(m_simpleFieldInstance.DefaultValue != null)
            {
                value = Int64.Parse(m_simpleFieldInstance.DefaultValue);
            }
            else
            {
                value = 0;
            }
            string stringValue;
            // Setting the box Value throws if the converted value falls outside the Minimum and
            // Maximum set above.
            PropertyEditorUtil.ConvertToDisplayValue(value, m_simpleFieldInstance.Units, out stringValue, out units);
            m_Numeric.Value = Decimal.Parse(stringValue);
            lblUnits.Text = units;

            // Moves the slider to match the value just loaded into the box.
            UpDateValue();
        }

        /// <summary>
        /// Runs on each slider move; it converts the position to display form, scales it by the
        /// scalar for its sign, clamps it into the box range and writes it to the box.
        /// </summary>
        protected virtual void m_TrackBar_OnValueChanged(object sender, EventArgs e)
        {
            if (!m_bNumericUpDownUpdated)
            {
                string displayValue;
                string units;

                PropertyEditorUtil.ConvertToDisplayValue(m_TrackBar.Value, m_simpleFieldInstance.Units, out displayValue, out units);
                decimal value = Decimal.Parse(displayValue);
                lblUnits.Text = units;
                

                // Zero and positive positions use scalarPos and negative ones use scalarNeg, as a
                // display value of 500 in the signed range becomes 1073741823.5.
                if (m_scalarPos != 0 && value >= 0)
                {
                    value *= m_scalarPos;
                }
                else if (m_scalarNeg != 0 && value < 0)
                {
                    value *= m_scalarNeg;
                }

                if (value != this.m_Numeric.Value)
                {
                    // Scaling can land just past the box limits, and setting the box Value beyond
                    // them would throw, so it is clamped first.
                    if (value < m_Numeric.Minimum)
                    {
                        value = m_Numeric.Minimum;
                    }
                    if (value > m_Numeric.Maximum)
                    {
                        value = m_Numeric.Maximum;
                    }

                    m_Numeric.Value = value;
                }
                this.lblUnits.Visible = (lblUnits.Text != "");
            }
            // Cleared on every call, so only the one move that UpDateValue caused is skipped.
            m_bNumericUpDownUpdated = false;
        }

        /// <summary>
        /// Maps the box value back to a slider position by dividing by the scalar for its sign,
        /// then converting from display form; for example 1073741823.5 in the signed range gives
        /// 500.
        /// </summary>
        public void UpDateValue()
        {
            decimal value = m_Numeric.Value;
            if (m_scalarPos != 0 && value >= 0)
            {
                value = value / m_scalarPos;
            }
            else if (m_scalarNeg != 0 && value <= 0)
            {
                value = value / m_scalarNeg;
            }


            // An emptied box still keeps its last Value, so the field default is put back, and
            // the slider position is scaled down from it when a scalar is set.
            if (String.IsNullOrEmpty(m_Numeric.Text))
            {
                string defaultDisplayValue, defaultUnits;
                PropertyEditorUtil.ConvertToDisplayValue((long)this.m_defaultValue, m_simpleFieldInstance.Units, out defaultDisplayValue, out defaultUnits);
                value = Decimal.Parse(defaultDisplayValue);
                this.m_Numeric.Value = value;
                if (m_scalarPos != 0 && value >= 0)
                {
                    value = value / m_scalarPos;
                }
                else if (m_scalarNeg != 0 && value <= 0)
                {
                    value = value / m_scalarNeg;
                }
            }

            //Convert it to workable value
            int trackBarValue =
                PropertyEditorUtil.ConvertFromDisplayValue(Convert.ToString(value), this.m_simpleFieldInstance.Units);

            // The slider is left alone when it is already in place, so no change event is raised.
            if (trackBarValue != this.m_TrackBar.Value)
            {
                // Raised before the move so the slider handler does not push a rounded value back
                // into the box.
                this.m_bNumericUpDownUpdated = true;
                this.m_TrackBar.Value = trackBarValue;
            }
        }

        /// <summary>
        /// Releases designer components, then lets the base control release the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer Generated Code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_TrackBar = new CustomSlider();
            this.m_Numeric = new NumericUpDown();
            this.lblUnits = new Label();

            ((ISupportInitialize) (this.m_TrackBar)).BeginInit();
            ((ISupportInitialize) (this.m_Numeric)).BeginInit();
            this.SuspendLayout();
            // 
            // m_TrackBar
            // 
            this.m_TrackBar.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            
            this.m_TrackBar.AutoSize = false;
            this.m_TrackBar.Location = new Point(2, 2);
            this.m_TrackBar.MaximumSize = new Size(600, 20);
            this.m_TrackBar.Name = "m_TrackBar";
            this.m_TrackBar.Size = new Size(99, 20);
            this.m_TrackBar.TabIndex = 0;
            this.m_TrackBar.TickStyle = TickStyle.None;
            
            this.m_TrackBar.ValueChanged += this.m_TrackBar_OnValueChanged;
            // 
            // m_Numeric
            // 
            this.m_Numeric.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            this.m_Numeric.BackColor = SystemColors.Window;
            this.m_Numeric.DecimalPlaces = 2;
            this.m_Numeric.Increment = new Decimal(new int[4] {1, 0, 0, 131072});
            this.m_Numeric.Location = new Point(107, 2);
            this.m_Numeric.Name = "m_Numeric";
            this.m_Numeric.Size = new Size(94, 20);
            this.m_Numeric.TabIndex = 1;
            this.m_Numeric.Validating += this.m_Numeric_Validating;
            // 
            // lblUnits
            // 
            this.lblUnits.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            this.lblUnits.AutoSize = true;
            this.lblUnits.BackColor = Color.Transparent;
            this.lblUnits.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte) (0)));
            this.lblUnits.Location = new Point(207, 5);
            this.lblUnits.Name = "lblUnits";
            this.lblUnits.Size = new Size(0, 13);
            this.lblUnits.TabIndex = 2;
            // 
            // SliderEditor
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_Numeric);
            this.Controls.Add(this.m_TrackBar);
            this.Controls.Add(this.lblUnits);
            this.MaximumSize = new Size(1024, 24);
            this.Name = "SliderEditor";
            ((ISupportInitialize) (this.m_TrackBar)).EndInit();
            ((ISupportInitialize) (this.m_Numeric)).EndInit();
            this.Size = new Size(228, 24);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        /// <summary>
        /// Validating runs when the box is left, which is when typed text reaches the slider.
        /// </summary>
        private void m_Numeric_Validating(object sender, CancelEventArgs e)
        {
            UpDateValue();
        }

    }
}
