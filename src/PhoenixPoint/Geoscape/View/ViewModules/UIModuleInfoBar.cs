/*
 * Keeps the geoscape info bar's resource counters and capacity labels in step with the viewing
 * faction. Init draws every display once and subscribes to view and faction events, and Done must
 * detach the same handlers. Resource, income and scanner events redraw at once. Base, vehicle,
 * soldier, alien, storage, stats and SDI events only set dirty flags, which Update clears and
 * redraws on the next frame, so a burst of events in one frame costs one redraw. Soldier, vehicle
 * and containment counts are drawn only when the viewer faction is a GeoPhoenixFaction.
 */
using System.Linq;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules {
	public class UIModuleInfoBar : UIModuleBehavior
	{
		[Header("Linkable objects")]
		[LinkableUIAsset]
		public UIAnimatedResourceController FoodController;

		[LinkableUIAsset]
		public UIAnimatedResourceController MaterialsController;

		[LinkableUIAsset]
		public UIAnimatedResourceController TechController;

		[LinkableUIAsset]
		public Text ScannersLabel;

		[LinkableUIAsset]
		public UIAnimatedResourceController MutagensController;

		[LinkableUIAsset]
		public Text BasesLabel;

		[LinkableUIAsset]
		public Text SoldiersLabel;

		[LinkableUIAsset]
		public Text GroundVehiclesLabel;

		[LinkableUIAsset]
		public Text AirVehiclesLabel;

		[LinkableUIAsset]
		public Text AliensContainedLabel;

		[LinkableUIAsset]
		public Text StorageLabel;

		[LinkableUIAsset]
		public Text AICoresLabel;

		[LinkableUIAsset]
		public GameObject GeoscapeOnlyResources;

		[LinkableUIAsset]
		public GameObject PxBaseOnlyResources;

		[LinkableUIAsset]
		public GameObject SDIBarRoot;

		[LinkableUIAsset]
		public Slider SDIProgressBar;

		[LinkableUIAsset]
		public Text SDIPercentageText;

		[LinkableUIAsset]
		public Text ProductionLabel;

		[LinkableUIAsset]
		public Text ResearchLabel;

		[LinkableUIAsset]
		public GameObject ResearchRoot;

		[LinkableUIAsset]
		public GameObject ProductionRoot;

		private GeoscapeViewContext _context;

		private bool _basesChanged;

		private bool _vehiclesChanged;

		private bool _soldiersChanged;

		private bool _containedAliensChanged;

		private bool _storageChanged;

		private bool _baseStatsChanged;

		private bool _sdiChanged;

		/// <summary>
		/// Adds up the modifiers passed with SDIChanged events since the last UpdateSDI, which
		/// resets it to zero.
		/// </summary>
		private int _sdiModified;

		/// <summary>
		/// The two resource groups are toggled together so that exactly one of them is active after
		/// either call.
		/// </summary>
		public void ShowGeoscapeOnlyResources()
		{
			GeoscapeOnlyResources.SetActive(true);
			PxBaseOnlyResources.SetActive(false);
		}

		public void ShowPhoenixBasesOnlyResources()
		{
			GeoscapeOnlyResources.SetActive(false);
			PxBaseOnlyResources.SetActive(true);
		}

		/// <summary>
		/// Must run before events can arrive; every handler added here is removed in Done, and any
		/// handler left attached keeps being called by the view and faction.
		/// </summary>
		public void Init(GeoscapeViewContext context)
		{
			_context = context;
			// The first draw skips animation so the counters start at their real values instead of
			// counting up to them.
			UpdateResourceInfo(context.ViewerFaction, useAnimation: false);
			SetScannersInfo();
			_context.View.FactionResourcesChanged += OnResourcesChanged;
			_context.View.FactionIncomeChanged += OnIncomeChanged;
			_context.ViewerFaction.ScannerCapacityChanged += OnFactionScannerCapacityChanged;
			_context.ViewerFaction.ScannerCompletedScan += OnFactionScannerChanged;
			_context.ViewerFaction.ScannerAdded += OnFactionScannerChanged;
			_context.View.FactionVehicleAdded += OnVehicleDataChanged;
			_context.View.FactionVehicleRemoved += OnVehicleDataChanged;
			_context.ViewerFaction.CharacterAdded += OnCharacterDataChanged;
			_context.ViewerFaction.CharacterRemoved += OnCharacterDataChanged;
			_context.ViewerFaction.ItemStorage.StorageChanged += OnStorageChanged;
			// Capture, loss and stats events exist only on the Phoenix faction, so other factions
			// get no containment or stats updates.
			if (_context.ViewerFaction is GeoPhoenixFaction faction)
			{
				faction.OnCaptureUnit += OnCaptureUnitChanged;
				faction.OnCaptureUnitLost += OnCaptureUnitChanged;
				faction.OnStatsChanged += OnBaseStatsChanged;
			}
			_context.View.SDIChanged += OnSDIChanged;
			// Bases, storage, Phoenix counts and SDI have no immediate event at start, so they are
			// drawn here once.
			UpdateBases();
			UpdateStorage();
			UpdatePhoenixSpecificDataData();
			SetSDIVisiblity();
		}

		private void SetSDIVisiblity()
		{
			// A non-Phoenix faction yields null, which falls back to false and hides the bar.
			bool sdiVisible = (_context.ViewerFaction as GeoPhoenixFaction)?.SDIVisibilityUnlocked ?? false;
			SDIBarRoot.gameObject.SetActive(sdiVisible);
			// The values are refreshed even while the bar is hidden, so they are current when it
			// is shown.
			UpdateSDI();
		}

		/// <summary>
		/// Must mirror Init exactly: the same events, with the Phoenix-only ones removed under the
		/// same type check.
		/// </summary>
		public void Done()
		{
			_context.View.FactionResourcesChanged -= OnResourcesChanged;
			_context.View.FactionIncomeChanged -= OnIncomeChanged;
			_context.ViewerFaction.ScannerCapacityChanged -= OnFactionScannerCapacityChanged;
			_context.ViewerFaction.ScannerCompletedScan -= OnFactionScannerChanged;
			_context.ViewerFaction.ScannerAdded -= OnFactionScannerChanged;
			_context.View.FactionVehicleAdded -= OnVehicleDataChanged;
			_context.View.FactionVehicleRemoved -= OnVehicleDataChanged;
			_context.ViewerFaction.CharacterAdded -= OnCharacterDataChanged;
			_context.ViewerFaction.CharacterRemoved -= OnCharacterDataChanged;
			_context.ViewerFaction.ItemStorage.StorageChanged -= OnStorageChanged;
			if (_context.ViewerFaction is GeoPhoenixFaction faction)
			{
				faction.OnCaptureUnit -= OnCaptureUnitChanged;
				faction.OnCaptureUnitLost -= OnCaptureUnitChanged;
				faction.OnStatsChanged -= OnBaseStatsChanged;
			}
			_context.View.SDIChanged -= OnSDIChanged;
		}

		/// <summary>
		/// Each flag is cleared before its redraw, so a flag that is set again by an event during
		/// the redraw is handled on the next frame.
		/// </summary>
		public void Update()
		{
			if (_basesChanged)
			{
				_basesChanged = false;
				UpdateBases();
			}
			if (_vehiclesChanged)
			{
				_vehiclesChanged = false;
				UpdateVehicleData();
			}
			if (_soldiersChanged)
			{
				_soldiersChanged = false;
				UpdateSoldierData();
			}
			if (_containedAliensChanged)
			{
				_containedAliensChanged = false;
				UpdateContainedAliensData();
			}
			// A stats change can alter capacities, so the base count and all Phoenix counts are
			// redrawn.
			if (_baseStatsChanged)
			{
				_baseStatsChanged = false;
				UpdateBases();
				UpdatePhoenixSpecificDataData();
			}
			if (_storageChanged)
			{
				_storageChanged = false;
				UpdateStorage();
			}
			if (_sdiChanged)
			{
				_sdiChanged = false;
				UpdateSDI();
			}
		}

		private void UpdateBases()
		{
			// Counts every site the faction owns, whatever kind of site it is.
			BasesLabel.text = _context.ViewerFaction.Sites.Count().ToString();
		}

		private void OnBaseStatsChanged()
		{
			_baseStatsChanged = true;
		}

		/// <summary>
		/// The old and new values are not used; UpdateSDI reads the current SDI from the view.
		/// </summary>
		private void OnSDIChanged(int oldValue, int newValue, int sdiModifier)
		{
			_sdiModified += sdiModifier;
			_sdiChanged = true;
		}

		private void UpdatePhoenixSpecificDataData()
		{
			if (!(_context.ViewerFaction is GeoPhoenixFaction))
			{
				return;
			}
			UpdateSoldierData();
			UpdateVehicleData();
			UpdateStorage();
			UpdateContainedAliensData();
		}

		private void UpdateSDI()
		{
			// The fill is SDI divided by MaxSDI, for example 5 of 20 gives 0.25.
			SDIProgressBar.value = (float)_context.View.SDI / (float)_context.View.MaxSDI;
			_sdiModified = 0;
			// The int cast truncates, so 0.337 shows as 33%, not 34%.
			SDIPercentageText.text = $"{(int)(SDIProgressBar.value * 100f)}%";
		}

		private void OnVehicleDataChanged(GeoVehicle vehicle)
		{
			_vehiclesChanged = true;
		}

		private void UpdateVehicleData()
		{
			if (!(_context.ViewerFaction is GeoPhoenixFaction geoPhoenixFaction))
			{
				return;
			}
			// Shown as count/capacity, for example 3 ground vehicles with room for 4 gives 3/4.
			int groundVehicleCount = geoPhoenixFaction.GroundVehicles.ToList().Count();
			int groundVehicleCapacity = geoPhoenixFaction.GroundVehicleCapacity;
			GroundVehiclesLabel.text = $"{groundVehicleCount}/{groundVehicleCapacity}";
			GroundVehiclesLabel.transform.parent.gameObject.SetActive(value: true);
			int aircraftCount = geoPhoenixFaction.Vehicles.ToList().Count();
			int aircraftVehicleCapacity = geoPhoenixFaction.AircraftVehicleCapacity;
			AirVehiclesLabel.text = $"{aircraftCount}/{aircraftVehicleCapacity}";
			AirVehiclesLabel.transform.parent.gameObject.SetActive(value: true);
		}

		/// <summary>
		/// Human characters mark the soldier count dirty; every other character class marks the
		/// vehicle counts dirty.
		/// </summary>
		private void OnCharacterDataChanged(GeoFaction controller, GeoCharacter character, IGeoCharacterContainer container)
		{
			if (character.ClassDef.IsHuman)
			{
				_soldiersChanged = true;
			}
			else
			{
				_vehiclesChanged = true;
			}
		}

		private void UpdateSoldierData()
		{
			if (!(_context.ViewerFaction is GeoPhoenixFaction geoPhoenixFaction))
			{
				return;
			}
			int soldierCount = geoPhoenixFaction.Soldiers.ToList().Count();
			int soldierCapacity = geoPhoenixFaction.SoldierCapacity;
			SoldiersLabel.text = $"{soldierCount}/{soldierCapacity}";
			SoldiersLabel.transform.parent.gameObject.SetActive(value: true);
		}

		private void OnStorageChanged()
		{
			_storageChanged = true;
		}

		private void UpdateStorage()
		{
			// Runs for any faction, without the Phoenix check, showing used/total.
			int totalStorage = _context.ViewerFaction.GetTotalStorage();
			int storageUsed = _context.ViewerFaction.ItemStorage.GetStorageUsed();
			StorageLabel.text = $"{storageUsed}/{totalStorage}";
			StorageLabel.transform.parent.gameObject.SetActive(value: true);
		}

		private void OnCaptureUnitChanged(GeoTacUnit unit)
		{
			_containedAliensChanged = true;
		}

		private void UpdateContainedAliensData()
		{
			if (!(_context.ViewerFaction is GeoPhoenixFaction geoPhoenixFaction))
			{
				return;
			}
			int contaimentUsage = geoPhoenixFaction.ContaimentUsage;
			int contaimentCapacity = geoPhoenixFaction.ContaimentCapacity;
			AliensContainedLabel.text = $"{contaimentUsage}/{contaimentCapacity}";
			// The row is hidden only when both values are zero: 0/0 is hidden, while 0/5 is shown.
			bool active = contaimentUsage > 0 || contaimentCapacity > 0;
			AliensContainedLabel.transform.parent.gameObject.SetActive(active);
		}

		private void OnResourcesChanged(Wallet wallet, ResourcePack diff, OperationReason reason)
		{
			// Wallet changes animate the counters; OnIncomeChanged redraws without animation.
			UpdateResourceInfo(_context.ViewerFaction, useAnimation: true);
		}

		private void OnIncomeChanged()
		{
			UpdateResourceInfo(_context.ViewerFaction, useAnimation: false);
		}

		private void SetScannersInfo()
		{
			int scannerCapacity = _context.ViewerFaction.ScannerCapacity;
			// Only scanners that have not finished count as active.
			int current = _context.ViewerFaction.Scanners.Count((GeoScanner s) => !s.Completed);
			UpdateScannersInfo(current, scannerCapacity);
		}

		private void OnFactionScannerChanged(GeoFaction controller, GeoScanner scanner)
		{
			SetScannersInfo();
		}

		private void OnFactionScannerCapacityChanged(GeoFaction faction)
		{
			SetScannersInfo();
		}

		/// <summary>
		/// Feeds each of the four resource controllers its wallet amount and its total income, then
		/// recounts research and production facilities from scratch on every call.
		/// </summary>
		private void UpdateResourceInfo(GeoFaction faction, bool useAnimation)
		{
			Wallet wallet = faction.Wallet;
			ResourcePack totalOutput = faction.ResourceIncome.GetTotalOutput();
			FoodController.RefreshResourceText(wallet[ResourceType.Supplies].Value, totalOutput.ByResourceType(ResourceType.Supplies).Value, useAnimation);
			MaterialsController.RefreshResourceText(wallet[ResourceType.Materials].Value, totalOutput.ByResourceType(ResourceType.Materials).Value, useAnimation);
			TechController.RefreshResourceText(wallet[ResourceType.Tech].Value, totalOutput.ByResourceType(ResourceType.Tech).Value, useAnimation);
			MutagensController.RefreshResourceText(wallet[ResourceType.Mutagen].Value, totalOutput.ByResourceType(ResourceType.Mutagen).Value, useAnimation);
			int productionFacilityCount = 0;
			int researchFacilityCount = 0;
			foreach (GeoSite site in faction.Sites)
			{
				GeoPhoenixBase phoenixBase = site.GetComponent<GeoPhoenixBase>();
				// Sites without a Phoenix base component, or bases without a layout, add nothing.
				if (!(phoenixBase == null) && phoenixBase.Layout != null)
				{
					foreach (GeoPhoenixFacility facility in phoenixBase.Layout.Facilities)
					{
						// Facilities that are not working are skipped, whatever they could
						// produce.
						if (!facility.IsWorking)
						{
							continue;
						}
						foreach (GeoFacilityComponentDef componentDef in facility.Def.GeoFacilityComponentDefs)
						{
							// A count is added per generator component, not per facility, so a
							// facility with two research generators counts twice, and a component
							// with both outputs adds to both counts.
							if (componentDef is ResourceGeneratorFacilityComponentDef generatorDef)
							{
								if (generatorDef.BaseResourcesOutput.ByResourceType(ResourceType.Research).Value > 0f)
								{
									researchFacilityCount++;
								}
								if (generatorDef.BaseResourcesOutput.ByResourceType(ResourceType.Production).Value > 0f)
								{
									productionFacilityCount++;
								}
							}
						}
					}
				}
			}
			ProductionLabel.text = $"{productionFacilityCount}";
			ResearchLabel.text = $"{researchFacilityCount}";
			// The mutagen row appears when the rounded stock or the mutagen income is above zero.
			bool showMutagens = wallet[ResourceType.Mutagen].RoundedValue > 0 || totalOutput.ByResourceType(ResourceType.Mutagen).Value > 0f;
			MutagensController.transform.parent.gameObject.SetActive(showMutagens);
			UpdateAICoresInfo(wallet);
		}

		private void UpdateScannersInfo(int current, int max)
		{
			// int.MaxValue marks capacity without a limit; in that case only the active count is
			// shown, otherwise remaining/max, for example capacity 3 with 1 active gives 2/3.
			if (max < int.MaxValue)
			{
				ScannersLabel.text = $"{max - current}/{max}";
			}
			else
			{
				ScannersLabel.text = $"{current}";
			}
		}

		private void UpdateAICoresInfo(Wallet factionResources)
		{
			int aiCore1Count = factionResources[ResourceType.AICore1].RoundedValue;
			int aiCore2Count = factionResources[ResourceType.AICore2].RoundedValue;
			int aiCore3Count = factionResources[ResourceType.AICore3].RoundedValue;
			// Shows the three AI core tiers in order, for example 2/0/1.
			AICoresLabel.text = $"{aiCore1Count}/{aiCore2Count}/{aiCore3Count}";
		}

		private void RefreshIncomeResourcesText(Text text, float incomeValue)
		{
			// Truncates toward zero, so an income of 5.9 shows as +5.
			text.text = $"+{(int)incomeValue}";
		}
	}
}
