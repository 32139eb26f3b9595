/*
 * Places children in equal cells, left to right and then row by row, with Gap between cells and
 * rows. The column count is NarrowColumns below Breakpoint and WideColumns otherwise. Every row
 * takes the height of the tallest child, and measure and arrange both size cells from the same
 * width formula and that tallest DesiredSize.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TelsaVio.Controls;

/// <summary>
/// Uniform grid of equal cells that switches to fewer columns when its width
/// is below <see cref="Breakpoint"/>.
/// </summary>
public class TileGrid : Panel
{
    public static readonly DependencyProperty GapProperty = DependencyProperty.Register(
        nameof(Gap), typeof(double), typeof(TileGrid),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>The width below which the narrow column count applies; 0 disables narrowing.</summary>
    public static readonly DependencyProperty BreakpointProperty = DependencyProperty.Register(
        nameof(Breakpoint), typeof(double), typeof(TileGrid),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

    public static readonly DependencyProperty WideColumnsProperty = DependencyProperty.Register(
        nameof(WideColumns), typeof(int), typeof(TileGrid),
        new FrameworkPropertyMetadata(9, FrameworkPropertyMetadataOptions.AffectsMeasure));

    public static readonly DependencyProperty NarrowColumnsProperty = DependencyProperty.Register(
        nameof(NarrowColumns), typeof(int), typeof(TileGrid),
        new FrameworkPropertyMetadata(5, FrameworkPropertyMetadataOptions.AffectsMeasure));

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

    public int WideColumns
    {
        get => (int)GetValue(WideColumnsProperty);
        set => SetValue(WideColumnsProperty, value);
    }

    public int NarrowColumns
    {
        get => (int)GetValue(NarrowColumnsProperty);
        set => SetValue(NarrowColumnsProperty, value);
    }

    /// <summary>
    /// With the default Breakpoint of 0, no non-negative width is below it, so the wide count of 9
    /// applies; unbounded width also uses the wide count.
    /// </summary>
    private int Columns(double width) => !double.IsInfinity(width) && width < Breakpoint ? NarrowColumns : WideColumns;

    /// <summary>
    /// Example: width 500, Gap 10 and 5 columns leave 500 - 40 = 460, so each cell is 92 wide.
    /// </summary>
    private double CellWidth(double width, int cols) => Math.Max(0, (width - Gap * (cols - 1)) / cols);

    protected override Size MeasureOverride(Size available)
    {
        var cols = Columns(available.Width);
        var cellW = double.IsInfinity(available.Width) ? double.PositiveInfinity : CellWidth(available.Width, cols);
        var rowHeight = 0.0;
        foreach (UIElement child in InternalChildren)
        {
            child.Measure(new Size(cellW, double.PositiveInfinity));
            rowHeight = Math.Max(rowHeight, child.DesiredSize.Height);
        }
        // Ceiling division: 12 children in 5 columns make 3 rows.
        var rows = (InternalChildren.Count + cols - 1) / cols;
        // Under unbounded width the panel requests zero width, leaving its width to the parent's
        // arrange.
        return new Size(double.IsInfinity(available.Width) ? 0 : available.Width,
            rows * rowHeight + Math.Max(0, rows - 1) * Gap);
    }

    protected override Size ArrangeOverride(Size final)
    {
        var cols = Columns(final.Width);
        var cellW = CellWidth(final.Width, cols);
        // DefaultIfEmpty keeps Max from throwing when there are no children.
        var rowHeight = InternalChildren.Cast<UIElement>().Select(c => c.DesiredSize.Height).DefaultIfEmpty(0).Max();
        for (var i = 0; i < InternalChildren.Count; i++)
            InternalChildren[i].Arrange(new Rect(i % cols * (cellW + Gap), i / cols * (rowHeight + Gap), cellW, rowHeight));
        return final;
    }
}
