/*
 * Repairs and measures envelope data for the editor. ClampPoints gives each output four phases
 * whose transform points span x 0 to 1, with one bezier point per segment lying inside that
 * segment. The timing methods turn InputParams and the drawing hold and release times into totals,
 * per-phase durations and cumulative start fractions, which CurveDrawingHelper uses to lay phases
 * 0 to 3 out from left to right. GetDestination and GetUnit map an output's mode to a destination
 * and a unit label.
 */
using System.Linq;
using Models;
using ModelLib;
using Rave.EnvelopeSoundEditor.Extensions;
using Rave.CurveEditor2;
using Rave.CurveEditor2.Curves;

namespace Rave.EnvelopeSoundEditor.Helpers {
	class EnvelopeSoundHelper {
		public static void ClampPoints(GraphicalEnvelopeSound.OutputsDefinition outputDefinition) {
            // An empty list gets four blank phases. A list with one to three entries is not
            // extended, and the loop below needs at least four.
            if (outputDefinition.Phases.Count <= 0) {
                for (int i = 0; i < 4; i++) {
                    outputDefinition.Phases.Add(new GraphicalEnvelopeSound.OutputsDefinition.PhasesDefinition());
                }
            }

            for (int i = 0; i < 4; i++) {
                // A missing phase, or one with fewer than two points, becomes a straight line that
                // starts at the previous phase's end level (0 for phase 0), so the envelope stays
                // continuous.
                if (outputDefinition.Phases[i] == null || outputDefinition.Phases[i].TransformPoints.Count < 2) {
                    var val = 0f;
                    // The end levels are 1, 0.5, the start level (a flat phase) and 0. If all four
                    // phases are rebuilt, the levels run 0, 1, 0.5, 0.5, 0.
                    switch( i ) {
                        case 0:
                            val = 1f;
                            break;
                        case 1:
                            val = 0.5f;
                            break;
                        case 2:
                            val = outputDefinition.Phases[i - 1].TransformPoints.Last().y;
                            break;
                        case 3:
                            val = 0f;
                            break;
                        default:
                            break;
                    }
                    // set up default values
                    outputDefinition.Phases[i] = new GraphicalEnvelopeSound.OutputsDefinition.PhasesDefinition {
                        TransformPoints = new ItemsObservableCollection<GraphicalEnvelopeSound.OutputsDefinition.PhasesDefinition.TransformPointsDefinition>() {
                            new GraphicalEnvelopeSound.OutputsDefinition.PhasesDefinition.TransformPointsDefinition() {x = 0, y = i > 0 ? outputDefinition.Phases[i-1].TransformPoints.Last().y : 0},
                            new GraphicalEnvelopeSound.OutputsDefinition.PhasesDefinition.TransformPointsDefinition() {x = 1, y = val }
                        }
                    };
                }
                // Kept phases are pinned as well. CurveDrawingHelper adds the phase start to x
                // times the phase's share, so an x outside 0 to 1 would land in a neighbouring
                // phase.
                outputDefinition.Phases[i].TransformPoints.First().x = 0;
                outputDefinition.Phases[i].TransformPoints.Last().x = 1;

                var phase = outputDefinition.Phases[i];
                if (phase.BezierPoints == null) {
                    phase.BezierPoints = new ItemsObservableCollection<GraphicalEnvelopeSound.OutputsDefinition.PhasesDefinition.BezierPointsDefinition>();
                }
                if (phase.BezierPoints.Count < phase.TransformPoints.Count - 1) {
                    // Only missing bezier points are added. A two-point phase 3 gets its point at
                    // x 0.25, y 0 rather than at the segment midpoint.
                    if (i == 3 && phase.TransformPoints.Count == 2) {
                        phase.BezierPoints.Add(new GraphicalEnvelopeSound.OutputsDefinition.PhasesDefinition.BezierPointsDefinition() {x = 0.25f, y = 0 });
                    }
                    else {
                        // The other missing points go at the midpoints of the segments after the
                        // last existing point. For example, the segment (0, 1) to (1, 0.5) gives
                        // (0.5, 0.75).
                        for (int j = phase.BezierPoints.Count + 1; j < phase.TransformPoints.Count; j++) {
                            phase.BezierPoints.Add(new GraphicalEnvelopeSound.OutputsDefinition.PhasesDefinition.BezierPointsDefinition() {
                                x = (float)(0.5 * (phase.TransformPoints[j].x - phase.TransformPoints[j - 1].x) + phase.TransformPoints[j - 1].x),
                                y = (float)(0.5 * (phase.TransformPoints[j].y - phase.TransformPoints[j - 1].y) + phase.TransformPoints[j - 1].y)
                            });
                        }
                    }
                }

                // An x that falls outside its segment is moved 0.01 inside it. For example,
                // segment 0 to 0.4 with x 0.5 gives 0.39, and y is never clamped.
                for (int j = 1; j < phase.TransformPoints.Count; j++) {
                    phase.BezierPoints[j - 1].x = phase.BezierPoints[j - 1].x < phase.TransformPoints[j - 1].x
                        ? phase.TransformPoints[j - 1].x + 0.01f
                        : phase.BezierPoints[j - 1].x > phase.TransformPoints[j].x
                            ? phase.TransformPoints[j].x - 0.01f
                            : phase.BezierPoints[j - 1].x;
                }
            }
        }

