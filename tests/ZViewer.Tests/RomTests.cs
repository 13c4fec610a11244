using System.Linq;
using Xunit;
using ZViewer;

namespace ZViewer.Tests
{
    public class RomTests
    {
        [Fact]
        public void openingRomNamesFilesWithTheirBytes()
        {
            var first = RomImage.hex("01 02 03 04 05 06 07 08 09 0a");
            var second = RomImage.hex("11 12 13 14 15 16 17 18 19 1a 1b 1c");
            var project = new RomImage()
                .addRaw("first_file", first, 0x1000)
                .addRaw("second_file", second, 0x2000)
                .open();

            var files = project.getAll<ZFile>().ToList();
            Assert.Equal(new[] { "first_file", "second_file" }, files.Select(f => f.name));
            Assert.Equal(first, RomImage.bytesOf(files[0]));
            Assert.Equal(second, RomImage.bytesOf(files[1]));
        }
    }
}
