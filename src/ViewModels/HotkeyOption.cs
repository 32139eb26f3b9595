namespace TelsaVio.ViewModels;

/// <summary>Một lựa chọn phím tắt trong ComboBox: tổ hợp phím và ghi chú.</summary>
public sealed record HotkeyOption(string Keys, string Note)
{
    /// <summary>Nhãn hiện trong ComboBox, đổi "Space" thành "Dấu cách".</summary>
    public string DisplayLabel => Keys.Replace("Space", "Dấu cách");

    /// <summary>
    /// Returns the label so a ComboBox shows it without a template.
    /// </summary>
    public override string ToString() => DisplayLabel;
}
