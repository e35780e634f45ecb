/*
 * Simulates mist spreading across the geoscape on the GPU and keeps CPU copies of the result so
 * gameplay can ask whether a site is in mist or inside a repeller's area. Init builds the textures
 * and materials, can restore saved state, registers every mist generator site and then sets
 * IsWorking. IsWorking starts an hourly tick on the level Timing and a per-frame tick on
 * GameTiming. Each frame the code stamps queued generator points, redraws repellers when any
 * changed and runs the spread shader back and forth between two render textures. The hourly tick
 * reads the mist texture back into a byte array. Saves store those bytes Deflate-compressed and
 * Base64-encoded, together with the hours passed and the active generators.
 */
using System.Runtime.CompilerServices;
using Base.Core;
using Base.Levels;
using Base.Serialization.General;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Base.Assets;
using Base.Defs;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using TimeUnit = Base.Core.TimeUnit;

namespace PhoenixPoint.Geoscape
{
	/// <summary>
	/// MonoBehaviour that owns the mist render textures, materials and native byte arrays, and
	/// listens for level state changes so it can free them on unload.
	/// </summary>
	[SerializeType(PreviousFullNames = new[] { "MistRendererSystem" })]
	public class MistRendererSystem : MonoBehaviour, ILevelStateListener
	{
		// Supplies resolution, shaders, height map, spread exponent, spawn range and KmPerHour;
		// Init logs an error and does nothing else when it is null.
		public GeoMistGeneratorDef Def;

		// When true, which is the default, ProcessInstanceData uploads saved textures with
		// Graphics.Blit even on devices that support CopyTexture into a render texture.
		[ConsoleVariable(Alias = "debug_geo_mist_blit", Description = "Use Graphics.Blit for reloading mist data, else use Graphics.CopyTexture")]
		public static bool USE_METHOD_BLIT = true;
		// Read during setup and every frame; when on, the blurred copy in _dstRT becomes the
		// global mist texture.
		[ConsoleVariable(Alias = "debug_geo_mist_blur", Description = "Blur texture when visualizing")]
		public static bool USE_BLUR = false;
		// Above 0 logs IsWorking changes and the mist restore path; above 1 also logs every frame
		// update and the repeller restore path.
		[ConsoleVariable(Alias = "debug_geo_mist", Description = "Debug Level for mist rendering calls: 0 - None, 1 - important only 2 - All")]
		public static int DEBUG_MIST = 0;

		// Number of two-pass blur rounds in PerFrameBlur; 0 leaves only a downsampled copy.
		[Header("Blur visuals")] 
		[Range(0, 16)] public int BlurIterations = 4;
		// Divisors of the mist texture size for the two temporary blur buffers, for example a 1024
		// by 512 texture with 4 gives 256 by 128.
		[Range(1, 8)] public int DownsizeFirstRT = 4;
		[Range(1, 8)] public int DownsizeSecondRT = 4;




		private GeoLevelController _level;

		// Game hours counted by UpdateMist and AddHours and restored from saves; multiplied by
		// KmPerHour it feeds _MistSpread_TimePassed, and it is stored as z of each queued
		// generator point.
		private int _hoursPassed;

		// The unload coroutine writes this field directly, bypassing the property; both updaters
		// then return Never on their next tick and readback callbacks drop their data.
		private bool _isWorking;
		// The same flag governs both saving and loading, so save data is only read correctly with
		// the setting it was written with.
		private bool _compressMist = true;

		// Handles from Timing.Start; null means not running, which stops StartUpdatingMist from
		// starting a second updater.
		private IUpdateable _hourlyUpdateable;
		private IUpdateable _frameUpdateable;

		// Every registered generator site; each one has OnSiteStateChanged subscribed exactly
		// once.
		private HashSet<GeoSite> _mistGenerators = new HashSet<GeoSite>();
		// Generators currently emitting; this set is saved, and it is replaced as a whole on
		// restore.
		private HashSet<GeoSite> _activeMistGenerators = new HashSet<GeoSite>();

		private HashSet<MistRepeller> _mistRepellers = new HashSet<MistRepeller>();

		// Points as (u, v, hoursPassed) waiting for the next CheckForNewGenerators, which stamps
		// them into the mist and clears the list.
		private List<Vector4> _mistCoordsToAdd = new List<Vector4>();
		// Repellers added or changed since the last redraw; any entry triggers a full repeller
		// redraw on the next frame.
		private List<MistRepeller> _repellersToUpdate = new List<MistRepeller>();
		
		// CPU copies of GPU readbacks in RGBA32, four bytes per pixel in row order; a nonzero
		// alpha byte means covered. They are persistent allocations and must be disposed on
		// unload.
		private NativeArray<byte> _mistData;
		private NativeArray<byte> _repellerData;

