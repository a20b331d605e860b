using QuaveNia;
using Xunit;

namespace QuaveNia.Tests
{
    /// <summary>
    /// Loading the middleware and the wrapper's answers when nothing usable is loaded.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void InitWithMissingLibraryFailsToLoad()
        {
            PIVAPIWrapper wrapper = new PIVAPIWrapper();

            Assert.Equal(PIVAPIReturnCode.PIV_LIBRARY_LOAD_FAIL, wrapper.InitPIVAPILibrary("/nonexistent/libPIVAPILib.so"));
            Assert.False(wrapper.IsLibraryLoaded);
            Assert.Equal(string.Empty, wrapper.ActiveLibrary);
        }

        [Fact]
        public void InitWithLibraryLackingExportsFailsToMapAndUnloads()
        {
            PIVAPIWrapper wrapper = new PIVAPIWrapper();

            Assert.Equal(PIVAPIReturnCode.PIV_FAILED_TO_MAP_METHOD, wrapper.InitPIVAPILibrary("libc.so.6"));
            Assert.False(wrapper.IsLibraryLoaded);
            Assert.Equal(string.Empty, wrapper.ActiveLibrary);
        }

        [Fact]
        public void CallsWithNothingLoadedAreRefused()
        {
            PIVAPIWrapper wrapper = new PIVAPIWrapper();

            Assert.Equal(PIVAPIReturnCode.PIV_LIBRARY_NOT_LOADED, wrapper.MiddlewareVersion(out string version));
            Assert.Equal(string.Empty, version);
            Assert.Equal(PIVAPIReturnCode.PIV_LIBRARY_ALREADY_UNLOADED, wrapper.UninitPIVAPILibrary());
        }

        [Fact]
        public void ExceptionMessageDescribesTheCode()
        {
            PIVAPIException known = new PIVAPIException("Login", PIVAPIReturnCode.PIV_AUTHENTICATION_FAILURE);
            PIVAPIException custom = new PIVAPIException((PIVAPIReturnCode)0x50490001u);

            Assert.Equal(PIVAPIReturnCode.PIV_AUTHENTICATION_FAILURE, known.ReturnCode);
            Assert.Equal("Login. PIV API Exception Error Code: PIV_AUTHENTICATION_FAILURE (0x00000008) Authentication failure.", known.Message);
            Assert.Contains("(0x50490001) Unsupported error code, no description available.", custom.Message);
        }
    }
}
