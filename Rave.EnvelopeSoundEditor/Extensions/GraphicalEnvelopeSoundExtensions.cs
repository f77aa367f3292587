using Models;
using Rave.EnvelopeSoundEditor.Helpers;

namespace Rave.EnvelopeSoundEditor.Extensions
{
    public static class GraphicalEnvelopeSoundExtensions
    {
        /// <summary>
        /// Length the hold phase (input 2) is drawn with: its time, or for an endless hold (time -1) the
        /// stand-in length EnvelopeSoundHelper.GetInfiniteDrawingTime gives.
        /// </summary>
        public static double GetDrawingHoldTime(this GraphicalEnvelopeSound envelopeSound)
        {
            return GetDrawingTime(envelopeSound, 2);
        }

        /// <summary>
        /// Length the release phase (input 3) is drawn with, as for the hold phase.
        /// </summary>
        public static double GetDrawingReleaseTime(this GraphicalEnvelopeSound envelopeSound)
        {
            return GetDrawingTime(envelopeSound, 3);
        }

        private static double GetDrawingTime(GraphicalEnvelopeSound envelopeSound, int phase)
        {
            var time = envelopeSound.InputParams[phase].Time;
            return time < 0 ? EnvelopeSoundHelper.GetInfiniteDrawingTime(envelopeSound) : time;
        }
    }
}