		// _srcRT holds the current mist state; _dstRT is the ping-pong target and also receives
		// the blur output.
		private RenderTexture _srcRT;
		private RenderTexture _dstRT;
		private RenderTexture _repellerRT;
		private Material _newPointsMat;
		private Material _spreadMistMat;
		private Material _repellerMat;
		private Material _clearAlphaMat;
		private Material _blurMaterial;

		// Copied from Def during setup; both render textures and both byte arrays share this size.
		private Vector2Int Resolution;

		// Maximum number of points per emitter pass. The full-size array is set on the material
		// during setup because Unity fixes a material array's size the first time it is set.
		private const short GENERATOR_ARRAY_SIZE = 128;

		// Set once resources are freed; OnDestroy frees them itself if this is still false.
		private bool _clean;

		// Scratch vector shared by the mist and repeller lookups, so they fill it in place instead
		// of creating a new vector each call.
		private Vector2 _coords;

		private int _kmPerHour => Def.KmPerHour;

		// Setting the property starts or stops both updaters; setting true again while they run
		// adds nothing, because StartUpdatingMist checks for null handles.
		public bool IsWorking
		{
			get =>_isWorking;
			set
			{
				if (DEBUG_MIST > 0)
				{
					Debug.Log($"Mist IsWorking valur set to {value} from {_isWorking}");
				}
				_isWorking = value;
				if (_isWorking)
				{
					StartUpdatingMist();
				}
				else
				{
					StopUpdatingMist();
				}
			}
		}

		// Exposes the live set, not a copy.
		public IEnumerable<GeoSite> ActiveGenerators => _activeMistGenerators;

		public int LevelListenerPriority => 0;

		// Resources must exist before a restore, because ProcessInstanceData copies into the byte
		// arrays and render textures. RegisterMistGenerator skips sites already registered, so
		// calling Init again does not add duplicate subscriptions.
		public void Init(GeoLevelController level, MistRendererInstanceData instanceData = null)
		{
			_level = level;

			if (Def == null)
			{
				Debug.LogError("No data to setup the mist spread system! Aborting!");
				return;
			}

			// When shaders are missing, setup has already forced IsWorking to false, and Init
			// returns before registering generators.
			if (!SetupInitialResources())
			{
				return;
			}

			if (instanceData != null)
			{
				_level.Timing.Call(ProcessInstanceData(instanceData));
				
				_spreadMistMat.SetTexture("_Geoscape_RepellerTexture", _repellerRT);
				_spreadMistMat.SetTexture("_Geoscape_MistTexture", _srcRT);
			}
			// Only sites typed as mist generators; the HashSet drops duplicate references.
			var mistGenerators = new HashSet<GeoSite>(_level.Map.AllSites.Where(t => t.Type == GeoSiteType.MistGenerator));

			BatchRegisterGenerators(mistGenerators);
			IsWorking = true;
		}

		// Fallback for destruction without a Loaded-to-Unloading level change, which is the only
		// path that runs the unload coroutine.
		private void OnDestroy()
		{
			if (!_clean)
			{
				Debug.Log("Mist resources not unloaded properly - unloading OnDestroy");
				UnloadResources();
			}
		}

		// The hourly tick runs on the level Timing, and the frame tick runs every frame on
		// GameTiming.
		private void StartUpdatingMist()
		{
			if (_hourlyUpdateable == null)
			{
				_hourlyUpdateable = _level.Timing.Start(UpdateMist, NextUpdate.After(TimeUnit.FromHours(1)));
			}

			if (_frameUpdateable == null)
			{
				_frameUpdateable = _level.GameTiming.Start(FrameUpdate, NextUpdate.NextFrame);
			}
		}

		private void StopUpdatingMist()
		{
			_hourlyUpdateable?.Stop();
			_hourlyUpdateable = null;

			_frameUpdateable?.Stop();
			_frameUpdateable = null;
		}

