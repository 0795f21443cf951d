using System.IO.Compression;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using QuasaRio.Utility.Filters;
using QuasaRio.Utility.Helpers;
using Xunit;

namespace QuasaRio.Utility.Tests
{
    public class FixTests
    {
        [Fact]
        public void JsonToClassContent_TakesFirstItemOfArrayRoot()
        {
            var content = JsonToModel.JsonToClassContent("X", "N", "[{\"a\":1}]");

            Assert.Contains("public class X", content);
            Assert.Contains("public int a { get; set; }", content);
        }

        [Fact]
        public void EnumHelpers_GetEnumList_RefusesEmptyName()
        {
            Assert.Equal("枚举名称不能为空", Assert.Throws<BusinessException>(() => EnumHelpers.GetEnumList("")).Message);
            Assert.Equal("枚举名称不能为空", Assert.Throws<BusinessException>(() => EnumHelpers.GetEnumList("", "EnumAssemblyName", "")).Message);
        }

        [Fact]
        public void UploadFile_SendsFileNameAndAbsoluteOffsets()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "data.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var data = Enumerable.Range(0, 0x2800 * 2 + 100).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(path, data);
            var blocks = new List<(string Name, int Start, byte[] Data)>();
            UploadFileData handle = (string name, int start, byte[] bytes, out string msg) => { blocks.Add((name, start, bytes.ToArray())); msg = ""; return true; };
            FileHelper.UploadHandle = handle;
            FileThread.UploadHandle = handle;

            var first = new ManualResetEvent(false);
            new FileHelper(0, 0x2800, path).UploadFile(first);
            var rest = new ManualResetEvent(false);
            new FileThread(0x2800, data.Length - 0x2800, path).UploadFile(rest);

            Assert.True(first.WaitOne(0) && rest.WaitOne(0));
            Assert.All(blocks, b => Assert.Equal("data.bin", b.Name));
            Assert.Equal(new[] { 0, 0x2800, 0x5000 }, blocks.Select(b => b.Start));
            Assert.Equal(data, blocks.SelectMany(b => b.Data));
        }
    }
}
