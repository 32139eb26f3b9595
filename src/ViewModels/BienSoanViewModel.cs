using System.Reflection;
using System.Windows.Input;
using TelsaVio.Services;

namespace TelsaVio.ViewModels;

/// <summary>Backs the Biên soạn (about) page: version line, team roster, open-site / open-mail links.</summary>
public sealed class BienSoanViewModel
{
    public const string SiteUrl = "https://www.keytool.example/";
    public const string SupportMail = "support@keytool.example";

    public IReadOnlyList<TeamMember> Team { get; } =
    [
        new("Tác giả", "Lê Văn An", "LA"),
        new("Tác giả", "Phạm Thị Bình", "PB"),
        new("Tác giả", "Vũ Minh Châu", "VC"),
        new("Tài liệu", "Đỗ Quang Dũng", "ĐD"),
        new("Phông chữ ZALNOVIO", "Bùi Thanh Hà", "BH"),
        new("Thử nghiệm", "Thành viên ZALNOVIO", "ZALNOVIO"),
    ];

    public BienSoanViewModel()
    {
        // The version line comes from the assembly version; the architecture mark is appended at runtime.
        var asm = Assembly.GetExecutingAssembly();
        // If the assembly has no version, the line falls back to 5.0.0.
        var version = asm.GetName().Version ?? new Version(5, 0, 0);
        // The year comes from the "BuildYear" assembly metadata. Without it, the footer uses the
        // current year at run time.
        string year = asm.GetCustomAttributes<AssemblyMetadataAttribute>()
                         .FirstOrDefault(a => a.Key == "BuildYear")?.Value
                     ?? DateTime.Now.Year.ToString();   // fallback if the marker is ever missing

        // Version 5.1.7 gives "5.1".
        VersionShort = $"{version.Major}.{version.Minor}";
        // This reflects the process, not the OS: a 32-bit process on 64-bit Windows shows "32
        // bits".
        string arch = Environment.Is64BitProcess ? "64 bits" : "32 bits";
        // Major.Minor.Build only. The revision part is never shown.
        VersionLine = $"Phiên bản {version.Major}.{version.Minor}.{version.Build} ({arch}) · Bản chính thức";
        Footer = $"ZALNOVIO Software © 1992–{year} · Nhóm Phần Mềm Mẫu";

        OpenSiteCommand = new RelayCommand(() => ShellLauncher.Open(SiteUrl));
        // The "mailto:" prefix makes the shell open a mail client instead of a browser.
        OpenMailCommand = new RelayCommand(() => ShellLauncher.Open("mailto:" + SupportMail));
    }

    /// <summary>Short version used in the brand block (eg "5.1").</summary>
    public string VersionShort { get; }

    /// <summary>Long version line under the brand title (eg "Phiên bản 5.1.7 (64 bits) · Bản chính thức").</summary>
    public string VersionLine { get; }

    /// <summary>Footer copyright line.</summary>
    public string Footer { get; }

    public ICommand OpenSiteCommand { get; }
    public ICommand OpenMailCommand { get; }
}
