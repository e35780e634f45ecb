/*
 * Edits a working copy of the graphics quality preset held by OptionsManager. Init copies the
 * manager's chosen preset index and current values into the panel, fills the controls from them
 * and then subscribes to the controls. Each user edit rebuilds _currentPreset from every control
 * through GetPreset and invokes the callback passed to Init(bool, Action). Picking a named preset
 * replaces all values with that preset's definition. HasChanges and Apply compare the working copy
 * with the manager, and only Apply writes it back.
 */
using System;
using Base;
using Base.Audio;
using Base.Core;
using Base.Input;
using Base.ShaderControls;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.View.ViewControllers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewModules
{
	public class UIModuleGraphicsOptionsPanel : MonoBehaviour, ISubmenu
	{
		private OptionsManager OptionsManager
		{
			get
			{
				// Looked up on first access and reused afterwards.
				if (!(this._optionsManager != null))
				{
					return this._optionsManager = GameUtl.GameComponent<OptionsManager>();
				}
				return this._optionsManager;
			}
		}

		/// <summary>
		/// The panel's working copy of the settings, which can differ from the manager's until
		/// Apply.
		/// </summary>
		public OptionsManager.GraphicsQualityPreset CurentGraphicsOptions
		{
			get
			{
				return this._currentPreset;
			}
		}

		/// <summary>
		/// onChanged is stored before Init runs because the handlers invoke it after every user
		/// edit; it is called without a null check.
		/// </summary>
		public void Init(bool setActive, Action onChanged)
		{
			base.gameObject.SetActive(setActive);
			this._onChanged = onChanged;
			this.Init();
		}

		public void Show()
		{
			base.gameObject.SetActive(true);
		}

		public void Hide()
		{
			base.gameObject.SetActive(false);
		}

		public void Init()
		{
			// All later edits change only these two copies until Apply.
			this._chosenPresetIndex = this.OptionsManager.UsedPresetIndex;
			this._currentPreset = this.OptionsManager.CurrentGraphicsPreset;
			// Ranges are set before SetupCurrentElements assigns values, because a Unity Slider
			// clamps its value to its range; with the default 0 to 1 range, a shadow distance of
			// 100 would be cut to 1.
			this.GraphicsDetailSlider.minValue = 0f;
			this.GraphicsDetailSlider.maxValue = 1f;
			this.ShadowDistanceSlider.minValue = 15f;
			this.ShadowDistanceSlider.maxValue = 150f;
			this.SetupCurrentElements();
			// Listeners are attached only after the controls are filled, so loading the values
			// does not call the handlers.
			this.GraphicsDetailSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnSliderChanged));
			this.ShadowsToggle.onValueChanged.AddListener(new UnityAction<bool>(this.OnToggleChanged));
			this.ShadowDistanceSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnSliderChanged));
			this.AmbientOcclusionToggle.onValueChanged.AddListener(new UnityAction<bool>(this.OnToggleChanged));
			this.BloomToggle.onValueChanged.AddListener(new UnityAction<bool>(this.OnToggleChanged));
			this.DepthOfFieldToggle.onValueChanged.AddListener(new UnityAction<bool>(this.OnToggleChanged));
			this.LensDistortionToggle.onValueChanged.AddListener(new UnityAction<bool>(this.OnToggleChanged));
			this.ScreenSpaceReflectionToggle.onValueChanged.AddListener(new UnityAction<bool>(this.OnToggleChanged));
			this.ChromaticAberrationToggle.onValueChanged.AddListener(new UnityAction<bool>(this.OnToggleChanged));
			this.Scroller.Init(GameUtl.GameComponent<InputController>());
		}

		public void Deinit()
		{
			this.GraphicsDetailSlider.onValueChanged.RemoveListener(new UnityAction<float>(this.OnSliderChanged));
			this.ShadowsToggle.onValueChanged.RemoveListener(new UnityAction<bool>(this.OnToggleChanged));
			this.ShadowDistanceSlider.onValueChanged.RemoveListener(new UnityAction<float>(this.OnSliderChanged));
			this.AmbientOcclusionToggle.onValueChanged.RemoveListener(new UnityAction<bool>(this.OnToggleChanged));
			this.BloomToggle.onValueChanged.RemoveListener(new UnityAction<bool>(this.OnToggleChanged));
			this.DepthOfFieldToggle.onValueChanged.RemoveListener(new UnityAction<bool>(this.OnToggleChanged));
			this.LensDistortionToggle.onValueChanged.RemoveListener(new UnityAction<bool>(this.OnToggleChanged));
			this.ScreenSpaceReflectionToggle.onValueChanged.RemoveListener(new UnityAction<bool>(this.OnToggleChanged));
			this.ChromaticAberrationToggle.onValueChanged.RemoveListener(new UnityAction<bool>(this.OnToggleChanged));
			// The arrow pickers received their callbacks through their own Init calls, so they are
			// released through Deinit rather than RemoveListener.
			this.GraphicsPresetPicker.Deinit();
			this.TextureQualityPicker.Deinit();
			this.ParticleQualityPicker.Deinit();
			this.ShaderQualityPicker.Deinit();
		}

		public bool HasChanges()
		{
			// True when another preset index is picked or any value differs from the manager's
			// current preset. For example, keeping the same index but turning Bloom off makes
			// Equals fail and returns true.
			return this._chosenPresetIndex != this.OptionsManager.UsedPresetIndex || !this.OptionsManager.CurrentGraphicsPreset.Equals(this._currentPreset);
		}

		public void Apply()
		{
			// The preset is built from the controls and compared both with the chosen preset's
			// definition and with the manager's current values. For example, if preset 1 is picked
			// and its shadow distance changed, hasOverrides is true, so UsePreset(1, true) runs
			// and the edited values become CurrentGraphicsPreset. If preset 1 is picked unchanged
			// and the manager already holds those values, only the index is stored.
			OptionsManager.GraphicsQualityPreset preset = this.GetPreset();
			OptionsManager.GraphicsQualityPreset definedPreset = this.OptionsManager.OptionsManagerDef.DefinedPresets[this._chosenPresetIndex].Preset;
			bool hasOverrides = !definedPreset.Equals(preset) || !this.OptionsManager.CurrentGraphicsPreset.Equals(preset);
			this.OptionsManager.UsePreset(this._chosenPresetIndex, hasOverrides);
			if (hasOverrides)
			{
				this.OptionsManager.CurrentGraphicsPreset = preset;
			}
		}

		private void SetupCurrentElements()
		{
			// While this flag is set, the slider, toggle and dropdown handlers return early.
			// Without it, each assignment made during OnGraphicsPresetChanged would rebuild
			// _currentPreset from half-updated controls and call _onChanged repeatedly.
			this._applyingPreset = true;
			this.InitGraphicsPresetPicker();
			this.GraphicsDetailSlider.value = this._currentPreset.GraphicsDetail;
			this.ShadowsToggle.isOn = this._currentPreset.Shadows;
			this.ShadowDistanceSlider.value = this._currentPreset.ShadowDistance;
			this.InitTextureQualityPicker();
			this.InitParticleQualityPicker();
			this.InitShaderQualityPicker();
			this.AmbientOcclusionToggle.isOn = this._currentPreset.AmbientOcclusion;
			this.BloomToggle.isOn = this._currentPreset.Bloom;
			this.DepthOfFieldToggle.isOn = this._currentPreset.DepthOfField;
			this.LensDistortionToggle.isOn = this._currentPreset.LensDistortion;
			this.ScreenSpaceReflectionToggle.isOn = this._currentPreset.ScreenSpaceReflections;
			this.ChromaticAberrationToggle.isOn = this._currentPreset.ChromaticAberration;
			this._applyingPreset = false;
		}

		private void OnDropDownChanged(int value)
		{
			if (this._applyingPreset)
			{
				return;
			}
			this._currentPreset = this.GetPreset();
			this._onChanged();
		}

		private void OnSliderChanged(float value)
		{
			if (this._applyingPreset)
			{
				return;
			}
			this._currentPreset = this.GetPreset();
			this._onChanged();
		}

		private void OnToggleChanged(bool value)
		{
			if (this._applyingPreset)
			{
				return;
			}
			this._currentPreset = this.GetPreset();
			this._onChanged();
		}

		private OptionsManager.GraphicsQualityPreset GetPreset()
		{
			// Reads every control at the moment of the call; picker indices are cast straight to
			// the level enums, so picker order must match enum order.
			return new OptionsManager.GraphicsQualityPreset
			{
				GraphicsDetail = this.GraphicsDetailSlider.value,
				Shadows = this.ShadowsToggle.isOn,
				ShadowDistance = this.ShadowDistanceSlider.value,
				TextureQuality = (OptionsManager.GraphicLevel)this.TextureQualityPicker.CurrentIndex,
				ParticleQuality = (OptionsManager.GraphicLevel)this.ParticleQualityPicker.CurrentIndex,
				ShaderQuality = (ShaderQuality)this.ShaderQualityPicker.CurrentIndex,
				AmbientOcclusion = this.AmbientOcclusionToggle.isOn,
				Bloom = this.BloomToggle.isOn,
				DepthOfField = this.DepthOfFieldToggle.isOn,
				LensDistortion = this.LensDistortionToggle.isOn,
				ScreenSpaceReflections = this.ScreenSpaceReflectionToggle.isOn,
				ChromaticAberration = this.ChromaticAberrationToggle.isOn
			};
		}

		private void InitGraphicsPresetPicker()
		{
			this.GraphicsPresetPicker.gameObject.SetActive(true);
			int presetIndex = this._chosenPresetIndex;
			// The picker length is the number of defined presets, so valid indices run from 0 to
			// Count - 1.
			int length = this.OptionsManager.OptionsManagerDef.DefinedPresets.Count;
			this.GraphicsPresetPicker.Init(length, presetIndex, new Action<int>(this.OnGraphicsPresetChanged));
			this.DisplayGraphicsPreset(presetIndex);
		}

		private void DisplayGraphicsPreset(int index)
		{
			this.GraphicsPresetPicker.CurrentItem.SetTerm(this.OptionsManager.OptionsManagerDef.DefinedPresets[index].PresetName.LocalizationKey);
		}

		private void OnGraphicsPresetChanged(int index)
		{
			this._chosenPresetIndex = index;
			// Choosing a preset discards any edits, because all values are replaced by that
			// preset's definition.
			this._currentPreset = this.OptionsManager.OptionsManagerDef.DefinedPresets[this._chosenPresetIndex].Preset;
			this.DisplayGraphicsPreset(index);
			// SetupCurrentElements pushes the new values into every control and re-inits the
			// preset picker, and then _onChanged reports the change once.
			this.SetupCurrentElements();
			this._onChanged();
		}

		private void InitTextureQualityPicker()
		{
			this.TextureQualityPicker.gameObject.SetActive(true);
			int currentIndex = (int)this._currentPreset.TextureQuality;
			// The picker length is the number of GraphicLevel names, giving one picker position
			// per level.
			int length = Enum.GetNames(typeof(OptionsManager.GraphicLevel)).Length;
			this.TextureQualityPicker.Init(length, currentIndex, new Action<int>(this.OnTextureQualityChanged));
			this.DisplayTextureQuality(currentIndex);
		}

		private void DisplayTextureQuality(int index)
		{
			this.TextureQualityPicker.CurrentItem.SetTerm(this.GetQualityLevelKey(index).LocalizationKey);
		}

		private void OnTextureQualityChanged(int index)
		{
			this.DisplayTextureQuality(index);
			// Rebuilds the whole preset from all controls, not only texture quality, and then
			// notifies the owner.
			this._currentPreset = this.GetPreset();
			this._onChanged();
		}

		private void InitShaderQualityPicker()
		{
			this.ShaderQualityPicker.gameObject.SetActive(true);
			int currentIndex = (int)this._currentPreset.ShaderQuality;
			// Shader quality takes its count from the ShaderQuality enum, unlike texture and
			// particle quality.
			int length = Enum.GetNames(typeof(ShaderQuality)).Length;
			this.ShaderQualityPicker.Init(length, currentIndex, new Action<int>(this.OnShaderQualityChanged));
			this.DisplayShaderQuality(currentIndex);
		}

		private void DisplayShaderQuality(int index)
		{
			this.ShaderQualityPicker.CurrentItem.SetTerm(this.GetShaderLevelKey(index).LocalizationKey);
		}

		private void OnShaderQualityChanged(int index)
		{
			this.DisplayShaderQuality(index);
			this._currentPreset = this.GetPreset();
			this._onChanged();
		}

		private void InitParticleQualityPicker()
		{
			this.ParticleQualityPicker.gameObject.SetActive(true);
			int currentIndex = (int)this._currentPreset.ParticleQuality;
			int length = Enum.GetNames(typeof(OptionsManager.GraphicLevel)).Length;
			this.ParticleQualityPicker.Init(length, currentIndex, new Action<int>(this.OnParticleQualityChanged));
			this.DisplayParticleQuality(currentIndex);
		}

		private void DisplayParticleQuality(int index)
		{
			this.ParticleQualityPicker.CurrentItem.SetTerm(this.GetQualityLevelKey(index).LocalizationKey);
		}

		private void OnParticleQualityChanged(int index)
		{
			this.DisplayParticleQuality(index);
			this._currentPreset = this.GetPreset();
			this._onChanged();
		}

		private LocalizedTextBind GetQualityLevelKey(int index)
		{
			// Maps a GraphicLevel index to its label in the definitions, from 0 for very low
			// through 5 for ultra; any other index returns null.
			switch (index)
			{
			case 0:
				return this.OptionsManager.OptionsManagerDef.VeryLowLocalization;
			case 1:
				return this.OptionsManager.OptionsManagerDef.LowLocalization;
			case 2:
				return this.OptionsManager.OptionsManagerDef.MediumLocalization;
			case 3:
				return this.OptionsManager.OptionsManagerDef.HighLocalization;
			case 4:
				return this.OptionsManager.OptionsManagerDef.VeryHighLocalization;
			case 5:
				return this.OptionsManager.OptionsManagerDef.UltraLocalization;
			default:
				return null;
			}
		}

		private LocalizedTextBind GetShaderLevelKey(int index)
		{
			// Shader picker index 0 shows the high label and 1 shows the low label, the reverse of
			// the GraphicLevel order; any other index returns null.
			switch (index)
			{
			case 0:
				return this.OptionsManager.OptionsManagerDef.HighLocalization;
			case 1:
				return this.OptionsManager.OptionsManagerDef.LowLocalization;
			default:
				return null;
			}
		}

		public ArrowPickerController GraphicsPresetPicker;

		public Slider GraphicsDetailSlider;

		public Toggle ShadowsToggle;

		public Slider ShadowDistanceSlider;

		public ArrowPickerController TextureQualityPicker;

		public ArrowPickerController ShaderQualityPicker;

		public ArrowPickerController ParticleQualityPicker;

		public Toggle AmbientOcclusionToggle;

		public Toggle BloomToggle;

		public Toggle DepthOfFieldToggle;

		public Toggle LensDistortionToggle;

		public Toggle ScreenSpaceReflectionToggle;

		public Toggle ChromaticAberrationToggle;

		public VerticalScrollRectScroller Scroller;

		private OptionsManager _optionsManager;

		private OptionsManager.GraphicsQualityPreset _currentPreset;

		private Action _onChanged;

		private bool _applyingPreset;

		/// <summary>
		/// Stays -1 until Init copies the manager's UsedPresetIndex.
		/// </summary>
		private int _chosenPresetIndex = -1;
	}
}
