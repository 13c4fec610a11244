/*
 * A WinForms tree view over project content. Expanding or collapsing a node is forwarded to the
 * node's tag when that tag is an IZTreeNodeMediator. Right-clicking selects the node under the
 * pointer and shows a context menu. For a ZFile tag the menu offers a display-list scan and
 * parsing an actor hierarchy or animation at an offset typed into a dialog.
 */
using System;

using System.Windows.Forms;

namespace ZViewer
{
    public class ZTreeView : TreeView
    {
        ZProject _project;
        ContextMenu _menu;

        public ZTreeView(ZProject project)
        {
            _project = project;

            BeforeExpand += this.handleNodeExpanded;
            AfterCollapse += this.handleNodeCollapsed;
            AfterSelect += this.handleNodeSelected;
            MouseDown += this.handleMouseDown;
        }

        void handleMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Right)
                return;

            // A right-click moves the selection to the clicked node before the menu is built.
            this.SelectedNode = GetNodeAt(e.Location);
            if (this.SelectedNode == null)
                return;

            var obj = this.SelectedNode.Tag;
            if (obj == null)
                return;

            // The menu is always shown for a tagged node, but only ZFile tags get items, so other
            // tags show an empty menu. The last menu is disposed when the next one is made, after
            // its clicks have run.
            if (_menu != null)
                _menu.Dispose();
            var menu = _menu = new ContextMenu();

            if (obj is ZFile)
            {
                var fileObj = obj as ZFile;
                menu.MenuItems.Add(createMenuItem("Scan for display lists", () => {
                    fileObj.addChild(new ZScanForDisplayLists(_project, fileObj));
                    // The Func<object> result is not used by createMenuItem, so null is returned.
                    return null;
                }));
                menu.MenuItems.Add(createParseHierarchyMenuItem(fileObj));
                menu.MenuItems.Add(createParseAnimationMenuItem(fileObj));
            }

            menu.Show(this, e.Location);
        }

        MenuItem createMenuItem(string name, Func<object> func)
        {
            var item = new MenuItem(name);
            item.Click += (s, e) => { func(); };
            return item;
        }

        MenuItem createParseHierarchyMenuItem(ZFile file)
        {
            var item = new MenuItem("Actor Hierarchy...");
            item.Click += (s, e) => {
                // If the dialog is cancelled, nothing is parsed.
                int? relativeOffset = getOffsetFromUser();
                if (relativeOffset == null)
                    return;
                // The joint pointers are segment 6, so the file is mapped as segment 6 first.
                file.addSegmentMapping(6, file);
                _project.getContent<ZActorHierarchy>(new ZCursor(_project, file, 0x99, (int)relativeOffset));
            };
            return item;
        }

        MenuItem createParseAnimationMenuItem(ZFile file)
        {
            var item = new MenuItem("Animation...");
            item.Click += (s, e) => {
                // The joint count comes from joints found in the file. If none are found, the
                // offset dialog is never shown.
                ZActorJoints joints = ZAnimation.findJoints(file);
                if (joints == null)
                    return;

                int? relativeOffset = getOffsetFromUser();
                if (relativeOffset == null)
                    return;
                // As with hierarchies, segment-6 pointers must resolve within this file.
                file.addSegmentMapping(6, file);
                _project.getContent<ZAnimation, int>(
                    new ZCursor(_project, file, 0x99, (int)relativeOffset),
                    joints.jointCount
                );
            };
            return item;
        }

        /// <summary>
        /// Returns null when the dialog is cancelled.
        /// </summary>
        int? getOffsetFromUser()
        {
            // The dialog is disposed once its result has been read.
            using (var queryDialog = new SimpleQueryDialog())
            {
                if (queryDialog.ShowDialog(this) != DialogResult.OK)
                    return null;
                return queryDialog.result;
            }
        }

        void handleNodeExpanded(object sender, TreeViewCancelEventArgs e)
        {
            var mediator = e.Node.Tag as IZTreeNodeMediator;
            if (mediator != null)
            {
                // Layout is suspended while the mediator adds nodes, so the tree lays out once
                // afterwards.
                SuspendLayout();
                mediator.handleNodeExpanded();
                ResumeLayout();
            }
        }

        void handleNodeCollapsed(object sender, TreeViewEventArgs e)
        {
            var mediator = e.Node.Tag as IZTreeNodeMediator;
            if (mediator != null)
                mediator.handleNodeCollapsed();
        }

        void handleNodeSelected(object sender, TreeViewEventArgs e)
        {
        }
    }
}
