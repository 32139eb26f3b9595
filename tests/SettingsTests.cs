using System.Runtime.InteropServices;
using TelsaVio.Services;

namespace TelsaVio.Tests;

public class SettingsTests
{
    private static ushort[] Words(TempConfig c) => MemoryMarshal.Cast<byte, ushort>(File.ReadAllBytes(c["VELSAREN.DAU"])).ToArray();

    [Fact]
    public void SwitchesReachTheirWords()
    {
        using var c = new TempConfig();
        var store = new SettingsStore(c.Dir);
        store.Vietnamese = false;
        store.TocKy = false;
        store.ChinhTa = true;
        store.HoiNga = true;
        Assert.Equal<ushort>([0, 0, 1, 1, 1, 0], Words(c)[..6]);
    }
}