		// Returns false before creating anything if any of the three checked shaders is missing.
		private bool SetupInitialResources()
		{
			Resolution = Def.Resolution;
			// Four bytes per pixel with no depth buffer or mips, matching the width times height
			// times 4 layout of the byte arrays.
			RenderTextureDescriptor rtd = new RenderTextureDescriptor(Resolution.x, Resolution.y, RenderTextureFormat.ARGB32, 0)
			{
				autoGenerateMips = false, useMipMap = false
			};

			if (Def.SpreadCalculationShader == null || Def.MistEmitterPointsShader == null || Def.MistRepellerPointsShader == null)
			{
				Debug.LogError("Shader missing for mist!");
				IsWorking = false;
				return false;
			}

			CreateRenderTexture(ref _srcRT, rtd);
			// Publishes the mist texture under a global name so other shaders can sample it.
			Shader.SetGlobalTexture("_Geoscape_MistTexture", _srcRT);
			CreateRenderTexture(ref _srcRT, rtd);
			CreateRenderTexture(ref _dstRT, rtd);
			CreateRenderTexture(ref _repellerRT, rtd);

			_spreadMistMat = new Material(Def.SpreadCalculationShader);
			_spreadMistMat.SetFloat("_Exp", Def.SpreadExponent);
			_repellerMat = new Material(Def.MistRepellerPointsShader);
			_clearAlphaMat = new Material(Def.ClearAlphaShader);
			_spreadMistMat.SetTexture("_Geoscape_RepellerTexture", _repellerRT);
			Shader.SetGlobalTexture("_Geoscape_HeightMap", Def.HeightMap);

			_newPointsMat = new Material(Def.MistEmitterPointsShader);
			_newPointsMat.SetInt("_Points_Length", GENERATOR_ARRAY_SIZE);
			_newPointsMat.SetVectorArray("_Points", new Vector4[GENERATOR_ARRAY_SIZE]);
			_newPointsMat.SetFloat("_MistSpawnRange", Def.EmitterRangeOnSpawn);

			if (USE_BLUR)
			{
				_blurMaterial = new Material(Def.GaussianBlurShader);
			}

			// Before any restore _hoursPassed is 0, so this starts the shader time at 0.
			Shader.SetGlobalInt("_MistSpread_TimePassed", _hoursPassed * _kmPerHour);

			// Sized to width times height times 4, for example 1024 by 512 gives 2,097,152 bytes,
			// which is the length a readback delivers and the length CopyFrom requires.
			_mistData = new NativeArray<byte>(new byte[Resolution.x * Resolution.y * 4], Allocator.Persistent);
			_repellerData = new NativeArray<byte>(new byte[Resolution.x * Resolution.y * 4], Allocator.Persistent);

			return true;
		}

		// Does nothing for a texture that already exists. A new texture repeats horizontally
		// across the longitude seam, clamps vertically at the poles, uses point filtering and is
		// cleared to transparent, so alpha 0 means no mist. The previous render target is restored
		// afterwards.
		private void CreateRenderTexture(ref RenderTexture rt, RenderTextureDescriptor rtDescriptor)
		{
			if (rt != null && rt.IsCreated())
			{
				return;
			}

			rt = new RenderTexture(rtDescriptor);
			rt.wrapModeU = TextureWrapMode.Repeat;
			rt.wrapModeV = TextureWrapMode.Clamp;
			rt.filterMode = FilterMode.Point;

			var previousTarget = RenderTexture.active;
			Graphics.SetRenderTarget(rt);
			GL.Clear(false, true, Color.clear);
			Graphics.SetRenderTarget(previousTarget);
		}

		// Fast-forwards the mist by one spread pass per hour, after first stamping pending
		// generator points so they spread too. For 5 hours there are two back-and-forth pairs and
		// one odd pass, five spread passes in all, and the result ends in _srcRT. With 0 hours
		// nothing is drawn, but the time value is still published.
		public void AddHours(int hours)
		{
			if (!_isWorking)
			{
				return;
			}

			CheckForNewGenerators();

			_hoursPassed += hours;
			Shader.SetGlobalInt("_MistSpread_TimePassed", _hoursPassed * _kmPerHour);


			for (int i = 0; i < hours / 2; i++)
			{
				Graphics.Blit(_srcRT, _dstRT, _spreadMistMat);
				Graphics.Blit(_dstRT, _srcRT, _spreadMistMat);
			}

			// On an odd count the second blit is a plain copy, so the result returns to _srcRT
			// without an extra spread step.
			if ((hours & 1) == 1)
			{
				Graphics.Blit(_srcRT, _dstRT, _spreadMistMat);
				Graphics.Blit(_dstRT, _srcRT);
			}
		}

		// Releases textures, destroys every material including the blur material, disposes both
		// arrays and sets _clean.
		private void UnloadResources()
		{
			_srcRT?.Release();
			_dstRT?.Release();
			_repellerRT?.Release();
			if (_spreadMistMat != null)
			{
				Destroy(_spreadMistMat);
			}

			if (_newPointsMat != null)
			{
				Destroy(_newPointsMat);
			}

			if (_clearAlphaMat != null)
			{
				Destroy(_clearAlphaMat);
			}

			if (_repellerMat != null)
			{
				Destroy(_repellerMat);
			}

			if (_blurMaterial != null)
			{
				Destroy(_blurMaterial);
			}

			if (_mistData.IsCreated)
			{
				_mistData.Dispose();
			}

			if (_repellerData.IsCreated)
			{
				_repellerData.Dispose();
			}

			_clean = true;
		}

		// Stops the updaters first. It iterates over copies because unregistering removes entries
		// from the sets. Entries whose objects are already destroyed are skipped and stay in the
		// sets.
		public void Uninit()
		{
			IsWorking = false;
			foreach (GeoSite mistGenerator in _mistGenerators.ToList())
			{
				if (mistGenerator != null && mistGenerator.gameObject != null)
				{
					UnregisterMistGenerator(mistGenerator);
				}
			}

			foreach (MistRepeller mistRepeller in _mistRepellers.ToList())
			{
				if (mistRepeller != null && mistRepeller.Actor != null)
				{
					UnregisterMistRepeller(mistRepeller);
				}
			}
		}


