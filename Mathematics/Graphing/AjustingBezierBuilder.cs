using System.Collections.Generic;
using System.Linq;
using Mathematics.BaseClasses;
using System.Windows.Media;

namespace Mathematics.Graphing
{
    /// <summary>
    /// Class for taking an arbitrary curve and properly constructing an approximate parameterized function.
    /// </summary>
    internal class AjustingBezierBuilder
    {
        /// <summary>
        /// List of segments of Bezier builders.
        /// </summary>
        private List<PathSegment> mSegments;

        /// <summary>
        /// Constructor for AjustingBezierBuilder class.
        /// </summary>
        /// <param name="c"> Curve for which an approximate path is being constructed. </param>
        /// <param name="a"> Start of interval of path. </param>
        /// <param name="b"> End of interval of path. </param>
        public AjustingBezierBuilder(CurveBase c, double a, double b)
        {
            // Create first segment.
            BezierBuilder first = new BezierBuilder(c, a, b);

            // If first segment is stable enough...
            if (first.IsStable)
            {
                // Create list of segments.
                mSegments = new List<PathSegment>();

                // Add to list.
                mSegments.Add(first.Segment);
            }

            // Otherwise...
            else
            {
                // List of Bezier builders.
                LinkedList<BezierBuilder> mBld = new LinkedList<BezierBuilder>();

                // Add left half of the interval, and its right half after it.
                var mNode = mBld.AddFirst(new BezierBuilder(c, a, (a + b) / 2));
                // The halves are kept in order from a to b, so the final segment list traces the
                // curve from start to end.
                mBld.AddAfter(mNode, new BezierBuilder(c, (a + b) / 2, b));

                // While mNode is not null 
                while (mNode != null)
                {
                    // If mNode is stable enough...
                    if (mNode.Value.IsStable)
                        // Just move to the next node.
                        mNode = mNode.Next;

                    // Otherwise...
                    else
                    {
                        // Add right half of mNode segment after mNode.
                        mBld.AddAfter(mNode, new BezierBuilder(c, (mNode.Value.A + mNode.Value.B) / 2, mNode.Value.B));

                        // Add left half of mNode segment, and store.
                        var orig = mBld.AddAfter(mNode, new BezierBuilder(c, mNode.Value.A, (mNode.Value.A + mNode.Value.B) / 2));

                        // Remove mNode.
                        mBld.Remove(mNode);

                        // Set current node to the stored node.
                        mNode = orig;
                    }
                }

                // Create a list of segments from the Blds.
                mSegments = mBld.Select(bld => bld.Segment).ToList();
            }
        }

        /// <summary>
        /// Adds path to the PathFigure supplied.
        /// </summary>
        /// <param name="pf"> PathFigure to add path to. </param>
        public void AddTo(PathFigure pf)
        {
            // Add each of the segments to the path.
            foreach (PathSegment ps in mSegments)
            {
                pf.Segments.Add(ps);
            }
        }

    }
}
