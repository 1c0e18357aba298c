using System.Linq;
using Bentley.MstnPlatformNET.Internal;
using CreateDesignFiles;
using Xunit;

namespace Toolset.Tests
{
    /// <summary>CreateDesignFiles in the host stand-in: its window is WPF, which Mono lacks, so the add-in's load is what runs here.</summary>
    public class CreateDesignFilesTests
    {
        [Fact]
        public void AddInRunsAndItsKeyinTableNamesOpenAndClose()
        {
            AddInLoader loader = AddInLoader.Create(typeof(CreateDesignFilesApp).Assembly);
            Assert.Equal(0, loader.Run(new string[0]));
            Assert.Equal(new[] { "CreateDesignFiles Close", "CreateDesignFiles Open" }, loader.Keyins.OrderBy(k => k));
        }
    }
}
