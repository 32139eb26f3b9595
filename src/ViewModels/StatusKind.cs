namespace TelsaVio.ViewModels;

/// <summary>Dạng của dải thông báo: Lỗi vừa đổi màu vừa giữ lâu hơn để kịp đọc.</summary>
public enum StatusKind { Normal, Success, Error }
