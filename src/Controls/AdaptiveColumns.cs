/*
 * Lays out visible children in pairs, left and right, while the panel is at least Breakpoint wide,
 * and in one stacked column otherwise; collapsed children are skipped by both passes.
 * MeasureOverride measures each child at its column width and sums row heights with Gap between
 * rows. ArrangeOverride then places children from the DesiredSize values that measure left behind,
 * so arrange depends on measure having run first. Gap, Breakpoint and SecondRatio all invalidate
 * measure when changed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TelsaVio.Controls;

/// <summary>
/// A two-column panel that stacks its children in a single column once its
/// width drops below <see cref="Breakpoint"/>.
/// </summary>
public class AdaptiveColumns : Panel
{
    public static readonly DependencyProperty GapProperty =
        DependencyProperty.Register(nameof(Gap), typeof(double), typeof(AdaptiveColumns),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

    public static readonly DependencyProperty BreakpointProperty =
        DependencyProperty.Register(nameof(Breakpoint), typeof(double), typeof(AdaptiveColumns),
            new FrameworkPropertyMetadata(760.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

    public static readonly DependencyProperty SecondRatioProperty =
        DependencyProperty.Register(nameof(SecondRatio), typeof(double), typeof(AdaptiveColumns),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

    public double Gap
    {
        get => (double)GetValue(GapProperty);
        set => SetValue(GapProperty, value);
    }

    public double Breakpoint
    {
        get => (double)GetValue(BreakpointProperty);
        set => SetValue(BreakpointProperty, value);
    }

    public double SecondRatio
    {
        get => (double)GetValue(SecondRatioProperty);
        set => SetValue(SecondRatioProperty, value);
    }

    /// <summary>
    /// An unbounded width, as inside a horizontally scrolling host, always falls back to one
    /// column; with the default Breakpoint of 760, a width of exactly 760 already gets two.
    /// </summary>
    private bool TwoColumns(double width) => !double.IsInfinity(width) && width >= Breakpoint;

    /// <summary>(first, second): second = first × SecondRatio, sharing the width left after the gap.</summary>
    private (double First, double Second) ColumnWidths(double width)
    {
        // Example: width 800, Gap 20 and SecondRatio 2 give total 780, first 260 and second 520; a
        // Gap wider than the panel clamps both columns to 0.
        var total = Math.Max(0, width - Gap);
        var first = total / (1 + SecondRatio);
        return (first, total - first);
    }

    protected override Size MeasureOverride(Size available)
    {
        var children = InternalChildren.Cast<UIElement>().Where(c => c.Visibility != Visibility.Collapsed).ToList();
        if (TwoColumns(available.Width))
        {
            (var first, var second) = ColumnWidths(available.Width);
            var height = 0.0;
            var rowHeight = 0.0;
            for (var i = 0; i < children.Count; i++)
            {
                // Left/right heights differ, so pair them and size each row to
                // its taller item.
                children[i].Measure(new Size(i % 2 == 0 ? first : second, double.PositiveInfinity));
                rowHeight = Math.Max(rowHeight, children[i].DesiredSize.Height);
                // A row closes after each odd index or at the last child, so with an odd count the
                // final child sits alone in the left column and sets its row's height by itself.
                if (i % 2 == 1 || i == children.Count - 1)
                {
                    // The gap is only added once some height has accumulated, so no gap precedes
                    // the first row.
                    height += rowHeight + (height > 0 ? Gap : 0);
                    rowHeight = 0;
                }
            }
            return new Size(available.Width, height);
        }

        var single = 0.0;
        var maxWidth = 0.0;
        foreach (var child in children)
        {
            child.Measure(new Size(available.Width, double.PositiveInfinity));
            single += child.DesiredSize.Height + (single > 0 ? Gap : 0);
            maxWidth = Math.Max(maxWidth, child.DesiredSize.Width);
        }
        // With unbounded width the panel asks for its widest child rather than infinity.
        return new Size(double.IsInfinity(available.Width) ? maxWidth : available.Width, single);
    }

    protected override Size ArrangeOverride(Size final)
    {
        var children = InternalChildren.Cast<UIElement>().Where(c => c.Visibility != Visibility.Collapsed).ToList();
        var y = 0.0;

        if (TwoColumns(final.Width))
        {
            (var first, var second) = ColumnWidths(final.Width);
            for (var i = 0; i < children.Count; i += 2)
            {
                // Row height is recomputed from the measured sizes, so both items of a pair are
                // stretched to the taller one's height.
                var rowHeight = Math.Max(children[i].DesiredSize.Height,
                    i + 1 < children.Count ? children[i + 1].DesiredSize.Height : 0);
                children[i].Arrange(new Rect(0, y, first, rowHeight));
                if (i + 1 < children.Count)
                    children[i + 1].Arrange(new Rect(first + Gap, y, second, rowHeight));
                y += rowHeight + Gap;
            }
            return final;
        }

        foreach (var child in children)
        {
            child.Arrange(new Rect(0, y, final.Width, child.DesiredSize.Height));
            y += child.DesiredSize.Height + Gap;
        }
        return final;
    }
}
