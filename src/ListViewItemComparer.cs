using System;
using System.Collections;
using System.Windows.Forms;

namespace SmartMover
{
	/// <summary>
	/// Sorts the status list by the text of one column.
	/// </summary>
	class ListViewItemComparer : IComparer
	{
		private int nColumn;

		public ListViewItemComparer( int nColumn )
		{
			this.nColumn = nColumn;
		}
		//*******************************************************************************
		// METHOD:	Compare()
		//
		// DESC:	Compare two items by the text of the column.
		//*******************************************************************************
		public int Compare( object oItem1, object oItem2 )
		{
			return String.Compare( ((ListViewItem)oItem1).SubItems[nColumn].Text, ((ListViewItem)oItem2).SubItems[nColumn].Text );
		}
	}
}
