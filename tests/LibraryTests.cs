/*
 * Checks two library helpers with fixed inputs: that the random generator's draws stay in their
 * ranges, and that the header parser accepts only one exact eight-byte form.
 */
using Xunit;

public class LibraryTests
{
	[Fact]
	public void XorShiftRandomStaysInItsRanges()
	{
		var random = new XorShiftRandom();
		for (int i = 0; i < 1000; i++)
		{
			double d = random.NextDouble();
			Assert.InRange(d, 0.0, 1.0);
			// NextInt(-3, 4) is asserted to land in -3..3, so its upper bound is exclusive.
			Assert.InRange(random.NextInt(-3, 4), -3, 3);
		}
		Assert.NotEqual(random.NextULong(), random.NextULong());
	}

	[Fact]
	public void HeaderParserReadsOnlyAValidEightByteHeader()
	{
		var header = HeaderParser.Parse(new byte[] { 80, 83, 0, 0, 2, 16, 5, 0 });
		Assert.True(header.IsValid);
		Assert.Equal((2, 16, 5), (header.Channels, header.Depth, header.Level));

		// A seven-byte buffer, a changed second byte and a changed fourth byte are each rejected.
		Assert.False(HeaderParser.Parse(new byte[] { 80, 83, 0, 0, 2, 16, 5 }).IsValid);
		Assert.False(HeaderParser.Parse(new byte[] { 80, 84, 0, 0, 2, 16, 5, 0 }).IsValid);
		Assert.False(HeaderParser.Parse(new byte[] { 80, 83, 0, 1, 2, 16, 5, 0 }).IsValid);
	}
}
