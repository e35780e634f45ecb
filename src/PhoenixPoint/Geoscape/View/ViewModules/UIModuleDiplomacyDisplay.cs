/*
 * Each faction relation is drawn as a row of pip prefabs. A positive value fills the positive row
 * with primary-colour pips, and a negative value fills the negative row with secondary-colour
 * pips. Every refresh destroys the old pips and uninitializes the rows, then re-initializes each
 * row with a handler. That handler redraws the whole display from the stored context whenever a
 * faction's diplomacy changes.
 */
using System;
using System.Collections.Generic;
using Base.UI;
using static PhoenixPoint.Common.Core.PartyDiplomacy;
using PhoenixPoint.Geoscape.View.ViewControllers;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
	public class UIModuleDiplomacyDisplay : UIModuleBehavior
	{
		public void SetDiplomacyDisplay(GeoscapeViewContext context)
		{
			// Relation rows must be configured before the first call.
			if (this.ViewerRelations.Count == 0)
			{
				throw new Exception("GeoscapeUI: Diplomacy Display => ViewerRelations are not set up.");
			}
			this._context = context;
			this.ClearDiplomacyDisplay();
			foreach (MainDiplomacyRelationDisplayRowElement relationRow in this.ViewerRelations)
			{
				relationRow.Init(context, new Relation.DiplomacyChangedHandler(this.OnFactionDiplomacyChanged));
				// A missing relation counts as 0, which draws no pips in either row.
				int diplomacy = (relationRow.DiplomacyRelation != null) ? relationRow.DiplomacyRelation.Diplomacy : 0;
				if (diplomacy < 0)
				{
					this.FillDiplomacyRow(0, relationRow.PositiveRow, true);
					// For example, -35 gives (35 + 10) / 10 = 4 pips and -5 gives 1. Adding 10
					// before the integer division means any nonzero value shows at least one pip.
					this.FillDiplomacyRow((-1 * diplomacy + 10) / 10, relationRow.NegativeRow, false);
				}
				else if (diplomacy > 0)
				{
					// For example, 50 gives 6 pips, and 100 gives 11, which FillDiplomacyRow caps
					// at 10.
					this.FillDiplomacyRow((diplomacy + 10) / 10, relationRow.PositiveRow, true);
					this.FillDiplomacyRow(0, relationRow.NegativeRow, false);
				}
				else
				{
					this.FillDiplomacyRow(0, relationRow.PositiveRow, true);
					this.FillDiplomacyRow(0, relationRow.NegativeRow, false);
				}
			}
		}

		public void ClearDiplomacyDisplay()
		{
			foreach (MainDiplomacyRelationDisplayRowElement relationRow in this.ViewerRelations)
			{
				this.ClearDiplomacyRow(relationRow.PositiveRow);
				this.ClearDiplomacyRow(relationRow.NegativeRow);
				// Rows are uninitialized here; SetDiplomacyDisplay initializes them again right
				// after clearing.
				relationRow.Uninit();
			}
		}

		private void ClearDiplomacyRow(GameObject diplomacyRow)
		{
			foreach (object child in diplomacyRow.transform)
			{
				// Unity's Destroy takes effect at the end of the frame, so the destroyed pips
				// remain children until then.
				UnityEngine.Object.Destroy(((Transform)child).gameObject);
			}
		}

		private void FillDiplomacyRow(int diplomacyState, GameObject diplomacyRow, bool usePrimaryColor)
		{
			// A row never holds more than 10 pips.
			diplomacyState = Math.Min(diplomacyState, 10);
			for (int i = 0; i < diplomacyState; i++)
			{
				GameObject pip = UnityEngine.Object.Instantiate<GameObject>(this.DiplomacyDisplayPipPrefab, diplomacyRow.transform);
				if (!usePrimaryColor)
				{
					// UpdateColor applies the secondary colour to pips in the negative row.
					pip.GetComponent<UIColorController>().UseSecondaryColor = true;
					pip.GetComponent<UIColorController>().UpdateColor();
				}
			}
		}

		private void OnFactionDiplomacyChanged(Relation relation, int prevValue, int newValue)
		{
			// The old and new values are ignored, and the whole display is rebuilt from the
			// context stored by the last SetDiplomacyDisplay call.
			this.SetDiplomacyDisplay(this._context);
		}

		[Header("Linkable objects")]
		[LinkableUIAsset]
		public List<MainDiplomacyRelationDisplayRowElement> ViewerRelations;

		[LinkableUIAsset]
		public GameObject DiplomacyDisplayPipPrefab;

		private GeoscapeViewContext _context;
	}
}
