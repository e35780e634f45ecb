/*
 * Swaps the material arrays on an entity's renderers to show highlight, ability highlight, damage,
 * special-shader and customized looks. Init clones each renderer's shared materials into separate
 * per-state sets. LazySetShadersAndParams then puts the matching shader on each set, once unless
 * forced. Highlight, RefreshMaterialsState and SetSpecialShader all go through SelectShader, which
 * picks one set per renderer from the highlight, damaged and special flags. Customization is its
 * own sequence: StartCustomization, then the Customize calls, then ApplyCustomization. OnDestroy
 * destroys the clones this component made.
 */
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels;
using UnityEngine;

namespace PhoenixPoint.Common.Entities;

public class HighlightControllerComponent : MonoBehaviour
{
	/// <summary>
	/// Shared materials each renderer had at init. Its keys decide which renderers the later
	/// material passes act on.
	/// </summary>
	private Dictionary<Renderer, Material[]> _originalMaterials = new Dictionary<Renderer, Material[]>();

	private Dictionary<Renderer, Material[]> _highlightMaterials = new Dictionary<Renderer, Material[]>();

	private Dictionary<Renderer, Material[]> _specialMaterials = new Dictionary<Renderer, Material[]>();

	private Dictionary<Renderer, Material[]> _abilityHighlightMaterials = new Dictionary<Renderer, Material[]>();

	/// <summary>
	/// Either a set of clones or, for an object whose name contains "_DMG", the very same
	/// dictionary as _originalMaterials, so its damaged look is its original materials.
	/// </summary>
	private Dictionary<Renderer, Material[]> _damagedMaterials;

	private Dictionary<Renderer, Material[]> _damagedHighlightMaterials = new Dictionary<Renderer, Material[]>();

	/// <summary>
	/// Filled by StartCustomization. ApplyCustomization looks up every current renderer here, so
	/// StartCustomization must run first or the lookup throws.
	/// </summary>
	private Dictionary<Renderer, MaterialPropertyBlock> _propertyBlocks = new Dictionary<Renderer, MaterialPropertyBlock>();

	private bool _isHighlighted;

	private bool _isDamaged;