		// Hourly tick: advances the time value and requests an async readback of _srcRT. IsInMist
		// sees the new state only once the callback arrives. Returning Never ends the timer once
		// the system stops working.
		private NextUpdate UpdateMist(Timing time)
		{
			if (!_isWorking)
			{
				return NextUpdate.Never;
			}

			_hoursPassed++;
			Shader.SetGlobalInt("_MistSpread_TimePassed", _hoursPassed * _kmPerHour);

			AsyncGPUReadback.Request(_srcRT, 0, TextureFormat.RGBA32, AsyncLoadMistTextureData);

			return NextUpdate.After(TimeUnit.FromHours(1));
		}

		// Blocks until a readback of _srcRT completes, so _mistData matches the GPU mist as soon
		// as this returns.
		public void WaitForDataUpdate()
		{
			AsyncGPUReadbackRequest req = AsyncGPUReadback.Request(_srcRT, 0, TextureFormat.RGBA32, AsyncLoadMistTextureData);
			req.WaitForCompletion();
		}

		// Order matters: new points and repeller changes are drawn before the spread passes, so
		// they affect this frame's spread.
		private NextUpdate FrameUpdate(Timing time)
		{
			if (!_isWorking)
			{
				return NextUpdate.Never;
			}

			Shader.SetGlobalFloat("_MistKmPerHour", _kmPerHour);

			CheckForNewGenerators();
			RepellerFrameUpdate();
			MistFrameUpdate();

			if (USE_BLUR)
			{
				PerFrameBlur();
			}

			return NextUpdate.NextFrame;
		}


		// Creates the blur material on first use if USE_BLUR was switched on after setup. It
		// downsamples _srcRT, blurs in alternating passes, writes the result to _dstRT and points
		// the global mist texture at _dstRT.
		private void PerFrameBlur()
		{
			if (_blurMaterial == null)
			{
				_blurMaterial = new Material(Def.GaussianBlurShader);
			}

			RenderTexture buffer0 = RenderTexture.GetTemporary(_srcRT.width / DownsizeFirstRT, _srcRT.height / DownsizeFirstRT);
			RenderTexture buffer1 = RenderTexture.GetTemporary(_srcRT.width / DownsizeSecondRT, _srcRT.height / DownsizeSecondRT);
			Graphics.Blit(_srcRT, buffer0);
			for (int i = 0; i < BlurIterations; i++)
			{
				Graphics.Blit(buffer0, buffer1, _blurMaterial, 1);
				Graphics.Blit(buffer1, buffer0, _blurMaterial, 2);
			}

			Graphics.Blit(buffer0, _dstRT);
			RenderTexture.ReleaseTemporary(buffer0);
			RenderTexture.ReleaseTemporary(buffer1);

			Shader.SetGlobalTexture("_Geoscape_MistTexture", _dstRT);
		}

		// Eight spread passes per frame in four back-and-forth pairs, ending in _srcRT.
		private void MistFrameUpdate()
		{
			if (DEBUG_MIST > 1)
			{
				Debug.Log("MIST: Frame update");
			}

			for (int i = 0; i < 4; i++)
			{
				Graphics.Blit(_srcRT, _dstRT, _spreadMistMat);
				Graphics.Blit(_dstRT, _srcRT, _spreadMistMat);
			}
		}

		// Drops the data when the system has stopped, since the arrays may already be disposed,
		// and drops failed requests; otherwise it copies the whole readback into _mistData.
		private void AsyncLoadMistTextureData(AsyncGPUReadbackRequest req)
		{
			if (!_isWorking)
			{
				return;
			}

			if (req.hasError)
			{
				return;
			}

			_mistData.CopyFrom(req.GetData<byte>());
		}

		private void AsyncLoadRepellerTextureData(AsyncGPUReadbackRequest req)
		{
			if (!_isWorking)
			{
				return;
			}

			if (req.hasError)
			{
				return;
			}

			_repellerData.CopyFrom(req.GetData<byte>());
		}

