/*
 * Holds a named group of actor data: parsed hierarchies and animations, plus the code, hierarchy
 * and animation files they come from. Each is kept in its own ObservableCollection, so bound views
 * get change notifications. Hierarchies and animations are handed out as IList, so callers may add
 * to them, while the three file collections are exposed only as IEnumerable.
 */
#region Using Directives

using System.Collections.Generic;

using System.Collections.ObjectModel;

using ZViewer.ui;

#endregion

namespace ZViewer
{
    public class ZCompositeActor : IZHasName
    {
        #region Name

        [UIProperty]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Starts as "unnamed" until a name is assigned through the UI property.
        /// </summary>
        private string _name = "unnamed";

        #endregion

        #region Files

        public IList<ZActorHierarchy> hierarchies
        {
            get { return _hierarchies; }
        }

        public IList<ZAnimation> animations
        {
            get { return _animations; }
        }

        public IEnumerable<ZCodeFile> codeFiles
        {
            get { return _codeFiles; }
        }

        public IEnumerable<ZFile> hierarchyFiles
        {
            get { return _hierarchyFiles; }
        }

        public IEnumerable<ZFile> animationFiles
        {
            get { return _animationFiles; }
        }

        private int _hierarchyOffset = -1;
        /// <summary>
        /// Each collection is created once and never replaced, so views bound to these properties
        /// keep seeing the same instance.
        /// </summary>
        private ObservableCollection<ZCodeFile> _codeFiles =
            new ObservableCollection<ZCodeFile>();
        private ObservableCollection<ZFile> _hierarchyFiles =
            new ObservableCollection<ZFile>();
        private ObservableCollection<ZFile> _animationFiles =
            new ObservableCollection<ZFile>();
        private ObservableCollection<ZActorHierarchy> _hierarchies =
            new ObservableCollection<ZActorHierarchy>();
        private ObservableCollection<ZAnimation> _animations =
            new ObservableCollection<ZAnimation>();

        #endregion
    }
}