	/// <summary>
	/// Set once LazySetShadersAndParams has run, so later non-forced calls skip reassigning
	/// shaders.
	/// </summary>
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
		_initiallyDamaged = base.gameObject.name.Contains("_DMG");
		if (_initiallyDamaged)
		{
			// The alias is made before the loop, so the loop's writes into _originalMaterials also
			// fill _damagedMaterials, and no damaged clones are made.
			_damagedMaterials = _originalMaterials;
		}
		else
		{
			_damagedMaterials = new Dictionary<Renderer, Material[]>();
		}
		Renderer[] highlightableRenderers = Highlightable.GetHighlightableRenderers().ToArray();
		foreach (Renderer renderer in highlightableRenderers)
		{
			// Null and particle renderers are skipped, and a renderer listed twice is cloned only
			// once.
			if (renderer != null && !(renderer is ParticleSystemRenderer) && !_originalMaterials.ContainsKey(renderer))
			{
				_originalMaterials[renderer] = renderer.sharedMaterials;
				int materialCount = renderer.sharedMaterials.Length;
				_highlightMaterials[renderer] = new Material[materialCount];
				_specialMaterials[renderer] = new Material[materialCount];
				_abilityHighlightMaterials[renderer] = new Material[materialCount];
				_damagedHighlightMaterials[renderer] = new Material[materialCount];
				if (!_initiallyDamaged)
				{
					_damagedMaterials[renderer] = new Material[materialCount];
				}
				for (int j = 0; j < materialCount; j++)
				{
					Material original = _originalMaterials[renderer][j];
					// Each state gets its own instance, so changing its shader or colour leaves
					// the shared original and the other states untouched.
					_highlightMaterials[renderer][j] = Object.Instantiate<Material>(original);
					_specialMaterials[renderer][j] = Object.Instantiate<Material>(original);
					_abilityHighlightMaterials[renderer][j] = Object.Instantiate<Material>(original);
					_damagedHighlightMaterials[renderer][j] = Object.Instantiate<Material>(original);
					if (!_initiallyDamaged)
					{
						_damagedMaterials[renderer][j] = Object.Instantiate<Material>(original);
					}
				}
			}
		}
	}

	public void StartCustomization()
	{
		LazySetShadersAndParams(forceSet: true);
		Renderer[] highlightableRenderers = Highlightable.GetHighlightableRenderers().ToArray();
		foreach (Renderer renderer in highlightableRenderers)
		{
			if (!(renderer is ParticleSystemRenderer))
			{
				if (!_propertyBlocks.ContainsKey(renderer))
				{
					_propertyBlocks[renderer] = new MaterialPropertyBlock();
				}
				// Reading the renderer's current block first keeps values set earlier, so the
				// Customize calls add to them rather than starting from an empty block.
				renderer.GetPropertyBlock(_propertyBlocks[renderer]);
			}
		}
	}

	public void CustomizeColor(string customParamName, Color paramColor)
	{
		// Only edits the stored blocks; nothing shows on screen until ApplyCustomization.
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

	public void ApplyCustomization()
	{
		Renderer[] highlightableRenderers = Highlightable.GetHighlightableRenderers().ToArray();
		foreach (Renderer renderer in highlightableRenderers)
		{
			if (!(renderer is ParticleSystemRenderer))
			{
				renderer.SetPropertyBlock(_propertyBlocks[renderer]);
			}
		}
	}

	public bool Highlight(bool highlight, bool friendly, bool ability)
	{
		// Returns false and leaves materials alone when the state does not change, for example
		// when highlighting twice in a row.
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
		SelectShader(highlight: false, friendly: false, _isDamaged, ability: false);
	}

	private void SelectShader(bool highlight, bool friendly, bool damaged, bool ability)
	{
		LazySetShadersAndParams(forceSet: false);
		LightingSettingsCharacters instance = LightingSettingsCharacters.Instance;
		// The global colour is set only for normal highlights; ability highlight relies on its own
		// shader.
		if (highlight && !ability)
		{
			Color highlightColor = (friendly ? instance.FriendlyHighlightColor : instance.EnemyHighlightColor);
			Shader.SetGlobalColor("BodypartHighlightColor", highlightColor);
		}
		Renderer[] highlightableRenderers = Highlightable.GetHighlightableRenderers().ToArray();
		foreach (Renderer renderer in highlightableRenderers)
		{
			// Renderers that were not cloned in Init have no state sets and are left as they are.
			if (!_originalMaterials.ContainsKey(renderer) || renderer is ParticleSystemRenderer)
			{
				continue;
			}
			// Priority: ability highlight, then damaged or plain highlight, then the special set
			// (which wins over damaged), then damaged, then originals. For example, damaged=true
			// with a special shader set shows the special set.
			if (highlight)
			{
				if (ability)
				{
					renderer.materials = _abilityHighlightMaterials[renderer];
				}
				else
				{
					renderer.materials = (damaged ? _damagedHighlightMaterials[renderer] : _highlightMaterials[renderer]);
				}
			}
			else if (damaged)
			{
				renderer.materials = (_isSpecialMaterial ? _specialMaterials[renderer] : _damagedMaterials[renderer]);
			}
			else if (_isSpecialMaterial)
			{
				renderer.materials = _specialMaterials[renderer];
			}
			else
			{
				// Originals go back through sharedMaterials, so the renderer uses the shared
				// assets again.
				renderer.sharedMaterials = _originalMaterials[renderer];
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
		// Tags are checked in order and the first match wins: human, then metallic, then alien. If
		// none matches, the result is magenta.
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
		return Color.magenta;
	}

	private void LazySetShadersAndParams(bool forceSet)
	{
		// After the first call, non-forced calls do nothing, so the blood colour is picked once
		// unless StartCustomization forces a rerun.
		if (!forceSet && _shaderApplied)
		{
			return;
		}
		Color bloodColor = GetBloodColor();
		LightingSettingsCharacters instance = LightingSettingsCharacters.Instance;
		Renderer[] highlightableRenderers = Highlightable.GetHighlightableRenderers().ToArray();
		foreach (Renderer renderer in highlightableRenderers)
		{
			if (!_originalMaterials.ContainsKey(renderer) || renderer is ParticleSystemRenderer)
			{
				continue;
			}
			Material[] highlightMaterials = _highlightMaterials[renderer];
			foreach (Material material in highlightMaterials)
			{
				material.shader = instance.BodypartHighlightShader;
			}
			Material[] abilityMaterials = _abilityHighlightMaterials[renderer];
			foreach (Material material in abilityMaterials)
			{
				material.shader = instance.AbilityHighlightShader;
			}
			// Skipped for "_DMG" objects because their damaged set is the original shared
			// materials, which this pass leaves as they are.
			if (!_initiallyDamaged)
			{
				Material[] damagedMaterials = _damagedMaterials[renderer];
				foreach (Material material in damagedMaterials)
				{
					material.shader = instance.BodypartDamagedShader;
					material.SetColor("_Color2", bloodColor);
				}
			}
			Material[] damagedHighlightMaterials = _damagedHighlightMaterials[renderer];
			foreach (Material material in damagedHighlightMaterials)
			{
				material.shader = instance.BodypartDamagedHighlightShader;
				material.SetColor("_Color2", bloodColor);
			}
		}
		_shaderApplied = true;
	}

	public void SetSpecialShader(Shader shader)
	{
		// A null shader turns special mode off. The special clones then keep the shader they last
		// had but are no longer chosen.
		_isSpecialMaterial = shader != null;
		Renderer[] highlightableRenderers = Highlightable.GetHighlightableRenderers().ToArray();
		foreach (Renderer renderer in highlightableRenderers)
		{
			if (!_originalMaterials.ContainsKey(renderer) || renderer is ParticleSystemRenderer)
			{
				continue;
			}
			// An ObstructFader on the renderer is told which set to return to, so fading back
			// restores the special or original materials to match.
			ObstructFader fader = renderer.gameObject.GetComponent<ObstructFader>();
			if (fader != null)
			{
				fader.Privates.InitialMaterials = (_isSpecialMaterial ? _specialMaterials[renderer] : _originalMaterials[renderer]);
			}
			if (_isSpecialMaterial)
			{
				Material[] specialMaterials = _specialMaterials[renderer];
				foreach (Material material in specialMaterials)
				{
					material.shader = shader;
				}
			}
		}
		// Passes damaged false, so the damaged look is dropped until RefreshMaterialsState runs
		// again.
		SelectShader(highlight: false, friendly: false, damaged: false, ability: false);
	}

	private void OnDestroy()
	{
		foreach (KeyValuePair<Renderer, Material[]> highlightMaterial in _highlightMaterials)
		{
			foreach (Material material in highlightMaterial.Value)
			{
				Object.Destroy(material);
			}
		}
		foreach (KeyValuePair<Renderer, Material[]> abilityHighlightMaterial in _abilityHighlightMaterials)
		{
			foreach (Material material in abilityHighlightMaterial.Value)
			{
				Object.Destroy(material);
			}
		}
		foreach (KeyValuePair<Renderer, Material[]> specialMaterial in _specialMaterials)
		{
			foreach (Material material in specialMaterial.Value)
			{
				Object.Destroy(material);
			}
		}
		// For "_DMG" objects the damaged set is the original shared materials, which this
		// component did not create, so they are not destroyed.
		if (!_initiallyDamaged)
		{
			foreach (KeyValuePair<Renderer, Material[]> damagedMaterial in _damagedMaterials)
			{
				Material[] damagedMaterials = damagedMaterial.Value;
				foreach (Material material in damagedMaterials)
				{
					Object.Destroy(material);
				}
			}
		}
		foreach (KeyValuePair<Renderer, Material[]> damagedHighlightMaterial in _damagedHighlightMaterials)
		{
			foreach (Material material in damagedHighlightMaterial.Value)
			{
				Object.Destroy(material);
			}
		}
	}
}
