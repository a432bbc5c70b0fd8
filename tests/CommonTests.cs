/*
 * Unit checks without HTTP for StorageInfoDataType, the binary reader and writer of StorageInfo,
 * and for the dictionary and list extension helpers. Only the first test needs the host, because
 * BaseLibrary holds its registration only once startup has run. The other tests build their
 * objects directly.
 */
using Sellerix.ByteParser;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.Web.Area.Areas.Storage.Common;
using Sellerix.Storage.Web.Area.Areas.Storage.Common.StorageDataTypes;

namespace Sellerix.Storage.Web.Area.Tests;

public class CommonTests
{
    [Fact]
    public void StorageInfoTypeIsRegisteredAtStartAndRoundTrips()
    {
        using var host = new TestHost();
        // Reading Services starts the host, which is where the data type gets registered, before
        // BaseLibrary is queried.
        _ = host.Services;
        var dataType = Assert.IsType<StorageInfoDataType>(BaseLibrary.GetValue(typeof(StorageInfo)));

        // 258 does not fit in a byte, so reading it back intact shows the grid key is written
        // wider than one byte.
        var read = RoundTrip(dataType, new StorageInfo(258, 2, 3, "Price in gold"));
        Assert.Equal((258L, (byte)2, (byte)3, "Price in gold"), (read.StorageGridKey, read.Type, read.Index, read.Text));
        // Null text is read back as an empty string.
        Assert.Equal("", RoundTrip(dataType, new StorageInfo(1, 1, 0, null)).Text);
    }

    [Fact]
    public void IsObjectsChangedLooksAtEveryField()
    {
        var dataType = new StorageInfoDataType();
        var info = new StorageInfo(1, 2, 3, "a");
        Assert.False(dataType.IsObjectsChanged(info, new StorageInfo(1, 2, 3, "a")));
        // Each of these differs from info in exactly one field, so every field must take part in
        // the comparison.
        Assert.All(new[] { new StorageInfo(9, 2, 3, "a"), new StorageInfo(1, 9, 3, "a"), new StorageInfo(1, 2, 9, "a"), new StorageInfo(1, 2, 3, "b") },
            changed => Assert.True(dataType.IsObjectsChanged(info, changed)));
    }

    private static StorageInfo RoundTrip(StorageInfoDataType dataType, StorageInfo info)
    {
        var stream = new MemoryStream();
        dataType.WriteData(new BinaryWriter(stream), info);
        // Rewinding is needed, because after writing the stream sits at its end and the read would
        // find no bytes.
        stream.Position = 0;
        return dataType.ReadData(new BinaryReader(stream));
    }

    [Fact]
    public async Task CollectionHelpersChangeTheCollectionInPlace()
    {
        var dic = new Dictionary<string, int> { ["a"] = 1 };
        // AddIfNotExists keeps the existing 1 under "a" and adds only "b".
        dic.AddIfNotExists("a", 2);
        dic.AddIfNotExists("b", 3);
        Assert.Equal(new Dictionary<string, int> { ["a"] = 1, ["b"] = 3 }, dic);

        // The selector gets each key. Both keys have length 1, so both values become 10.
        dic.ReplaceValues(key => key.Length * 10);
        Assert.Equal(new[] { 10, 10 }, dic.Values);
        await dic.ReplaceValuesAsync((key, _) => Task.FromResult(key == "a" ? 5 : 6), CancellationToken.None);
        Assert.Equal(new[] { 5, 6 }, dic.Values);

        var list = new List<string> { "ccc", "a", "bb" };
        // This Sort overload orders in place by the selected key, here by length in ascending
        // order.
        list.Sort(x => x.Length);
        Assert.Equal(new[] { "a", "bb", "ccc" }, list);
    }

    [Fact]
    public async Task NullCollectionIsRefused()
    {
        Dictionary<string, int> dic = null;
        // Every helper refuses a null collection with ArgumentNullException rather than doing
        // nothing.
        Assert.Throws<ArgumentNullException>(() => dic.AddIfNotExists("a", 1));
        Assert.Throws<ArgumentNullException>(() => dic.ReplaceValues(_ => 1));
        await Assert.ThrowsAsync<ArgumentNullException>(() => dic.ReplaceValuesAsync((_, _) => Task.FromResult(1), CancellationToken.None));
        Assert.Throws<ArgumentNullException>(() => ((List<string>)null).Sort(x => x.Length));
    }
}
