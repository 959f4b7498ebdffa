using Xunit;

public class XcodeBindingTests {
	// Job 21: off an iOS device the bridge's wrappers run and answer by themselves; the native calls are not reached.
	[Fact]
	public void WrappersRunWithoutTheDevice() {
		// Called first to show that it returns off a device.
		XcodeBinding.UpdateGame();
		Assert.Equal(4, XcodeBinding.getMarket());
		Assert.Equal("1.08.02", XcodeBinding.getVersionName());
		Assert.Equal("KR", XcodeBinding.getCountry());
	}
}
