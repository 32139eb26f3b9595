/*
 * Converts between this single-byte charset and .NET strings through two tables built once from
 * Letters. One is a 256-entry byte-to-char array for decoding, and the other is a char-to-byte
 * dictionary for encoding. Decoding cannot fail, since every byte value indexes the array.
 * Encoding normalizes to NFC first and stops at the first character that has no byte.
 */
using System.Text;

namespace TelsaVio.Services;

/// <summary>
/// An 8-bit Vietnamese charset. Bytes not bound to a Vietnamese letter map to the code point
/// of the same number, so plain ASCII passes through unchanged.
/// </summary>
public static class Vncii
{
  /// <summary>
  /// Each pair overrides the identity mapping at its byte. Some letters sit on bytes below 32, so
  /// those control bytes decode as letters instead.
  /// </summary>
  private static readonly (byte Byte, char Letter)[] Letters =
  [
    (97, 'a'), (225, 'á'), (224, 'à'), (228, 'ả'), (227, 'ã'), (229, 'ạ'), (230, 'ă'),
    (161, 'ắ'), (162, 'ằ'), (163, 'ẳ'), (164, 'ẵ'), (165, 'ặ'), (226, 'â'), (195, 'ấ'),
    (192, 'ầ'), (196, 'ẩ'), (197, 'ẫ'), (198, 'ậ'),
    (101, 'e'), (233, 'é'), (232, 'è'), (200, 'ẻ'), (235, 'ẽ'), (203, 'ẹ'), (234, 'ê'),
    (137, 'ế'), (138, 'ề'), (139, 'ể'), (205, 'ễ'), (140, 'ệ'),
    (105, 'i'), (237, 'í'), (236, 'ì'), (204, 'ỉ'), (239, 'ĩ'), (206, 'ị'),
    (111, 'o'), (243, 'ó'), (242, 'ò'), (213, 'ỏ'), (245, 'õ'), (134, 'ọ'), (244, 'ô'),
    (211, 'ố'), (210, 'ồ'), (176, 'ổ'), (135, 'ỗ'), (182, 'ộ'), (214, 'ơ'), (167, 'ớ'),
    (169, 'ờ'), (170, 'ở'), (171, 'ỡ'), (174, 'ợ'),
    (117, 'u'), (250, 'ú'), (249, 'ù'), (251, 'ủ'), (219, 'ũ'), (248, 'ụ'), (220, 'ư'),
    (217, 'ứ'), (216, 'ừ'), (186, 'ử'), (187, 'ữ'), (191, 'ự'),
    (121, 'y'), (154, 'ý'), (255, 'ỳ'), (155, 'ỷ'), (207, 'ỹ'), (156, 'ỵ'), (100, 'd'), (199, 'đ'),
    (65, 'A'), (193, 'Á'), (128, 'À'), (129, 'Ả'), (130, 'Ã'), (2, 'Ạ'), (136, 'Ă'),
    (141, 'Ắ'), (142, 'Ằ'), (143, 'Ẳ'), (240, 'Ẵ'), (4, 'Ặ'), (194, 'Â'), (131, 'Ấ'),
    (132, 'Ầ'), (133, 'Ẩ'), (28, 'Ẫ'), (3, 'Ậ'),
    (69, 'E'), (201, 'É'), (215, 'È'), (222, 'Ẻ'), (254, 'Ẽ'), (5, 'Ẹ'), (202, 'Ê'),
    (144, 'Ế'), (147, 'Ề'), (148, 'Ể'), (149, 'Ễ'), (6, 'Ệ'),
    (73, 'I'), (180, 'Í'), (181, 'Ì'), (183, 'Ỉ'), (184, 'Ĩ'), (16, 'Ị'),
    (79, 'O'), (185, 'Ó'), (188, 'Ò'), (189, 'Ỏ'), (190, 'Õ'), (17, 'Ọ'), (212, 'Ô'),
    (150, 'Ố'), (151, 'Ồ'), (152, 'Ổ'), (153, 'Ỗ'), (18, 'Ộ'), (247, 'Ơ'), (157, 'Ớ'),
    (158, 'Ờ'), (159, 'Ở'), (166, 'Ỡ'), (19, 'Ợ'),
    (85, 'U'), (218, 'Ú'), (168, 'Ù'), (209, 'Ủ'), (172, 'Ũ'), (20, 'Ụ'), (208, 'Ư'),
    (173, 'Ứ'), (175, 'Ừ'), (177, 'Ử'), (29, 'Ữ'), (21, 'Ự'),
    (89, 'Y'), (221, 'Ý'), (178, 'Ỳ'), (253, 'Ỷ'), (179, 'Ỹ'), (25, 'Ỵ'), (68, 'D'), (241, 'Đ')
  ];

  /// <summary>
  /// Letters is declared above these fields, so it is already initialized when their static
  /// initializers run in textual order.
  /// </summary>
  private static readonly char[] ToUni = BuildToUnicode();
  private static readonly Dictionary<char, byte> FromUni = BuildFromUnicode();

  /// <summary>
  /// Starts from the identity map and writes every Letters entry over it, so bytes not listed keep
  /// their own code point.
  /// </summary>
  private static char[] BuildToUnicode()
  {
    var table = new char[256];
    for (var i = 0; i < 256; i++)
      table[i] = (char)i;
    foreach (var (b, letter) in Letters)
      table[b] = letter;
    return table;
  }

  /// <summary>
  /// Inverts a fresh copy of the decode table. If two bytes ever decoded to the same char, TryAdd
  /// would keep the lower byte.
  /// </summary>
  private static Dictionary<char, byte> BuildFromUnicode()
  {
    var table = new Dictionary<char, byte>();
    var toUnicode = BuildToUnicode();
    // Byte 2 decodes to 'Ạ', so U+0002 has no byte left, and TryEncode rejects it.
    for (var i = 0; i < 256; i++)
      table.TryAdd(toUnicode[i], (byte)i);
    return table;
  }

  /// <summary>
  /// Each byte indexes the table directly, so the output has one char per byte, and an empty span
  /// yields an empty string.
  /// </summary>
  public static string Decode(ReadOnlySpan<byte> bytes)
  {
    var chars = new char[bytes.Length];
    for (var i = 0; i < bytes.Length; i++)
      chars[i] = ToUni[bytes[i]];
    return new string(chars);
  }

  // NFC first, so decomposed and already composed text land on the same bytes. Returns false
  // at the first character the table does not carry.
  public static bool TryEncode(string text, out byte[] bytes, out char unsupported)
  {
    // After NFC, 'a' followed by a combining acute becomes the single 'á', which has a byte; the
    // combining mark alone would have none.
    var norm = text.Normalize(NormalizationForm.FormC);
    // One byte per char fits because every table char is a single UTF-16 unit. On failure, bytes
    // is left partly filled.
    bytes = new byte[norm.Length];
    // '\0' stays set on success. U+0000 encodes to byte 0, so it is never the reported character.
    unsupported = '\0';
    for (var i = 0; i < norm.Length; i++)
      if (!FromUni.TryGetValue(norm[i], out bytes[i]))
      {
        // For example, 'Ā' has no byte, so it is reported here and false is returned.
        unsupported = norm[i];
        return false;
      }
    return true;
  }
}
