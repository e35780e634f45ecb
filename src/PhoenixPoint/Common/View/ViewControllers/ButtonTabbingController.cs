/*
 * Makes a set of buttons act as tabs. Assigning SelectedButton marks that button selected and
 * every other entry in TabbingList unselected, then resets each entry's animations and colours.
 * Assigning null clears the selection on all of them.
 */
using UnityEngine;

namespace PhoenixPoint.Common.View.ViewControllers;

public class ButtonTabbingController : MonoBehaviour
{
    [Base.UI.LinkableUIAsset]
    public PhoenixGeneralButton[] TabbingList;

    private PhoenixGeneralButton _selectedButton;

    public PhoenixGeneralButton SelectedButton
    {
        get
        {
            return this._selectedButton;
        }
        set
        {
            this._selectedButton = value;
            this.RefreshTabbing(this._selectedButton);
        }
    }

    private void RefreshTabbing(PhoenixGeneralButton selectedButton)
    {
        if (selectedButton == null)
        {
            foreach (PhoenixGeneralButton button in this.TabbingList)
            {
                button.IsSelected = false;
                button.ResetButtonAnimations();
                button.UpdateColorElements();
            }
            return;
        }
        foreach (PhoenixGeneralButton phoenixGeneralButton in this.TabbingList)
        {
            // A button not in TabbingList is still stored as selected, but it is not marked, and
            // every list entry ends up unselected.
            if (phoenixGeneralButton == selectedButton)
            {
                selectedButton.IsSelected = true;
            }
            else
            {
                phoenixGeneralButton.IsSelected = false;
            }
            phoenixGeneralButton.ResetButtonAnimations();
            phoenixGeneralButton.UpdateColorElements();
        }
    }
}
