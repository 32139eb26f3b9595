namespace TelsaVio.ViewModels;

/// <summary>Dạng của dải thông báo: Lỗi vừa đổi màu vừa giữ lâu hơn để kịp đọc.
/// Normal is 0, so it is the default value.</summary>
public enum StatusKind { Normal, Success, Error }
