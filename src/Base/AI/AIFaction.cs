/*
 * Picks an action and a target for AI actors by scoring them in coroutines that yield NextUpdate
 * values through the current scheduler's Timing. EvaluateActionsAsync walks each actor's actions
 * from the highest weight down. EvaluateTargets scores each action's candidates through staged
 * generators, considerations and a combiner, and the surviving scored targets collect in one list.
 * SelectTarget draws a weighted random result from that list into EvaluationResult. Scratch lists,
 * pooled scored targets and caches of instantiated defs are shared instance state, so IsEvaluating
 * holds back a second evaluation until the first ends, and a time budget lets long scoring spread
 * across frames.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Base.AI.Defs;
using Base.Collections;
using Base.Core;
using Base.Defs;
using Base.Utils;
using Base.Utils.Dbg;
using UnityEngine;

namespace Base.AI
{
    public class AIFaction
    {
        /// <summary>
        /// Called once per candidate with the combiner's score, before the keep threshold is
        /// applied and before the generator and action scores are multiplied in.
        /// </summary>
        public delegate void TargetEvaluatedHandler(IAITarget aiTarget, float score);
        
        public bool IsEvaluating {get; private set;}
        /// <summary>
        /// Set at the end of an evaluation; null when no target survived.
        /// </summary>
        public AIScoredTarget EvaluationResult {get; private set;}
        /// <summary>
        /// Seconds of work allowed before scoring yields a frame; the default of infinity never
        /// yields.
        /// </summary>
        public float TimeBudget { get; set; } = float.PositiveInfinity;
        
        private Timing Timing =>TimingScheduler.CurrentScheduler.CurrentUpdateable.Timing;
        
        public bool TimeOff => _stopwatch.Elapsed.TotalSeconds >= TimeBudget;
        /// <summary>
        /// Both watches restart: _stopwatch measures the current slice against TimeBudget, and
        /// _totalTime measures the whole evaluation.
        /// </summary>
        public void TimeStart()
        {
            _totalTime.Restart();
            _stopwatch.Restart();
        }
        /// <summary>
        /// Pauses the total so frames spent waiting are not counted; after resuming, the caller
        /// must call TimeRestart.
        /// </summary>
        public NextUpdate TimeYield()
        {
            _totalTime.Stop();
            return NextUpdate.NextFrame;
        }
        /// <summary>
        /// Resumes the total and opens a new budget slice.
        /// </summary>
        public void TimeRestart()
        {
            _totalTime.Start();
            _stopwatch.Restart();
        }
        public void TimeStop()
        {
            _totalTime.Stop();
            _stopwatch.Stop();
        }
        /// <summary>
        /// Working time of the last evaluation, excluding yielded frames.
        /// </summary>
        public long TotalTimeElapsedMS => _totalTime.ElapsedMilliseconds;

        private AIScoredTargetComparer _aiScoredTargetComparer = new AIScoredTargetComparer();
        
        private readonly DefRepository _defsRepo;
        private readonly AISettingsDef _aiSettingsDef;

        private readonly LazyCache<AITargetGeneratorDef, AITargetGenerator> _targetGeneratorsCache =
            new LazyCache<AITargetGeneratorDef, AITargetGenerator>();
        private readonly LazyCache<AIConsiderationDef, AIConsideration> _considerationsCache =
            new LazyCache<AIConsiderationDef, AIConsideration>();
        private readonly LazyCache<AIConsiderationCombinerDef, AIConsiderationCombiner> _considerationCombinersCache =
            new LazyCache<AIConsiderationCombinerDef, AIConsiderationCombiner>();
        /// <summary>
        /// Pool of scored target objects, reset at the start of each evaluation and drawn from by
        /// EvaluateTargets.
        /// </summary>
        private readonly LazyCache<AIScoredTarget> _scoredTargetsCache = new LazyCache<AIScoredTarget>();

        /// <summary>
        /// For each template, its action defs copied and sorted by descending weight, built on
        /// first use.
        /// </summary>
        private readonly LazyCache<AIActionsTemplateDef, AIActionDef[]> _sortedActionsCache =
            new LazyCache<AIActionsTemplateDef, AIActionDef[]>();
        
        /// <summary>
        /// Candidates from the current stage's generators, carrying their generator scores.
        /// </summary>
        private readonly List<AIScoredTarget> _currentEvalTargets = new List<AIScoredTarget>();
        /// <summary>
        /// Scored targets of the current stage; handed to the next stage's generator and, after the
        /// last stage, holding the action's results that EvaluateActionsAsync inspects.
        /// </summary>
        private readonly List<AIScoredTarget> _currentEvalScoredTargets = new List<AIScoredTarget>();
        /// <summary>
        /// Scratch output of GetTopTargets for the early-exit check.
        /// </summary>
        private readonly List<AIScoredTarget> _topEvalScoredTargets = new List<AIScoredTarget>();
        /// <summary>
        /// Results of every action in the current evaluation, and the input to SelectTarget.
        /// </summary>
        private readonly List<AIScoredTarget> _finalTargets = new List<AIScoredTarget>();

        private readonly Stopwatch _stopwatch = new Stopwatch();
        private readonly Stopwatch _totalTime = new Stopwatch();
        
        public static DbgContext CtxAI = new DbgContext(DbgUtil.CtxGeneral, "AI");
        /// <summary>
        /// Identity curve used in place of a consideration curve that has fewer than two keys.
        /// </summary>
        private static readonly AnimationCurve DefaultConsiderationCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
        
        public AIFaction(DefRepository defsRepo, AISettingsDef aiSettingsDef)
        {
            _defsRepo = defsRepo;
            _aiSettingsDef = aiSettingsDef;

            _targetGeneratorsCache.CreateFn = (tgDef) => _defsRepo.Instantiate<AITargetGenerator>(tgDef);
            _considerationsCache.CreateFn = (consDef) => _defsRepo.Instantiate<AIConsideration>(consDef);
            _considerationCombinersCache.CreateFn = (combDef) => _defsRepo.Instantiate<AIConsiderationCombiner>(combDef);
            _scoredTargetsCache.CreateFn = () => new AIScoredTarget();
            _sortedActionsCache.CreateFn = (tmplDef) =>
            {
                var arr = tmplDef.ActionDefs.ToArray();
                // sort descending based on weight
                Array.Sort(arr, (x, y) => (int)Mathf.Sign(y.Weight - x.Weight));
                return arr;
            };
        }

        public IEnumerator<NextUpdate> EvaluateActionsAsync(IEnumerable<IAIActor> actors, object context, TargetEvaluatedHandler onTargetEvaluated = null)
        {
            // Waits a frame at a time so the shared lists are not cleared under an evaluation that
            // is still running.
            while (IsEvaluating)
                yield return NextUpdate.NextFrame;
            
            try
            {
                IsEvaluating = true;
                EvaluationResult = null;

                // Each evaluation starts from an empty pool and result list; with no actors or no
                // scored targets, EvaluationResult ends as null.
                _scoredTargetsCache.Reset();
                _finalTargets.Clear();
                
                TimeStart();
                foreach (var aiActor in actors)
                {
                    yield return Timing.Call(aiActor.BeforeEvaluation());

                    if (aiActor.CanExecuteAiActions())
                    {
                        var actionDefs = _sortedActionsCache.Get(aiActor.ActionsTemplateDef);

                        // take actions with descending weights until condition is met
                        // pick random action + target weighted by score for that action
                        for (int i = 0; i < actionDefs.Length; i++)
                        {
                            var actionDef = actionDefs[i];
                            var action = _defsRepo.Instantiate<AIAction>(actionDef);
                            yield return Timing.Call(EvaluateTargets(action, aiActor, context, _finalTargets, onTargetEvaluated));

                            // The last action has no next weight to compare with.
                            if (i < actionDefs.Length - 1)
                            {
                                _topEvalScoredTargets.Clear();
                                // Scores here already include the action score, and GetTopTargets
                                // reorders _currentEvalScoredTargets in place.
                                GetTopTargets(_currentEvalScoredTargets, _topEvalScoredTargets, _aiSettingsDef.NumberOfActionsConsidered);
                                
                                // Fewer top targets than the configured count never stops the
                                // loop; this includes an action that scored below the cutoff,
                                // whose list was cleared.
                                if(_topEvalScoredTargets.Count == _aiSettingsDef.NumberOfActionsConsidered)
                                {
                                    // Example with three considered: top scores 0.9, 0.8 and 0.7
                                    // against a next weight of 0.6 leave earlyExit false and
                                    // break, so the remaining lower-weight actions are skipped; a
                                    // 0.5 among them sets earlyExit, and the next action is
                                    // evaluated.
                                    bool earlyExit = false;
                                    
                                    var nextActionDef = actionDefs[i + 1];
                                    foreach (var aiScoredTarget in _topEvalScoredTargets)
                                    {
                                        if (aiScoredTarget.Score < nextActionDef.Weight)
                                        {
                                            earlyExit = true;
                                            break;
                                        }
                                    }

                                    if (!earlyExit)
                                        break;
                                }
                            }
                        }
                    }

                    yield return Timing.Call(aiActor.AfterEvaluation());
                }
                
                EvaluationResult = SelectTarget(_finalTargets);
                
                TimeStop();
            }
            finally
            {
                // Runs when the coroutine finishes, throws or is disposed, so a failed
                // consideration does not block later evaluations.
                IsEvaluating = false;
            }
        }
        
        /// <summary>
        /// Scores one given action for one actor through the same gate, pool and selection as
        /// EvaluateActionsAsync.
        /// </summary>
        public IEnumerator<NextUpdate> EvaluateActionAsync(IAIActor actor, AIActionDef actionDef, object context, TargetEvaluatedHandler onTargetEvaluated = null)
        {
            while (IsEvaluating)
                yield return NextUpdate.NextFrame;

            try
            {
                IsEvaluating = true;
                
                _scoredTargetsCache.Reset();
                _finalTargets.Clear();
                
                TimeStart();
                var action = _defsRepo.Instantiate<AIAction>(actionDef);

                yield return Timing.Call(actor.BeforeEvaluation());
                yield return Timing.Call(EvaluateTargets(action, actor, context, _finalTargets, onTargetEvaluated));
                yield return Timing.Call(actor.AfterEvaluation());
                
                EvaluationResult = SelectTarget(_finalTargets);

                TimeStop();
            }
            finally
            {
                IsEvaluating = false;
            }
        }

        
        /// <summary>
        /// Scores one action's targets stage by stage and appends the survivors, multiplied by the
        /// action score, to actionTargets.
        /// </summary>
        public IEnumerator<NextUpdate> EvaluateTargets(AIAction action, IAIActor actor, object context, IList<AIScoredTarget> actionTargets, TargetEvaluatedHandler onTargetEvaluated)
        {
            var actionScore = GetActionScore(action, actor, context);
            
            // An action whose weight and early-exit considerations multiply to less than 0.0001
            // contributes nothing; the clear keeps the caller's top-target check from seeing the
            // previous action's results.
            if (actionScore < 0.0001f)
            {
                _currentEvalScoredTargets.Clear();
                yield break;
            }

            AITargetGenerator prevGen = null;
            // Stages run in order, and each generator receives the previous stage's generator and
            // its filtered scored targets, so a stage can refine the one before it.
            foreach (var targetEvaluation in action.ActionDef.Evaluations)
            {
                _currentEvalTargets.Clear();
                var gen = _targetGeneratorsCache.Get(targetEvaluation.TargetGeneratorDef);
                yield return  Timing.Call(gen.FillTargets(this, actor, context, prevGen, _currentEvalScoredTargets, _currentEvalTargets));
                
                // The fallback is tried only when the primary produced no candidates; prevGen is
                // still set to the primary.
                if (_currentEvalTargets.Count == 0 && targetEvaluation.FallbackTargetGeneratorDef != null)
                {
                    var fallbackGenn = _targetGeneratorsCache.Get(targetEvaluation.FallbackTargetGeneratorDef);
                    yield return Timing.Call(fallbackGenn.FillTargets(this, actor, context, prevGen, _currentEvalScoredTargets, _currentEvalTargets));
                }
                
                prevGen = gen;
                
                // Cleared only after the generators have read the previous stage's results.
                _currentEvalScoredTargets.Clear();

                var combiner = _considerationCombinersCache.Get(action.ActionDef.ConsiderationCombinerDef);

                foreach (var scoredTarget in _currentEvalTargets)
                {
                    var target = scoredTarget.Target;
                    
                    // One combiner serves all targets, so it is reset before each one.
                    combiner.Reset();
                    foreach (var adjConsideration in targetEvaluation.Considerations)
                    {
                        var consideration = _considerationsCache.Get(adjConsideration.Consideration);

                        float score;
                        using (new UnityProfilerScope(consideration.BaseDef.name))
                            score = consideration.Evaluate(actor, target, context);
                        
                        // Each raw consideration score must lie in [0, 1]; NaN or any value
                        // outside that range throws and ends the evaluation.
                        if (float.IsNaN(score) || score < 0.0f || score > 1.0f)
                        {
                            throw new InvalidOperationException($"Consideration {adjConsideration.Consideration} returned " +
                                                                $"out of range score {score} for actor {actor} target {target}");
                        }

                        var curve = adjConsideration.ScoreCurve;

                        if (curve.keys.Length < 2)
                            curve = DefaultConsiderationCurve;
                        
                        var adjScore = curve.Evaluate(score);
                        combiner.AddScore(adjScore); 
                        
                        if(combiner.CanEarlyExit())
                            break;
                        
                    }

                    var combinedScore = combiner.GetCombinedScore();
                    onTargetEvaluated?.Invoke(target, combinedScore);

                    // Example: a generator score of 0.8 and a combined score of 0.5 give 0.4; a
                    // combined score below 0.0001 keeps the target out.
                    if (combinedScore >= 0.0001f)
                    {
                        var scoredAiTarget = _scoredTargetsCache.New();
                        scoredAiTarget.Actor = actor;
                        scoredAiTarget.Action = action;
                        scoredAiTarget.Target = target;
                        scoredAiTarget.Score = scoredTarget.Score * combinedScore;
                        _currentEvalScoredTargets.Add(scoredAiTarget);
                    }

                    // The budget is checked once per candidate; on overrun the coroutine waits a
                    // frame and starts a new slice.
                    if (TimeOff)
                    {
                        yield return TimeYield();
                        TimeRestart();
                    }
                }

                 // FilterTargets returns null only for an empty result, and then the list is left
                 // as it is.
                 var ft = FilterTargets(_currentEvalScoredTargets, targetEvaluation.TopScoresToConsiderPerc, targetEvaluation.MinNumberOfTargetsPerc, targetEvaluation.MinNumberOfTargets);
                 if (ft != null)
                 {
                     _currentEvalScoredTargets.Clear();
                     _currentEvalScoredTargets.AddRange(ft);
                 }
            }
            
            // Example: a stage score of 0.4 with an action score of 1.5 ends as 0.6. The same
            // objects remain in _currentEvalScoredTargets, so the caller sees the multiplied
            // scores.
            foreach (var aiScoredTarget in _currentEvalScoredTargets)
            {
                aiScoredTarget.Score *= actionScore;
                actionTargets.Add(aiScoredTarget);
            }
        }
        
        /// <summary>
        /// Weight selector for the weighted random draw in SelectTarget.
        /// </summary>
        private static float TargetScoreFn(AIScoredTarget target)
        {
            return target.Score;
        }

        /// <summary>
        /// Partial selection sort: each pass finds the highest score from position i onward,
        /// appends it, then swaps it to i so later passes skip it. The output list is not cleared
        /// here. The loop stops before the last index, so n scores yield at most n - 1 entries:
        /// four targets with a count of 3 give three, while three targets give only two.
        /// </summary>
        public void GetTopTargets(IList<AIScoredTarget> scoredTargets, IList<AIScoredTarget> outTopScoredTarget, int topTargetsCount)
        {
            for (int i = 0; i < scoredTargets.Count - 1; ++i)
            {
                int maxElementPos = i;
                for (int j = i + 1; j < scoredTargets.Count; ++j)
                {
                    if (scoredTargets[j].Score > scoredTargets[maxElementPos].Score)
                        maxElementPos = j;
                }
                
                outTopScoredTarget.Add(scoredTargets[maxElementPos]);
                if (outTopScoredTarget.Count == topTargetsCount)
                    break;
                
                var temp = scoredTargets[i];
                scoredTargets[i] = scoredTargets[maxElementPos];
                scoredTargets[maxElementPos] = temp;
            }
        }

        private AIScoredTarget SelectTarget(IList<AIScoredTarget> scoredTargets)
        {
            IList<AIScoredTarget> selectionTargets = null;
            // Groups targets by action def and tracks the best score across all of them.
            if (_aiSettingsDef.UseNewSelectionAlgorithm)
            {
                float best = 0.0f;
                var actionScores = new Dictionary<AIActionDef, MinHeap<AIScoredTarget>>();
                foreach (var scoredTarget in scoredTargets)
                {
                    var actionDef = scoredTarget.Action.ActionDef;
                    
                    if(!actionScores.ContainsKey(actionDef))
                        actionScores[actionDef] = new MinHeap<AIScoredTarget>(_aiScoredTargetComparer);
                    
                    actionScores[actionDef].Push(scoredTarget);

                    if (best < scoredTarget.Score)
                        best = scoredTarget.Score;
                }

                selectionTargets = new List<AIScoredTarget>();
                foreach (var actionScoreList in actionScores)
                {
                    var takenTargets = 0;
                    var targetList = actionScoreList.Value;
                    
                    // Pops up to NumberOfActionsConsidered targets per action in the comparer's
                    // order, stopping at the first whose share of the best score falls below
                    // MinConsideredActionScoreRatio. Example: with a best of 0.8 and a ratio of
                    // 0.25, a target scoring 0.15 gives 0.1875 and ends that action's list.
                    while(takenTargets < _aiSettingsDef.NumberOfActionsConsidered && targetList.Count > 0)
                    {
                        var target = targetList.Pop();
                        if (target.Score / best < _aiSettingsDef.MinConsideredActionScoreRatio)
                            break;

                        selectionTargets.Add(target);
                        takenTargets++;
                    }
                }
            }
            else
            {
                selectionTargets = scoredTargets;
                // A count of zero or less keeps every target; otherwise only the highest-scoring
                // ones are kept, whatever their action.
                if (_aiSettingsDef.NumberOfActionsConsidered > 0)
                {
                    selectionTargets = selectionTargets.OrderByDescending(tgt => tgt.Score)
                        .Take(_aiSettingsDef.NumberOfActionsConsidered)
                        .ToList();
                }
            }

            if (selectionTargets.Count == 0)
                return null;

            // Each target's chance is proportional to its score.
            return UnityUtil.WeightedRandomElement(selectionTargets, TargetScoreFn);
        }

        /// <summary>
        /// Keeps targets within topScoresToConsiderPerc of the best score; if too few remain, it
        /// keeps the highest-scoring ones up to a count floor instead.
        /// </summary>
        private List<AIScoredTarget> FilterTargets(IList<AIScoredTarget> scoredTargets, float topScoresToConsiderPerc, float minNumberOfTargetsPerc, int minNumberOfTargets)
        {
            float topScore = 0.0f;
            
            foreach (var scoredTarget in scoredTargets)
            {
                if (topScore < scoredTarget.Score)
                    topScore = scoredTarget.Score;
            }

            var result = new List<AIScoredTarget>();
            foreach (var scoredTarget in scoredTargets)
            {
                // Example: a top score of 0.8 with perc 0.25 keeps scores of at least 0.6; perc 1
                // keeps everything not below zero.
                if (scoredTarget.Score >= topScore * (1.0f - topScoresToConsiderPerc))
                    result.Add(scoredTarget);
            }
            
            // Example: 20 targets, perc 0.1 and a minimum of 10 give a floor of max(2, 10) = 10,
            // so if only 3 passed, the top 10 by score replace them. Take stops at the list size
            // when the floor exceeds it.
            var resultTargetsThreshold = Mathf.Max(Mathf.CeilToInt(scoredTargets.Count * minNumberOfTargetsPerc), minNumberOfTargets);
            if (result.Count < resultTargetsThreshold)
            {
                result = scoredTargets.OrderByDescending(t => t.Score).Take(resultTargetsThreshold).ToList();
            }
            
            if (result.Count == 0)
                return null;
            
            return result;
        }

        /// <summary>
        /// Starts from the action's weight and multiplies in each early-exit consideration, scored
        /// with a null target and shaped by its curve; no range check or default curve applies
        /// here. It stops once below 0.0001, the cutoff EvaluateTargets uses. Example: weight 2
        /// with curved scores 0.5 and 0.3 gives 0.3.
        /// </summary>
        private float GetActionScore(AIAction action, IAIActor actor, object context)
        {
            var score = action.ActionDef.Weight;

            foreach (var adjConsideration in action.ActionDef.EarlyExitConsiderations)
            {
                if(adjConsideration.Consideration == null)
                    throw new InvalidOperationException($"Missing consideration for {actor} at {action.ActionDef.name}");

                var consideration = _considerationsCache.Get(adjConsideration.Consideration);
                var considerationScore = consideration.Evaluate(actor, null, context);
                var considerationCurvedScore = adjConsideration.ScoreCurve.Evaluate(considerationScore);

                score *= considerationCurvedScore;
                
                if (score < 0.0001f)
                    break;
            }
            
            return score;
        }
    }
}