		// Stamps queued points in batches of GENERATOR_ARRAY_SIZE. For 130 points, ceiling(130 /
		// 128) = 2 calls, the first with 128 points and the second with 2. Each call draws from
		// _srcRT into _dstRT and copies the result back.
		private void CheckForNewGenerators()
		{
			if (_mistCoordsToAdd.Count > 0)
			{
				_newPointsMat.SetFloat("_MistSpawnRange", Def.EmitterRangeOnSpawn);

				int calls = Mathf.CeilToInt((float) _mistCoordsToAdd.Count / GENERATOR_ARRAY_SIZE);
				for (int c = 0; c < calls; c++)
				{
					_newPointsMat.SetInt("_Width", Resolution.x);
					_newPointsMat.SetInt("_Height", Resolution.y);
					int start = c * GENERATOR_ARRAY_SIZE;
					int len = Mathf.Min(_mistCoordsToAdd.Count - start, GENERATOR_ARRAY_SIZE);
					_newPointsMat.SetInt("_Points_Length", len);
					_newPointsMat.SetVectorArray("_Points", _mistCoordsToAdd.Skip(start).Take(len).ToArray());
					Graphics.Blit(_srcRT, _dstRT, _newPointsMat);
					Graphics.Blit(_dstRT, _srcRT);
				}

				_mistCoordsToAdd.Clear();
			}
		}

		// Clears the repeller texture's alpha and copies it into a temporary texture, then draws
		// every repeller in turn. Each pass reads the temporary texture, writes _repellerRT and
		// copies the result back, so the repeller areas build up on top of each other. The result
		// is then read back into _repellerData.
		private void RepellerFrameUpdate()
		{
			if (_repellersToUpdate.Count == 0)
			{
				return;
			}

			Graphics.Blit(null, _repellerRT, _clearAlphaMat);

			// As we need previous repeller data, prerender it in a texture
			RenderTexture rt = RenderTexture.GetTemporary(_repellerRT.descriptor);
			Graphics.Blit(_repellerRT, rt);

			foreach (MistRepeller repeller in _repellersToUpdate)
			{
				// A changed repeller whose range is now 0 is not drawn, so the alpha clear removes
				// its area.
				if (repeller.Range.Range.Value == 0)
				{
					continue;
				}

				Vector2 coords = CoordsToUV(repeller.Actor as GeoSite);

				_repellerMat.SetFloat("_x", coords.x);
				_repellerMat.SetFloat("_y", coords.y);
				_repellerMat.SetFloat("_range", repeller.Range.Range.Value);
				Graphics.Blit(rt, _repellerRT, _repellerMat);
				Graphics.Blit(_repellerRT, rt);
			}


			// Registered repellers that did not change are also redrawn, because the alpha clear
			// erased them too.
			foreach (MistRepeller repeller in _mistRepellers.Except(_repellersToUpdate))
			{
				Vector2 coords = CoordsToUV(repeller.Actor as GeoSite);

				_repellerMat.SetFloat("_x", coords.x);
				_repellerMat.SetFloat("_y", coords.y);
				_repellerMat.SetFloat("_range", repeller.Range.Range.Value);
				Graphics.Blit(rt, _repellerRT, _repellerMat);
				Graphics.Blit(_repellerRT, rt);
			}


			RenderTexture.ReleaseTemporary(rt);
			AsyncGPUReadback.Request(_repellerRT, 0, TextureFormat.RGBA32, AsyncLoadRepellerTextureData);

			_repellersToUpdate.Clear();
		}

		// Index is x + width * y, and the alpha byte sits at index * 4 + 3. For example, pixel
		// (10, 2) at width 1024 gives index 2058 and byte 8235. The result is false if the array
		// is disposed or the index is past its end.
		public bool IsInMist(GeoSite site)
		{
			CoordsToPixelCoord(site, ref _coords);
			int index = (int) (_coords.x + Resolution.x * _coords.y);

			if (!_mistData.IsCreated)
			{
				return false;
			}

			if (index * 4 + 3 >= _mistData.Length)
			{
				Debug.LogError("Site " + site.name + " has invalid coordinates");
				return false;
			}

			return _mistData[index * 4 + 3] != 0;
		}

		public bool IsInMistRepeller(GeoSite site)
		{
			CoordsToPixelCoord(site, ref _coords);
			int index = (int) (_coords.x + Resolution.x * _coords.y);

			if (!_repellerData.IsCreated)
			{
				return false;
			}

			if (index * 4 + 3 >= _repellerData.Length)
			{
				Debug.LogError("Site " + site.name + " has invalid coordinates");
				return false;
			}

			return _repellerData[index * 4 + 3] != 0;
		}

		// Same lookup as IsInMist, but against whichever byte array is passed in.
		private bool CheckCoordInDataArray(GeoSite site, NativeArray<byte> array)
		{
			CoordsToPixelCoord(site, ref _coords);
			int index = (int) (_coords.x + Resolution.x * _coords.y);

			if (!array.IsCreated)
			{
				return false;
			}

			if (index * 4 + 3 >= array.Length)
			{
				Debug.LogError("Site " + site.name + " has invalid coordinates");
				return false;
			}

			return array[index * 4 + 3] != 0;
		}

		// Takes UV in x and y and ignores z. It scales by size minus 1 and rounds, then returns
		// the four raw bytes of that pixel as values from 0 to 255.
		public Vector4 GetDataAtCoord(Vector3 coords)
		{
			Vector2Int pix = new Vector2Int(Mathf.RoundToInt(coords.x * (Resolution.x - 1)), Mathf.RoundToInt(coords.y * (Resolution.y - 1)));
			int index = (pix.x + Resolution.x * pix.y) * 4;

			return new Vector4(_mistData[index], _mistData[index + 1], _mistData[index + 2], _mistData[index + 3]);
		}

