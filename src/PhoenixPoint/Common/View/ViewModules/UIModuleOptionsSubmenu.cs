/*
 * Hosts an options screen with five panels (audio, video, graphics, gameplay and interface) and
 * shows one at a time. Init must run before use: it resets the tab buttons, initializes every
 * panel, hides the Apply button and opens the audio panel. DeInit tears the panels down and
 * unhooks Apply. The video and graphics panels report edits through CheckForChanges, which shows
 * Apply only while either one has pending changes; Apply commits those two panels and hides the
 * button again. Closing is forwarded to whatever action Init registered.
 */
using System;
using System.Collections.Generic;
using Base.Core;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewModules
{
  public class UIModuleOptionsSubmenu : MonoBehaviour
  {
    [Header("Buttons")]
    public List<PhoenixGeneralButton> PanelButtons;
    [LinkableUIAsset]
    public PhoenixGeneralButton GraphicsButton;
    [LinkableUIAsset]
    public Button CloseSubmenuButton;
    [Header("Panels")]
    [LinkableUIAsset]
    public UIModuleAudioOptionsPanel AudioOptionsPanel;
    [LinkableUIAsset]
    public UIModuleInterfaceOptionsPanel InterfaceOptionsPanel;
    [LinkableUIAsset]
    public UIModuleGraphicsOptionsPanel GraphicsOptionsPanel;
    [LinkableUIAsset]
    public UIModuleGameplayOptionsPanel GameplayOptionsPanel;
    [LinkableUIAsset]
    public UIModuleVideoOptionsPanel VideoOptionsPanel;
    [LinkableUIAsset]
    public PhoenixGeneralButton ApplyButton;
    public System.Action Close;
    private OptionsManager _optionsManager;
    private ISubmenu _currentSubmenu;

    /// <summary>
    /// Resolves the OptionsManager game component on first use and caches it; the Unity null check
    /// also resolves it again if the cached object was destroyed.
    /// </summary>
    private OptionsManager OptionsManager
    {
      get
      {
        if ((UnityEngine.Object) this._optionsManager != (UnityEngine.Object) null)
          return this._optionsManager;
        return this._optionsManager = GameUtl.GameComponent<OptionsManager>();
      }
    }

    private void Awake()
    {
      this.CloseSubmenuButton.onClick.AddListener((UnityAction) (() => this.OnResumePressed()));
      // PanelButtons is indexed by position, so it needs at least five entries, in the order
      // audio, video, graphics, gameplay, interface.
      this.PanelButtons[0].GetComponent<Button>().onClick.AddListener((UnityAction) (() => this.SetActivaPanel((ISubmenu) this.AudioOptionsPanel)));
      this.PanelButtons[1].GetComponent<Button>().onClick.AddListener((UnityAction) (() => this.SetActivaPanel((ISubmenu) this.VideoOptionsPanel)));
      this.PanelButtons[2].GetComponent<Button>().onClick.AddListener((UnityAction) (() => this.SetActivaPanel((ISubmenu) this.GraphicsOptionsPanel)));
      this.PanelButtons[3].GetComponent<Button>().onClick.AddListener((UnityAction) (() => this.SetActivaPanel((ISubmenu) this.GameplayOptionsPanel)));
      this.PanelButtons[4].GetComponent<Button>().onClick.AddListener((UnityAction) (() => this.SetActivaPanel((ISubmenu) this.InterfaceOptionsPanel)));
    }

    public void Init(Action closeAction, bool languageChangeAllowed)
    {
      // Removing before adding keeps the close action registered once, even when Init runs
      // repeatedly with the same delegate.
      this.Close -= closeAction;
      this.Close += closeAction;
      foreach (PhoenixGeneralButton panelButton in this.PanelButtons)
      {
        panelButton.ResetButtonAnimations();
        // Any tab left selected from an earlier Init is cleared.
        if ((UnityEngine.Object) panelButton.TabbingControl?.SelectedButton != (UnityEngine.Object) null)
          panelButton.TabbingControl.SelectedButton = (PhoenixGeneralButton) null;
      }
      this.AudioOptionsPanel.Init(true);
      this.InterfaceOptionsPanel.Init(false, languageChangeAllowed);
      this.GraphicsOptionsPanel.Init(false, new Action(this.CheckForChanges));
      this.GameplayOptionsPanel.Init(false);
      this.VideoOptionsPanel.Init(false, new Action(this.CheckForChanges));
      this.ApplyButton.gameObject.SetActive(false);
      this.ApplyButton.SetEnabled(false);
      this.ApplyButton.SetInteractable(false);
      this.ApplyButton.PointerClicked += new PhoenixGeneralButton.GeneralButtonPointerClickedEventHandler(this.Apply);
      // The graphics tab is shown only when the platform reports the PC options.
      if (OptionsManager.OptionsComponent.Platform.GetPlatformData().GetAvailableOptions() == Base.Platforms.PlatformData.AvailableOptions.PC_Options)
        this.GraphicsButton.gameObject.SetActive(true);
      else
        this.GraphicsButton.gameObject.SetActive(false);
      // Opens the audio panel; if it is already the current panel from an earlier Init,
      // SetActivaPanel returns without calling Show again.
      this.SetActivaPanel((ISubmenu) this.AudioOptionsPanel);
    }

    public void DeInit()
    {
      this.AudioOptionsPanel.Deinit();
      this.InterfaceOptionsPanel.Deinit();
      this.GraphicsOptionsPanel.Deinit();
      this.GameplayOptionsPanel.Deinit();
      this.VideoOptionsPanel.Deinit();
      this.ApplyButton.PointerClicked -= new PhoenixGeneralButton.GeneralButtonPointerClickedEventHandler(this.Apply);
    }

    private void SetActivaPanel(ISubmenu newSubmenu)
    {
      // Selecting the tab that is already open does nothing; otherwise the old panel is hidden
      // before the new one is shown and recorded.
      if (this._currentSubmenu == newSubmenu)
        return;
      if (this._currentSubmenu != null)
        this._currentSubmenu.Hide();
      newSubmenu.Show();
      this._currentSubmenu = newSubmenu;
    }

    public void OnResumePressed()
    {
      System.Action close = this.Close;
      if (close == null)
        return;
      close();
    }

    private void Apply()
    {
      // Only panels with pending changes are applied; the button then stays hidden until
      // CheckForChanges sees a new edit.
      if (this.VideoOptionsPanel.HasChanges())
        this.VideoOptionsPanel.Apply();
      if (this.GraphicsOptionsPanel.HasChanges())
        this.GraphicsOptionsPanel.Apply();
      this.ApplyButton.gameObject.SetActive(false);
      this.ApplyButton.SetEnabled(false);
      this.ApplyButton.SetInteractable(false);
    }

    private void CheckForChanges()
    {
      // Example: graphics unchanged and video changed gives true, so the Apply button is
      // activated, enabled and made interactable together.
      bool active = this.GraphicsOptionsPanel.HasChanges() || this.VideoOptionsPanel.HasChanges();
      this.ApplyButton.gameObject.SetActive(active);
      this.ApplyButton.SetEnabled(active);
      this.ApplyButton.SetInteractable(active);
    }
  }
}
