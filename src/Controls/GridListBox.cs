using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace TelsaVio.Controls;

/// <summary>
/// A <see cref="ListBox"/> whose automation peer reports the DataGrid control
/// type instead of the List control type the base would report.
/// </summary>
public class GridListBox : ListBox
{
    protected override AutomationPeer OnCreateAutomationPeer() => new GridListBoxPeer(this);

    private sealed class GridListBoxPeer : ListBoxAutomationPeer
    {
        public GridListBoxPeer(ListBox owner) : base(owner) { }
        /// <summary>
        /// Screen readers announce the list as a data grid. Item peers still come from the ListBox
        /// peer.
        /// </summary>
        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.DataGrid;
    }
}