		private void BatchRegisterGenerators(IEnumerable<GeoSite> generators)
		{
			foreach (GeoSite generator in generators)
			{
				RegisterMistGenerator(generator);
			}
		}

		private void BatchUnregisterGenerators(IEnumerable<GeoSite> generators)
		{
			foreach (GeoSite generator in generators)
			{
				UnregisterMistGenerator(generator);
			}
		}

		// HashSet.Add returns false for a duplicate, so subscription happens once; a site that is
		// already functioning starts emitting at once.
		private void RegisterMistGenerator(GeoSite site)
		{
			if (_mistGenerators.Add(site))
			{
				if (site.State == GeoSiteState.Functioning)
				{
					ActivateMistGenerator(site);
				}

				site.StateChanged += OnSiteStateChanged;
			}
		}

		private void UnregisterMistGenerator(GeoSite site)
		{
			if (_mistGenerators.Remove(site))
			{
				DeactivateMistGenerator(site);
				site.StateChanged -= OnSiteStateChanged;
			}
		}

		// Queues the site's UV with the current hour only when the site was not already active;
		// mist already drawn is left in place.
		public void ActivateMistGenerator(GeoSite site)
		{
			if (_activeMistGenerators.Add(site))
			{
				Vector2 uv = CoordsToUV(site);
				_mistCoordsToAdd.Add(new Vector4(uv.x, uv.y, _hoursPassed));
			}
		}

		// Removes the site from the active set and drops queued points whose x and y equal its
		// pixel coordinates; mist already in the texture stays.
		public void DeactivateMistGenerator(GeoSite site)
		{
			if (_activeMistGenerators.Remove(site))
			{
				Vector2Int coord = CoordsToPixelCoord(site);
				Vector4 coords = new Vector4(coord.x, coord.y, 0);
				_mistCoordsToAdd.RemoveAll(t => t.x == coords.x && t.y == coords.y);
			}
		}

		// None, Destroyed and Abandoned unregister the site completely, which also unsubscribes
		// this handler; Functioning activates it; any other state is ignored.
		private void OnSiteStateChanged(GeoSite site)
		{
			switch (site.State)
			{
				case GeoSiteState.None:
				case GeoSiteState.Destroyed:
				case GeoSiteState.Abandoned:
					UnregisterMistGenerator(site);
					break;

				case GeoSiteState.Functioning:
					ActivateMistGenerator(site);
					break;
			}
		}

		// A new repeller is queued so the next frame draws it.
		public void RegisterMistRepeller(MistRepeller repeller)
		{
			if (_mistRepellers.Add(repeller))
			{
				_repellersToUpdate.Add(repeller);
				repeller.OnRepellerUpdated += OnMistRepellerUpdated;
			}
		}

		public void UnregisterMistRepeller(MistRepeller repeller)
		{
			if (_mistRepellers.Remove(repeller))
			{
				_repellersToUpdate.Remove(repeller);
				repeller.OnRepellerUpdated -= OnMistRepellerUpdated;
			}
		}

		// The list can hold the same repeller more than once; it is then drawn once per entry.
		private void OnMistRepellerUpdated(MistRepeller repeller)
		{
			CoordsToPixelCoord(repeller.Actor as GeoSite);

			_repellersToUpdate.Add(repeller);
		}

		// Maps Euler x to a signed latitude and Euler y to a negated longitude. For x = 30, lat =
		// -(90 - ||30 - 180| - 90|) = -30; for x = 330, lat = 30. For y = 90, lon = -90; for y =
		// 270, lon = 90.
		public static Vector2 GetLatLon(GeoSite site)
		{
			float lat = site.transform.localEulerAngles.x;
			float lon = site.transform.localEulerAngles.y;

			// https://stackoverflow.com/questions/43837343/change-unity-range-of-rotation-from-0%C2%B0-360-to-180-180
			if (lat < 180)
			{
				lat = -1 * (90 - Mathf.Abs(Mathf.Abs(lat - 180) - 90));
			}
			else
			{
				lat = 90 - Mathf.Abs(Mathf.Abs(lat - 180) - 90);
			}

			// href="https://stackoverflow.com/questions/22646397/convert-from-a-value-in-the-range-0-180-to-a-positive-or-negative-value-gives-d
			if (lon <= 180)
			{
				lon *= -1;
			}
			else
			{
				lon = 360 - lon;
			}

			return new Vector2(lat, lon);
		}

