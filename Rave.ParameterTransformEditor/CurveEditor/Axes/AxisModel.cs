/*
 * Holds one axis of the curve editor. Length, scale and mark spacing are fixed at construction.
 * Min, Max and Label raise their event on every assignment, even when the value does not change.
 * Min starts at 0 and Max at 1. Destination is a plain property that raises nothing.
 */
using System;
using rage.ToolLib;
using ParameterDestinations = Rave.CurveEditor2.ParameterDestinations;

namespace Rave.ParameterTransformEditor.CurveEditor.Axes
{
    public class AxisModel : IAxisModel
    {
        private double m_min;
        private double m_max = 1;
        private string m_label;

        public AxisModel(double length, double scale, double markFrequency, string label)
        {
            Length = length;
            Scale = scale;
            MarkFrequency = markFrequency;
            m_label = label;
        }

        public event Action LengthChanged;

        public event Action LabelChanged;

        public event Action MinMaxChanged;

        public double Min
        {
            get { return m_min; }
            set
            {
                // Min and Max are set separately, so changing both raises MinMaxChanged twice.
                m_min = value;
                MinMaxChanged.Raise();
            }
        }

        public double Max
        {
            get { return m_max; }
            set
            {
                m_max = value;
                MinMaxChanged.Raise();
            }
        }

        public double Length { get; private set; }

        public double Scale { get; private set; }

        public double MarkFrequency { get; private set; }

        public string Label
        {
            get { return m_label; }
            set
            {
                m_label = value;
                LabelChanged.Raise();
            }
        }

        public ParameterDestinations? Destination { get; set; }
    }
}
