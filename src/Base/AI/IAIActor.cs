/*
 * Interface exposing an actions template, a readiness check, and two iterators yielding NextUpdate
 * around evaluation.
 */
using System.Collections.Generic;
using Base.AI.Defs;
using Base.Core;

namespace Base.AI
{
    public interface IAIActor
    {
        AIActionsTemplateDef ActionsTemplateDef { get; }

        bool CanExecuteAiActions();

        IEnumerator<NextUpdate> BeforeEvaluation();

        IEnumerator<NextUpdate> AfterEvaluation();
    }
}
