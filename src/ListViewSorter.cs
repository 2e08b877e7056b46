using System.Collections;
using System.Windows.Forms;

namespace etaxHelpUtility;

/// <summary>
/// Sorts a ListView's items by the text in column ByColumn, in the order the list's Sorting gives.
/// </summary>
public class ListViewSorter : IComparer
{
	public int ByColumn;
	public int LastSort;

	public int Compare(object x, object y)
	{
		ListViewItem itemX = (ListViewItem)x;
		ListViewItem itemY = (ListViewItem)y;
		int result = string.Compare(itemX.SubItems[ByColumn].Text, itemY.SubItems[ByColumn].Text);
		if (itemX.ListView.Sorting == SortOrder.Descending)
		{
			result = -result;
		}
		return result;
	}
}