        /// <summary>
        /// Get the total time of the envelope sound.
        /// </summary>
        /// <param name="envelopeSound"></param>
        /// <returns>The total time.</returns>
        public static double GetTotalTime(GraphicalEnvelopeSound envelopeSound) {
            // get the looptime first
            var loopTime = 0;
            // Only a positive HoldLoopCount adds loop time. The sum below counts InputParams[2]
            // once more and takes in every InputParams entry, with negative times counted as zero.
            // For example, times 10, 20, 30, 40 with a loop count of 2 give 100 + 60 = 160.
            if (envelopeSound.HoldLoopCount > 0) {
                loopTime = envelopeSound.HoldLoopCount * envelopeSound.InputParams[2].Time;
            }

            // now sum the rest
            var result = envelopeSound.InputParams.Select(p => p.Time > 0 ? p.Time : 0).Sum() + loopTime;

            return result;
        }

        /// <summary>
        /// Uses the drawing hold and release times, with no loop count and no clamping. This total
        /// is the divisor for all x scaling, so a zero total makes those divisions yield NaN or
        /// infinity instead of throwing.
        /// </summary>
        public static double GetTotalTimeForDrawing(GraphicalEnvelopeSound envelopeSound) {
            var result = (double)(envelopeSound.InputParams[0].Time + envelopeSound.InputParams[1].Time);

            result += envelopeSound.GetDrawingHoldTime();
            result += envelopeSound.GetDrawingReleaseTime();

            return result;
        }

        /// <summary>
        /// Durations come in the same phase order as CalculateStartPositions and the switch in
        /// CurveDrawingHelper.
        /// </summary>
        public static double[] GetDrawingTime(GraphicalEnvelopeSound envelopeSound) {
            var result = new double[4] { envelopeSound.InputParams[0].Time, envelopeSound.InputParams[1].Time, envelopeSound.GetDrawingHoldTime(), envelopeSound.GetDrawingReleaseTime() };
            return result;
        }

        public static int GetInfiniteDrawingTime(GraphicalEnvelopeSound envelopeSound) {
            // Falls back to HoldTime plus ReleaseTime, and then to 50, whenever the value is
            // exactly zero. The short cast truncates, so times 5 and 0 give 2.
            var averageTime = (envelopeSound.InputParams[0].Time + envelopeSound.InputParams[1].Time) / 2d;

            if (averageTime.Equals(0d)) {
                averageTime = envelopeSound.HoldTime + envelopeSound.ReleaseTime;
                if (averageTime.Equals(0d)) {
                    averageTime = 50d;
                }
            }

            return (short)averageTime;
        }

        public static double[] CalculateStartPositions(GraphicalEnvelopeSound envelopeSound) {
            var result = new double[4];
            var totalTime = GetTotalTimeForDrawing(envelopeSound);
            result[0] = 0;
            // Each start adds the previous phase's share of the total. For example, times 100,
            // 100, 200, 100 give 0, 0.2, 0.4, 0.8, and the last phase's time enters only through
            // the total.
            result[1] = envelopeSound.InputParams[0].Time / totalTime;
            result[2] = result[1] + envelopeSound.InputParams[1].Time / totalTime;
            result[3] = result[2] + envelopeSound.GetDrawingHoldTime() / totalTime;

            return result;
        }

        /// <summary>
        /// Modes not listed below fall back to ParameterDestinations.Variable.
        /// </summary>
        public static ParameterDestinations GetDestination(GraphicalEnvelopeSound.OutputsDefinition outputsDefinition) {
            // GetUnit switches on the same Destination, so a new mode needs a case in both
            // methods.
            var result = ParameterDestinations.Variable;
            switch (outputsDefinition.Destination) {
                case EnvelopeSoundMode.kEnvelopeSoundLPF:
                    result = ParameterDestinations.Lpf;
                    break;
                case EnvelopeSoundMode.kEnvelopeSoundHPF:
                    result = ParameterDestinations.Hpf;
                    break;
                case EnvelopeSoundMode.kEnvelopeSoundPan:
                    result = ParameterDestinations.Pan;
                    break;
                case EnvelopeSoundMode.kEnvelopeSoundPitch:
                    result = ParameterDestinations.Pitch;
                    break;
                case EnvelopeSoundMode.kEnvelopeSoundVariable:
                    result = ParameterDestinations.Variable;
                    break;
                case EnvelopeSoundMode.kEnvelopeSoundVolume:
                    result = ParameterDestinations.Volume;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Variable and any unlisted mode have no unit, and both filter modes share one label.
        /// </summary>
        public static string GetUnit(GraphicalEnvelopeSound.OutputsDefinition outputsDefinition) {
            var result = "";
            switch (outputsDefinition.Destination) {
                case EnvelopeSoundMode.kEnvelopeSoundLPF:
                case EnvelopeSoundMode.kEnvelopeSoundHPF:
                    result = "Hz";
                    break;
                case EnvelopeSoundMode.kEnvelopeSoundPan:
                    result = "degrees";
                    break;
                case EnvelopeSoundMode.kEnvelopeSoundPitch:
                    result = "semitones";
                    break;
                case EnvelopeSoundMode.kEnvelopeSoundVariable:
                    result = "";
                    break;
                case EnvelopeSoundMode.kEnvelopeSoundVolume:
                    result = "db";
                    break;
            }
            return result;
        }
    }
}
