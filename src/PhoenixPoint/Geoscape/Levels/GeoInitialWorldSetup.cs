/*
 * Builds the starting state of the geoscape world from the scene's site list, then turns that plan
 * into spawned sites. SimulateFactions is the coroutine entry point. It wraps every scene site in
 * a SiteSimulatedData record and assigns owners and types in a fixed order: neutral havens,
 * scavenging sites, Phoenix bases, mist generators, alien bases, exploration sites and then rival
 * starting havens. It next runs a step-based expansion simulation in which each simulated faction
 * claims or captures havens near its own. Finally it instantiates the active records as GeoSite
 * objects and initializes each by type. Work yields to the next frame whenever the TimeSlice runs
 * out, so setup is spread over several frames.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.UI;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.Sites;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
	/// <summary>
	/// Unity component that holds the designer-tuned setup values and the scratch state of one
	/// world-setup run. The simulation state lives in private fields, so it is meant to be driven
	/// through a single SimulateFactions coroutine at a time.
	/// </summary>
	public class GeoInitialWorldSetup : MonoBehaviour
	{
		public float Progress
		{
			get
			{
				// Fraction of simulation steps done so far, for example 4 of 10 steps gives 0.4.
				// If StepsToSimulate is 0, the float division yields NaN or infinity rather than
				// throwing.
				return (float)this.CurrentStep / (float)this.StepsToSimulate;
			}
		}

		public IEnumerator<NextUpdate> SimulateFactions(GeoLevelController level, IList<GeoSiteSceneDef.SiteInfo> worldSites, TimeSlice timeSlice)
		{
			// Sorting by site name makes the processing order, and so the sequence of random draws
			// applied to it, independent of the order the caller passed the sites in.
			worldSites = Enumerable.ToList<GeoSiteSceneDef.SiteInfo>(Enumerable.OrderBy<GeoSiteSceneDef.SiteInfo, string>(worldSites, (GeoSiteSceneDef.SiteInfo site) => site.name));
			GeoInitialWorldSetup.SimContext context = new GeoInitialWorldSetup.SimContext
			{
				Level = level,
				InactiveFaction = level.GetFaction(this.InactiveFaction),
				NeutralFaction = level.GetFaction(this.NeutralFaction),
				PhoenixFaction = level.GetFaction(this.PhoenixFaction),
				HumanRivalFactions = Enumerable.ToArray<GeoFaction>(Enumerable.Select<GeoFactionDef, GeoFaction>(this.HumanRivalFactions, new Func<GeoFactionDef, GeoFaction>(level.GetFaction))),
				AlienFaction = level.GetFaction(this.AlienFaction),
				EnvironmentFaction = level.GetFaction(this.EnvironmentFaction),
				AllSites = new List<GeoInitialWorldSetup.SiteSimulatedData>()
			};
			// Per-owner lists of active records. SimulateFactionStep and ExpandFaction mutate
			// these lists directly while the simulation runs.
			this._simulationSitesByFaction = new MultiDictionary<GeoFaction, GeoInitialWorldSetup.SiteSimulatedData>(null);
			// Per-faction lists of sites that a human rival could start on; PhoenixBase and
			// Scavenging sites are never added here.
			MultiDictionary<GeoFaction, GeoInitialWorldSetup.SiteSimulatedData> potentialsByFaction = new MultiDictionary<GeoFaction, GeoInitialWorldSetup.SiteSimulatedData>(null);
			// Sites that allow the neutral faction, or list no potential factions, grouped by
			// their scene type; a site can appear both here and in potentialsByFaction.
			MultiDictionary<GeoSiteType, GeoInitialWorldSetup.SiteSimulatedData> neutralsByType = new MultiDictionary<GeoSiteType, GeoInitialWorldSetup.SiteSimulatedData>(null);
			List<GeoInitialWorldSetup.SiteSimulatedData> allSites = context.AllSites;
			this.CreateSiteSites(context, worldSites, neutralsByType, potentialsByFaction, allSites);
			// Worked example: 100 configured sites with 3 tutorial sites gives 97. If the tutorial
			// count is larger than the total, the result is clamped to 0 instead of going
			// negative.
			int scavCount = (int)this.InitialScavengingSiteCount;
			if (context.Level.Tutorial.TutorialEnabled)
			{
				scavCount -= context.Level.Tutorial.ScavengingSitesCount;
				scavCount = Math.Max(scavCount, 0);
			}
			// Only havens that carry at least one tag are eligible for the initial neutral pick;
			// untagged havens stay inactive so the expansion simulation can claim them (see
			// IsFreeForTakeOver).
			List<GeoInitialWorldSetup.SiteSimulatedData> taggedHavens = Enumerable.ToList<GeoInitialWorldSetup.SiteSimulatedData>(Enumerable.Where<GeoInitialWorldSetup.SiteSimulatedData>(neutralsByType[GeoSiteType.Haven], (GeoInitialWorldSetup.SiteSimulatedData t) => Enumerable.Any<string>(t.SiteTags)));
			this.InitRandomFreeSites(context, taggedHavens, this.InitialNeutralHavenCount, context.NeutralFaction, GeoSiteType.None, null);
			this.InitRandomFreeSites(context, neutralsByType[GeoSiteType.Scavenging], (uint)scavCount, context.EnvironmentFaction, GeoSiteType.None, null);
			// The order of these calls matters. InitPhoenixBases sets context.StartingPhoenixBase,
			// and both InitMistGenerators (nearest generator) and InitAlienBases (palace distance)
			// read it.
			this.InitPhoenixBases(context, neutralsByType[GeoSiteType.PhoenixBase]);
			this.InitMistGenerators(context, neutralsByType[GeoSiteType.MistGenerator]);
			this.InitAlienBases(context, neutralsByType[GeoSiteType.AlienBase]);
			this.InitAllSites(neutralsByType[GeoSiteType.Exploration], context.EnvironmentFaction, GeoSiteType.None);
			// Rival starting havens are chosen after the fixed site types, from the per-faction
			// candidate lists gathered in CreateSiteSites.
			this.InitFactionsStartingPoints(context, potentialsByFaction);
			if (context.Level.Tutorial.TutorialEnabled)
			{
				this.InitTutorialSites(context, neutralsByType[GeoSiteType.Scavenging]);
			}
			// ExpansionStepNext starts at the faction's ExpansionRate, so a faction with rate 3
			// first tries to expand on step 3. SearchRange comes from the def, replacing the 300
			// default in FactionSimInfo.
			Dictionary<GeoFaction, GeoInitialWorldSetup.FactionSimInfo> factionTraits = new Dictionary<GeoFaction, GeoInitialWorldSetup.FactionSimInfo>();
			foreach (GeoFactionDef faction in this.SimulatedFactions)
			{
				factionTraits[level.GetFaction(faction)] = new GeoInitialWorldSetup.FactionSimInfo
				{
					ExpansionStepNext = faction.ExpansionRate,
					CombatRating = faction.CombatRating,
					SearchRange = faction.SearchRange
				};
			}
			// Inactive sites are not indexed by owner. They are only reached through range
			// searches in FindHavensInRange.
			foreach (GeoInitialWorldSetup.SiteSimulatedData site in allSites)
			{
				if (!site.IsInactive)
				{
					this._simulationSitesByFaction[site.Owner].Add(site);
				}
			}
			this._activeInRangeCached = new MultiDictionary<GeoFaction, GeoInitialWorldSetup.SiteSimulatedData>(null);
			this._inactiveInRangeCached = new MultiDictionary<GeoFaction, GeoInitialWorldSetup.SiteSimulatedData>(null);
			this.LogSimulation("========= Start Simulation. =========", this);
			// CurrentStep is not reset here, so the loop resumes from whatever value the field
			// already holds.
			while (this.CurrentStep < this.StepsToSimulate)
			{
				// When the frame budget is used up, the coroutine yields one frame and restarts
				// the slice before doing more steps.
				if (timeSlice.IsElapsed)
				{
					yield return NextUpdate.NextFrame;
					timeSlice.Restart();
				}
				// With RunSimulation off, the loop keeps yielding frames without advancing
				// CurrentStep, which pauses the simulation until the flag is set again.
				if (!this.RunSimulation)
				{
					yield return NextUpdate.NextFrame;
					timeSlice.Restart();
				}
				else
				{
					// One step lets every simulated faction act once, in dictionary order, against
					// its live site list.
					foreach (KeyValuePair<GeoFaction, GeoInitialWorldSetup.FactionSimInfo> factionEntry in factionTraits)
					{
						GeoFaction simFaction = factionEntry.Key;
						GeoInitialWorldSetup.FactionSimInfo simInfo = factionEntry.Value;
						this.SimulateFactionStep(context, this.CurrentStep, simFaction, this._simulationSitesByFaction[simFaction], simInfo);
					}
					this.CurrentStep += 1u;
				}
			}
			// Active havens whose tags match a configured independent-haven setting are handed
			// back to the neutral faction. Clearing KnownByFaction drops the former owners, so no
			// faction data for them is written when the site spawns.
			if (this.IndependentlHavensDb != null)
			{
				foreach (GeoInitialWorldSetup.SiteSimulatedData independentHaven in Enumerable.Where<GeoInitialWorldSetup.SiteSimulatedData>(allSites, (GeoInitialWorldSetup.SiteSimulatedData s) => s.SiteType == GeoSiteType.Haven && !s.IsInactive && Enumerable.Any<HavenSetting>(this.IndependentlHavensDb.HavenSettings, (HavenSetting h) => !string.IsNullOrEmpty(h.SiteTag) && Enumerable.Contains<string>(s.SiteTags, h.SiteTag))))
				{
					independentHaven.Owner = context.NeutralFaction;
					independentHaven.KnownByFaction.Clear();
				}
			}
			// This query is lazy. InitNeutralHavens copies it into a list before changing any
			// owner, so it is evaluated against the owners as they stand at this point.
			IEnumerable<GeoInitialWorldSetup.SiteSimulatedData> neutralHavens = Enumerable.Where<GeoInitialWorldSetup.SiteSimulatedData>(allSites, (GeoInitialWorldSetup.SiteSimulatedData s) => s.SiteType == GeoSiteType.Haven && !s.IsInactive && !s.IsOwnedByHumanRivalFaction(context));
			this.InitNeutralHavens(context, neutralHavens);
			this.InitFactionsDiplomacy(context);
			// Forwards each frame yield from the instantiation pass so it shares the same time
			// budget.
			foreach (NextUpdate update in this.InstanciateSites(context, timeSlice))
			{
				yield return update;
			}
			// Outside the tutorial, every Phoenix-owned site is revealed and marked visited. Then,
			// for each one, the NearestHavensToReveal closest havens and NearestScavengingToReveal
			// closest scavenging sites are made visible to Phoenix.
			if (!context.Level.Tutorial.TutorialEnabled)
			{
				foreach (GeoSite phoenixSite in context.PhoenixFaction.Sites)
				{
					phoenixSite.RevealSite(context.PhoenixFaction);
					phoenixSite.SetVisited(context.PhoenixFaction, true);
				}
				foreach (GeoSite baseSite in context.PhoenixFaction.Sites)
				{
					// Sorting the full haven list by distance and taking the first N yields fewer
					// than N sites when the map has fewer.
					IEnumerable<GeoSite> nearestHavens = Enumerable.Take<GeoSite>(Enumerable.OrderBy<GeoSite, EarthUnits>(context.Level.Map.SitesByType[GeoSiteType.Haven], (GeoSite s) => GeoMap.Distance(s, baseSite)), this.NearestHavensToReveal);
					IEnumerable<GeoSite> nearestScavSites = Enumerable.Take<GeoSite>(Enumerable.OrderBy<GeoSite, EarthUnits>(context.Level.Map.SitesByType[GeoSiteType.Scavenging], (GeoSite s) => GeoMap.Distance(s, baseSite)), this.NearestScavengingToReveal);
					foreach (GeoSite haven in nearestHavens)
					{
						haven.SetVisible(context.PhoenixFaction, true);
					}
					foreach (GeoSite scavSite in nearestScavSites)
					{
						scavSite.SetVisible(context.PhoenixFaction, true);
					}
				}
			}
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("========= Finish Simulation. =========");
			Debug.Log(sb.ToString(), this);
			yield return NextUpdate.NextFrame;
			yield break;
		}

		/// <summary>
		/// Runs in two passes. The first spawns a GeoSite for each active record and remembers
		/// which spawned sites belong to the starting Phoenix base and the palace. The second
		/// initializes sites by type, and needs those two references before it starts.
		/// </summary>
		private IEnumerable<NextUpdate> InstanciateSites(GeoInitialWorldSetup.SimContext context, TimeSlice timeSlice)
		{
			GameUtl.GameComponent<DefRepository>();
			List<GeoSite> sites = new List<GeoSite>();
			GeoSite phoenixBase = null;
			GeoSite palace = null;
			foreach (GeoInitialWorldSetup.SiteSimulatedData simulatedSite in context.AllSites)
			{
				if (timeSlice.IsElapsed)
				{
					yield return NextUpdate.NextFrame;
					timeSlice.Restart();
				}
				// Records still owned by an inactive faction are skipped entirely, so unclaimed
				// scene sites never become GeoSites.
				if (!simulatedSite.IsInactive)
				{
					GeoSite geoSite = GeoActorSpawner.SpawnSite(simulatedSite.CreateInstanceData());
					if (geoSite.Type == GeoSiteType.PhoenixBase)
					{
						// A site with no description gets an empty LocalizedTextBind instead of
						// null.
						geoSite.GetComponent<GeoPhoenixBase>().LocationDescription = (simulatedSite.SiteInfo.SiteDescription ?? new LocalizedTextBind());
					}
					geoSite.name = simulatedSite.SiteInfo.name;
					if (geoSite != null)
					{
						if (simulatedSite == context.StartingPhoenixBase)
						{
							phoenixBase = geoSite;
						}
						if (simulatedSite == context.Palace)
						{
							palace = geoSite;
						}
						sites.Add(geoSite);
					}
					else
					{
						Debug.LogError("Failed to spawn site!", this);
					}
				}
			}
			// Second pass: each spawned site is initialized according to its final type, still
			// within the frame budget.
			foreach (GeoSite spawnedSite in sites)
			{
				if (timeSlice.IsElapsed)
				{
					yield return NextUpdate.NextFrame;
					timeSlice.Restart();
				}
				switch (spawnedSite.Type)
				{
				case GeoSiteType.Haven:
					this.InitSimulatedHaven(spawnedSite);
					break;
				case GeoSiteType.PhoenixBase:
					this.InitSimulatedPhoenixBase(context, phoenixBase, spawnedSite);
					break;
				case GeoSiteType.Scavenging:
					spawnedSite.ActivateSite();
					spawnedSite.CreateScavengingMission(context.AlienFaction);
					break;
				case GeoSiteType.Exploration:
					// Tagged exploration sites are marked as not revealable before activation.
					if (spawnedSite.SiteTags.Count > 0)
					{
						spawnedSite.CanBeRevealed = false;
					}
					spawnedSite.ActivateSite();
					break;
				// Only the chosen palace is set up here; other alien bases were assigned to the
				// environment faction during planning and get no further setup.
				case GeoSiteType.AlienBase:
					if (spawnedSite == palace)
					{
						this.CreateAlienPalace(context, spawnedSite);
					}
					break;
				// Mist generators are activated only when owned by the level's alien faction;
				// those given to the environment faction stay inactive.
				case GeoSiteType.MistGenerator:
					if (spawnedSite.Owner == context.Level.AlienFaction)
					{
						spawnedSite.ActivateSite();
					}
					break;
				// Any site type not listed above, including None, stops setup with an exception.
				default:
					throw new Exception(string.Format("Unknown site type to simulate {0}!", spawnedSite.Type));
				}
				// Sites left in a non-None state after initialization are revealed to their own
				// owner.
				if (spawnedSite.State != GeoSiteState.None)
				{
					spawnedSite.RevealSite(spawnedSite.Owner);
				}
			}
			// Runs after every haven has gone through InitSimulatedHaven, so the configured
			// settings are applied on top of the random population and leader.
			this.InitIndependentHavens(context);
			yield break;
		}

		/// <summary>
		/// For each configured setting, applies it to the first neutral-owned spawned haven whose
		/// tags contain the setting's tag. Settings with no match are ignored. A setting with an
		/// empty tag is logged as an error but still processed.
		/// </summary>
		private void InitIndependentHavens(GeoInitialWorldSetup.SimContext context)
		{
			if (this.IndependentlHavensDb == null)
			{
				return;
			}
			List<GeoSite> source = Enumerable.ToList<GeoSite>(Enumerable.Where<GeoSite>(context.Level.Map.SitesByType[GeoSiteType.Haven], (GeoSite s) => s.Owner == context.NeutralFaction));
			for (int i = 0; i < this.IndependentlHavensDb.HavenSettings.Count; i++)
			{
				HavenSetting havenInfo = this.IndependentlHavensDb.HavenSettings[i];
				if (string.IsNullOrEmpty(havenInfo.SiteTag))
				{
					Debug.LogError(string.Format("Haven info '{0}' does not have any site tags!", havenInfo.HavenName));
				}
				GeoSite geoSite = Enumerable.FirstOrDefault<GeoSite>(source, (GeoSite h) => h.SiteTags.Contains(havenInfo.SiteTag));
				if (geoSite != null)
				{
					geoSite.GetComponent<GeoHaven>().ApplyHavenSettings(havenInfo);
				}
			}
		}

		/// <summary>
		/// Every Phoenix base draws its name and motto from the Phoenix faction's pool, even when
		/// it ends up owned by another faction. The starting base uses StartingBaseTemplate and is
		/// activated. Every other base gets a random template, is handed to the environment faction
		/// and is abandoned.
		/// </summary>
		private void InitSimulatedPhoenixBase(GeoInitialWorldSetup.SimContext context, GeoSite phoenixBase, GeoSite site)
		{
			GeoInitialWorldSetup.HavenNameAndMoto nameMoto = this.GetHavenNameAndMotto(site, context.PhoenixFaction);
			site.SiteName = nameMoto.Name;
			site.Motto = nameMoto.Motto;
			GeoPhoenixBase geoPhoenixBase = site.GetComponent<GeoPhoenixBase>();
			GeoPhoenixBaseTemplate baseTemplate = null;
			if (site == phoenixBase)
			{
				baseTemplate = this.StartingBaseTemplate;
			}
			else
			{
				baseTemplate = UnityUtil.GetRandomElement<GeoPhoenixBaseTemplate>(this.PhoenixBaseTemplates, null);
			}
			if (site == phoenixBase)
			{
				site.ActivateSite();
			}
			else
			{
				site.Owner = context.EnvironmentFaction;
				site.AbandonSite();
			}
			geoPhoenixBase.InitWithTemplate(baseTemplate);
		}

		/// <summary>
		/// Names the haven from its owner's pool, then sets a random starting population within the
		/// owner def's range. Example: min 400 and max 600 might give 512.6, which rounds to 513.
		/// It also spawns a leader, copies the owner's plot mission tag and activates the site.
		/// </summary>
		private void InitSimulatedHaven(GeoSite site)
		{
			GeoInitialWorldSetup.HavenNameAndMoto nameMoto = this.GetHavenNameAndMotto(site, null);
			site.SiteName = nameMoto.Name;
			site.Motto = nameMoto.Motto;
			GeoFactionDef def = site.Owner.Def;
			uint population = (uint)Mathf.Round(UnityEngine.Random.Range(def.InitialPopulationMin, def.InitialPopulationMax));
			GeoHaven haven = site.GetComponent<GeoHaven>();
			haven.Population = (int)population;
			haven.SpawnNewLeader();
			haven.HavenEnvironmentTag = site.Owner.Def.PlotMissionTagDef;
			site.ActivateSite();
		}

		/// <summary>
		/// Names and mottos come from per-faction endless enumerators that are created on first use
		/// and cached. Successive havens of one faction therefore get different entries until the
		/// shuffled pool is used up, and then the same order repeats. For the Phoenix faction, the
		/// starting template's keys are filtered out of the pool.
		/// </summary>
		public GeoInitialWorldSetup.HavenNameAndMoto GetHavenNameAndMotto(GeoSite site, GeoFaction faction = null)
		{
			faction = (faction ?? site.Owner);
			GeoInitialWorldSetup.HavenNameAndMotoEnumerators nameMoto;
			if (!this._siteNamesAndMotoes.TryGetValue(faction, out nameMoto))
			{
				List<string> excludeNames = new List<string>();
				List<string> excludeMottos = new List<string>();
				if (faction.Def == this.PhoenixFaction)
				{
					if (!string.IsNullOrEmpty((this.StartingBaseTemplate.Name != null) ? this.StartingBaseTemplate.Name.LocalizationKey : null))
					{
						excludeNames.Add(this.StartingBaseTemplate.Name.LocalizationKey);
					}
					if (!string.IsNullOrEmpty((this.StartingBaseTemplate.Motto != null) ? this.StartingBaseTemplate.Motto.LocalizationKey : null))
					{
						excludeNames.Add(this.StartingBaseTemplate.Motto.LocalizationKey);
					}
					foreach (GeoPhoenixBaseTemplate gbt in this.PhoenixBaseTemplates)
					{
						if (!string.IsNullOrEmpty((this.StartingBaseTemplate.Name != null) ? this.StartingBaseTemplate.Name.LocalizationKey : null))
						{
							excludeNames.Add(this.StartingBaseTemplate.Name.LocalizationKey);
						}
						if (!string.IsNullOrEmpty((this.StartingBaseTemplate.Motto != null) ? this.StartingBaseTemplate.Motto.LocalizationKey : null))
						{
							excludeNames.Add(this.StartingBaseTemplate.Motto.LocalizationKey);
						}
					}
				}
				nameMoto = new GeoInitialWorldSetup.HavenNameAndMotoEnumerators
				{
					NameEnum = this.RotaryShuffledArray(Enumerable.ToArray<LocalizedTextBind>(Enumerable.Where<LocalizedTextBind>(faction.Def.HavenNames, (LocalizedTextBind p) => !excludeNames.Contains(p.LocalizationKey)))),
					MotoEnum = this.RotaryShuffledArray(Enumerable.ToArray<LocalizedTextBind>(Enumerable.Where<LocalizedTextBind>(faction.Def.HavenMotoes, (LocalizedTextBind p) => !excludeMottos.Contains(p.LocalizationKey))))
				};
				this._siteNamesAndMotoes[faction] = nameMoto;
			}
			// Both enumerators are infinite, so MoveNext is not checked; each call advances the
			// faction's cycle by one.
			nameMoto.NameEnum.MoveNext();
			LocalizedTextBind name = nameMoto.NameEnum.Current;
			nameMoto.MotoEnum.MoveNext();
			LocalizedTextBind moto = nameMoto.MotoEnum.Current;
			return new GeoInitialWorldSetup.HavenNameAndMoto
			{
				Name = name,
				Motto = moto
			};
		}

		/// <summary>
		/// Iterator body: the shuffle runs on the first MoveNext, in place on the array passed in.
		/// The array is then yielded endlessly in that same shuffled order.
		/// </summary>
		private IEnumerator<LocalizedTextBind> RotaryShuffledArray(LocalizedTextBind[] arr)
		{
			UnityUtil.Shuffle<LocalizedTextBind>(arr);
			for (;;)
			{
				foreach (LocalizedTextBind tb in arr)
				{
					yield return tb;
				}
			}
		}

		/// <summary>
		/// Setting this flag suppresses the per-expansion log messages in ExpandFaction. The field
		/// already starts as true.
		/// </summary>
		public void CompleteSimulation()
		{
			this._completeSimulation = true;
		}

		/// <summary>
		/// For each rival def's diplomacy entry with a target faction, a random starting value is
		/// drawn. Relations start at that value, and the highest reachable diplomacy state is
		/// capped at the state that value maps to. Null entries and entries without a target are
		/// skipped.
		/// </summary>
		private void InitFactionsDiplomacy(GeoInitialWorldSetup.SimContext context)
		{
			foreach (GeoFaction faction in context.HumanRivalFactions)
			{
				List<DiplomacyRelation> diplomacyTable = faction.Def.DiplomacyTable;
				if (diplomacyTable != null)
				{
					foreach (DiplomacyRelation diplomacy in diplomacyTable)
					{
						if (diplomacy != null && !(diplomacy.WithFaction == null))
						{
							int relValue = diplomacy.FactionDiplomacy.RandomValue();
							GeoFaction otherFaction = context.Level.GetFaction(diplomacy.WithFaction);
							faction.Diplomacy.StartRelations(otherFaction, relValue);
							faction.Diplomacy.SetMaxDiplomacyState(otherFaction, faction.Diplomacy.GetDiplomacyState(relValue), true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Turns the chosen alien base into the palace: it is given to the level's alien faction,
		/// set to the palace base type and activated. The distance to the starting Phoenix base is
		/// logged.
		/// </summary>
		private void CreateAlienPalace(GeoInitialWorldSetup.SimContext context, GeoSite palaceSite)
		{
			if (palaceSite == null)
			{
				throw new Exception("Cannot find valid alien base site to place alien palace on!");
			}
			GeoAlienBase geoPalace = palaceSite.GetComponent<GeoAlienBase>();
			geoPalace.Site.Owner = context.Level.AlienFaction;
			geoPalace.SetInitialBaseType(geoPalace.AlienBaseDef.PalaceType, false);
			geoPalace.Site.ActivateSite();
			Debug.Log(string.Format("Created Alien Palace at {0}, {1} distance from Phoenix Base.", palaceSite.name, GeoMap.Distance(palaceSite.WorldPosition, context.StartingPhoenixBase.WorldPosition)), this);
		}

		/// <summary>
		/// The starting base is drawn at random from sites tagged StartingPhoenixBaseTag. If none
		/// carry the tag, an error is logged and every Phoenix-base site becomes a candidate. If
		/// there are no Phoenix-base sites at all, First throws.
		/// </summary>
		private void InitPhoenixBases(GeoInitialWorldSetup.SimContext context, IEnumerable<GeoInitialWorldSetup.SiteSimulatedData> phoenixBases)
		{
			List<GeoInitialWorldSetup.SiteSimulatedData> mainBase = (from s in phoenixBases
			where Enumerable.Contains<string>(s.SiteTags, this.StartingPhoenixBaseTag)
			select s).ToList<GeoInitialWorldSetup.SiteSimulatedData>();
			if (mainBase.Count == 0)
			{
				Debug.LogError("No phoenix bases are tagged with '" + this.StartingPhoenixBaseTag + "' as starting options.");
				mainBase = phoenixBases.ToList<GeoInitialWorldSetup.SiteSimulatedData>();
			}
			List<GeoInitialWorldSetup.SiteSimulatedData> startingPhoenixBaseList = new List<GeoInitialWorldSetup.SiteSimulatedData>();
			this.InitRandomFreeSites(context, mainBase, 1u, context.PhoenixFaction, GeoSiteType.PhoenixBase, startingPhoenixBaseList);
			context.StartingPhoenixBase = startingPhoenixBaseList.First<GeoInitialWorldSetup.SiteSimulatedData>();
			List<GeoInitialWorldSetup.SiteSimulatedData> discoveredBases = (from s in phoenixBases
			where Enumerable.Contains<string>(s.SiteTags, this.DiscoveredPhoenixBaseTag)
			select s).ToList<GeoInitialWorldSetup.SiteSimulatedData>();
			// The starting base is removed so it cannot also be counted among the discovered
			// bases.
			discoveredBases.Remove(context.StartingPhoenixBase);
			// Example: InitialPhoenixBasesCount 10 hands up to 9 discovered bases to the
			// environment faction. With a count of 0, the uint subtraction wraps to uint.MaxValue,
			// so all free discovered bases would be taken.
			this.InitRandomFreeSites(context, discoveredBases, this.InitialPhoenixBasesCount - 1u, context.EnvironmentFaction, GeoSiteType.PhoenixBase, null);
		}

		/// <summary>
		/// The generator nearest the starting Phoenix base is always activated for the aliens and
		/// counts as one of InitialActiveMistGeneratorsCount. Example: a count of 5 gives the
		/// nearest generator plus up to 4 random others. A count of 0 still activates the nearest
		/// one.
		/// </summary>
		private void InitMistGenerators(GeoInitialWorldSetup.SimContext context, IEnumerable<GeoInitialWorldSetup.SiteSimulatedData> mistGenerators)
		{
			List<GeoInitialWorldSetup.SiteSimulatedData> activeMistGenerators = new List<GeoInitialWorldSetup.SiteSimulatedData>();
			GeoInitialWorldSetup.SiteSimulatedData nearestMG = this.GetNearestSite(context.StartingPhoenixBase.WorldPosition, mistGenerators);
			context.NearestMistGenerator = nearestMG;
			activeMistGenerators.Add(nearestMG);
			uint initialCount = this.InitialActiveMistGeneratorsCount;
			if (initialCount > 0u)
			{
				initialCount -= 1u;
			}
			// The copy is shuffled, then the nearest generator is removed so it cannot be picked
			// twice.
			IList<GeoInitialWorldSetup.SiteSimulatedData> shuffled = UnityUtil.Shuffle<GeoInitialWorldSetup.SiteSimulatedData>(mistGenerators.ToList<GeoInitialWorldSetup.SiteSimulatedData>());
			shuffled.Remove(nearestMG);
			foreach (GeoInitialWorldSetup.SiteSimulatedData mg in shuffled)
			{
				if (mg.Owner != context.AlienFaction)
				{
					if (initialCount == 0u)
					{
						break;
					}
					initialCount -= 1u;
					activeMistGenerators.Add(mg);
				}
			}
			this.InitAllSites(activeMistGenerators, context.AlienFaction, GeoSiteType.MistGenerator);
			// Generators not picked above are still inactive and are parked under the environment
			// faction with the MistGenerator type.
			List<GeoInitialWorldSetup.SiteSimulatedData> inactiveMistGenerators = (from p in mistGenerators
			where p.IsInactive
			select p).ToList<GeoInitialWorldSetup.SiteSimulatedData>();
			this.InitAllSites(inactiveMistGenerators, context.EnvironmentFaction, GeoSiteType.MistGenerator);
		}

		/// <summary>
		/// Without the independent-haven database, every remaining active haven stays neutral. With
		/// it, tagged havens stay neutral, and untagged ones are reassigned to InactiveFaction (the
		/// owner every site starts with) and are therefore skipped at spawn.
		/// </summary>
		private void InitNeutralHavens(GeoInitialWorldSetup.SimContext context, IEnumerable<GeoInitialWorldSetup.SiteSimulatedData> neutralHavens)
		{
			List<GeoInitialWorldSetup.SiteSimulatedData> neutralHavensCandidates = new List<GeoInitialWorldSetup.SiteSimulatedData>(neutralHavens);
			if (this.IndependentlHavensDb == null)
			{
				this.InitAllSites(neutralHavensCandidates, context.NeutralFaction, GeoSiteType.Haven);
				return;
			}
			List<GeoInitialWorldSetup.SiteSimulatedData> independent = Enumerable.ToList<GeoInitialWorldSetup.SiteSimulatedData>(Enumerable.Where<GeoInitialWorldSetup.SiteSimulatedData>(neutralHavensCandidates, (GeoInitialWorldSetup.SiteSimulatedData t) => Enumerable.Any<string>(t.SiteTags)));
			this.InitAllSites(independent, context.NeutralFaction, GeoSiteType.Haven);
			neutralHavensCandidates.RemoveAll((GeoInitialWorldSetup.SiteSimulatedData s) => independent.Contains(s));
			this.InitAllSites(neutralHavensCandidates, context.InactiveFaction, GeoSiteType.Haven);
		}

		/// <summary>
		/// Picks the palace from alien-base sites, filtered by PalacePlacementSiteTag when that is
		/// set, then gives every other alien base (tagged or not) to the environment faction.
		/// </summary>
		private void InitAlienBases(GeoInitialWorldSetup.SimContext context, IEnumerable<GeoInitialWorldSetup.SiteSimulatedData> alienBases)
		{
			List<GeoInitialWorldSetup.SiteSimulatedData> validBases = alienBases.ToList<GeoInitialWorldSetup.SiteSimulatedData>();
			// Only sites carrying the palace tag are kept as palace candidates.
			if (!string.IsNullOrEmpty(this.PalacePlacementSiteTag))
			{
				validBases.RemoveAll((GeoInitialWorldSetup.SiteSimulatedData site) => !Enumerable.Contains<string>(site.SiteTags, this.PalacePlacementSiteTag));
			}
			GeoInitialWorldSetup.SiteSimulatedData palaceSimSite = null;
			GeoInitialWorldSetup.SiteSimulatedData phxBase = context.StartingPhoenixBase;
			// If any candidate lies beyond the minimum distance, the closer ones are dropped and a
			// random survivor is taken. Example: with min 1000 and distances 800, 1200 and 3000,
			// the pick is between 1200 and 3000. A site at exactly the minimum distance is not
			// removed.
			if (validBases.Any((GeoInitialWorldSetup.SiteSimulatedData s) => GeoMap.Distance(s.WorldPosition, phxBase.WorldPosition) > this.PalacePlacementMinDistance))
			{
				validBases.RemoveAll((GeoInitialWorldSetup.SiteSimulatedData s) => GeoMap.Distance(s.WorldPosition, phxBase.WorldPosition) < this.PalacePlacementMinDistance);
				palaceSimSite = UnityUtil.GetRandomElement<GeoInitialWorldSetup.SiteSimulatedData>(validBases, null);
			}
			else
			{
				// If no candidate is far enough, the farthest one is used. Example: distances 800
				// and 900 pick the 900 site.
				palaceSimSite = (from s in validBases
				orderby GeoMap.Distance(s.WorldPosition, phxBase.WorldPosition) descending
				select s).FirstOrDefault<GeoInitialWorldSetup.SiteSimulatedData>();
			}
			if (palaceSimSite == null)
			{
				throw new Exception("Cannot find valid alien base site to place alien palace on!");
			}
			context.Palace = palaceSimSite;
			this.InitSite(context.Palace, context.AlienFaction, GeoSiteType.AlienBase);
			// Rebuilt from the full alien-base list so that untagged bases are also assigned to
			// the environment faction.
			validBases = alienBases.ToList<GeoInitialWorldSetup.SiteSimulatedData>();
			validBases.Remove(palaceSimSite);
			this.InitAllSites(validBases, context.EnvironmentFaction, GeoSiteType.AlienBase);
		}

		/// <summary>
		/// Claims up to two of the scavenging sites closest to the starting Phoenix base for the
		/// environment faction. The query runs again each pass, and the site claimed in the
		/// previous pass no longer counts as inactive, so the next nearest is chosen. The loop
		/// stops early if none are left.
		/// </summary>
		private void InitTutorialSites(GeoInitialWorldSetup.SimContext context, IEnumerable<GeoInitialWorldSetup.SiteSimulatedData> freeSites)
		{
			GeoInitialWorldSetup.SiteSimulatedData nearPhoenixBase = context.StartingPhoenixBase;
			for (int i = 0; i < 2; i++)
			{
				GeoInitialWorldSetup.SiteSimulatedData closestSite = (from s in freeSites
				where s.IsInactive
				select s).OrderBy((GeoInitialWorldSetup.SiteSimulatedData s) => GeoMap.Distance(nearPhoenixBase.WorldPosition, s.WorldPosition)).FirstOrDefault<GeoInitialWorldSetup.SiteSimulatedData>();
				if (closestSite == null)
				{
					break;
				}
				this.InitSite(closestSite, context.EnvironmentFaction, GeoSiteType.None);
			}
		}

		/// <summary>
		/// Creates one record per scene site, owned by the inactive faction, and sorts it into the
		/// neutral-by-type and potential-by-faction lookups used by the placement steps.
		/// </summary>
		private void CreateSiteSites(GeoInitialWorldSetup.SimContext context, IEnumerable<GeoSiteSceneDef.SiteInfo> sites, MultiDictionary<GeoSiteType, GeoInitialWorldSetup.SiteSimulatedData> neutralsByType, MultiDictionary<GeoFaction, GeoInitialWorldSetup.SiteSimulatedData> potentialsByFaction, List<GeoInitialWorldSetup.SiteSimulatedData> createdSites)
		{
			foreach (GeoSiteSceneDef.SiteInfo siteInfo in sites)
			{
				GeoInitialWorldSetup.SiteSimulatedData simSite = new GeoInitialWorldSetup.SiteSimulatedData(siteInfo);
				simSite.Owner = context.InactiveFaction;
				createdSites.Add(simSite);
				bool isNeutralType = siteInfo.PotentialFactions.Length == 0 || siteInfo.PotentialFactions.Contains(context.NeutralFaction.Def);
				if (isNeutralType)
				{
					neutralsByType[siteInfo.Type].Add(simSite);
				}
				if (siteInfo.Type != GeoSiteType.PhoenixBase && siteInfo.Type != GeoSiteType.Scavenging)
				{
					foreach (GeoFactionDef def in siteInfo.PotentialFactions)
					{
						GeoFaction faction = context.Level.GetFaction(def);
						potentialsByFaction[faction].Add(simSite);
					}
				}
			}
		}

		/// <summary>
		/// Assigns the same owner, and the type unless it is None, to every site in the list,
		/// whatever its current owner.
		/// </summary>
		private void InitAllSites(IList<GeoInitialWorldSetup.SiteSimulatedData> sites, GeoFaction owner, GeoSiteType type = GeoSiteType.None)
		{
			if (sites.Count == 0)
			{
				return;
			}
			for (int i = 0; i < sites.Count; i++)
			{
				this.InitSite(sites[i], owner, type);
			}
		}

		/// <summary>
		/// Draws random sites without replacement from a copy of the list, so the caller's list is
		/// untouched. Already active sites are dropped without using up the count. Example: count 3
		/// over 5 candidates, one of them active, still yields 3 picks. The draw stops early when
		/// candidates run out.
		/// </summary>
		private void InitRandomFreeSites(GeoInitialWorldSetup.SimContext context, IList<GeoInitialWorldSetup.SiteSimulatedData> sites, uint count, GeoFaction owner, GeoSiteType type = GeoSiteType.None, IList<GeoInitialWorldSetup.SiteSimulatedData> outSelectedSites = null)
		{
			if (sites.Count == 0)
			{
				return;
			}
			List<GeoInitialWorldSetup.SiteSimulatedData> inactiveSites = new List<GeoInitialWorldSetup.SiteSimulatedData>(sites);
			int i = 0;
			while ((long)i < (long)((ulong)count) && 0 < inactiveSites.Count)
			{
				int index = UnityEngine.Random.Range(0, inactiveSites.Count);
				GeoInitialWorldSetup.SiteSimulatedData site = inactiveSites[index];
				if (site.IsInactive)
				{
					this.InitSite(site, owner, type);
					if (outSelectedSites != null)
					{
						outSelectedSites.Add(site);
					}
				}
				else
				{
					// Cancels the increment below so a skipped active site does not count toward
					// the requested number.
					i--;
				}
				inactiveSites.RemoveAt(index);
				i++;
			}
		}

		/// <summary>
		/// Sets the owner, and the type when it is not None, and draws a new random seed.
		/// UnityEngine.Random.Range with int arguments excludes the upper bound, so int.MaxValue
		/// itself is never produced.
		/// </summary>
		private void InitSite(GeoInitialWorldSetup.SiteSimulatedData site, GeoFaction owner, GeoSiteType type = GeoSiteType.None)
		{
			site.Owner = owner;
			if (type != GeoSiteType.None)
			{
				site.SiteType = type;
			}
			site.RandomSeed = UnityEngine.Random.Range(-2147483648, 2147483647);
		}

		/// <summary>
		/// Each human rival with at least one candidate site gets exactly one starting haven.
		/// Rivals with no candidates get none.
		/// </summary>
		private void InitFactionsStartingPoints(GeoInitialWorldSetup.SimContext context, MultiDictionary<GeoFaction, GeoInitialWorldSetup.SiteSimulatedData> potentialsByFaction)
		{
			List<GeoInitialWorldSetup.SiteSimulatedData> allStartingSites = new List<GeoInitialWorldSetup.SiteSimulatedData>();
			foreach (GeoFaction faction in context.HumanRivalFactions)
			{
				List<GeoInitialWorldSetup.SiteSimulatedData> potentialSites = potentialsByFaction[faction];
				if (potentialSites.Count != 0)
				{
					if (allStartingSites.Count == 0)
					{
						// The first rival with candidates picks any site; each later rival picks
						// again, without repeats, until its site is at least
						// FactionStartingSafeRange from every start chosen so far. If no site
						// qualifies, the last pick is kept.
						GeoInitialWorldSetup.SiteSimulatedData simSite = potentialSites[UnityEngine.Random.Range(0, potentialSites.Count)];
						simSite.Owner = faction;
						simSite.SiteType = GeoSiteType.Haven;
						allStartingSites.Add(simSite);
					}
					else
					{
						GeoInitialWorldSetup.SiteSimulatedData newStartingSite = null;
						List<GeoInitialWorldSetup.SiteSimulatedData> remainingSites = new List<GeoInitialWorldSetup.SiteSimulatedData>(potentialSites);
						bool isValid = true;
						while (isValid && remainingSites.Count > 0)
						{
							int pickIndex = UnityEngine.Random.Range(0, remainingSites.Count);
							newStartingSite = remainingSites[pickIndex];
							remainingSites.RemoveAt(pickIndex);
							isValid = false;
							foreach (GeoInitialWorldSetup.SiteSimulatedData otherStart in allStartingSites)
							{
								if (GeoMap.Distance(otherStart.WorldPosition, newStartingSite.WorldPosition) < this.FactionStartingSafeRange)
								{
									isValid = true;
									break;
								}
							}
						}
						if (newStartingSite != null)
						{
							newStartingSite.Owner = faction;
							newStartingSite.SiteType = GeoSiteType.Haven;
							allStartingSites.Add(newStartingSite);
						}
					}
				}
			}
		}

		/// <summary>
		/// Expansion happens only when the step has reached ExpansionStepNext. Success schedules
		/// the next attempt ExpansionRate steps later, and failure retries on the next step.
		/// Example: rate 3 at step 3 schedules step 6, or step 4 if expansion fails. Combat rating
		/// and search range grow every step regardless.
		/// </summary>
		private void SimulateFactionStep(GeoInitialWorldSetup.SimContext context, uint step, GeoFaction faction, IList<GeoInitialWorldSetup.SiteSimulatedData> factionSites, GeoInitialWorldSetup.FactionSimInfo simInfo)
		{
			if (simInfo.ExpansionStepNext <= step)
			{
				simInfo.ExpansionStepNext = step + faction.Def.ExpansionRate;
				if (!this.ExpandFaction(context, faction, factionSites, simInfo))
				{
					simInfo.ExpansionStepNext = step + 1u;
				}
			}
			// factionSites is the live list, so sites gained this step already raise the rating.
			// Example: 4 sites at 2 per site adds 8.
			simInfo.CombatRating += factionSites.Count * faction.Def.CombatRatingPerSite;
			// Search range grows by the def's increment each step but never beyond MaxSearchRange.
			simInfo.SearchRange = new EarthUnits(Mathf.Min(simInfo.SearchRange.Value + faction.Def.IncrementSearchRange.Value, faction.Def.MaxSearchRange.Value));
		}

		/// <summary>
		/// Returns false when the chosen action finds no target, which makes SimulateFactionStep
		/// retry on the next step.
		/// </summary>
		private bool ExpandFaction(GeoInitialWorldSetup.SimContext context, GeoFaction faction, IList<GeoInitialWorldSetup.SiteSimulatedData> factionSites, GeoInitialWorldSetup.FactionSimInfo simInfo)
		{
			this._activeInRangeCached.Clear();
			this._inactiveInRangeCached.Clear();
			this.FindHavensInRange(faction, context, factionSites, simInfo.SearchRange, this._activeInRangeCached, this._inactiveInRangeCached);
			// Random.Range with int arguments excludes the upper bound. Example: Aggression 20
			// draws from 0 to 19, so 11 of the 20 outcomes (0 to 10) lead to peaceful expansion.
			// With Aggression 11 or less, every draw takes this branch.
			if (UnityEngine.Random.Range(0, faction.Def.Aggression) <= 10)
			{
				// The peaceful branch only claims inactive, untagged havens in range that list
				// this faction as a potential owner.
				if (this._inactiveInRangeCached[faction].Count == 0)
				{
					return false;
				}
				GeoInitialWorldSetup.SiteSimulatedData site = this._inactiveInRangeCached[faction][UnityEngine.Random.Range(0, this._inactiveInRangeCached[faction].Count)];
				if (!this._completeSimulation)
				{
					this.LogSimulation(string.Format("{0} -> Expand; Total: {1}", faction, factionSites.Count), this);
				}
				if (!site.IsInactive)
				{
					this._simulationSitesByFaction[site.Owner].Remove(site);
					// The previous owner is remembered in KnownByFaction, which CreateInstanceData
					// later turns into visible, inspected and visited faction data on the spawned
					// site.
					Global.AddNotContained<GeoFaction>(site.KnownByFaction, site.Owner);
				}
				site.Owner = faction;
				site.SiteType = GeoSiteType.Haven;
				factionSites.Add(site);
			}
			else
			{
				bool captured = false;
				// A takeover needs combat rating above TakeoverCost, and the cost is paid back out
				// of the rating on success.
				if (faction.Def.TakeoverCost < simInfo.CombatRating)
				{
					List<GeoInitialWorldSetup.SiteSimulatedData> takeoverCandidates = new List<GeoInitialWorldSetup.SiteSimulatedData>(60);
					foreach (GeoFaction takeoverCandidateFaction in this._activeInRangeCached.Keys)
					{
						// Only other human rivals that hold more than one site are valid targets,
						// so a takeover never strips a rival of its last site.
						if (takeoverCandidateFaction != faction && this.IsHumanRivalFaction(takeoverCandidateFaction) && this._simulationSitesByFaction[takeoverCandidateFaction].Count > 1)
						{
							takeoverCandidates.AddRange(this._activeInRangeCached.GetList(takeoverCandidateFaction, false));
						}
					}
					if (takeoverCandidates.Count > 0)
					{
						GeoInitialWorldSetup.SiteSimulatedData takenSite = takeoverCandidates[UnityEngine.Random.Range(0, takeoverCandidates.Count)];
						if (!this._completeSimulation)
						{
							this.LogSimulation(string.Format("{0} -> Takeover from {1}; Total: {2}", faction, takenSite.Owner, factionSites.Count), this);
						}
						this._simulationSitesByFaction[takenSite.Owner].Remove(takenSite);
						Global.AddNotContained<GeoFaction>(takenSite.KnownByFaction, takenSite.Owner);
						takenSite.Owner = faction;
						factionSites.Add(takenSite);
						captured = true;
						simInfo.CombatRating -= faction.Def.TakeoverCost;
					}
				}
				// If no takeover happened, the faction absorbs a random active neutral haven in
				// range. If there is none, expansion fails.
				if (!captured)
				{
					if (this._activeInRangeCached[context.NeutralFaction].Count == 0)
					{
						if (!this._completeSimulation)
						{
							this.LogSimulation(string.Format("{0} -> Failed expand; Total: {1}", faction, factionSites.Count), this);
						}
						return false;
					}
					GeoInitialWorldSetup.SiteSimulatedData neutralSite = this._activeInRangeCached[context.NeutralFaction][UnityEngine.Random.Range(0, this._activeInRangeCached[context.NeutralFaction].Count)];
					if (!this._completeSimulation)
					{
						this.LogSimulation(string.Format("{0} -> Neutral; Total: {1}", faction, factionSites.Count), null);
					}
					this._simulationSitesByFaction[neutralSite.Owner].Remove(neutralSite);
					Global.AddNotContained<GeoFaction>(neutralSite.KnownByFaction, neutralSite.Owner);
					neutralSite.Owner = faction;
					factionSites.Add(neutralSite);
				}
			}
			return true;
		}

		/// <summary>
		/// Compares by def, so any GeoFaction built from a def listed in HumanRivalFactions counts.
		/// </summary>
		private bool IsHumanRivalFaction(GeoFaction faction)
		{
			return this.HumanRivalFactions.Contains(faction.Def);
		}

		/// <summary>
		/// Searches around every site the faction owns. Active havens in range are grouped under
		/// their current owner. Inactive, untagged havens are listed under each faction that may
		/// own them, so the caller looks up its own faction's entry.
		/// </summary>
		private void FindHavensInRange(GeoFaction forFaction, GeoInitialWorldSetup.SimContext context, IList<GeoInitialWorldSetup.SiteSimulatedData> searchSites, EarthUnits searchRange, MultiDictionary<GeoFaction, GeoInitialWorldSetup.SiteSimulatedData> activeInRange, MultiDictionary<GeoFaction, GeoInitialWorldSetup.SiteSimulatedData> inactiveInRange)
		{
			foreach (GeoInitialWorldSetup.SiteSimulatedData srcSite in searchSites)
			{
				foreach (GeoInitialWorldSetup.SiteSimulatedData site in this.GetSitesInRange(context, srcSite.WorldPosition, searchRange))
				{
					if (site.SiteType == GeoSiteType.Haven)
					{
						if (!site.IsInactive)
						{
							activeInRange[site.Owner].Add(site);
						}
						else if (site.IsFreeForTakeOver)
						{
							foreach (GeoFactionDef def in site.SiteInfo.PotentialFactions)
							{
								GeoFaction faction = context.Level.GetFaction(def);
								inactiveInRange[faction].Add(site);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns nothing for a zero or negative range. Otherwise it scans all sites, including
		/// the source site itself at distance 0, and the range is inclusive.
		/// </summary>
		private IEnumerable<GeoInitialWorldSetup.SiteSimulatedData> GetSitesInRange(GeoInitialWorldSetup.SimContext context, Vector3 globePos, EarthUnits surfaceSearchRange)
		{
			if (surfaceSearchRange <= EarthUnits.Zero)
			{
				return Enumerable.Empty<GeoInitialWorldSetup.SiteSimulatedData>();
			}
			return Enumerable.Where<GeoInitialWorldSetup.SiteSimulatedData>(context.AllSites, (GeoInitialWorldSetup.SiteSimulatedData s) => GeoMap.Distance(globePos, s.WorldPosition) <= surfaceSearchRange);
		}

		/// <summary>
		/// Linear scan with a strict comparison, so on a tie the first site in enumeration order
		/// wins. An empty input returns null.
		/// </summary>
		private GeoInitialWorldSetup.SiteSimulatedData GetNearestSite(Vector3 position, IEnumerable<GeoInitialWorldSetup.SiteSimulatedData> sites)
		{
			GeoInitialWorldSetup.SiteSimulatedData closest = null;
			EarthUnits closestDist = new EarthUnits(float.MaxValue);
			foreach (GeoInitialWorldSetup.SiteSimulatedData site in sites)
			{
				EarthUnits siteDist = GeoMap.Distance(site.WorldPosition, position);
				if (siteDist < closestDist)
				{
					closestDist = siteDist;
					closest = site;
				}
			}
			return closest;
		}

		private void LogSimulation(string message, UnityEngine.Object context)
		{
			Debug.Log(message, context);
		}

		/// <summary>
		/// Owner given to every site record before placement. Records owned by it count as inactive
		/// and are never spawned.
		/// </summary>
		[Header("Factions:")]
		public GeoFactionDef InactiveFaction;

		public GeoFactionDef PhoenixFaction;

		public GeoFactionDef NeutralFaction;

		public GeoFactionDef AlienFaction;

		public GeoFactionDef EnvironmentFaction;

		/// <summary>
		/// Only these factions take part in the expansion steps; each gets its own FactionSimInfo.
		/// </summary>
		public GeoFactionDef[] SimulatedFactions;

		/// <summary>
		/// These factions receive starting havens and diplomacy setup, and are the only valid
		/// takeover targets.
		/// </summary>
		public GeoFactionDef[] HumanRivalFactions;

		/// <summary>
		/// Upper bound on havens given to the neutral faction before simulation, drawn only from
		/// tagged havens.
		/// </summary>
		[Header("Initial setup:")]
		public uint InitialNeutralHavenCount = 50u;

		public uint InitialScavengingSiteCount = 100u;

		public uint InitialPhoenixBasesCount = 10u;

		public uint InitialMistGeneratorsCount = 20u;

		/// <summary>
		/// Includes the generator nearest the starting Phoenix base, which is always activated.
		/// </summary>
		public uint InitialActiveMistGeneratorsCount = 5u;

		/// <summary>
		/// Minimum distance each later rival start tries to keep from earlier starts.
		/// </summary>
		public EarthUnits FactionStartingSafeRange = new EarthUnits(5000f);

		public GeoPhoenixBaseTemplate[] PhoenixBaseTemplates;

		public GeoPhoenixBaseTemplate StartingBaseTemplate;

		/// <summary>
		/// Tag that marks Phoenix-base sites eligible as the starting base.
		/// </summary>
		public string StartingPhoenixBaseTag;

		public string DiscoveredPhoenixBaseTag;

		/// <summary>
		/// When null, independent-haven handling is skipped and every remaining active haven stays
		/// with the neutral faction.
		/// </summary>
		public HavenSettingDbDef IndependentlHavensDb;

		public EarthUnits PalacePlacementMinDistance = new EarthUnits(1000f);

		[Tooltip("Optional tag for valid sites to pick for Alien Palace placement")]
		public string PalacePlacementSiteTag;

		[Header("Simulation:")]
		[Tooltip("How much time budged in seconds per frame is given for simulation")]
		public float TimeSliceSeconds = 0.1f;

		/// <summary>
		/// Clearing this pauses the step loop without ending the coroutine.
		/// </summary>
		public bool RunSimulation = true;

		public uint StepsToSimulate = 10u;

		[Header("Alien Faction setup")]
		public uint InitialAlienNests = 2u;

		public EarthUnits InitialAlienNestsRange = new EarthUnits(500f);

		public float InitialMistExpansionDays = 7f;

		/// <summary>
		/// Expansion log messages are written only while this is false.
		/// </summary>
		private bool _completeSimulation = true;

		/// <summary>
		/// Public step counter that drives Progress and the loop condition.
		/// </summary>
		public uint CurrentStep;

		[Header("Initial Phoenix Base setup")]
		public int NearestHavensToReveal = 1;

		public int NearestScavengingToReveal = 1;

		/// <summary>
		/// Live per-owner lists of active site records, shared by SimulateFactionStep and
		/// ExpandFaction.
		/// </summary>
		private MultiDictionary<GeoFaction, GeoInitialWorldSetup.SiteSimulatedData> _simulationSitesByFaction;

		/// <summary>
		/// Scratch lookups reused and cleared at the start of each ExpandFaction call.
		/// </summary>
		private MultiDictionary<GeoFaction, GeoInitialWorldSetup.SiteSimulatedData> _activeInRangeCached;

		private MultiDictionary<GeoFaction, GeoInitialWorldSetup.SiteSimulatedData> _inactiveInRangeCached;

		/// <summary>
		/// Per-faction name and motto cycles; they live on the component, so they persist across
		/// calls.
		/// </summary>
		private Dictionary<GeoFaction, GeoInitialWorldSetup.HavenNameAndMotoEnumerators> _siteNamesAndMotoes = new Dictionary<GeoFaction, GeoInitialWorldSetup.HavenNameAndMotoEnumerators>();

		/// <summary>
		/// Mutable plan for one scene site during setup: its owner, final type, seed and the
		/// factions that have owned it.
		/// </summary>
		private class SiteSimulatedData
		{
			public HashSet<GeoFaction> KnownByFaction { get; private set; } = new HashSet<GeoFaction>();

			public GeoSiteSceneDef.SiteInfo SiteInfo { get; private set; }

			public Vector3 WorldPosition { get; private set; }

			public GeoFaction Owner;

			public GeoSiteType SiteType;

			public int RandomSeed;

			public IEnumerable<string> SiteTags
			{
				get
				{
					return this.SiteInfo.SiteTags;
				}
			}

			public bool IsInactive
			{
				get
				{
					// A null owner also counts as inactive.
					return this.Owner == null || this.Owner.IsInactiveFaction;
				}
			}

			/// <summary>
			/// Tagged sites are excluded, so they are never claimed by the peaceful expansion
			/// branch.
			/// </summary>
			public bool IsFreeForTakeOver
			{
				get
				{
					return this.IsInactive && !Enumerable.Any<string>(this.SiteTags);
				}
			}

			public bool IsOwnedByHumanRivalFaction(GeoInitialWorldSetup.SimContext context)
			{
				return !this.IsInactive && Enumerable.Contains<GeoFaction>(context.HumanRivalFactions, this.Owner);
			}

			public SiteSimulatedData(GeoSiteSceneDef.SiteInfo info)
			{
				this.SiteInfo = info;
				this.SiteType = info.Type;
				this.WorldPosition = this.SiteInfo.WorldPosition;
			}

			/// <summary>
			/// Each faction in KnownByFaction is recorded as having inspected, seen and visited the
			/// site. Owner.Def is read directly, so this is only called for active records with an
			/// owner.
			/// </summary>
			public GeoSiteInstaceData CreateInstanceData()
			{
				List<GeoSiteFactionData> factionsData = Enumerable.ToList<GeoSiteFactionData>(Enumerable.Select<GeoFaction, GeoSiteFactionData>(this.KnownByFaction, (GeoFaction f) => new GeoSiteFactionData(f.Def.PPFactionDef)
				{
					Inspected = true,
					Visible = true,
					Visited = true
				}));
				return new GeoSiteInstaceData
				{
					Rot = this.SiteInfo.Rotation,
					Name = this.SiteInfo.SiteName,
					SiteType = this.SiteType,
					SiteTags = new List<string>(this.SiteTags),
					TacUnits = new List<GeoTacUnit>(),
					FactionsData = factionsData,
					Addons = new List<GeoSiteAddonDef>(),
					OwnerFactionDef = this.Owner.Def,
					RandomSeed = this.RandomSeed
				};
			}
		}

		/// <summary>
		/// A reference type, so changes made in SimulateFactionStep persist in the factionTraits
		/// dictionary between steps.
		/// </summary>
		private class FactionSimInfo
		{
			public uint ExpansionStepNext;

			public int CombatRating;

			public EarthUnits SearchRange = new EarthUnits(300f);
		}

		/// <summary>
		/// State shared by the planning and instantiation methods of one run. StartingPhoenixBase
		/// and Palace are filled in during placement and compared against later.
		/// </summary>
		private class SimContext
		{
			public GeoLevelController Level;

			public GeoFaction InactiveFaction;

			public GeoFaction NeutralFaction;

			public GeoFaction PhoenixFaction;

			public GeoFaction AlienFaction;

			public GeoFaction EnvironmentFaction;

			public GeoFaction[] HumanRivalFactions;

			public List<GeoInitialWorldSetup.SiteSimulatedData> AllSites;

			public GeoInitialWorldSetup.SiteSimulatedData StartingPhoenixBase;

			public GeoInitialWorldSetup.SiteSimulatedData Palace;

			public GeoInitialWorldSetup.SiteSimulatedData NearestMistGenerator;
		}

		public class HavenNameAndMoto
		{
			public LocalizedTextBind Name;

			public LocalizedTextBind Motto;
		}

		/// <summary>
		/// Endless cursors over one faction's shuffled names and mottos.
		/// </summary>
		private class HavenNameAndMotoEnumerators
		{
			public IEnumerator<LocalizedTextBind> NameEnum;

			public IEnumerator<LocalizedTextBind> MotoEnum;
		}
	}
}
