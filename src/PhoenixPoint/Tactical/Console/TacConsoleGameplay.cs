/*
 * Gameplay cheat and debug commands for a tactical mission, each a public static method tagged
 * with ConsoleCommand that receives the IConsole and parsed arguments. Most commands find the
 * tactical level through GameUtl.CurrentLevel, pick the actor, item or grid cell under the mouse
 * with TacticalView.SelectAtCursor, and then change health, statuses, stats, faction, position,
 * inventory or abilities, or print debug text. The private helpers GetLevel, GetView,
 * GetActorUnderCursor and GetStatusDef share these lookups, and the class keeps no state between
 * calls. Problems are reported either as a console line followed by an early return, or by
 * throwing ConsoleCommandException. Many commands end with ResetViewState so the view reflects the
 * changed actor.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities.Abilities;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Levels;
using Base.UI;
using Base.UI.MessageBox;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.AI;
using PhoenixPoint.Tactical.AI.Considerations;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.TacticalLevelLights;
using PhoenixPoint.Tactical.View;
using PhoenixPoint.Tactical.View.ViewControllers;
using UnityEngine;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using Base.Rendering;
using Base.Rendering.ObjectRendering;

namespace PhoenixPoint.Tactical.Console
{
    /// <summary>
    /// Has no fields: every command resolves the current level and view again on each call, so
    /// nothing is carried from one command to the next.
    /// </summary>
    public static class TacConsoleGameplay
    {
        /// <summary>
        /// The null-conditional chain returns null when no level is loaded or the level has no
        /// TacticalLevelController, which SetFaction checks for outside tactical.
        /// </summary>
        private static TacticalLevelController GetLevel()
        {
            return GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>();
        }

        /// <summary>
        /// Same lookup one step further, to the controller's View; it is null outside a tactical
        /// level, and most commands test for that before doing anything.
        /// </summary>
        private static TacticalView GetView()
        {
            return GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>()?.View;
        }

        /// <summary>
        /// Prints a message when nothing is under the cursor and returns null, so callers only need
        /// a null check and can return without printing again.
        /// </summary>
        private static TacticalActorBase GetActorUnderCursor(IConsole console)
        {
            var tacticalView = GetView();

            SelectionInfo selectionInfo = tacticalView.SelectAtCursor();
            if (selectionInfo.Actor == null)
            {
                console.WriteLine("No actor under the cursor");
            }
            return selectionInfo.Actor;
        }

        /// <summary>
        /// Maps a status name, lowered with ToLower so case does not matter, to one of four debug
        /// defs stored in the actor's SharedData: stun, mindcontrol, poison or frenzy. For example
        /// "Stun" becomes "stun" and selects DebugStunStatusDef. Any other name prints "Invalid
        /// status" and returns null, which ApplyStatus and UnapplyStatus treat as a reason to stop.
        /// </summary>
        private static StatusDef GetStatusDef(IConsole console, TacticalActor actor, string statusName)
        {
            SharedData sharedData = actor.SharedData;
            StatusDef status = null;
            switch (statusName.ToLower())
            {
                case "stun":
                    status = sharedData.DebugStunStatusDef;
                    break;
                case "mindcontrol":
                    status = sharedData.DebugAlienMindControlStatusDef;
                    break;
                case "poison":
                    status = sharedData.DebugPoisonStatusDef;
                    break;
                case "frenzy":
                    status = sharedData.DebugFrenzyStatusDef;
                    break;
                default:
                    console.WriteLine("Invalid status: " + statusName);
                    break;
            }

            return status;
        }

        [ConsoleCommand(Command = "illumination", Description = "Check illumination factor for selected character at mouse cursor position.")]
        public static void Illumination(IConsole console)
        {
            var tacticalView = GetView();
            if (tacticalView == null)
            {
                return;
            }

            // The light manager is read from the same object that holds the view.
            var lightManager = tacticalView.GetComponent<LevelLightsManager>();

            // Night vision belongs to the selected actor, the viewer, and is only used in the
            // branch where another actor is under the cursor.
            float nightVision = TacticalFactionVision.GetNightVisionValue(tacticalView.SelectedActor);
            SelectionInfo selectionInfo = tacticalView.SelectAtCursor();

            // Two cases: with an actor under the cursor, report how far the selected actor can
            // perceive it; with empty ground and a selected actor, report the light the selected
            // actor would get on that cell.
            if (selectionInfo.Actor)
            {
                float sizeVisibility = TacticalFactionVision.GetSizeAndStealthVisibilityMultiplier(selectionInfo.Actor);
                var factor = lightManager.GetIlluminationFactorFor(selectionInfo.Actor);

                console.WriteLine($"Illumination is {factor:0.00} for {selectionInfo.Actor}; Size and stealth modifier: {sizeVisibility:0.00}");
                console.WriteLine($">> Selected: {tacticalView.SelectedActor}; Perception range: {tacticalView.SelectedActor.CharacterStats.Perception.IntValue}; Night vision: {nightVision:0.00}");

                // Perception range is the brighter of light factor and night vision, times the
                // target's size and stealth multiplier, times the viewer's Perception stat.
                // Example: factor 0.4, night vision 0.6, multiplier 1.2, perception 20 gives 0.6 ×
                // 1.2 × 20 = 14.4.
                var basePerception = Mathf.Max(factor, nightVision) * sizeVisibility * tacticalView.SelectedActor.CharacterStats.Perception;
                console.WriteLine($">> Resulting perception range: {basePerception:0.00}; Range to target: {Vector3.Distance(tacticalView.SelectedActor.VisionPoint, selectionInfo.Actor.VisionPoint):0.00}");

                // mist blobs
                var cast = new PhysicsCast();
                // Collecting every hit rather than the first, ordered by distance, means
                // Results[0] is the mist blob nearest the viewer and Count is the number of blobs
                // on the line of sight.
                cast.SingleResult = false;
                cast.SetOrderByDistance(); // vision 'ray' line
                cast.LayerMask = UnityLayers.Mist.Mask;
                cast.SetLine(tacticalView.SelectedActor.VisionPoint, selectionInfo.Actor.VisionPoint);
                cast.Cast();

                if (cast.Results.Count > 0)
                {
                    // Starting at 1 means a blob with no VisibilityCostFactor, or with a factor
                    // under 1, never makes the per-blob cost smaller than its base value; only
                    // denser mist raises it.
                    var maxDensity = 1f;
                    foreach (var result in cast.Results)
                    {
                        var mVisibilityCostFactor = result.Collider.GetComponent<VisibilityCostFactor>();
                        if (mVisibilityCostFactor)
                        {
                            maxDensity = Mathf.Max(mVisibilityCostFactor.Factor, maxDensity);
                        }
                    }

                    // Sight reaches the first blob unhindered. The rest of the range is reduced by
                    // blob count × MistBlobPerceptionRangeCost × densest factor and clamped at 0.
                    // Example: base 14.4, first blob at 5, two blobs, cost 3, density 1.5: 9.4 − 9
                    // = 0.4, so the final range is 5.4. With a larger cost the range stops at 5.
                    var mistDistance = cast.Results[0].Distance;
                    var currentRange = basePerception - mistDistance;
                    currentRange = Global.ClampLow(currentRange - (cast.Results.Count * tacticalView.SelectedActor.TacticalPerceptionBase.MistBlobPerceptionRangeCost) * maxDensity, 0);
                    var finalRange = mistDistance + currentRange;

                    console.WriteLine($">> Final perception range including mist: {finalRange:0.00}; Mist blobs hit: {cast.Results.Count}");
                }
            }
            else if(tacticalView.SelectedActor)
            {
                // ActionGridPos is the grid cell under the cursor, so this predicts the
                // illumination the selected actor would have if it stood there, not where it
                // stands now.
                var factor = lightManager.CalculateIlluminationForActor(tacticalView.SelectedActor, selectionInfo.ActionGridPos);
                console.WriteLine($"Illumination will be {factor:0.00} for {tacticalView.SelectedActor} at {selectionInfo.ActionGridPos}");
            }
        }

        [ConsoleCommand(Command = "list_actors", Description = "(detailed) [faction] displays list of all actors.")]
        public static void ListActors(IConsole console, bool detailed, params string[] args)
        {
            var tacticalLevel = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>();

            // Defaults to every TacticalActor on the map; a faction argument replaces this list.
            var actors = tacticalLevel.Map.GetActors<TacticalActor>();
            string facName = "All";
            // Only the first extra argument is read, as a faction command name resolved by
            // GetFactionByCommandName; the faction def's name replaces "All" in the header.
            if (args.Length != 0)
            {
                var fac = tacticalLevel.GetFactionByCommandName(args[0]);
                facName = fac.TacticalFactionDef.GetName();
                actors = tacticalLevel.Map.GetTacActors<TacticalActor>(fac);
            }
            console.WriteLine("Actors list for " + facName + ":");
            if (detailed)
            {
                foreach (var a in actors)
                {
                    WriteActorDetails(console, a, "");
                }
            }
            else
            {
                // The short form prints all names on one comma-separated line; the detailed form
                // prints one debug block per actor.
                var builder = string.Join(",", actors.Select(a => a.name));
                console.WriteLine(builder);
            }
        }
        /// <summary>
        /// Captures the actor's WriteDebugInfo text into a string, then drops the lines for
        /// rotation, addons, stats, inventory and contribution history before printing.
        /// </summary>
        public static void WriteActorDetails(IConsole console, TacticalActorBase actor, string preffix = "")
        {
            var writer = new StringWriter();
            actor.WriteDebugInfo(writer, preffix);
            var actorDetails = writer.ToString();
            // Multiline mode makes ^ and $ match at each line, and the trailing \n in the pattern
            // removes the line break too, so no blank lines are left. A matching last line that
            // has no newline after it is kept.
            actorDetails = Regex.Replace(actorDetails, @"^.*Rot:.*$\n", "", RegexOptions.Multiline);
            actorDetails = Regex.Replace(actorDetails, @"^.*Addons:.*$\n", "", RegexOptions.Multiline);
            actorDetails = Regex.Replace(actorDetails, @"^.*Stats:.*$\n", "", RegexOptions.Multiline);
            actorDetails = Regex.Replace(actorDetails, @"^.*Inventory:.*$\n", "", RegexOptions.Multiline);
            actorDetails = Regex.Replace(actorDetails, @"^.*Contribution History:.*$\n", "", RegexOptions.Multiline);
            console.WriteLine(actorDetails);
        }

        /// <summary>
        /// Adds the amount straight to the Health of whatever actor is under the cursor. Prints a
        /// message when nothing is there; does nothing outside tactical.
        /// </summary>
        [ConsoleCommand(Command = "heal", Description = "(amount) - heal the actor under the cursor")]
        public static void HealActor(IConsole console, int amount)
        {
            var tacticalView = GetView();
            if (tacticalView != null)
            {
                SelectionInfo selectionInfo = tacticalView.SelectAtCursor();
                if (selectionInfo.Actor != null)
                {
                     selectionInfo.Actor.Health.Add(amount);
                     return;
                }
                console.WriteLine("No actor under cursor");
            }
        }

        [ConsoleCommand(Command = "apply_status", Description = "(Stun, Panic, Bleed, MindControl, Poison) - applies a status to the actor under the cursor")]
        public static void ApplyStatus(IConsole console, string status)
        {
            var tacticalView = GetView();
            if (tacticalView != null)
            {
                SelectionInfo selectionInfo = tacticalView.SelectAtCursor();
                if (selectionInfo.Actor != null)
                {
                    // The status def comes from the target actor's SharedData. An unknown name has
                    // already been reported by GetStatusDef, so the command just returns.
                    var statusDef = GetStatusDef(console, (TacticalActor)selectionInfo.Actor, status);
                    if (statusDef == null)
                    {
                        return;
                    }
                    selectionInfo.Actor.Status.ApplyStatus(statusDef);
                    return;
                }
                console.WriteLine("No actor under cursor");
            }
        }

        [ConsoleCommand(Command = "unapply_status", Description = "(Stun, MindControl, Poison, Frenzy) - unapplies a status to the actor under the cursor")]
        public static void UnapplyStatus(IConsole console, string status)
        {
            var tacticalView = GetView();
            if (tacticalView != null)
            {
                SelectionInfo selectionInfo = tacticalView.SelectAtCursor();
                if (selectionInfo.Actor != null)
                {
                    var statusDef = GetStatusDef(console, (TacticalActor)selectionInfo.Actor, status);
                    if (statusDef == null)
                    {
                        return;
                    }
                    // Looks up the active status by the def's EffectName and removes only the
                    // first match, so a status applied several times needs one call per instance.
                    var s = selectionInfo.Actor.Status.GetStatusesByName(statusDef.EffectName).FirstOrDefault();
                    selectionInfo.Actor.Status.UnapplyStatus(s);
                    return;
                }
                console.WriteLine("No actor under cursor");
            }
        }

        [ConsoleCommand(Command = "blast", Description = "Spawn a blast at the cursor location")]
        public static void Blast(IConsole console)
        {
            var tacticalView = GetView();
            if (tacticalView != null)
            {              
                // The using block releases the lock whenever the block is left, including through
                // the return below. The lock covers every TacticalActorBase on the map.
                using (new MultiForceTargetableLock(tacticalView.Map.GetActors<TacticalActorBase>()))
                {
                    // Both the explosion def and the repo passed to Effect.Apply come from the
                    // selected actor, so this command needs a selected actor as well as a surface
                    // under the cursor.
                    ExplosionEffectDef mExplosion = tacticalView.SelectedActor.SharedData.DebugExplosionEffectDef;
                    // Despite its name this is a position: the cursor hit point moved 0.1 units
                    // along the surface normal, lifting the blast just off the surface that was
                    // hit.
                    Vector3 normal = tacticalView.SelectAtCursor().RawHit.point + tacticalView.SelectAtCursor().RawHit.normal * 0.1f;
                    Effect.Apply(tacticalView.SelectedActor.Repo, mExplosion, new EffectTarget
                    {
                        Position = normal
                    }, null);
                    return;
                }
            }
        }

        [ConsoleCommand(Command = "damage", Description = "[bodyPartSlot] (amount) - damages the actor under cursor or body part in any of his slots")]
        public static void DamageActor(IConsole console, params string[] args)
        {
            var tacticalView = GetView();
            if (tacticalView != null)
            {
                string bodyPartName = null;
                bool isValid = false;
                // Every path that reaches ApplyDamage has set this through TryParse's out
                // argument; all other paths return first.
                float amount;

                // Accepts either (amount) or (slot name, amount); any other argument count is
                // rejected before the cursor is read.
                if (args.Length == 2)
                {
                    bodyPartName = args[0];
                    // Single.TryParse uses the current culture, so the decimal separator the
                    // console accepts follows the machine's locale settings.
                    isValid = Single.TryParse(args[1], out amount);
                }
                else if(args.Length == 1)
                {
                    isValid = Single.TryParse(args[0], out amount);
                }
                else
                {
                    console.WriteLine("Invalid parameters");
                    return;
                }

                if (!isValid)
                {
                    console.WriteLine("Invalid damage");
                    return;
                }

                var actor = tacticalView.SelectActorAtCursor<TacticalActorBase>();
                
                if (actor != null)
                {
                    // By default the actor itself takes the damage. A slot name only changes that
                    // for a TacticalActor; for other actor types the name is ignored and the whole
                    // actor is damaged.
                    IDamageReceiver dmgReceiver = actor;
                    if (bodyPartName != null)
                    {
                        if (actor is TacticalActor cpActor)
                        {
                            // Slot names match case-insensitively with invariant culture, and the
                            // first matching slot is used.
                            var bodyPartSlot = cpActor.BodyState.GetSlots().FirstOrDefault(s => CultureInfo.InvariantCulture.CompareInfo.Compare(s.GetSlotName(), bodyPartName, CompareOptions.IgnoreCase) == 0);
                          
                            if (bodyPartSlot == null)
                            {
                                console.WriteLine("Invalid slot name or there isn't a body part in this slot. Valid slot names for this actor are:");
                                // Lists every slot name of this actor so the user can retry with a
                                // valid one.
                                Global.ForEach(cpActor.BodyState.GetSlots(), s =>{ console.WriteLine(s.GetSlotName()); });
                                return;
                            }

                            // The slot's DamageHandler picks the receiver: the slot itself, the
                            // first enabled item attached directly to it, or the item that owns
                            // the slot. An unknown handler logs an error and keeps the actor as
                            // receiver.
                            switch (bodyPartSlot.DamageHandler)
                            {
                                case DamageHandler.Slot:
                                    dmgReceiver = bodyPartSlot;
                                    break;
                                case DamageHandler.AttachedItem:
                                    dmgReceiver = bodyPartSlot.GetAllDirectItems().FirstOrDefault(it => it.Enabled);
                                    break;
                                case DamageHandler.ParentItem:
                                    dmgReceiver = bodyPartSlot.OwnerItem;
                                    break;
                                default:
                                    Debug.LogError("Unhandled damage case in cheat!!", bodyPartSlot.OwnerItem.VisualRoot);
                                    break;
                            }
                        }
                    }

                    // Happens when the AttachedItem case finds no enabled item, or when the chosen
                    // owner item is null; the message names the first case.
                    if (dmgReceiver == null)
                    {
                        console.WriteLine("No enabled item attached in this slot");
                        return;
                    }

                    // Health-only damage: armour damage 0, a fixed upward impact force of 200,
                    // origin at the actor's own position, and the console recorded as the source.
                    dmgReceiver.ApplyDamage(new DamageResult
                    {
                        ArmorDamage = 0f,
                        HealthDamage = amount,
                        ImpactForce = Vector3.up * 200f,
                        DamageOrigin = actor.Pos,
                        Source = console
                    });
                }
                else
                {
                    console.WriteLine("No actor under cursor");
                }
            }
        }
        [ConsoleCommand(Command = "damagepart", Description = "(amount) - damages the body part under cursor")]
        public static void DamageBodyPart(IConsole console, float damage)
        {
            var tacticalView = GetView();
            if (tacticalView != null)
            {
                SelectionInfo selectionInfo = tacticalView.SelectAtCursor();
                // Requires an item, a body part, under the cursor. The damage origin is taken from
                // the position of the actor in the same selection.
                if (selectionInfo.Item != null)
                {
                    selectionInfo.Item.ApplyDamage(new DamageResult
                    {
                        ArmorDamage = 0f,
                        HealthDamage = damage,
                        ImpactForce = Vector3.up * 200f,
                        DamageOrigin = selectionInfo.Actor.Pos,
                        Source = console
                    });
                }
                else
                {
                    console.WriteLine("No body part under cursor");
                }
            }
        }
        [ConsoleCommand(Command = "slots", Description = " - shows all body part slots of the character under cursor")]
        public static void ListSlots(IConsole console)
        {
            var tacticalView = GetView();
            if (tacticalView != null)
            {
                // The pattern match both tests and casts: anything that is not a TacticalActor,
                // including nothing, takes the else branch.
                if (tacticalView.SelectAtCursor().Actor is TacticalActor actor)
                {
                    Global.ForEach(actor.BodyState.GetSlots(), slot => { console.WriteLine(slot.GetSlotName()); });
                }
                else
                {
                    console.WriteLine("No actor under cursor");
                }
            }
        }
        [ConsoleCommand(Command = "tp", Description = " [paste slot] - teleports the selected actor to the cursor position")]
        public static void Teleport(IConsole console, params string[] args)
        {
            var tacticalView = GetView();
            if (tacticalView == null)
            {
                return;
            }

            // The optional paste slot may hold an actor, a position or something else; the type of
            // the parsed object decides who moves and where below.
            var pasteObj = TacConsoleCopyPaste.ParsePaste(console, args);

            // These three checks run before the paste is looked at, so every form of the command
            // needs an empty, valid cell under the cursor that lies inside the map bounds.
            SelectionInfo selectionInfo = tacticalView.SelectAtCursor();
            if (selectionInfo.Actor != null)
            {
                throw new ConsoleCommandException("Grid position already has an actor");
            }
            if (Utl.IsNaN(selectionInfo.ActionGridPos))
            {
                throw new ConsoleCommandException("Invalid position to teleport actor");
            }
            if (!tacticalView.Map.Bounds.Contains(selectionInfo.ActionGridPos))
            {
                throw new ConsoleCommandException("Teleport position is outside the playable area");
            }

            TacticalActor actorA = null;
            Vector3 targetPos;

            // Pasted actor: it moves to the cursor cell. Pasted Vector3: that position is the
            // destination and the cursor or selected actor moves. Anything else: the selected
            // actor moves to the cursor cell.
            if (pasteObj is TacticalActor)
            {
                actorA = pasteObj as TacticalActor;
                targetPos = selectionInfo.ActionGridPos;
            }
            else if (pasteObj is Vector3)
            {
                targetPos = ((Vector3)pasteObj);
                actorA = selectionInfo.Actor as TacticalActor ?? tacticalView.SelectedActor;
            }
            else
            {
                actorA = tacticalView.SelectedActor;
                targetPos = selectionInfo.ActionGridPos;
            }

            if (actorA == null)
            {
                console.WriteLine("No actor selected");
                return;
            }

            // This second NaN check matters for the pasted Vector3, since the earlier check only
            // covered the cursor position.
            if (Utl.IsNaN(targetPos))
            {
                console.WriteLine("Invalid teleport position.");
                return;
            }

            // After the position is set, the move-finished callbacks run as though the teleported
            // actor had moved, so systems that listen for movement update.
            actorA.SetPosition(targetPos);
            actorA.OnFinishedMovingActor(actorA);
            actorA.OnAbilityExecuteFinished(actorA.GetAbility<MoveAbility>(), new TacticalAbilityTarget(targetPos));

            // Clears the level's situation cache and resets the view after the move, so neither
            // keeps values computed for the actor's old position.
            GetLevel().SituationCache.Invalidate();
            tacticalView.ResetViewState();
        }

        [ConsoleCommand(Command = "remove", Description = " - removes actor under cursor (kills him and hides the body).")]
        public static void RemoveActor(IConsole console)
        {
            var tacticalView = GetView();
            if (tacticalView != null)
            {
                SelectionInfo selectionInfo = tacticalView.SelectAtCursor();
                if (selectionInfo.Actor != null)
                {
                    // The camera director's Silenced flag is saved, forced on for the kill, and
                    // then put back, so the command leaves the earlier setting as it found it.
                    bool silenced = tacticalView.CameraDirector.Silenced;

                    tacticalView.CameraDirector.Silenced = true;

                    // A fixed 99999 health damage with no armour damage; it kills only when the
                    // target's health is below that amount.
                    selectionInfo.Actor.ApplyDamage(new DamageResult()
                    {
                        ArmorDamage = 0.0f,
                        HealthDamage = 99999f,
                        ImpactForce = Vector3.up,
                        DamageOrigin = selectionInfo.Actor.Pos,
                        Source = console
                    });

                    // Only when the removed actor was the selected one does the view need
                    // resetting.
                    if (tacticalView.SelectedActor == selectionInfo.Actor)
                    {
                        tacticalView.ResetViewState();
                    }

                    // All renderers under the rig root are collected, so every visible part of the
                    // body is switched off, not just its top object.
                    var actorRenderers = selectionInfo.Actor.AddonsManager.RigRoot.gameObject.GetComponentsInChildren<Renderer>();

                    // Actor's dead and invisible
                    Global.ForEach(actorRenderers, r => r.enabled = false);

                    tacticalView.CameraDirector.Silenced = silenced;
                    return;
                }
                console.WriteLine("No actor under cursor");
            }
        }

        [ConsoleCommand(Command = "remove_others", Description = " - removes all from faction but current actor under cursor")]
        public static void RemoveOtherActors(IConsole console)
        {
            var tacticalView = GetView();
            if (tacticalView != null)
            {
                SelectionInfo selectionInfo = tacticalView.SelectAtCursor();
                if (selectionInfo.Actor != null)
                {
                    bool silenced = tacticalView.CameraDirector.Silenced;

                    tacticalView.CameraDirector.Silenced = true;

                    // Every actor of the cursor actor's faction except that actor is damaged.
                    // ToList copies the filtered sequence first, so the loop does not enumerate
                    // Actors while ApplyDamage runs.
                    foreach (var actor in selectionInfo.Actor.TacticalFaction.Actors
                        .Where(actor => actor != selectionInfo.Actor).ToList())
                    {
                        actor.ApplyDamage(new DamageResult()
                        {
                            ArmorDamage = 0.0f,
                            HealthDamage = 99999f,
                            ImpactForce = Vector3.up,
                            DamageOrigin = selectionInfo.Actor.Pos,
                            Source = console
                        });
                    }
                    // The opposite of RemoveActor's check: the view is reset when the selection
                    // was not the actor that was kept.
                    if (tacticalView.SelectedActor != selectionInfo.Actor)
                    {
                        tacticalView.ResetViewState();
                    }

                    tacticalView.CameraDirector.Silenced = silenced;
                    return;
                }
                console.WriteLine("No actor under cursor");
            }
        }

        [ConsoleCommand(Command = "set_faction", Description = "(pp, nj, aln) - sets the faction of the actor under cursor")]
        public static void SetFaction(IConsole console, string factionName)
        {
            // Unlike most commands this checks the level rather than the view, and reports being
            // outside tactical instead of returning silently.
            var level = GetLevel();

            if (level == null)
            {
                console.WriteLine("You're not in the Tactical!!!");
                return;
            }

            var actor = GetActorUnderCursor(console) as TacticalActor;
            if (actor == null)
            {
                return;
            }

            // Faction command names are the same ones list_actors accepts, such as those shown in
            // the description.
            var fac = level.GetFactionByCommandName(factionName);
            if (fac == null)
            {
                console.WriteLine("Invalid faction: " + factionName);
                return;
            }

            // The actor joins the new faction with that faction's participant kind.
            actor.SetFaction(fac, fac.ParticipantKind);
            // After the switch, AI-controlled actors are set to alerted and player-controlled
            // actors are set to not alerted.
            actor.AIActor.IsAlerted = actor.IsControlledByAI;
        }

        [ConsoleCommand(Command = "set_ap", Description = "(amount) - sets action points of the actor under the cursor")]
        public static void SetActionPoints(IConsole console, float amount)
        {
            TacticalActor actor = GetActorUnderCursor(console) as TacticalActor;
            if (actor == null)
            {
                return;
            }
            // Overwrites the action point stat directly with the given value; the amount is not
            // checked against any range here.
            actor.CharacterStats.ActionPoints.Set(amount);
        }

        [ConsoleCommand(Command = "set_wp", Description = "(amount) - sets will points of the actor under the cursor")]
        public static void SetWillPoints(IConsole console, float amount)
        {
            TacticalActor actor = GetActorUnderCursor(console) as TacticalActor;
            if (actor == null)
            {
                return;
            }
            // Same as set_ap but for will points; needs a TacticalActor under the cursor.
            actor.CharacterStats.WillPoints.Set(amount);
        }

        [ConsoleCommand(Command = "list_statuses", Description = " lists the statuses of the actor under the cursor.")]
        public static void CmdListStatuses(IConsole console, params string[] args)
        {
            // The extra arguments are accepted but never read.
            var actor = GetActorUnderCursor(console);
            if (actor == null)
            {
                return;
            }

            console.WriteLine("Actor "+actor.name+"'s statuses:");
            foreach (var s in actor.Status.Statuses)
            {
                // Value is only shown for TacStatus instances; for other status types the nullable
                // expression prints as empty.
                console.WriteLine($"{s.Def} ({s.Def.EffectName}) - Value: {(s as TacStatus)?.Value}; Target: {s.Target};");
            }
            actor.TacticalLevel.View.ResetViewState();
        }

        [ConsoleCommand(Command = "list_stats", Description = " [stat_name] - lists the stats of the actor under the cursor. Optional stat_name to show return only that stat")]
        public static void CmdListStats(IConsole console, params string[] args)
        {
            var actor = GetActorUnderCursor(console);
            if (actor == null)
            {
                return;
            }

            if (args.Length < 1)
            {
                console.WriteLine("Actor " + actor.name + "'s stats:");
                // Without a name, every stat in the actor's stats repo is printed; a null
                // DebugInfo prints as an empty line.
                foreach (BaseStat s in actor.Status.StatsRepo.Stats)
                {
                    console.WriteLine(s.DebugInfo() ?? "");
                }
            }
            else
            {
                var statName = args[0];
                // Lookup by exact name, which the error message notes is case sensitive.
                var stat = actor.Status.GetStat(statName);
                if (stat != null)
                {
                    console.WriteLine(stat.DebugInfo() ?? "");
                }
                else
                {
                    console.WriteLine(statName + " not found in " + actor.name + "! Check spelling (stats are case sensitive).");
                }
            }
            
            actor.TacticalLevel.View.ResetViewState();
        }

        [ConsoleCommand(Command = "list_tactical_history", Description = "Show list of contribution history items for the actor under the cursor for this mission")]
        public static void CmdListTacticalHistory(IConsole console)
        {
            var actor = GetActorUnderCursor(console);
            if (actor == null)
            {
                return;
            }

            console.WriteLine($"{actor} Tactical History");

            // Prints each history item in list order between a header naming the actor and an end
            // marker.
            foreach (UnitHistoryItem unitHistoryItem in actor.Contribution.History.GetItemsList())
            {
                console.WriteLine($"{unitHistoryItem}");
            }
            console.WriteLine("==End of history==");
            
            actor.TacticalLevel.View.ResetViewState();
        }

        [ConsoleCommand(Command = "set_stat", Description = "(statname) (amount) - sets will points of the actor under the cursor")]
        public static void SetStat(IConsole console, string statName, float amount)
        {
            var actor = GetActorUnderCursor(console);
            if (actor == null)
            {
                return;
            }

            // Works for any actor base type, because GetStat is on the status component, unlike
            // set_ap and set_wp which need a TacticalActor. Any stat name printed by list_stats
            // can be used.
            var stat = actor.Status.GetStat(statName);
            if (stat == null)
            {
                console.WriteLine("Error: Actor " + actor.name + " does not have stat " + statName + ", use list_stats to see the valid stats");
                return;
            }
            stat.Set(amount);

            actor.TacticalLevel.View.ResetViewState();
        }

        [ConsoleCommand(Command = "set_traits", Description = " - set the ability traits of the actor under the cursor")]
        public static void SetTraits(IConsole console, params string[] args)
        {
            TacticalActor actor = GetActorUnderCursor(console) as TacticalActor;
            if (actor == null)
            {
                return;
            }
            // The raw arguments are passed unchanged as the list of trait names.
            actor.SetAbilityTraits(args);
            actor.TacticalLevel.View.ResetViewState();
        }

        [ConsoleCommand(Command = "give", Description = "(item_id) - give an item to the actor under the cursor")]
        public static void CmdGiveItem(IConsole console, params string[] args)
        {
            var defRepo = GameUtl.GameComponent<DefRepository>();
            // Building the sorted list of all item def names is deferred into a callback, so the
            // work is only done when an error message needs it.
            Func<string> getVariableNamesCb = () => string.Join(", ", defRepo.GetAllDefs<ItemDef>().Select(itDef => itDef.name).OrderBy(itName => itName));


            if (args.Length < 1)
            {
                throw new ConsoleCommandException("You must specify item id. Valid values are: " + getVariableNamesCb());
            }

            var tacticalLevel = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>();
            var tacticalView = tacticalLevel?.View;
            if (tacticalView == null)
            {
                throw new ConsoleCommandException("This command only works in a tactical level");
            }

            var itemId = args[0];

            // Prefix match, ignoring case: every item def whose name starts with the argument is
            // given, so a short prefix such as "a" hands over all items starting with that letter.
            var itemDefs = defRepo.GetAllDefs<ItemDef>().Where(itDef => itDef.name.StartsWith(itemId, StringComparison.InvariantCultureIgnoreCase)).ToList();

            if (itemDefs.Count == 0)
            {
                throw new ConsoleCommandException($"Invalid item id: '{itemId}'. Valid values are: " + getVariableNamesCb());
            }

            SelectionInfo selectionInfo = tacticalView.SelectAtCursor();
            if (selectionInfo.Actor == null)
            {
                throw new ConsoleCommandException("No actor under the cursor");
            }

            // The callback captures the selection made now, so the items go to the actor that was
            // under the cursor when the command ran, even if the cursor moves during loading.
            Action giveItemsCb = () =>
            {
                foreach (var tItemDef in itemDefs)
                {
                    selectionInfo.Actor.Inventory.AddItem(tItemDef);
                    console.WriteLine("{0} given to {1}", tItemDef.name, selectionInfo.Actor.name);
                }
            };

            // Items are only added once the assets loader has loaded the roots of every matched
            // def; the callback then adds each item and reports it.
            tacticalLevel.AssetsLoader.StartLoadingRoots(itemDefs, console, giveItemsCb);

        }

        [ConsoleCommand(Command = "set_charges", Description = "(amount) - sets charges for the selected equipment of the actor")]
        public static void SetCharges(IConsole console, float amount)
        {
            TacticalActor actor = GetActorUnderCursor(console) as TacticalActor;
            if (actor == null)
            {
                return;
            }

            Equipment selectedEquipment = actor.Equipments.SelectedEquipment;
            if (selectedEquipment == null)
            {
                console.WriteLine("No selected equipment");
                return;
            }
            int currentCharges = selectedEquipment.CommonItemData.CurrentCharges;
            // The charge change is stored as a delta from the current count: current 3, amount 8
            // gives +5. The float amount is truncated to int first, so 2.9 becomes 2.
            int deltaCharges = (int)amount - currentCharges;
            selectedEquipment.CommonItemData.ModifyCharges(deltaCharges, true);
            actor.TacticalLevel.View.ResetViewState();
        }

        [ConsoleCommand(Command = "master_specialization", Description = "(specialization_def_name) - teach all abilities from specialization")]
        public static void CmdMasterSpecialization(IConsole console, params string[] args)
        {
            var defRepo = GameUtl.GameComponent<DefRepository>();
            Func<string> getVariableNamesCb = () => string.Join(", ", defRepo.GetAllDefs<SpecializationDef>().Select(itDef => itDef.name).OrderBy(itName => itName));

            if (args.Length < 1)
            {
                throw new ConsoleCommandException("You must specify specialization def name. Valid values are: " + getVariableNamesCb());
            }

            var tacticalLevel = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>();
            var tacticalView = tacticalLevel?.View;
            if (tacticalView == null)
            {
                throw new ConsoleCommandException("This command only works in a tactical level");
            }

            var specName = args[0];

            // The first specialization def whose name starts with the argument, ignoring case, is
            // used; the order is that of GetAllDefs.
            SpecializationDef spec = defRepo.GetAllDefs<SpecializationDef>().FirstOrDefault(itDef => itDef.name.StartsWith(specName, StringComparison.InvariantCultureIgnoreCase));

            if (spec == null)
            {
                throw new ConsoleCommandException($"Invalid ability def name: '{specName}'. Valid values are: " + getVariableNamesCb());
            }

            SelectionInfo selectionInfo = tacticalView.SelectAtCursor();
            if (selectionInfo.Actor == null)
            {
                throw new ConsoleCommandException("No actor under the cursor");
            }

            // Each non-null ability in the specialization's ability track is taught through the
            // teach command with no second argument, so it goes onto the actor rather than onto
            // equipment.
            foreach (var tItemDef in spec.AbilityTrack.AbilitiesByLevel.Where(a => a.Ability != null).Select(a => a.Ability))
            {
                // The teach command matches by prefix, so the full name given resolves to the
                // first def whose name begins with it. Each call also reads the cursor again and
                // can throw if nothing is under it.
                CmdTeachAbility(console, new string[] { tItemDef.name });
            }

        }

        [ConsoleCommand(Command = "teach", Description = "(ability_def_name) [bool] - teach an ability to the actor under the cursor (true - add to selected equipment, false - add to actor)")]
        public static void CmdTeachAbility(IConsole console, params string[] args)
        {
            var defRepo = GameUtl.GameComponent<DefRepository>();
            Func<string> getVariableNamesCb = () => string.Join(", ", defRepo.GetAllDefs<TacticalAbilityDef>().Select(itDef => itDef.name).OrderBy(itName => itName));


            if (args.Length < 1)
            {
                throw new ConsoleCommandException("You must specify ability def name. Valid values are: " + getVariableNamesCb());
            }

            var tacticalLevel = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>();
            var tacticalView = tacticalLevel?.View;
            if (tacticalView == null)
            {
                throw new ConsoleCommandException("This command only works in a tactical level");
            }

            var abilityId = args[0];

            // The first ability def whose name starts with the argument, ignoring case, is chosen;
            // later matches are ignored.
            var abilityDef = defRepo.GetAllDefs<TacticalAbilityDef>().FirstOrDefault(itDef => itDef.name.StartsWith(abilityId, StringComparison.InvariantCultureIgnoreCase));

            if (abilityDef == null)
            {
                throw new ConsoleCommandException($"Invalid ability def name: '{abilityId}'. Valid values are: " + getVariableNamesCb());
            }

            SelectionInfo selectionInfo = tacticalView.SelectAtCursor();
            if (selectionInfo.Actor == null)
            {
                throw new ConsoleCommandException("No actor under the cursor");
            }
            var actor = selectionInfo.Actor as TacticalActor;
            if (actor == null)
            {
                throw new ConsoleCommandException("No actor under the cursor");
            }

            // Convert.ToBoolean accepts "true" or "false" in any case and throws FormatException
            // on other text. Without the second argument, or with false, the ability's source is
            // the actor itself.
            if (args.Length < 2 || !Convert.ToBoolean(args[1]))
            {
                actor.AddAbility(abilityDef, actor);
                console.WriteLine("{0} taught to {1}", abilityDef.name, actor.name);
            }
            else
            {
                // With true, the selected equipment is passed as the ability's source, and the
                // console message names that equipment.
                selectionInfo.Actor.AddAbility(abilityDef, actor.Equipments.SelectedEquipment);
                console.WriteLine("{0} taught to {1}, via {2}", abilityDef.name, actor.name, actor.Equipments.SelectedEquipment);
            }

        }
    }
}
