/*
 * Curve model that adds two point lists and an output range to the input settings inherited from
 * BaseCurve. TransformPoints and BezierPoints hold nested x/y point types, each list serialized as
 * repeated XML elements under its own name and marked MaxSize(16) with a uint type argument.
 * OutputRange holds a min and max pair in a third nested type. Every setter here, including those
 * of the nested types, routes through SetField.
 */
using System.Xml.Serialization;
using ModelLib;
using ModelLib.CustomAttributes;

namespace Models
{
    public class Bezier : BaseCurve
    {
        /// <summary>
        /// OutputRange has no initializer, so it is null until assigned, while both point
        /// collections start as empty instances.
        /// </summary>
        private OutputRangeDefinition _OutputRange;

        /// <summary>
        /// XmlElement on a collection makes XmlSerializer write each item as its own
        /// TransformPoints element directly inside the parent, with no wrapping array element.
        /// </summary>
        [XmlElement("TransformPoints")]
        [MaxSize(16, typeof(uint))]
        public ItemsObservableCollection<TransformPointsDefinition> TransformPoints
        {
            get { return _TransformPoints; }
            set { SetField(ref _TransformPoints, value, () => TransformPoints); }
        }

        [XmlElement("BezierPoints")]
        [MaxSize(16, typeof(uint))]
        public ItemsObservableCollection<BezierPointsDefinition> BezierPoints
        {
            get { return _BezierPoints; }
            set { SetField(ref _BezierPoints, value, () => BezierPoints); }
        }

        public OutputRangeDefinition OutputRange
        {
            get { return _OutputRange; }
            set { SetField(ref _OutputRange, value, () => OutputRange); }
        }

        private ItemsObservableCollection<TransformPointsDefinition> _TransformPoints = new ItemsObservableCollection<TransformPointsDefinition>();

        private ItemsObservableCollection<BezierPointsDefinition> _BezierPoints = new ItemsObservableCollection<BezierPointsDefinition>();

        public class TransformPointsDefinition : ModelBase
        {
            private float _x;
            private float _y;

            public float x
            {
                get { return _x; }
                set { SetField(ref _x, value, () => x); }
            }

            public float y
            {
                get { return _y; }
                set { SetField(ref _y, value, () => y); }
            }
        }

        public class BezierPointsDefinition : ModelBase
        {
            private float _x;
            private float _y;

            public float x
            {
                get { return _x; }
                set { SetField(ref _x, value, () => x); }
            }

            public float y
            {
                get { return _y; }
                set { SetField(ref _y, value, () => y); }
            }
        }

        public class OutputRangeDefinition : ModelBase
        {
            private float _min;
            private float _max;

            public float min
            {
                get { return _min; }
                set { SetField(ref _min, value, () => min); }
            }

            public float max
            {
                get { return _max; }
                set { SetField(ref _max, value, () => max); }

            }
        }
    }
}
