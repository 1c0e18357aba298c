using System;
using Bentley.MstnPlatformNET.Internal;
using CreateDesignFiles;
using Xunit;

namespace Toolset.Tests
{
    /// <summary>CreateDesignFiles in the host stand-in: its window is WPF, which Mono lacks, so the add-in's load and key-ins are what run here.</summary>
    public class CreateDesignFilesTests
    {
        [Fact]
        public void AddInRunsAndItsKeyinsReachTheWindow()
        {
            AddInLoader loader = AddInLoader.Create(typeof(CreateDesignFilesApp).Assembly);
            Assert.Equal(0, loader.Run(new string[0]));
            // WPF does not load under Mono, so a key-in that reaches the window's class stops there.
            foreach (string keyin in new[] { "CreateDesignFiles Open", "CreateDesignFiles Close" })
            {
                Exception ex = Record.Exception(() => loader.Keyin(keyin));
                Assert.Contains("PresentationFramework", (ex?.InnerException ?? ex)?.Message);
            }
            Assert.False(loader.Keyin("CreateDesignFiles Other"));
        }
    }
}
