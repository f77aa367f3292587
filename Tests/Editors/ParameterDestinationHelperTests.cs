using Rave.CurveEditor2;
using Xunit;

namespace Tests.Editors
{
    public class ParameterDestinationHelperTests
    {
        [Theory]
        [InlineData(ParameterDestinations.Volume, -20f, 0.1f)]
        [InlineData(ParameterDestinations.Pitch, 24f, 1f)]
        [InlineData(ParameterDestinations.Pitch, -24f, 0.25f)]
        [InlineData(ParameterDestinations.Pan, 180f, 0.5f)]
        [InlineData(ParameterDestinations.StartOffset, 300f, 300f)]
        public void ShownValueIsSavedAndReadBack(ParameterDestinations destination, float shown, float saved)
        {
            Assert.Equal(saved, ParameterDestinationHelper.SerializeOutputRangeValue(shown, destination), 4);
            Assert.Equal(shown, ParameterDestinationHelper.DeserializeOutputRangeValue(saved, destination), 3);
        }

        [Fact]
        public void FilterCutoffIsMappedLogarithmicallyWithinItsRange()
        {
            Assert.Equal(1f, ParameterDestinationHelper.SerializeOutputRangeValue(23900f, ParameterDestinations.Lpf), 3);
            Assert.Equal(1f, ParameterDestinationHelper.SerializeOutputRangeValue(50000f, ParameterDestinations.Hpf), 3);
            Assert.Equal(23900f, ParameterDestinationHelper.DeserializeOutputRangeValue(1f, ParameterDestinations.Lpf), 0);
            Assert.Equal(8.18f, ParameterDestinationHelper.DeserializeOutputRangeValue(0f, ParameterDestinations.Hpf), 2);
        }

        [Fact]
        public void ReadValuesAreHeldToTheirDisplayRange()
        {
            Assert.Equal(0f, ParameterDestinationHelper.DeserializeOutputRangeValue(2f, ParameterDestinations.Volume));
            Assert.Equal(-100f, ParameterDestinationHelper.DeserializeOutputRangeValue(0f, ParameterDestinations.Volume));
            Assert.Equal(24f, ParameterDestinationHelper.DeserializeOutputRangeValue(4f, ParameterDestinations.Pitch));
        }
    }
}