		// Same conversion, written into the caller's vector instead of returned.
		public static void GetLatLon(GeoSite site, ref Vector2 v)
		{
			float lat = site.transform.localEulerAngles.x;
			float lon = site.transform.localEulerAngles.y;

			// https://stackoverflow.com/questions/43837343/change-unity-range-of-rotation-from-0%C2%B0-360-to-180-180
			if (lat < 180)
			{
				lat = -1 * (90 - Mathf.Abs(Mathf.Abs(lat - 180) - 90));
			}
			else
			{
				lat = 90 - Mathf.Abs(Mathf.Abs(lat - 180) - 90);
			}

			// href="https://stackoverflow.com/questions/22646397/convert-from-a-value-in-the-range-0-180-to-a-positive-or-negative-value-gives-d
			if (lon <= 180)
			{
				lon *= -1;
			}
			else
			{
				lon = 360 - lon;
			}

			v.x = lat;
			v.y = lon;
		}

		// u = (lon + 180) / 360 and v = (lat + 90) / 180, for example lat -30 and lon -90 give
		// (0.25, 0.333).
		public static Vector2 CoordsToUV(GeoSite site)
		{
			Vector2 latLon = GetLatLon(site);
			return new Vector2((latLon.y + 180) / 360, (latLon.x + 90) / 180);
		}

		// Saves the latitude before x is overwritten, because v is computed from it.
		public static void CoordsToUV(GeoSite site, ref Vector2 latLon)
		{
			GetLatLon(site, ref latLon);
			float old = latLon.x;
			latLon.x = (latLon.y + 180) / 360;
			latLon.y = (old + 90) / 180;
		}

		// Scales by size minus 1, so u = 1 lands on the last column; for example u 0.25 at width
		// 1024 gives round(255.75) = 256.
		public static Vector2Int CoordsToPixelCoord(GeoSite site, int width, int height)
		{
			Vector2 uv = CoordsToUV(site);
			return new Vector2Int(Mathf.RoundToInt(uv.x * (width - 1)), Mathf.RoundToInt(uv.y * (height - 1)));
		}

		// Scales by the full resolution, for example u 0.25 at width 1024 gives 256.
		public Vector2Int CoordsToPixelCoord(GeoSite site)
		{
			Vector2 uv = CoordsToUV(site);
			return new Vector2Int(Mathf.RoundToInt(uv.x * Resolution.x), Mathf.RoundToInt(uv.y * Resolution.y));
		}

		public void CoordsToPixelCoord(GeoSite site, ref Vector2 v)
		{
			CoordsToUV(site, ref v);
			v.x = Mathf.RoundToInt(v.x * Resolution.x);
			v.y = Mathf.RoundToInt(v.y * Resolution.y);
		}

		// Packs the channels with red as the lowest byte, so (1, 0, 0) gives 255 and green 1/255
		// gives 256; alpha 0 returns -1.
		public int CtoN(Color c)
		{
			// Will not work for values higher that 256! Not needed for our case.
			if (c.a == 0)
			{
				return -1;
			}

			return (int) (c.r * 255 + c.g * 255 * 256 + c.b * 255 * 256 * 256);
		}

		// Puts the lowest byte in the first channel, so 255 becomes (1, 0, 0) and 256 becomes (0,
		// 1/255, 0), the inverse of CtoN for these values.
		public Color NtoC(int i)
		{
			float b = i % 256;
			float g = ((i - b) / 256) % 256;
			float r = (i - b - g * 256) / (256 * 256);

			return new Color(b / 255, g / 255, r / 255);
		}

		// Saves whatever the last readback wrote, not the live GPU state; WaitForDataUpdate brings
		// _mistData up to date first.
		public MistRendererInstanceData RecordInstanceData()
		{
			byte[] mistData = _mistData.ToArray();
			byte[] repellerData = _repellerData.ToArray();
			if (_compressMist)
			{
				mistData = Compress(mistData);
				repellerData = Compress(repellerData);
			}

			MistRendererInstanceData instanceData = new MistRendererInstanceData()
			{
				MistData = Convert.ToBase64String(mistData),
				RepellerData = Convert.ToBase64String(repellerData),
				HoursPassed = _hoursPassed,
				ActiveMistGenerators = _activeMistGenerators.ToList()
			};
			return instanceData;
		}

