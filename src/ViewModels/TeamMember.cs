namespace TelsaVio.ViewModels;

/// <summary>
/// One row of the co-author list on the Biên soạn (about) page. <see cref="Role"/> is the
/// role label ("Tác giả", "Tài liệu", "Phông chữ ZALNOVIO", "Thử nghiệm"); <see cref="Name"/> is
/// the display name; <see cref="Initials"/> is the short avatar text shown on the tile.
/// </summary>
public sealed record TeamMember(string Role, string Name, string Initials);
