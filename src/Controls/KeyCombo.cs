using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;

namespace TelsaVio.Controls;

/// <summary>
/// A hotkey rendered the way Windows shows keyboard shortcuts (Ctrl + Alt + F):
/// each key in its own keycap chip joined by a separator glyph. The raw key
/// names are kept in <see cref="Keys"/> as a "+"-separated string.
/// </summary>
public class KeyCombo : Control
{
    /// <summary>
    /// Must not be null: the change handler splits the new value without a null check. The default
    /// of "" does not run the handler, so Parts starts as the empty list.
    /// </summary>
    public static readonly DependencyProperty KeysProperty = DependencyProperty.Register(
        nameof(Keys), typeof(string), typeof(KeyCombo),
        new PropertyMetadata("", OnKeysChanged));

    /// <summary>
    /// Read-only outside the class, so Parts is only ever rebuilt from Keys and cannot drift from
    /// it.
    /// </summary>
    private static readonly DependencyPropertyKey PartsKey = DependencyProperty.RegisterReadOnly(
        nameof(Parts), typeof(IReadOnlyList<KeyPart>), typeof(KeyCombo),
        new PropertyMetadata(Array.Empty<KeyPart>()));

    public static readonly DependencyProperty PartsProperty = PartsKey.DependencyProperty;

    static KeyCombo()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(KeyCombo), new FrameworkPropertyMetadata(typeof(KeyCombo)));
        FocusableProperty.OverrideMetadata(typeof(KeyCombo), new FrameworkPropertyMetadata(false));
    }

    public string Keys
    {
        get => (string)GetValue(KeysProperty);
        set => SetValue(KeysProperty, value);
    }

    public IReadOnlyList<KeyPart> Parts => (IReadOnlyList<KeyPart>)GetValue(PartsProperty);

    private static void OnKeysChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var keys = (string)e.NewValue;
        // " Ctrl + Alt+F" gives Ctrl, Alt, F, because entries are trimmed and empty ones dropped.
        // A "+" key cannot be named.
        var names = keys.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Only the first chip has no separator in front of it.
        d.SetValue(PartsKey, names.Select((k, i) => new KeyPart(k, i > 0)).ToList());
        // Announce the hotkey; the chips themselves are presentation only.
        AutomationProperties.SetName(d, string.Join(" + ", names));
    }
}

public sealed record KeyPart(string Key, bool HasSeparator);
