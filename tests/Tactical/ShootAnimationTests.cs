/*
 * Builds an animator controller by hand: an idle state, a looping shoot state whose clip carries
 * two "ShootShot" events, and a shooting-end state that carries a checkpoint behaviour. It then
 * runs a fire coroutine on the actor's Timing by pumping engine frames. The coroutine sets the
 * shoot parameters and pops two events from an AnimEventQueue. It then raises the checkpoint,
 * switches to the end segment and waits until the checkpoint clears. Each step records its
 * parameters and the time into a shared list. The frame loop stops once that list holds three
 * entries, and the assertions read it afterwards.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Entities.Animations;
using Base.Utils;
using PhoenixPoint.Tactical.Levels.PathProcessors;
using UnityEngine;
using Xunit;

namespace Tests.Tactical
{
    /// <summary>
    /// A shot is fired on the shoot animation's "ShootShot" events, and the shooting ends when the
    /// animator's "ShootEnd" checkpoint clears, as the tactical level's fire coroutine waits for them.
    /// </summary>
    [Collection("EngineLoop")]
    public class ShootAnimationTests
    {
        /// <summary>
        /// Every event calls OnAnimEvent with the event text in stringParameter. Text after ";"
        /// comes back as a parameter, so "ShootShot;Muzzle2" yields "Muzzle2" and plain "ShootShot"
        /// yields an empty join.
        /// </summary>
        private static AnimationEvent Event(string name, float time) =>
            new AnimationEvent { functionName = "OnAnimEvent", stringParameter = name, time = time };

        /// <summary>
        /// The state is chosen only when both TravelType equals Shoot and ShootSegmentType equals
        /// the given segment, so SetShootParams must set both for the state to be entered.
        /// </summary>
        private static AnimatorControllerState ShootState(string name, ShootSegmentType segment, AnimationClip clip, string next) =>
            new AnimatorControllerState
            {
                name = name,
                clip = clip,
                next = next,
                conditions = new List<AnimatorControllerCondition>
                {
                    new AnimatorControllerCondition { parameter = "TravelType", mode = AnimatorConditionMode.Equals, threshold = (int)TravelType.Shoot },
                    new AnimatorControllerCondition { parameter = "ShootSegmentType", mode = AnimatorConditionMode.Equals, threshold = (int)segment },
                },
            };

        [Fact]
        public void ShotEventsReachTheQueueAndTheShootEndCheckpointClears()
        {
            // The coroutine finds this checkpoint again through animator.GetBehaviours and matches
            // it by name, so the name must stay "ShootEnd".
            var checkpoint = ScriptableObject.CreateInstance<AnimatorStateCheckpoint>();
            checkpoint.Name = "ShootEnd";
            var controller = new RuntimeAnimatorController();
            controller.states.Add(new AnimatorControllerState { name = "Idle", clip = new AnimationClip { name = "Idle", length = 2f, isLooping = true } });
            // The burst is 1 s long with shots at 0.2 s and 0.5 s, and the time ranges asserted
            // below depend on these offsets.
            var burst = new AnimationClip { name = "Burst", length = 1f, events = new[] { Event("ShootShot", 0.2f), Event("ShootShot;Muzzle2", 0.5f) } };
            controller.states.Add(ShootState("Shoot", ShootSegmentType.ShootLoop, burst, null));
            // The end clip is 0.5 s long and returns to Idle. Its 90% point, 0.45 s, sets the
            // lower bound of the last assertion.
            AnimatorControllerState end = ShootState("ShootEnd", ShootSegmentType.ShootingEnd, new AnimationClip { name = "ShootEnd", length = 0.5f }, "Idle");
            end.behaviours.Add(checkpoint);
            controller.states.Add(end);

            var actor = new GameObject("Actor");
            Timing timing = actor.AddComponent<TimeComponent>().Timing;
            AnimEventReceiver receiver = actor.AddComponent<AnimEventReceiver>();
            Animator animator = actor.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;

            // Entries are parameter text plus Time.time. A third entry, the "end" marker, is what
            // stops the frame loop.
            var shots = new List<(string Parameters, float Time)>();
            IEnumerator<NextUpdate> Fire()
            {
                PathProcessorUtils.SetShootParams(animator, ShootSegmentType.ShootLoop);
                // The queue collects "ShootShot" events from the receiver only inside this block.
                // It is disposed before the end segment starts.
                using (var queue = new AnimEventQueue("ShootShot", receiver))
                {
                    for (int i = 0; i < 2; i++)
                    {
                        // The 10 s limit is never reached in practice: the frame loop gives at
                        // most 30 frames of 0.1 s, which is 3 s.
                        yield return timing.Call(queue.WaitEventPresent(10f));
                        shots.Add((string.Join(",", AnimEventReceiver.GetEventStringParams(queue.PopEvent())), Time.time));
                    }
                }
                AnimatorStateCheckpoint shootEnd = System.Array.Find(animator.GetBehaviours<AnimatorStateCheckpoint>(), c => c.Name == "ShootEnd");
                // The flag must be raised before the segment changes. If it were still false, the
                // while loop would exit at once and "end" would be recorded without waiting for
                // the clip.
                shootEnd.ActiveCheckpoint = true;
                PathProcessorUtils.SetShootParams(animator, ShootSegmentType.ShootingEnd);
                while (shootEnd.ActiveCheckpoint)
                {
                    yield return NextUpdate.NextFrame;
                }
                shots.Add(("end", Time.time));
            }

            // The start time is taken before the coroutine starts, so the shot times are measured
            // from the first frame.
            float start = Time.time;
            timing.Start(Fire());
            // Thirty frames of 0.1 s give 3 s of game time. The loop ends early once all three
            // entries are in.
            for (int frame = 0; frame < 30 && shots.Count < 3; frame++)
            {
                EngineLoop.RunFrame(0.1f);
            }
            // The actor is destroyed before the assertions, so a failing assert does not leave it
            // in the scene.
            Object.DestroyImmediate(actor);

            Assert.Equal(new[] { "", "Muzzle2", "end" }, shots.ConvertAll(s => s.Parameters));
            // Each waits for the clip to pass its event: 0.2 s and 0.5 s into the burst, then 90% of the end clip.
            Assert.InRange(shots[0].Time - start, 0.2f, 0.45f);
            Assert.InRange(shots[1].Time - start, 0.5f, 0.75f);
            // The time from the second shot to the end marker also covers the rest of the burst
            // clip. Each range allows about 0.25 s of slack for the 0.1 s frame steps.
            Assert.InRange(shots[2].Time - shots[1].Time, 0.45f, 0.75f);
        }
    }
}
