/*
 * Declares the typing-method and key-preset choices as enumerations.
 */
namespace TelsaVio.Services;

public enum TypingMethod { VietNam, DiaPhuong, VietNet }

public enum KeyPreset { Function, Vni, Viqr, Telex, Custom }
