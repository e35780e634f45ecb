/*
 * Bundles an AI action and its scored target with optional callbacks to run before and after that
 * action is executed.
 */
using System;
using Base;
using Base.AI;
using Base.AI.Defs;
using Base.Core;
using Base.UI;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.AI;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.UI;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels
{
	public class ForcedAIAction
	{
		public ForcedAIAction()
		{
		}

		public AIAction AIAction;

		public AIScoredTarget AIScoredTarget;

		public Action BeforeExecution;

		public Action AfterExecution;
	}
}
