/*
 * Computes a TreeViewItem's nesting depth by walking its visual parents recursively. A top-level
 * item gives 0 and its child gives 1.
 */
using System.Windows.Media;

namespace System.Windows.Controls
{
	public static class TreeViewItemExt
	{
		public static int GetDepth ( this TreeViewItem item )
		{
			TreeViewItem parent = GetParent ( item );
			if ( parent != null )
			{
				return GetDepth ( parent ) + 1;
			}
			return 0;
		}

		private static TreeViewItem GetParent ( TreeViewItem item )
		{
			DependencyObject parent = VisualTreeHelper.GetParent ( item );
			// The walk stops at a TreeView, so an item directly under the tree gets a null parent
			// and depth 0.
			while ( parent != null && !( parent is TreeViewItem ) && !( parent is TreeView ) )
			{
				parent = VisualTreeHelper.GetParent ( parent );
			}
			return parent as TreeViewItem;
		}
	}
}
