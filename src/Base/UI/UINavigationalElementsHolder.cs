/*
 * Gathers the Selectables a navigation system moves between and answers first, last, membership
 * and grid-neighbor queries. The list is built on first query, or by RefreshInteractableList. Its
 * source is the configured containers' children, else a fixed element list, else this object's own
 * children, and destroyed or inactive entries are dropped. In Grid mode the kept elements are also
 * cut into consecutive runs of GridColumns. The neighbor methods move between and within those
 * runs, wrapping at the ends.
 */
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI
{
    public class UINavigationalElementsHolder: MonoBehaviour
    {
        /// <summary>
        /// Null until first built; every query builds it if needed.
        /// </summary>
        private List<Selectable> _interactiveList;
        //MODE
        public NavigationHolderMode NavigationMode;
        //CONTAINER HOLDER
        public List<GameObject> InteractableContainers;
        //ELEMENTS
        public List<Selectable> FixedInteractableElements;
        //SCROLLER
        public VerticalScrollRectScroller ScrollController;
        //GRID MODE VARIABLES - NUMBER OF COLUMNS
        public int GridColumns;
        /// <summary>
        /// Runs of up to GridColumns elements in list order, filled only in Grid mode.
        /// </summary>
        public List<List<Selectable>> InteractableGridView;

        public Selectable GetFirstSelectable()
        {
            if(_interactiveList == null) InitInteractableList();
            if(_interactiveList.Count > 0)
            {
                // Stripping again drops elements destroyed or deactivated since the list was
                // built, so the result can be null even after the count check.
                StripInvalidObjects();
                return _interactiveList.Count > 0 ? _interactiveList[0] : null;
            }
            return null;
        }

        public Selectable GetLastSelectable()
        {
            if(_interactiveList == null) InitInteractableList();
            if(_interactiveList.Count > 0)
            {
                StripInvalidObjects();
                return _interactiveList.LastOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Returns (run index, position in run), or (-1, -1) when the element is in no run,
        /// including when the grid is empty.
        /// </summary>
        private Vector2 GetElementPosition(Selectable currentObject)
        {
            if(_interactiveList == null) InitInteractableList();
            int currentI = -1;
            int currentY = -1;

            foreach(List<Selectable> verticalLine in InteractableGridView)
            {   
                currentY = -1;
                currentY = verticalLine.IndexOf(currentObject);

                if(currentY > -1) 
                {
                    currentI = InteractableGridView.IndexOf(verticalLine);
                    break;
                }
            } 
            return new Vector2(currentI, currentY);
        }

        /// <summary>
        /// Moves to the same position in the previous or next run, wrapping between the first and
        /// last runs. A shorter target run yields its last element. With seven elements in runs of
        /// three, e4 at (1,1) goes up to e1 and down to e6, and e6 goes down to e0.
        /// </summary>
        public Selectable GetOrthogonalVerticalElementInGrid(Selectable currentObject, bool getUpperElement)
        {
            Vector2 currentIndex = GetElementPosition(currentObject);
            if(currentIndex.x == -1 && currentIndex.y == -1) return null;

            int index = -1;
            if(getUpperElement)
            {
                if(currentIndex.x == 0) index = InteractableGridView.Count - 1;
                else index = (int) currentIndex.x - 1;
            }
            else
            {
                if(currentIndex.x == InteractableGridView.Count - 1) index = 0;
                else index = (int) currentIndex.x + 1;
            }

            if(currentIndex.y < InteractableGridView[index].Count) return InteractableGridView[index][(int) currentIndex.y]; 
            else return InteractableGridView[index][InteractableGridView[index].Count - 1];
        }

        /// <summary>
        /// Moves left or right within the element's own run, wrapping at both ends. In the run e3,
        /// e4, e5, left from e3 gives e5 and right from e5 gives e3.
        /// </summary>
        public Selectable GetOrthogonalHorizontalElementInGrid(Selectable currentObject, bool getLeftElement)
        {
            Vector2 currentIndex = GetElementPosition(currentObject);
            if(currentIndex.x == -1 && currentIndex.y == -1) return null;

            int index = -1;
            if(getLeftElement)
            {
                if(currentIndex.y == 0) index = InteractableGridView[(int) currentIndex.x].Count - 1;
                else index = (int) currentIndex.y - 1;
            }
            else
            {
                if(currentIndex.y == InteractableGridView[(int) currentIndex.x].Count - 1) index = 0;
                else index = (int) currentIndex.y + 1;
            }

            if(currentIndex.y < InteractableGridView[(int) currentIndex.x].Count) return InteractableGridView[(int) currentIndex.x][index]; 
            else return InteractableGridView[(int) currentIndex.x][InteractableGridView[(int) currentIndex.x].Count - 1];
        }

        public void RefreshInteractableList()
        {
            InitInteractableList();
        }

        public bool Contains(Selectable element)
        {
            if(_interactiveList == null) InitInteractableList();
            // Membership uses the list as last built or stripped, without stripping again.
            return _interactiveList.Contains(element);
        }

        private void InitInteractableList()
        {
            _interactiveList = new List<Selectable>();
            InteractableGridView = new List<List<Selectable>>();
            // The sources are exclusive: containers take precedence over fixed elements, which
            // take precedence over this object's own children.
            if(InteractableContainers != null && InteractableContainers.Count > 0)
            {
                foreach(GameObject container in InteractableContainers)
                {
                    GetSelectablesFromContainer(container.transform);
                }
            }
            else if(FixedInteractableElements != null && FixedInteractableElements.Count > 0)
            {
                foreach(Selectable element in FixedInteractableElements)
                {
                    if(element.GetComponent<Selectable>() == null) continue;
                    _interactiveList.Add(element);
                }
            }
            else
            {
                GetSelectablesFromContainer(transform);
            }

            StripInvalidObjects();

            if(NavigationMode == NavigationHolderMode.Grid)
            {
                // Zero columns would make the modulo below divide by zero. The grid is left empty
                // instead, so neighbor queries return null.
                if(GridColumns == 0)
                {
                    Debug.LogError(name + " is trying to set Grid navigation holder with 0 columns. Use Vertical navigation instead.");
                    return;
                }

                int currentRow = 0;
                List<Selectable> currentGridVerticalList = new List<Selectable>();
                foreach(Selectable interactable in _interactiveList)
                {
                    // Elements whose parent object is switched off stay in the list but are left
                    // out of the grid.
                    if(interactable.transform.parent.gameObject.activeSelf)
                    {
                        currentGridVerticalList.Add(interactable);
                        // A run closes after every GridColumns additions: with 3 columns the
                        // counter goes 0, 1, 2, and the third element closes the run.
                        if((currentRow + 1) % GridColumns == 0)
                        {
                            InteractableGridView.Add(currentGridVerticalList);
                            currentGridVerticalList = new List<Selectable>();
                            currentRow = 0;
                        }
                        else currentRow++;
                    }
                }
                // A final partial run is kept, so seven elements in threes give runs of 3, 3 and
                // 1.
                if(currentGridVerticalList.Count > 0) InteractableGridView.Add(currentGridVerticalList);
            }
        }

        private void GetSelectablesFromContainer(Transform containerTransform)
        {
            // Only direct children are checked, so nested Selectables are not found.
            foreach(Transform child in containerTransform)
            {
                Selectable row = child.GetComponent<Selectable>();
                if(row == null) continue;
                _interactiveList.Add(row);
            }
        }

        private void StripInvalidObjects()
        {
            List<Selectable> active = new List<Selectable>();
            foreach(Selectable interactable in _interactiveList)
            {
                // Unity's null check drops destroyed objects, and activeSelf reads the element's
                // own flag, not its parents'.
                if(interactable != null && interactable.gameObject.activeSelf) active.Add(interactable);
            }
            _interactiveList = active;
        }
    
    }
}
