using System;
using KaseBar.Properties;
using Xunit;

namespace KaseBar.Tests
{
    public class BoxSizeTests
    {
        // one point = 1 * 0.01
        readonly PriceScale m_scale = new PriceScale { MinMovement = 1, PointValue = 0.01 };

        [Fact]
        public void StartsInPointsWithTheDefaultSize()
        {
            var box = new BoxSize(m_scale);

            Assert.Equal(EBoxSizeType.Points, box.GetBoxSizeType());
            // The defaults are a size of 10 points and an allowed range of 1 to 1000 points.
            Assert.Equal("10", box.GetBoxSize());
            Assert.Equal("1 - 1000", box.MinToString() + " - " + box.MaxToString());
        }

        [Fact]
        public void FixedPriceByDisplayNameIsTheDefaultPointsInPrice()
        {
            var box = new BoxSize(m_scale);

            // Types are chosen by their display name from the resources, not by enum value.
            box.ChangeType(Resources.FixedPrice);

            Assert.Equal(EBoxSizeType.FixedPrice, box.GetBoxSizeType());
            // 10 points × MinMovement 1 × PointValue 0.01 = 0.10; the bounds of 1 and 1000 points
            // become 0.01 and 10.00.
            Assert.Equal("0.10", box.GetBoxSize());
            Assert.Equal(0.01, box.Min(), 10);
            Assert.Equal(10.0, box.Max(), 10);
            Assert.Equal("0.01", box.MinToString());
            Assert.Equal("10.00", box.MaxToString());
        }

        [Fact]
        public void ChangeTypeRejectsAnUnknownName()
        {
            var box = new BoxSize(m_scale);

            Assert.Throws<InvalidOperationException>(() => box.ChangeType("Ticks"));
            Assert.Equal(EBoxSizeType.Points, box.GetBoxSizeType());
        }

        [Fact]
        public void ChangeTextSetsOnlyTheCurrentType()
        {
            var box = new BoxSize(m_scale);
            box.ChangeType(Resources.FixedPrice);

            box.ChangeText("0.25");
            Assert.Equal("0.25", box.GetBoxSize());

            box.ChangeType(Resources.Points);
            // Each type keeps its own size, so setting 0.25 as a price did not touch the 10
            // points.
            Assert.Equal("10", box.GetBoxSize());
        }

        [Fact]
        public void UnparsableTextLeavesTheSizeUnchanged()
        {
            var box = new BoxSize(m_scale);

            Assert.Throws<FormatException>(() => box.ChangeText("ten"));
            Assert.Equal("10", box.GetBoxSize());
        }

        [Fact]
        public void FixedPriceBoundsFollowThePriceScale()
        {
            var box = new BoxSize(new PriceScale { MinMovement = 25, PointValue = 0.01 });
            box.ChangeType(Resources.FixedPrice);

            // 10 points × 25 × 0.01 = 2.50, and the bounds of 1 and 1000 points give 0.25 and 250.
            Assert.Equal("2.50", box.GetBoxSize());
            Assert.Equal(0.25, box.Min(), 10);
            Assert.Equal(250.0, box.Max(), 10);
        }
    }
}
