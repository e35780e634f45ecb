using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels;
using UnityEngine;

namespace PhoenixPoint.Common.Entities;

public class HighlightControllerComponent : MonoBehaviour
{
	private Dictionary<Renderer, Material[]> _originalMaterials = new Dictionary<Renderer, Material[]>();

	private Dictionary<Renderer, Material[]> _highlightMaterials = new Dictionary<Renderer, Material[]>();

	private Dictionary<Renderer, Material[]> _specialMaterials = new Dictionary<Renderer, Material[]>();

	private Dictionary<Renderer, Material[]> _abilityHighlightMaterials = new Dictionary<Renderer, Material[]>();

	private Dictionary<Renderer, Material[]> _damagedMaterials;

	private Dictionary<Renderer, Material[]> _damagedHighlightMaterials = new Dictionary<Renderer, Material[]>();

	private Dictionary<Renderer, MaterialPropertyBlock> _propertyBlocks = new Dictionary<Renderer, MaterialPropertyBlock>();

	private bool _isHighlighted;

	private bool _isDamaged;

	private bool _shaderApplied;

	private bool _isPulsing;

	private bool _isSpecialMaterial;

	private bool _initiallyDamaged;

	public IHighlightable Highlightable { get; protected set; }

	public virtual void Init(IHighlightable highlightable)
	{
		Highlightable = highlightable;
		InitMaterials();
	}

	private void InitMaterials()
	{
		// A "_DMG" object already wears damaged materials, so its originals double as the damaged
		// set and no damaged copies are made or destroyed.
		_initiallyDamaged = base.gameObject.name.Contains("_DMG");
		if (_initiallyDamaged)
		{
			// Aliases the same dictionary, so the renderers added to originals below also appear
			// here.
			_damagedMaterials = _originalMaterials;
		}
		else
		{
			_damagedMaterials = new Dictionary<Renderer, Material[]>();
		}
		Renderer[] highlightableRenderers = Highlightable.GetHighlightableRenderers().ToArray();
		foreach (Renderer val in highlightableRenderers)
		{
			// Null and particle renderers are skipped, and a renderer already recorded keeps its
			// first captured materials, so calling Init again adds only new renderers.
			if (val != null && !(val is ParticleSystemRenderer) && !_originalMaterials.ContainsKey(val))
			{
				_originalMaterials[val] = val.sharedMaterials;
				int num = val.sharedMaterials.Length;
				_highlightMaterials[val] = new Material[num];
				_specialMaterials[val] = new Material[num];
				_abilityHighlightMaterials[val] = new Material[num];
				_damagedHighlightMaterials[val] = new Material[num];
				if (!_initiallyDamaged)
				{
					_damagedMaterials[val] = new Material[num];
				}
				for (int j = 0; j < num; j++)
				{
					Material val2 = _originalMaterials[val][j];
					// Each state gets its own material copies so changing a shader on one set
					// never alters the shared originals or the other sets.
					_highlightMaterials[val][j] = Object.Instantiate<Material>(val2);
					_specialMaterials[val][j] = Object.Instantiate<Material>(val2);
					_abilityHighlightMaterials[val][j] = Object.Instantiate<Material>(val2);
					_damagedHighlightMaterials[val][j] = Object.Instantiate<Material>(val2);
					if (!_initiallyDamaged)
					{
						_damagedMaterials[val][j] = Object.Instantiate<Material>(val2);
					}
				}
			}
		}
	}

	public void StartCustomization()
	{
		// Forced so the shaders and blood colour are reapplied before the property blocks are read
		// back.
		LazySetShadersAndParams(forceSet: true);
		Renderer[] highlightableRenderers = Highlightable.GetHighlightableRenderers().ToArray();
		foreach (Renderer val in highlightableRenderers)
		{
			if (!(val is ParticleSystemRenderer))
			{
				if (!_propertyBlocks.ContainsKey(val))
				{
					_propertyBlocks[val] = new MaterialPropertyBlock();
				}
				// Reads the renderer's current block so existing overrides are kept and only the
				// customized parameters change.
				val.GetPropertyBlock(_propertyBlocks[val]);
			}
		}
	}

	public void CustomizeColor(string customParamName, Color paramColor)
	{
		foreach (KeyValuePair<Renderer, MaterialPropertyBlock> propertyBlock in _propertyBlocks)
		{
			propertyBlock.Value.SetColor(customParamName, paramColor);
		}
	}