		// Decodes and, when the flag is set, decompresses each payload into its byte array; the
		// byte count must match the current resolution for CopyFrom. A null payload leaves that
		// array as it was. Both arrays are then uploaded to the GPU through temporary textures,
		// the globals are republished and the coroutine yields once.
		public IEnumerator<NextUpdate> ProcessInstanceData(MistRendererInstanceData instanceData)
		{
			_hoursPassed = instanceData.HoursPassed;
			if (instanceData.MistData != null)
			{
				byte[] mistData = Convert.FromBase64String(instanceData.MistData);
				if (_compressMist)
				{
					mistData = Decompress(mistData);
				}

				_mistData.CopyFrom(mistData);
			}

			if (instanceData.RepellerData != null)
			{
				byte[] repellerData = Convert.FromBase64String(instanceData.RepellerData);
				if (_compressMist)
				{
					repellerData = Decompress(repellerData);
				}

				_repellerData.CopyFrom(repellerData);
			}

			_activeMistGenerators = new HashSet<GeoSite>(instanceData.ActiveMistGenerators);

			// The final true makes the texture linear, so the bytes upload without an sRGB
			// conversion.
			Texture2D mistTex = new Texture2D(Resolution.x, Resolution.y, TextureFormat.RGBA32, false, true);
			mistTex.LoadRawTextureData(_mistData);
			mistTex.Apply();

			// Uses a blit when the device cannot copy a Texture2D into a render texture or when
			// USE_METHOD_BLIT forces it.
			if (SystemInfo.copyTextureSupport < CopyTextureSupport.TextureToRT || USE_METHOD_BLIT)
			{
				if (DEBUG_MIST > 0)
				{
					Debug.LogWarning($"MIST: The system does not have TextureToRT CopyTextureSupport - {SystemInfo.graphicsDeviceType}");
				}

				RenderTexture active = RenderTexture.active;
				Graphics.SetRenderTarget(_srcRT);
				Graphics.Blit(mistTex, _srcRT);
				Graphics.SetRenderTarget(active);
			}
			else
			{
				Graphics.CopyTexture(mistTex, _srcRT);
			}

			Texture2D repellerTex = new Texture2D(Resolution.x, Resolution.y, TextureFormat.RGBA32, false, true);
			repellerTex.LoadRawTextureData(_repellerData);
			repellerTex.Apply();

			if (SystemInfo.copyTextureSupport < CopyTextureSupport.TextureToRT || USE_METHOD_BLIT)
			{
				if (DEBUG_MIST > 1)
				{
					Debug.LogWarning($"MIST: The system does not have TextureToRT CopyTextureSupport - {SystemInfo.graphicsDeviceType}");
				}

				RenderTexture active = RenderTexture.active;
				Graphics.SetRenderTarget(_srcRT);
				Graphics.Blit(repellerTex, _repellerRT);
				Graphics.SetRenderTarget(active);
			}
			else
			{
				Graphics.CopyTexture(repellerTex, _repellerRT);
			}

			Shader.SetGlobalInt("_MistSpread_TimePassed", _hoursPassed * _kmPerHour);
			Shader.SetGlobalTexture("_Geoscape_MistTexture", _srcRT);
			Destroy(mistTex);
			Destroy(repellerTex);

			yield return NextUpdate.NextFrame;
		}

		// The DeflateStream is disposed before ToArray so its final block is written to the
		// output.
		public static byte[] Compress(byte[] data)
		{
			MemoryStream outputStream = new MemoryStream();
			using (DeflateStream compressionStream = new DeflateStream(outputStream, CompressionLevel.Optimal))
			{
				compressionStream.Write(data, 0, data.Length);
			}

			return outputStream.ToArray();
		}

		public static byte[] Decompress(byte[] data)
		{
			MemoryStream compressedStream = new MemoryStream(data);
			MemoryStream outputStream = new MemoryStream();
			using (DeflateStream decompressionStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
			{
				decompressionStream.CopyTo(outputStream);
			}

			return outputStream.ToArray();
		}

		// Save payload: Base64 of the RGBA bytes, compressed when the flag is set, plus the hour
		// count and the active generator sites.
		[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn, PreviousFullNames = new[] { "MistRendererSystem+MistRendererInstanceData" })]
		public class MistRendererInstanceData
		{
			public string MistData;
			public string RepellerData;
			public int HoursPassed;
			public List<GeoSite> ActiveMistGenerators = new List<GeoSite>();
		}

		// Only the Loaded-to-Unloading change triggers cleanup, and the level waits for the unload
		// coroutine.
		public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
		{
			if (prevState == Level.State.Loaded && newState == Level.State.Unloading)
			{
				level.WaitFor(UnloadResourcesCRT());
			}
		}

		// Clears the working flag, then waits one frame so the updaters see it and return Never
		// before the textures and arrays they use are released.
		private IEnumerator<NextUpdate> UnloadResourcesCRT()
		{
			_isWorking = false;

			yield return NextUpdate.NextFrame;

			_srcRT?.Release();
			_dstRT?.Release();
			_repellerRT?.Release();
			if (_spreadMistMat != null)
			{
				Destroy(_spreadMistMat);
			}

			if (_newPointsMat != null)
			{
				Destroy(_newPointsMat);
			}

			if (_clearAlphaMat != null)
			{
				Destroy(_clearAlphaMat);
			}

			if (_repellerMat != null)
			{
				Destroy(_repellerMat);
			}

			if (_mistData.IsCreated)
			{
				_mistData.Dispose();
			}

			if (_repellerData.IsCreated)
			{
				_repellerData.Dispose();
			}

			_clean = true;
		}
	}
}
