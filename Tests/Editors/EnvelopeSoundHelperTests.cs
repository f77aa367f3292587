using System.Linq;
using Models;
using Rave.EnvelopeSoundEditor.Extensions;
using Rave.EnvelopeSoundEditor.Helpers;
using Xunit;

namespace Tests.Editors
{
    public class EnvelopeSoundHelperTests
    {
        private static GraphicalEnvelopeSound NewEnvelope(params int[] times)
        {
            var envelope = new GraphicalEnvelopeSound();
            foreach (var time in times)
            {
                envelope.InputParams.Add(new GraphicalEnvelopeSound.InputParamsDefinition { Time = time });
            }

            return envelope;
        }

        [Fact]
        public void EmptyOutputGetsFourDefaultPhasesAndBezierPointsStayInsideTheirSegment()
        {
            var output = new GraphicalEnvelopeSound.OutputsDefinition();

            EnvelopeSoundHelper.ClampPoints(output);

            Assert.Equal(4, output.Phases.Count);
            Assert.Equal(new[] { 0f, 1f, 1f, 0.5f, 0.5f, 0.5f, 0.5f, 0f }, output.Phases.SelectMany(p => p.TransformPoints).Select(p => p.y));
            Assert.Equal(new[] { 0.5f, 0.5f, 0.5f, 0.25f }, output.Phases.Select(p => p.BezierPoints.Single().x));

            output.Phases[1].BezierPoints[0].x = 1.5f;
            EnvelopeSoundHelper.ClampPoints(output);
            Assert.Equal(0.99, output.Phases[1].BezierPoints[0].x, 5);
        }

        [Fact]
        public void PhasesAreDrawnSideBySideAndAnEndlessHoldGetsAStandInLength()
        {
            var envelope = NewEnvelope(100, 100, -1, 200);
            envelope.HoldLoopCount = 2;

            Assert.Equal(100, envelope.GetDrawingHoldTime());
            Assert.Equal(new[] { 0, 0.2, 0.4, 0.6 }, EnvelopeSoundHelper.CalculateStartPositions(envelope).Select(p => System.Math.Round(p, 6)));

            var looped = NewEnvelope(100, 100, 100, 100);
            Assert.Equal(400, EnvelopeSoundHelper.GetTotalTime(looped));
            looped.HoldLoopCount = 2;
            Assert.Equal(600, EnvelopeSoundHelper.GetTotalTime(looped));
        }
    }
}
