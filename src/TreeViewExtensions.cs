/*
 * Adds a TreeNode extension that hides one node's checkbox by sending TVM_SETITEM to the native
 * tree-view control with the node's state-image bits cleared; the private struct mirrors the
 * native item layout that the message reads.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace WelneLix
{
    public static class TreeViewExtensions
    {

        private const int TVIF_STATE = 8;
        private const int TVIS_STATEIMAGEMASK = 61440;
        private const int TV_FIRST = 4352;
        private const int TVM_SETITEM = 4415;
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd,int msg,IntPtr wParam,ref TreeViewItemInfo item);
        /// <summary>
        /// State 0 under TVIS_STATEIMAGEMASK (0xF000) sets the state image index to 0, meaning no
        /// image, so no checkbox is drawn; the node must belong to a TreeView, since its handle is
        /// used.
        /// </summary>
        public static void HideCheckBox(this TreeNode node)
        {
            TreeViewItemInfo item = new TreeViewItemInfo();
            item.ItemHandle = node.Handle;
            item.Mask = TVIF_STATE;
            item.StateMask = TVIS_STATEIMAGEMASK;
            item.State = 0;
            SendMessage(node.TreeView.Handle,TVM_SETITEM,IntPtr.Zero,ref item);
        }

        /// <summary>
        /// Field order and packing must match the native tree-view item structure, because
        /// SendMessage passes this struct by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Auto)]
        private struct TreeViewItemInfo
        {
           public int Mask;
           public IntPtr ItemHandle;
           public int State;
           public int StateMask;
           [MarshalAs(UnmanagedType.LPTStr)]
           public String Text;
           public int TextMaxLength;
           public int ImageIndex;
           public int SelectedImageIndex;
           public int ChildrenCount;
           public IntPtr ItemData; 
        }
    }
}
