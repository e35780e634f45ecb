/*
 * Lazily loads editor icon textures from Resources and caches each one in a static field, along
 * with GUIContent wrappers that pair a cached texture with a tooltip. Each texture property loads
 * its asset on first access. While the cached value stays null it tries again on every later
 * access. That happens when no asset exists at the path, when the asset is not a Texture2D (the
 * `as` cast yields null), or when a loaded texture was destroyed, because Unity's overloaded ==
 * treats destroyed objects as null. The GUIContent properties read the texture properties, so
 * their first access triggers the texture load first.
 */
using UnityEngine;

namespace UnityTools
{
    public static class CommonEditorIcons
    {
        private static Texture2D _folder = null;
        public static Texture2D Folder
        {
            get
            {
                if (_folder == null)
                {
                    // Resources.Load returns null when nothing exists at this path under a
                    // Resources folder, and `as` turns a non-texture asset into null; both leave
                    // the field null so the next access retries.
                    _folder = Resources.Load("Editor/Common/folder_icon") as Texture2D;
                }
                return _folder;
            }
        }

        private static GUIContent _folderGUIContent;
        public static GUIContent FolderGUIContent
        {
            get
            {
                if (_folderGUIContent == null)
                {
                    // Built once from whatever Folder returns at that moment and then reused for
                    // every later draw.
                    _folderGUIContent = new GUIContent(Folder, "Select Directory");
                }
                return _folderGUIContent;
            }
        }

        private static Texture2D _centerView = null;
        public static Texture2D CenterView
        {
            get
            {
                if (_centerView == null)
                {
                    _centerView = Resources.Load("Editor/Common/center_icon") as Texture2D;
                }
                return _centerView;
            }
        }

        private static Texture2D _treeIcon = null;
        public static Texture2D TreeIcon
        {
            get
            {
                if (_treeIcon == null)
                {
                    _treeIcon = Resources.Load("Editor/Common/tree_icon") as Texture2D;
                }
                return _treeIcon;
            }
        }

        private static Texture2D _remove = null;
        public static Texture2D Remove
        {
            get
            {
                if (_remove == null)
                {
                    _remove = Resources.Load("Editor/Common/remove_icon") as Texture2D;
                }
                return _remove;
            }
        }

        private static GUIContent _removeGUIContent;
        public static GUIContent RemoveGUIContent
        {
            get
            {
                if (_removeGUIContent == null)
                {
                    _removeGUIContent = new GUIContent(Remove, "Remove");
                }
                return _removeGUIContent;
            }
        }

        private static Texture2D _bugIcon = null;
        public static Texture2D BugIcon
        {
            get
            {
                if (_bugIcon == null)
                {
                    // Unlike the other icons, this path is directly under Editor rather than
                    // Editor/Common.
                    _bugIcon = Resources.Load("Editor/bug_icon") as Texture2D;
                }
                return _bugIcon;
            }
        }

        private static Texture2D _eyeOpen = null;
        public static Texture2D EyeOpen
        {
            get
            {
                if (_eyeOpen == null)
                {
                    _eyeOpen = Resources.Load("Editor/Common/eye_open_icon") as Texture2D;
                }
                return _eyeOpen;
            }
        }

        private static Texture2D _eyeClosed = null;
        public static Texture2D EyeClosed
        {
            get
            {
                if (_eyeClosed == null)
                {
                    _eyeClosed = Resources.Load("Editor/Common/eye_closed_icon") as Texture2D;
                }
                return _eyeClosed;
            }
        }
    }
}