	public void CustomizePattern(GameTagsTypes.CustomizationPatternTagDef patternTag)
	{
		foreach (KeyValuePair<Renderer, MaterialPropertyBlock> propertyBlock in _propertyBlocks)
		{
			propertyBlock.Value.SetTexture(patternTag.ShaderParamName, patternTag.PatternTexture);
			propertyBlock.Value.SetVector(patternTag.ShaderParamName, new Vector4(patternTag.TilingX, patternTag.TilingY, 0f, 0f));
			propertyBlock.Value.SetFloat(patternTag.TilingXName, patternTag.TilingX);
			propertyBlock.Value.SetFloat(patternTag.TilingYName, patternTag.TilingY);
			propertyBlock.Value.SetFloat(patternTag.AdditionalParamName, patternTag.AdditionalParamValue);
		}
	}

	/// <summary>
	/// Requires StartCustomization first: a renderer with no stored block makes the dictionary
	/// lookup throw.
	/// </summary>
	public void ApplyCustomization()
	{
		Renderer[] highlightableRenderers = Highlightable.GetHighlightableRenderers().ToArray();
		foreach (Renderer val in highlightableRenderers)
		{
			if (!(val is ParticleSystemRenderer))
			{
				val.SetPropertyBlock(_propertyBlocks[val]);
			}
		}
	}

	public bool Highlight(bool highlight, bool friendly, bool ability)
	{
		// Repeating the current highlight state changes nothing and returns false.
		if (_isHighlighted == highlight)
		{
			return false;
		}
		_isHighlighted = highlight;
		SelectShader(highlight, friendly, _isDamaged, ability);
		return true;
	}

	public void RefreshMaterialsState(GameTags.IGameTagsProvider tagsProvider)
	{
		GameTags.GameTagDef disabledTag = CommonHelpers.GetSharedGameTags().DisabledTag;
		_isDamaged = tagsProvider.GameTags.Contains(disabledTag);
		// Clears any highlight; the damaged look follows whether the Disabled tag is present.
		SelectShader(highlight: false, friendly: false, _isDamaged, ability: false);
	}

	private void SelectShader(bool highlight, bool friendly, bool damaged, bool ability)
	{
		// Shaders are assigned once on first use, not on every selection.
		LazySetShadersAndParams(forceSet: false);
		LightingSettingsCharacters instance = LightingSettingsCharacters.Instance;
		if (highlight && !ability)
		{
			Color val = (friendly ? instance.FriendlyHighlightColor : instance.EnemyHighlightColor);
			// A global shader value, so it affects every material reading this colour, not only
			// this unit.
			Shader.SetGlobalColor("BodypartHighlightColor", val);
		}
		Renderer[] highlightableRenderers = Highlightable.GetHighlightableRenderers().ToArray();
		foreach (Renderer val2 in highlightableRenderers)
		{
			if (!_originalMaterials.ContainsKey(val2) || val2 is ParticleSystemRenderer)
			{
				continue;
			}
			if (highlight)
			{
				if (ability)
				{
					val2.materials = _abilityHighlightMaterials[val2];
				}
				else
				{
					val2.materials = (damaged ? _damagedHighlightMaterials[val2] : _highlightMaterials[val2]);
				}
			}
			else if (damaged)
			{
				// A special material outranks the damaged look when not highlighted.
				val2.materials = (_isSpecialMaterial ? _specialMaterials[val2] : _damagedMaterials[val2]);
			}
			else if (_isSpecialMaterial)
			{
				val2.materials = _specialMaterials[val2];
			}
			else
			{
				// sharedMaterials puts back the original assets without making new per-renderer
				// instances.
				val2.sharedMaterials = _originalMaterials[val2];
			}
		}
	}

	public void EnableXRay(bool enable)
	{
	}

	private Color GetBloodColor()
	{
		LightingSettingsCharacters instance = LightingSettingsCharacters.Instance;
		GameTagsSharedData.SharedGameTagsDataDef sharedGameTags = CommonHelpers.GetSharedGameTags();
		if (Highlightable.HasHighlightGameTag(sharedGameTags.HumanTag))
		{
			return instance.HumanBloodColor;
		}
		if (Highlightable.HasHighlightGameTag(sharedGameTags.Substances.MetallicTag))
		{
			return instance.MetalBloodColor;
		}
		if (Highlightable.HasHighlightGameTag(sharedGameTags.AlienTag))
		{
			return instance.AlienBloodColor;
		}
		// Magenta stands out when the unit has none of the human, metallic or alien tags.
		return Color.magenta;
	}

