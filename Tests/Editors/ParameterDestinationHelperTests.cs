using Rave.CurveEditor2;
using Xunit;

namespace Tests.Editors
{
    public class ParameterDestinationHelperTests
    {
        /// <summary>
        /// 021's shown values (dB, semitones, degrees, Hz) are saved in the game's units and read
        /// back; read values are held to their display range.
        /// </summary>
        [Fact]
        public void ShownValuesAreSavedReadBackAndHeldToTheirRange()
        {
            Assert.Equal(0.1f, ParameterDestinationHelper.SerializeOutputRangeValue(-20f, ParameterDestinations.Volume), 4);
            Assert.Equal(0.25f, ParameterDestinationHelper.SerializeOutputRangeValue(-24f, ParameterDestinations.Pitch), 4);
            Assert.Equal(0.5f, ParameterDestinationHelper.SerializeOutputRangeValue(180f, ParameterDestinations.Pan), 4);
            Assert.Equal(1f, ParameterDestinationHelper.SerializeOutputRangeValue(23900f, ParameterDestinations.Lpf), 3);
            Assert.Equal(24f, ParameterDestinationHelper.DeserializeOutputRangeValue(1f, ParameterDestinations.Pitch), 3);
            Assert.Equal(8.18f, ParameterDestinationHelper.DeserializeOutputRangeValue(0f, ParameterDestinations.Hpf), 2);
            Assert.Equal(0f, ParameterDestinationHelper.DeserializeOutputRangeValue(2f, ParameterDestinations.Volume));
        }
    }
}
