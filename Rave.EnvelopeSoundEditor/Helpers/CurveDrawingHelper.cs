/*
 * Places each output's four phase curves side by side on one horizontal axis that runs from 0 to 1
 * across the whole drawing. Phase durations and start offsets come from EnvelopeSoundHelper, and
 * each phase's normalized points are rescaled into its slice of that axis with y left unchanged.
 */
using Rave.CurveEditor2.Curves;
using System.Collections.Generic;
using System.Linq;
using Models;
using System.Windows;
using Rave.EnvelopeSoundEditor.Extensions;

namespace Rave.EnvelopeSoundEditor.Helpers {
    public class CurveDrawingHelper {
        public static void UpdateAllControlPoints(Dictionary<GraphicalEnvelopeSound.OutputsDefinition, Curve[]> segmentsDictionary, GraphicalEnvelopeSound envelopeSound) {
            var totalTime = EnvelopeSoundHelper.GetTotalTimeForDrawing(envelopeSound);


            foreach (var outputsDefinition in segmentsDictionary.Keys) {
                var curveArray = segmentsDictionary[outputsDefinition];
                // Index i is the phase number, and CalculateStartPositions returns four offsets,
                // so each output can hold at most four curves.
                for (int i = 0; i < curveArray.Length; i++) {
                    var time = 0d;
                    switch (i) {
                        case 0:
                            time = envelopeSound.InputParams[0].Time;
                            break;
                        case 1:
                            time = envelopeSound.InputParams[1].Time;
                            break;
                        case 2:
                            time = envelopeSound.GetDrawingHoldTime();
                            break;
                        case 3:
                            time = envelopeSound.GetDrawingReleaseTime();
                            break;
                        default:
                            break;
                    }

                    var startPositions = EnvelopeSoundHelper.CalculateStartPositions(envelopeSound);
                    var startposition = startPositions[i];
                    // A null curve is skipped, which leaves its phase undrawn.
                    if (curveArray[i] != null) {
                        var transformPoints = outputsDefinition.Phases[i].TransformPoints;
                        // A phase point's x is scaled by the phase's share of the total and then
                        // shifted by the phase's start. For example, durations 100, 100, 200, 100
                        // give phase 2 a start of 0.4 and a share of 0.4, so x 0.5 maps to 0.6.
                        var pointList = (from p in transformPoints let x = time / totalTime select new Point(p.x * x + startposition, p.y)).ToArray();

                        var bezierPoints = outputsDefinition.Phases[i].BezierPoints;
                        var bezierList = (from p in bezierPoints let x = time / totalTime select new Point(p.x * x + startposition, p.y)).ToArray();

                        // Control points are edited in place, while bezier points are replaced.
                        // Both are read by index from the mapped lists, so a curve must not hold
                        // more points than its phase definition.
                        for (int j = 0; j < curveArray[i].ControlPoints.Count; j++) {
                            curveArray[i].ControlPoints[j].X = pointList[j].X;
                            curveArray[i].ControlPoints[j].Y = pointList[j].Y;
                        }
                        for (int j = 0; j < curveArray[i].BezierPoints.Count; j++) {
                            curveArray[i].BezierPoints[j] = bezierList[j];
                        }
                    }
                }
            }
        }
    }
}