	private void LazySetShadersAndParams(bool forceSet)
	{
		if (!forceSet && _shaderApplied)
		{
			return;
		}
		Color bloodColor = GetBloodColor();
		LightingSettingsCharacters instance = LightingSettingsCharacters.Instance;
		Renderer[] highlightableRenderers = Highlightable.GetHighlightableRenderers().ToArray();
		foreach (Renderer val in highlightableRenderers)
		{
			if (!_originalMaterials.ContainsKey(val) || val is ParticleSystemRenderer)
			{
				continue;
			}
			Material[] array = _highlightMaterials[val];
			foreach (Material val2 in array)
			{
				val2.shader = instance.BodypartHighlightShader;
			}
			Material[] array2 = _abilityHighlightMaterials[val];
			foreach (Material val3 in array2)
			{
				val3.shader = instance.AbilityHighlightShader;
			}
			// For initially damaged objects the damaged set is the originals, which keep their own
			// shaders.
			if (!_initiallyDamaged)
			{
				Material[] array3 = _damagedMaterials[val];
				foreach (Material val4 in array3)
				{
					val4.shader = instance.BodypartDamagedShader;
					val4.SetColor("_Color2", bloodColor);
				}
			}
			Material[] array4 = _damagedHighlightMaterials[val];
			foreach (Material val5 in array4)
			{
				val5.shader = instance.BodypartDamagedHighlightShader;
				val5.SetColor("_Color2", bloodColor);
			}
		}
		_shaderApplied = true;
	}

	public void SetSpecialShader(Shader shader)
	{
		// Passing null switches the special state off and restores originals or damaged materials.
		_isSpecialMaterial = shader != null;
		Renderer[] highlightableRenderers = Highlightable.GetHighlightableRenderers().ToArray();
		foreach (Renderer val in highlightableRenderers)
		{
			if (!_originalMaterials.ContainsKey(val) || val is ParticleSystemRenderer)
			{
				continue;
			}
			ObstructFader val3 = val.gameObject.GetComponent<ObstructFader>();
			if (val3 != null)
			{
				// Keeps the fader's restore target in step with the material set now shown.
				val3.Privates.InitialMaterials = (_isSpecialMaterial ? _specialMaterials[val] : _originalMaterials[val]);
			}
			if (_isSpecialMaterial)
			{
				Material[] val2 = _specialMaterials[val];
				foreach (Material val4 in val2)
				{
					val4.shader = shader;
				}
			}
		}
		// Resets to the unhighlighted, undamaged selection even if the unit is damaged.
		SelectShader(highlight: false, friendly: false, damaged: false, ability: false);
	}

	private void OnDestroy()
	{
		foreach (KeyValuePair<Renderer, Material[]> highlightMaterial in _highlightMaterials)
		{
			foreach (Material val in highlightMaterial.Value)
			{
				Object.Destroy(val);
			}
		}
		foreach (KeyValuePair<Renderer, Material[]> abilityHighlightMaterial in _abilityHighlightMaterials)
		{
			foreach (Material val2 in abilityHighlightMaterial.Value)
			{
				Object.Destroy(val2);
			}
		}
		foreach (KeyValuePair<Renderer, Material[]> specialMaterial in _specialMaterials)
		{
			foreach (Material val3 in specialMaterial.Value)
			{
				Object.Destroy(val3);
			}
		}
		// Initially damaged objects share the original materials, which this component does not
		// own.
		if (!_initiallyDamaged)
		{
			foreach (KeyValuePair<Renderer, Material[]> damagedMaterial in _damagedMaterials)
			{
				Material[] value = damagedMaterial.Value;
				foreach (Material val4 in value)
				{
					Object.Destroy(val4);
				}
			}
		}
		foreach (KeyValuePair<Renderer, Material[]> damagedHighlightMaterial in _damagedHighlightMaterials)
		{
			foreach (Material val5 in damagedHighlightMaterial.Value)
			{
				Object.Destroy(val5);
			}
		}
	}
}
