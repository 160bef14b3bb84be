using System;
using System.Collections.Generic;
using BrineLia.GridUISettings;
using Xunit;

public class GridSettingsTests
{
    [Fact]
    public void GridFonts_DefaultSaveRevertAndReload()
    {
        string path = @"Tests\Grids\" + Guid.NewGuid().ToString("N");
        var grid = new GridSettingsRegistry(path, "Orders", "Arial", 9, false, "Tahoma", 8, false);
        grid.AddColumnSettings("Price", 0x101010, 0x202020);
        Assert.Equal("Arial", grid.FontNameHeader);     // nothing saved yet: defaults
        Assert.Equal(0x101010, grid["Price"].Background);

        var changes = new List<string>();
        grid.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
        grid.FontSizeData = 12;
        grid["Price"].Foreground = 0x303030;
        Assert.Equal(new[] { "FontSizeData", "" }, changes.ToArray());
        grid.ApplyAndSave(true);

        grid.FontNameHeader = "Courier";
        grid.Revert(false, true);                       // back to the applied values
        Assert.Equal("Arial", grid.FontNameHeader);

        var reloaded = new GridSettingsRegistry(path, "Orders", "Arial", 9, false, "Tahoma", 8, false);
        reloaded.AddColumnSettings("Price", 0x101010, 0x202020);
        Assert.Equal(12, reloaded.FontSizeData);
        Assert.Equal(0x303030, reloaded["Price"].Foreground);
        Assert.Null(reloaded["Volume"]);

        reloaded.InitToDefault(true, true);
        Assert.Equal(8, reloaded.FontSizeData);
        Assert.Equal(0x202020, reloaded["Price"].Foreground);
        Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(ProductPathInfo.ProductPathInfo.ProductRegistry + @"\" + path);
    }
}
